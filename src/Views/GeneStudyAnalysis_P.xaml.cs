/*
 * Shows relative quantification across all experiments of a gene study. Reload loads the study's
 * readable experiment files, runs the study analysis, and gives one RqResultViewModel to both the
 * chart and the table. If the analysis throws an ApplicationException, the chart is hidden, the
 * table is emptied and the exception's message is shown instead. The settings dialog triggers a
 * Reload only when it closes with true.
 */
using System;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Gene-study analysis: relative quantification over all the study's experiments (chart and table), with the study's RQ settings.</summary>
    public partial class GeneStudyAnalysis_P : PcrSubPage
    {
        public GeneStudyAnalysis_P()
        {
            InitializeComponent();
            btnSetting.Content = I18nHelper.GetMessage("GeneStudyAnalysisPage.Setting");
            var zoomer = new GridCellZoomer(new GridCellZoomer.ZoomCellPosition(mainGrid, 1, 0));
            relative.OnZoomIn += (s, e) => zoomer.ZoomIn();
            relative.OnZoomOut += (s, e) => zoomer.ZoomOut();
            table.ReslutSelectChanged += (s, e) => relative.ShowHiddenBarChart(e.Selected.Where(i => i != null).ToList());
        }

        /// <summary>
        /// The cast throws unless DataContext is a GeneStudyInfoViewModel.
        /// </summary>
        private GeneStudyInfoViewModel ViewModel => (GeneStudyInfoViewModel)DataContext;

        public override void Reload()
        {
            // Files that cannot be read are left out, so the analysis runs on the remaining
            // experiments.
            var experiments = GeneStudySetup_P.LoadExperiments(ViewModel.StudyInfo);
            try
            {
                var rq = new RqResultViewModel(GeneStudyAnalyzer.Analyze(ViewModel.StudyInfo, experiments));
                relative.RqResult = rq;
                relative.Visibility = Visibility.Visible;
                table.RqResult = rq;
                txtMessage.Text = "";
            }
            catch (ApplicationException ex)
            {
                // Hidden, unlike Collapsed, keeps the chart's space in the layout.
                relative.Visibility = Visibility.Hidden;
                table.RqResult = null;
                txtMessage.Text = ex.Message;
            }
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            var window = new GeneStudyAnalysisSetting_W { Owner = Application.Current.MainWindow };
            window.StudyInfoViewModel = ViewModel;
            if (window.ShowDialog() == true) Reload();
        }
    }
}
