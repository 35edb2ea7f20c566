/*
 * Plots the run's lid and block temperatures with a status line of the latest values, redrawn by a
 * RunDataWatcher whenever run data changes. Both lists are copied under the run context's lock and
 * drawn outside it.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Live temperatures of the run: lid and block over time, and the zone temperatures of gradient steps.</summary>
    public partial class RunTemperature_P : PcrSubPage
    {
        private RunDataWatcher watcher;

        public RunTemperature_P()
        {
            InitializeComponent();
        }

        public override void Reload()
        {
            temperature.SetPlateType(Experiment.Plate.PlateType);
            if (watcher == null) watcher = new RunDataWatcher(Document, Dispatcher, ShowTemperatures);
            ShowTemperatures();
        }

        private void ShowTemperatures()
        {
            var context = watcher?.Context;
            // Without a run context only the status text is set.
            if (context == null)
            {
                txtStatus.Text = I18nHelper.GetMessage("RunView.NoRun");
                return;
            }
            List<TempTimeModel> cover, block;
            lock (context.SyncRoot)
            {
                cover = context.CoverTemperatures.ToList();
                block = context.BlockTemperatures.ToList();
            }
            temperature.SetTemps(cover, block);
            temperature.FitToView();
            // Gradient zone temperatures show only while running and while the current stage index
            // lies within the program.
            if (Document.IsRunning && Experiment.Run_Program.Stages.Count > Experiment.RuntimeInfo.RunStage) temperature.UpdateGradTemp(Experiment);
            else temperature.HideGradTemp();
            // The last block sample is shown, with 0 for the lid when its list is empty.
            txtStatus.Text = block.Count == 0 ? "" : I18nHelper.GetMessage("RunView.TemperatureA", block.Last().Value, cover.LastOrDefault()?.Value ?? 0);
        }
    }
}
