using System;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// View model of one experiment: the page view models, change tracking against the last
    /// saved (accepted) state, and the analysis-setting state.
    /// </summary>
    public class ExperimentViewModel : ViewModelBase
    {
        private string acceptedState;

        public ExperimentViewModel(Experiment experiment)
        {
            Experiment = experiment;
            // A new experiment (or a file without its own) takes the program's sample columns.
            if (!experiment.ColumnSetting.GetSampleColumns().Any())
                experiment.ColumnSetting = ColumnHelper.ColumnSetting.DeepClone();
            BaseInfoViewModel = new BaseInfoViewModel(this);
            SampleInfoViewModel = new SampleInfoViewModel(this);
            PlateSettingViewModel = new PlateSettingViewModel(this);
            RunMethodViewModel = new RunMethodViewModel(this);
            RunInitViewModel = new RunInitViewModel(this);
            RunMonitorViewModel = new RunMonitorViewModel(this);
            AnalysisSettingInfoModel = new AnalysisSettingInfoModel(experiment);
            acceptedState = ModelSnapshot.Of(experiment);
        }

        public Experiment Experiment { get; }
        public BaseInfoViewModel BaseInfoViewModel { get; }
        public SampleInfoViewModel SampleInfoViewModel { get; }
        public PlateSettingViewModel PlateSettingViewModel { get; }
        public RunMethodViewModel RunMethodViewModel { get; }
        public RunInitViewModel RunInitViewModel { get; }
        public RunMonitorViewModel RunMonitorViewModel { get; }
        public AnalysisSettingInfoModel AnalysisSettingInfoModel { get; }

        /// <summary>Set for experiments shown inside a consolidated report (well cells then stay passive).</summary>
        public bool IsInConsolidatedReport { get; set; }

        public bool IsArchived => Experiment.IsArchivedExperiment();

        /// <summary>Raised on the UI thread after an analysis has written new results.</summary>
        public event EventHandler AnalysisSuccess;

        public event EventHandler IsArchivedChanged;

        /// <summary>Pushes pending view edits into the experiment and re-checks the analysis-setting state.</summary>
        public void OnContentChanged()
        {
            SampleInfoViewModel.Commit();
            AnalysisSettingInfoModel.CheckChanged();
        }

        /// <summary>Whether the experiment differs from its state at load or at the last AcceptChange.</summary>
        public bool HasChanged()
        {
            return ModelSnapshot.Of(Experiment) != acceptedState;
        }

        /// <summary>Takes the current experiment as the unchanged state (after a successful save).</summary>
        public void AcceptChange()
        {
            acceptedState = ModelSnapshot.Of(Experiment);
        }

        public void FireIsArchivedChanged()
        {
            OnPropertyChanged(nameof(IsArchived));
            IsArchivedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void FireAnalysisSuccessEvent()
        {
            AnalysisSettingInfoModel.AcceptAnalysis();
            AnalysisSuccess?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>View model of the run monitor: what the run report shows.</summary>
    public class RunMonitorViewModel : ViewModelBase
    {
        public RunMonitorViewModel(ExperimentViewModel experimentViewModel)
        {
            RunInfoViewModel = new RunInfoViewModel(experimentViewModel.Experiment);
        }

        public RunInfoViewModel RunInfoViewModel { get; }
    }

    public class RunInfoViewModel : ViewModelBase
    {
        private readonly Experiment experiment;

        public RunInfoViewModel(Experiment experiment)
        {
            this.experiment = experiment;
        }

        public DateTime StartTime => experiment.RunInfo?.StartTime ?? DateTime.MinValue;
        public DateTime EndTime => experiment.RunInfo?.EndTime ?? DateTime.MinValue;

        /// <summary>The program that ran, or the experiment's program before a run.</summary>
        public RunProgram Program => experiment.RunInfo?.Program ?? experiment.Run_Program;

        /// <summary>How the experiment's last run ended, when it did not complete; null otherwise.</summary>
        public string Message
        {
            get
            {
                var manager = RunExperimentManager.Instance;
                var reason = manager.RunExperimentContext?.StopReason ?? ExperimentStopReason.None;
                if (manager.OwnerDocument?.Experiment != experiment || reason == ExperimentStopReason.None || reason == ExperimentStopReason.Completed)
                    return null;
                return I18nHelper.GetEnumText(reason);
            }
        }
    }
}
