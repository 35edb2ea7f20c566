using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Live fluorescence of the run: every reading of the experiment, one curve per well and channel with a target.</summary>
    public partial class RunFlrGraph_P : PcrSubPage
    {
        private ObservableCollection<RawFlrData> readings;
        private RunDataWatcher watcher;

        public RunFlrGraph_P()
        {
            InitializeComponent();
            flr.ShowRawData += (s, e) =>
            {
                Experiment.IsUseRawData = !Experiment.IsUseRawData;
                flr.ExperimentViewModel = ExperimentViewModel;
            };
        }

        public override void Reload()
        {
            if (watcher == null)
            {
                flr.ExperimentViewModel = ExperimentViewModel;
                // The plot refits to the curves only while wells are selected.
                flr.SelectedWell = ExperimentViewModel.PlateSettingViewModel.Wells.SelectMany(r => r.RowWells).ToList();
                watcher = new RunDataWatcher(Document, Dispatcher, AddReadings);
            }
            // Targets may have changed since the curves were drawn, so they are drawn anew.
            readings = new ObservableCollection<RawFlrData>(Readings());
            flr.RawFlrDataList = readings;
            ShowStatus();
        }

        /// <summary>Draws the readings the run added since the last call.</summary>
        private void AddReadings()
        {
            if (readings == null) return;
            int from = readings.Count;
            var all = Readings();
            if (all.Count < from)
            {
                Reload();
                return;
            }
            foreach (var r in all.Skip(from)) readings.Add(r);
            if (readings.Count > from)
            {
                if (from == 0) flr.RawFlrDataList = readings;
                else flr.UpdateGraph(from);
            }
            ShowStatus();
        }

        /// <summary>The experiment's readings, taken under the run's lock while a run adds to them.</summary>
        private List<RawFlrData> Readings()
        {
            var context = watcher?.Context;
            if (context == null) return Experiment.RawData.ToList();
            lock (context.SyncRoot) return Experiment.RawData.ToList();
        }

        private void ShowStatus()
        {
            var info = Experiment.RuntimeInfo;
            txtStatus.Text = Document.IsRunning
                ? I18nHelper.GetMessage("RunView.StatusA", info.RunStage + 1, info.RunStep + 1, info.CycleCount)
                : I18nHelper.GetMessage("RunView.ReadingsA", Experiment.RawData.Count);
        }
    }
}
