using System.Linq;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Extension;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// One target (assay) with a task: either a row of the plate target picker, built from a
    /// target-setup row, or a target set in a well, built from that well's assay task. For a well
    /// target TaskType and Quantity read and write the assay task itself.
    /// </summary>
    public class TargetSelectViewModel : ViewModelBase
    {
        private readonly AssayTask task;
        private bool isChecked;
        private AssayTaskType taskType = AssayTaskType.Unknown;
        private double quantity;

        public TargetSelectViewModel(DetectorDisplayViewModels row)
        {
            DetectorViewModel = new DetectorViewModel(row.Detector, row.Assay);
            TubeName = row.TubeName;
        }

        public TargetSelectViewModel(Well well, AssayTask task)
        {
            Well = well;
            this.task = task;
            DetectorViewModel = new DetectorViewModel(task.Assay.Detector, task.Assay);
            TubeName = task.Assay.TubeName;
        }

        public DetectorViewModel DetectorViewModel { get; }
        public Well Well { get; }
        public string TubeName { get; }
        public string TargetName => DetectorViewModel.Detector?.Name;
        public string AssayName => DetectorViewModel.Assay?.Name;
        public string DyeName => DetectorViewModel.Assay?.DyeName;
        public string DisplayName => DetectorViewModel.Assay?.GetDisplayString();

        /// <summary>1-based channel of the assay.</summary>
        public int Channel => DetectorViewModel.Assay == null ? 0 : DetectorViewModel.Assay.ChannelIndex + 1;

        public Color TargetColor => DetectorViewModel.Assay?.RenderSetting?.GetBackColor() ?? Colors.Transparent;

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        public AssayTaskType TaskType
        {
            get { return task != null ? task.TaskType : taskType; }
            set
            {
                if (TaskType == value) return;
                if (task != null) task.TaskType = value; else taskType = value;
                OnPropertyChanged();
            }
        }

        public double Quantity
        {
            get { return task != null ? task.KnownConcentration : quantity; }
            set
            {
                if (Quantity == value) return;
                if (task != null) task.KnownConcentration = value; else quantity = value;
                OnPropertyChanged();
            }
        }
    }
}
