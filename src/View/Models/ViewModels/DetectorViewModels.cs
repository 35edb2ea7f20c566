/*
 * Provides the view models of the target setup grid. DetectorViewModel pairs a detector with one
 * chosen assay. Each DetectorDisplayViewModels row stands for one assay and writes its edits
 * straight into that assay or its detector. DetectorViewModels mirrors its rows into the
 * experiment: inserting a row adds a missing detector and assay, removing a row strips that
 * assay's tasks from the wells and drops the detector once no row refers to it, and renaming a
 * target renames the wells' task groups. Endogenous-control flags can be synchronised from the RQ
 * analysis setting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Commons.Extension;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>A target (detector) with the assay this view stands for (its first assay by default).</summary>
    public class DetectorViewModel : ViewModelBase
    {
        /// <summary>
        /// A null detector gives a null assay and an empty Assays list.
        /// </summary>
        public DetectorViewModel(Detector detector) : this(detector, detector?.Assays.FirstOrDefault()) { }

        public DetectorViewModel(Detector detector, Assay assay)
        {
            Detector = detector;
            Assay = assay;
            // The ObservableCollection copies the current assays, so assays added to the detector
            // later do not appear here.
            Assays = new ObservableCollection<Assay>(detector?.Assays ?? new List<Assay>());
        }

        public Detector Detector { get; }
        public Assay Assay { get; }
        public ObservableCollection<Assay> Assays { get; }
        public string DyeName => Assay?.DyeName;
    }

    /// <summary>
    /// One row of the target setup grid: one assay of a target. All rows of a target share one
    /// DetectorViewModel. Edits go straight into the assay and the target.
    /// </summary>
    public class DetectorDisplayViewModels : ViewModelBase
    {
        private int index, indexTube;
        private bool isReadOnly, isEndogenousControlByAnalysisSetting;
        private string alleleDspName;

        public DetectorDisplayViewModels(List<Dye> dyes, DetectorViewModel detectorViewModel, Assay assay)
        {
            Dyes = dyes;
            DetectorViewModel = detectorViewModel;
            Assay = assay;
            // The display name is copied once; renaming the assay afterwards does not change it.
            alleleDspName = assay.Name;
            // The flag is copied at construction;
            // SynchronousEndogenousControlWithRqAnalysisSetting refreshes it later.
            isEndogenousControlByAnalysisSetting = detectorViewModel.Detector.IsEndogenousControl;
        }

        public List<Dye> Dyes { get; }
        public DetectorViewModel DetectorViewModel { get; }
        public Detector Detector => DetectorViewModel.Detector;
        public Assay Assay { get; }

        public string Name
        {
            get { return Detector.Name; }
            set
            {
                // Only this row raises the change, although other rows of the same target read the
                // same Detector.Name. DetectorViewModels listens for Name to rename the wells'
                // task groups.
                if (Detector.Name == value) return;
                Detector.Name = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(TargetName));
            }
        }

        public string TargetName => Detector.Name;

        public string AssayName
        {
            get { return Assay.Name; }
            set
            {
                if (Assay.Name == value) return;
                Assay.Name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Name shown for the row (allele names for SNP); new rows show the assay name.</summary>
        public string AlleleDspName
        {
            get { return alleleDspName; }
            set { Set(ref alleleDspName, value); }
        }

        public string TubeName
        {
            get { return Assay.TubeName; }
            set
            {
                if (Assay.TubeName == value) return;
                Assay.TubeName = value;
                OnPropertyChanged();
            }
        }

        public Dye Dye
        {
            get { return Assay.Dye; }
            set
            {
                // DyeName is read from the assay, so it is raised together with Dye.
                if (Assay.Dye == value) return;
                Assay.Dye = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DyeName));
            }
        }

        public string DyeName => Assay.DyeName;

        /// <summary>
        /// Transparent when the assay has no render setting.
        /// </summary>
        public Color Color => Assay.RenderSetting?.GetBackColor() ?? Colors.Transparent;

        public int Index
        {
            get { return index; }
            set { Set(ref index, value); }
        }

        public int IndexTube
        {
            get { return indexTube; }
            set { Set(ref indexTube, value); }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { Set(ref isReadOnly, value); }
        }

        public bool IsEndogenousControlByAnalysisSetting
        {
            get { return isEndogenousControlByAnalysisSetting; }
            set { Set(ref isEndogenousControlByAnalysisSetting, value); }
        }
    }

    /// <summary>
    /// The target setup rows of an experiment. Adding a row adds its target to the experiment (and
    /// its assay to the target); removing the last row of a target removes the target.
    /// </summary>
    public class DetectorViewModels : ObservableCollection<DetectorDisplayViewModels>
    {
        public DetectorViewModels(Experiment experiment)
        {
            Experiment = experiment;
            var dyes = experiment.Dye_Collection.ToList();
            foreach (var detector in experiment.Detector_Collection)
            {
                // One DetectorViewModel is shared by all rows of the target.
                var dvm = new DetectorViewModel(detector);
                foreach (var assay in detector.Assays)
                    Items.Add(Watch(new DetectorDisplayViewModels(dyes, dvm, assay)));
            }
        }

        /// <summary>The wells' task groups are named after their target: a renamed target renames them.</summary>
        private DetectorDisplayViewModels Watch(DetectorDisplayViewModels row)
        {
            row.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(DetectorDisplayViewModels.Name)) return;
                // Any well task group holding an assay task of this target is renamed, including
                // groups for other assays of the same target.
                foreach (var group in Experiment.Plate.Wells.SelectMany(w => w.Tasks).Where(g => g.AssayTasks.Any(t => t.Assay?.Detector == row.Detector)))
                    group.DetectorName = row.Detector.Name;
            };
            return row;
        }

        public Experiment Experiment { get; }

        protected override void InsertItem(int index, DetectorDisplayViewModels item)
        {
            // Checking Contains first keeps a row of an existing target, or an existing assay,
            // from being added twice.
            if (!Experiment.Detector_Collection.Contains(item.Detector))
                Experiment.Detector_Collection.Add(item.Detector);
            if (!item.Detector.Assays.Contains(item.Assay))
                item.Detector.Assays.Add(item.Assay);
            base.InsertItem(index, Watch(item));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            // The row is removed before the Any check so that it does not count as a remaining row
            // of its target.
            base.RemoveItem(index);
            // The wells lose the tasks of a removed assay.
            foreach (var well in Experiment.Plate.Wells) WellTaskEditor.RemoveAssayTask(well, item.Assay);
            item.Detector.Assays.Remove(item.Assay);
            // With two assay rows of one target, removing the first keeps the target and removing
            // the second drops it from the experiment.
            if (!this.Any(r => r.Detector == item.Detector))
                Experiment.Detector_Collection.Remove(item.Detector);
        }

        protected override void SetItem(int index, DetectorDisplayViewModels item)
        {
            // A replacement raises a remove and an add instead of a replace. The old assay's well
            // tasks are stripped, and its target may be dropped and then re-added by InsertItem
            // when the new row shares it.
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            // Unlike RemoveItem, clearing leaves the wells' assay tasks as they are.
            foreach (var item in this)
            {
                item.Detector.Assays.Remove(item.Assay);
                Experiment.Detector_Collection.Remove(item.Detector);
            }
            base.ClearItems();
        }

        /// <summary>Marks each target as endogenous control exactly when the RQ analysis setting names it.</summary>
        public void SynchronousEndogenousControlWithRqAnalysisSetting()
        {
            var rq = Experiment.Analysis.Setting?.RqSetting;
            // Without an analysis setting or an RQ setting, no flag changes.
            if (rq == null) return;
            foreach (var row in this)
            {
                // Every row of a target writes the same value to the shared detector.
                bool ec = rq.IsEndogenousControl(row.Detector.Name);
                row.Detector.IsEndogenousControl = ec;
                row.IsEndogenousControlByAnalysisSetting = ec;
            }
        }
    }
}
