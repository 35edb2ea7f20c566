/*
 * Shows the experiment's run program as a table, starts a run, and keeps the start button, a
 * progress bar and a status line in step with the run. A RunDataWatcher made on the first Reload
 * calls ShowState on the page's dispatcher when run data changes, and StartRun is handed ShowState
 * too. While a run is on, a one-second timer asks the warning manager to show pending instrument
 * faults; the manager is made when a run is first seen and dropped when it ends.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>The run: the program to run, the start button (PcrRunHelper.StartRun) and the run's progress; instrument faults prompt while it runs.</summary>
    public partial class RunRunning_P : PcrSubPage
    {
        /// <summary>
        /// Its enabled state also records that the page has already seen the current run as
        /// running, so ShowState navigates only once per run start.
        /// </summary>
        private readonly DispatcherTimer faultTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private RunDataWatcher watcher;
        private RunWarningMessageManager warnings;
        private PcrRunHelper runHelper;

        public RunRunning_P()
        {
            InitializeComponent();
            btnStart.Content = I18nHelper.GetMessage("RunView.Start");
            colStage.Header = I18nHelper.GetMessage("RunView.Stage");
            colType.Header = I18nHelper.GetMessage("RunView.StageType");
            colCycles.Header = I18nHelper.GetMessage("SetupView.RunMethod.Cycles");
            colSteps.Header = I18nHelper.GetMessage("RunView.Steps");
            faultTimer.Tick += (s, e) => warnings?.ShowIfExists();
        }

        public override void Reload()
        {
            if (watcher == null) watcher = new RunDataWatcher(Document, Dispatcher, ShowState);
            // Steps read as temperature with at most one decimal, hold seconds and a dot for
            // collecting steps, e.g. 60 °C 60 s ●.
            gridProgram.ItemsSource = Experiment.Run_Program.Stages.Select((s, i) => new
            {
                Stage = i + 1,
                Type = I18nHelper.GetEnumText(s.StageType),
                Cycles = s.CycleCount,
                Steps = string.Join("   ", s.Steps.Select(p => string.Format("{0:0.#} °C {1} s{2}", p.Temperature, p.HoldTime, p.IsCollect ? " ●" : "")))
            }).ToList();
            ShowState();
        }

        private void ShowState()
        {
            bool running = Document.IsRunning;
            // When the run starts the live fluorescence is shown.
            if (running && !faultTimer.IsEnabled) PcrNavigateController.ShowRunStartPage(Document);
            faultTimer.IsEnabled = running;
            if (running && warnings == null) warnings = new RunWarningMessageManager(Document);
            if (!running) warnings = null;
            // Starting is offered only when no run is on, the experiment has no results and the
            // run manager reports no other run.
            btnStart.IsEnabled = !running && !Experiment.HasResult() && !RunExperimentManager.Instance.IsRunning;
            var stages = Experiment.Run_Program.Stages;
            // Each stage adds cycles times steps: 1 cycle of 1 step plus 40 cycles of 2 steps
            // gives 81.
            int total = stages.Sum(s => s.CycleCount * s.Steps.Count);
            var info = Experiment.RuntimeInfo;
            // Finished stages, then completed cycles of the current stage, then steps of this
            // cycle; in that example RunStage 1, CycleCount 3, RunStep 1 gives 1 + 2×2 + 1 = 6.
            int done = stages.Take(info.RunStage).Sum(s => s.CycleCount * s.Steps.Count)
                + (info.RunStage < stages.Count ? Math.Max(0, info.CycleCount - 1) * stages[info.RunStage].Steps.Count + info.RunStep : 0);
            progress.Value = running && total > 0 ? (double)done / total : Experiment.HasResult() ? 1 : 0;
            txtState.Text = running ? I18nHelper.GetMessage("RunView.StatusA", info.RunStage + 1, info.RunStep + 1, info.CycleCount)
                : ExperimentViewModel.RunMonitorViewModel.RunInfoViewModel.Message ?? (Experiment.HasResult() ? I18nHelper.GetMessage("RunView.Finished") : "");
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Any check result other than CanRun is shown as a warning and stops the start.
            var check = PcrRunHelper.CheckIsRunEnable(Document);
            if (check != BridaRa.Services.StartRunCheckResult.CanRun)
            {
                MsgBoxHelper.MsgBox.ShowWarning(PcrRunHelper.GetStartRunCheckErrorMsg(check));
                return;
            }
            // No stages, or no well with a task, leaves nothing to run.
            if (Experiment.Run_Program.Stages.Count == 0 || !Experiment.Plate.Wells.Any(w => w.Tasks.Count > 0))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("RunSettingControl.CanNotRun", I18nHelper.GetMessage("RunView.NothingToRun")));
                return;
            }
            // Edits still open on the setup pages go into the experiment before it is sent.
            ExperimentViewModel.OnContentChanged();
            // The button stays enabled: a start cancelled on the way (gain confirmation, drying) can be tried again; the
            // helper's own worker refuses a second run while one is on.
            runHelper = runHelper ?? new PcrRunHelper(Document);
            runHelper.StartRun(ShowState);
        }
    }
}
