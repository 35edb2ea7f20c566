/*
 * Builds the plate setup grid. Wells are grouped into rows by the Y of their location from the
 * plate type, and each row is ordered by X with every well wrapped in a WellViewModel. A well view
 * model reads and writes its Well directly, looks its sample up by ID in the experiment on every
 * read, and wraps each assay task that has an assay as a target. Change notices for computed
 * values such as sample name, colour, background and read-only state are raised by hand from the
 * setters and Refresh. AnalysisResultWellViewModel adds per-target result view models only for
 * analysis or melt views.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>View model of the plate setup page: the plate's wells row by row.</summary>
    public class PlateSettingViewModel : ViewModelBase
    {
        public PlateSettingViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
            Wells = new PlateViewModel(experimentViewModel);
        }

        public ExperimentViewModel ExperimentViewModel { get; }
        public PlateViewModel Wells { get; }
    }

    /// <summary>The plate rows; row r holds the wells whose plate location has Y == r, ordered by X.</summary>
    public class PlateViewModel : ObservableCollection<RowWellViewModel>
    {
        public PlateViewModel(ExperimentViewModel experimentViewModel)
        {
            var plate = experimentViewModel.Experiment.Plate;
            // Keyed by Y in a SortedDictionary so rows come out in ascending Y whatever the order
            // of plate.Wells. Example: wells at (2,1), (0,1) and (1,0) give row Y=0 holding (1,0),
            // then row Y=1 holding X=0 before X=2.
            var rows = new SortedDictionary<int, List<KeyValuePair<int, Well>>>();
            foreach (var well in plate.Wells)
            {
                var pt = plate.PlateType.GetWellLocation(well.WellIndex);
                // The list for a row is created when the first well of that Y is met.
                if (!rows.TryGetValue(pt.Y, out var list)) rows[pt.Y] = list = new List<KeyValuePair<int, Well>>();
                list.Add(new KeyValuePair<int, Well>(pt.X, well));
            }
            foreach (var row in rows.Values)
            {
                var rvm = new RowWellViewModel(experimentViewModel);
                // OrderBy is stable, so two wells with the same X keep their order from
                // plate.Wells.
                foreach (var cell in row.OrderBy(c => c.Key))
                    rvm.RowWells.Add(new WellViewModel(cell.Value, experimentViewModel, rvm));
                Add(rvm);
            }
        }
    }

    public class RowWellViewModel : ViewModelBase
    {
        public RowWellViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
        }

        public ExperimentViewModel ExperimentViewModel { get; }
        public ObservableCollection<WellViewModel> RowWells { get; } = new ObservableCollection<WellViewModel>();
    }

    /// <summary>One well of the plate: its sample, its targets (one per assay task) and its colours.</summary>
    public class WellViewModel : ViewModelBase
    {
        private string wellName;

        public WellViewModel(Well well, ExperimentViewModel experimentViewModel, RowWellViewModel row)
        {
            Well = well;
            ExperimentViewModel = experimentViewModel;
            Row = row;
            // The name is copied; setting WellName changes only this view model, not Well.Name.
            wellName = well.Name;
            LoadTargets();
        }

        public Well Well { get; }
        public ExperimentViewModel ExperimentViewModel { get; }
        public RowWellViewModel Row { get; }
        public ObservableCollection<TargetSelectViewModel> Targets { get; } = new ObservableCollection<TargetSelectViewModel>();

        public int WellIndex => Well.WellIndex;

        public string WellName
        {
            get { return wellName; }
            set { Set(ref wellName, value); }
        }

        public string SampleId
        {
            get { return Well.SampleId; }
            set
            {
                // Writes into the well at once, then notifies every property computed from
                // Well.SampleId, since none of them store a value.
                if (Well.SampleId == value) return;
                Well.SampleId = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Sample));
                OnPropertyChanged(nameof(SampleName));
                OnPropertyChanged(nameof(SampleColor));
            }
        }

        /// <summary>The well's sample, or null when it has none.</summary>
        public SampleViewModel Sample
        {
            get
            {
                // An empty or null ID, or no ExperimentViewModel, gives null without searching; if
                // several samples share the ID, the first one wins.
                var sample = string.IsNullOrEmpty(Well.SampleId) ? null
                    : ExperimentViewModel?.Experiment.Sample_Collection.FirstOrDefault(s => s.SampleId == Well.SampleId);
                // A new SampleViewModel is made on each read, so two reads never return the same
                // object.
                return sample == null ? null : new SampleViewModel(sample);
            }
        }

        public string SampleName => Sample?.Sample.SampleName;

        public Color SampleColor => Sample?.Color ?? Colors.Transparent;

        /// <summary>The colour the plate table gives this well.</summary>
        public Color WellColor => ColorTables.GetWellColor(Well.WellIndex).DrawingColor2MediaColor();

        /// <summary>
        /// Omitted wells get a light grey background, all others white.
        /// </summary>
        public Color WellBackgroundColor => Well.Omit ? Colors.LightGray : Colors.White;

        /// <summary>Omitted wells, and wells of an experiment that already has results, are not edited.</summary>
        public bool IsReadonly => Well.Omit || (ExperimentViewModel != null && ExperimentViewModel.Experiment.HasResult());

        public bool Omit
        {
            get { return Well.Omit; }
            set
            {
                if (Well.Omit == value) return;
                Well.Omit = value;
                // The name raised depends on the new state: "IsOmit" when the well becomes
                // omitted, "IsInclude" when it is included again.
                OnPropertyChanged(value ? "IsOmit" : "IsInclude");
                OnPropertyChanged(nameof(WellBackgroundColor));
                // IsReadonly is computed from Omit, so its binding must be told too.
                OnPropertyChanged(nameof(IsReadonly));
            }
        }

        /// <summary>The target on the given 1-based channel, or null.</summary>
        public TargetSelectViewModel GetTargetWithChannel(int channel)
        {
            // When several targets share a channel the first in Targets is returned.
            return Targets.FirstOrDefault(t => t.Channel == channel);
        }

        /// <summary>Rebuilds the targets after the well's tasks were edited.</summary>
        public void Refresh()
        {
            // Cleared before the reload so the targets are not added twice.
            Targets.Clear();
            LoadTargets();
            OnPropertyChanged("TaskName");
            OnPropertyChanged(nameof(SampleId));
            OnPropertyChanged(nameof(Sample));
            OnPropertyChanged(nameof(SampleName));
            OnPropertyChanged(nameof(SampleColor));
        }

        private void LoadTargets()
        {
            // Flattens the assay tasks of every task on the well; assay tasks without an assay get
            // no target.
            foreach (var task in Well.Tasks.SelectMany(t => t.AssayTasks).Where(t => t.Assay != null))
            {
                var target = new TargetSelectViewModel(Well, task);
                // A target's TaskType change is passed on as a "TaskName" change of the well, so a
                // binding on the well's task name updates.
                target.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TargetSelectViewModel.TaskType)) OnPropertyChanged("TaskName"); };
                Targets.Add(target);
            }
        }
    }

    /// <summary>A well as its cell control shows it, with the analysis results of its targets.</summary>
    public class AnalysisResultWellViewModel : ViewModelBase
    {
        public AnalysisResultWellViewModel(WellViewModel wellViewModel, bool isForAnalysis = false, bool isForMelt = false)
        {
            WellViewModel = wellViewModel;
            IsForAnalysis = isForAnalysis;
            IsForMelt = isForMelt;
            // For a setup view the list stays null, so readers must check it.
            if (isForAnalysis || isForMelt)
                WellInfoViewModelList = wellViewModel.Targets.Select(t => new WellInfoViewModel(t, wellViewModel.ExperimentViewModel)).ToList();
        }

        public WellViewModel WellViewModel { get; }
        public ExperimentViewModel ExperimentViewModel => WellViewModel.ExperimentViewModel;
        public bool IsForAnalysis { get; }
        public bool IsForMelt { get; }

        /// <summary>Results per target; null for a setup view.</summary>
        public List<WellInfoViewModel> WellInfoViewModelList { get; }

    }
}
