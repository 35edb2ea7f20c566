/*
 * Fills a report section with an experiment's basic details. The name and type go into fixed text
 * blocks, and labelled rows are added to a grid only when the experiment has results. Each row
 * comes from AddRow, which adds an auto-height grid row with the label in column 0 and a wrapping
 * value in column 2. Rows are never cleared here, so every call to UpdateView appends to the rows
 * already present.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportExperimentBaseInfoControl.xaml
    /// </summary>
    public partial class ReportExperimentBaseInfoControl : UserControl
    {
        public void UpdateView(ExperimentViewModel experModel,  string experFileName)
        {
            Experiment experiment = experModel.Experiment;
            tbExperimentName.Text = experiment.Experiment_Property.Name;
            // The type's display text is looked up under "ExperimentType." followed by the enum
            // name.
            tbExperimentType.Text = I18nHelper.GetMessage("ExperimentType." + experiment.Experiment_Property.ExperimentType.ToString());
            if (experiment.HasResult())
            {
                if (!string.IsNullOrEmpty(experiment.Experiment_Property.UserName))
                    AddRow(I18nHelper.GetMessage("ConsolidatedReport.UserNameLabel"), experiment.Experiment_Property.UserName);
                AddRow(I18nHelper.GetMessage("ConsolidatedReport.FileNameLabel"), experFileName);
                // A start or end time still at DateTime.MinValue is shown as "?", so an unrecorded
                // end gives "<start> - ?".
                AddRow(I18nHelper.GetMessage("ConsolidatedReport.RunTimeLabel"), (experiment.RunInfo.StartTime > DateTime.MinValue ? experiment.RunInfo.StartTime.ToString("yyyy/MM/dd HH:mm:ss") : "?") + " - " + (experiment.RunInfo.EndTime > DateTime.MinValue ? experiment.RunInfo.EndTime.ToString("yyyy/MM/dd HH:mm:ss") : "?"));
                byte[] usedchannels = experiment.GetPlateUsedChannels();
                // Channel numbers are 1-based while Gains is indexed from 0, so channels {1, 3}
                // produce "F1:<Gains[0]>,F3:<Gains[2]>".
                string gainStr = string.Join(",", usedchannels.Select(x => string.Format("F{0}:{1}", x, experiment.Calibration.Gain.Gains[x - 1])));
                AddRow(I18nHelper.GetMessage("ConsolidatedReport.GainLabel"), gainStr); //增益
                if(!string.IsNullOrEmpty(experiment.Experiment_Property.PassiveReferenceDyeName))
                    AddRow(I18nHelper.GetMessage("ConsolidatedReport.PassiveReferenceDyeLabel"), experiment.Experiment_Property.PassiveReferenceDyeName);
                if (experiment.Experiment_Property.ExperimentType == ExperimentType.SnpGenotyping)
                {
                    AddRow(I18nHelper.GetMessage("ConsolidatedReport.ReferenceSampleLabel"), experiment.GetReferenceSampleId()); 
                }
            }
        }

        private void AddRow(string title, string value)
        {
            //add row
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            TextBlock tb1 = new TextBlock() { Text = title };
            Grid.SetColumn(tb1, 0);
            // The new row is the last one, so its index is the row count minus one.
            Grid.SetRow(tb1, mainGrid.RowDefinitions.Count - 1);
            mainGrid.Children.Add(tb1);
            TextBlock tb2 = new TextBlock() { Text = value ,TextWrapping=TextWrapping.Wrap};
            Grid.SetColumn(tb2, 2);
            Grid.SetRow(tb2, mainGrid.RowDefinitions.Count - 1);
            mainGrid.Children.Add(tb2);
        }

               
        public ReportExperimentBaseInfoControl()
        {
            InitializeComponent();
        }
       
    }
}
