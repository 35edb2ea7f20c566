using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>A target row of the plate target picker, grouping the rows of its assays.</summary>
    public class DetectorSelectViewModel : ViewModelBase
    {
        private bool? isChecked = false;
        private AssayTaskType taskType = AssayTaskType.Unknown;
        private double quantity;

        public DetectorSelectViewModel(Experiment experiment, List<AssaySelectViewModel> assays)
        {
            Experiment = experiment;
            foreach (var a in assays) AddAssay(a);
        }

        public Experiment Experiment { get; }
        public ObservableCollection<AssaySelectViewModel> AssayList { get; } = new ObservableCollection<AssaySelectViewModel>();
        public Detector Detector => AssayList.FirstOrDefault()?.Assay.Detector;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (Set(ref isChecked, value)) OnPropertyChanged(nameof(IsTaskEdit));
            }
        }

        /// <summary>The task can be chosen once the target is (at least partly) ticked.</summary>
        public bool IsTaskEdit => IsChecked != false;

        public AssayTaskType TaskType
        {
            get { return taskType; }
            set { Set(ref taskType, value); }
        }

        public double Quantity
        {
            get { return quantity; }
            set { Set(ref quantity, value); }
        }

        public void AddAssay(AssaySelectViewModel assay)
        {
            assay.DetectorSelectViewModel = this;
            AssayList.Add(assay);
        }
    }

    /// <summary>An assay row under a target of the plate target picker.</summary>
    public class AssaySelectViewModel : ViewModelBase
    {
        private bool isChecked;

        public AssaySelectViewModel(DetectorDisplayViewModels assay)
        {
            Assay = assay;
        }

        /// <summary>The target-setup row of the assay.</summary>
        public DetectorDisplayViewModels Assay { get; }
        public DetectorSelectViewModel DetectorSelectViewModel { get; internal set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }
    }

    /// <summary>A zone of the gradient block shown by the running gradient temperature view.</summary>
    public class RunningGradTempViewModel : ViewModelBase
    {
        public int Index { get; set; }
        public double Temp { get; set; }
        public Color Color { get; set; }
        public double CircleSize { get; set; }
    }
}
