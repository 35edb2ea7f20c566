/*
 * Drives the amplification-curve analysis page. It builds curve data per channel and well, and
 * wires the target, channel and colour pickers and the result plate to the curve control. Events
 * flow from the pickers and the plate into the curve, while dragging the threshold on the curve
 * writes the current holder's threshold and turns its automatic threshold off. Reload binds the
 * pickers to the experiment only on its first call, guarded by bound. On every call it redraws the
 * curves, rebinds the analysis setting and rebuilds the plate.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Amplification curves of the analysed data with the threshold of the selected target, the target/channel/colour
    /// pickers, and the result plate (a click on wells shows only their curves). Threshold edits go into the Ct setting and
    /// mark the analysis setting changed; the page redraws after the next analysis.
    /// </summary>
    public partial class AnalysisCtCurve_P : PcrSubPage
    {
        private readonly ResultPlateBuilder plateBuilder;
        private bool bound;

        public AnalysisCtCurve_P()
        {
            InitializeComponent();
            // A plate selection with no wells sets SelectedWell to null, which removes the filter.
            // A single selected well is also highlighted, while several wells are shown with no
            // highlight.
            plateBuilder = new ResultPlateBuilder(plate, wells =>
            {
                curve.SelectedWell = wells.Count == 0 ? null : wells;
                curve.HighlightGraph(wells.Count == 1 ? wells[0] : null);
            });
            cmbScale.ItemsSource = new[] { I18nHelper.GetMessage("Analysis.Plot.Linear"), I18nHelper.GetMessage("Analysis.Plot.Log") };
            btnClearWells.Content = I18nHelper.GetMessage("Analysis.Plot.AllWells");
            channelSelect.OnDisplayItemChanged += curve.ctrlgtcsc_OnDisplayItemChanged;
            targetSelect.OnTargetSelectChanged += TargetChanged;
            // The picker's other modes show the wells of one sample or of one task.
            targetSelect.OnWellSelectChanged += item => plateBuilder.Clear();
            // Shows every well whose sample ID equals the picked text.
            targetSelect.OnSampleSelectChanged += item => ShowWells(w => w.SampleId == item.Text);
            // Tasks are matched by their translated name, the same text the task list in Reload
            // was built from.
            targetSelect.OnTaskSelectChanged += item => ShowWells(w => w.Well.FindAssayTasks(t => I18nHelper.GetEnumText(t.TaskType) == item.Text).Any());
            targetSelect.OnThresholdChanged += (s, e) => ShowThreshold(e.NewValue);
            // Only asks the setting model to recheck whether the analysis setting now differs; no
            // analysis runs here.
            targetSelect.OnAnalysisSettingChanged += (s, e) => ExperimentViewModel.AnalysisSettingInfoModel.CheckChanged();
            colorSelect.OnGraphColorDisplayChanged += t => curve.GraphColorDisplayType = t;
            curve.OnThresholdChanged += (s, e) =>
            {
                var holder = targetSelect.CurrentThresholdHolder;
                // Negative values are ignored, and nothing is written when there is no current
                // threshold holder.
                if (holder == null || e.NewValue < 0) return;
                holder.AutomaticThreshold = false;
                holder.Threshold = e.NewValue;
            };
        }

        /// <summary>
        /// The page is offered only when the experiment has quantification results.
        /// </summary>
        public override bool RequireNavigateIn() => Experiment.HasQuanResult();

        public override void Reload()
        {
            if (!bound)
            {
                targetSelect.ExperimentViewModel = ExperimentViewModel;
                // Collects the non-empty sample IDs without duplicates, once. Later Reload calls
                // do not rebuild this list or the task list.
                targetSelect.sampleIds = Experiment.Plate.Wells.Where(w => !string.IsNullOrEmpty(w.SampleId)).Select(w => w.SampleId).Distinct().ToList();
                targetSelect.tasks = Experiment.Plate.Wells.SelectMany(w => w.FindAssayTasks(t => t.Assay != null)).Select(t => I18nHelper.GetEnumText(t.TaskType)).Distinct().ToList();
                colorSelect.Experiment = Experiment;
                colorSelect.Detectors = ExperimentViewModel.BaseInfoViewModel.Detectors;
                channelSelect.Experiment = Experiment;
                curve.WellList = ExperimentViewModel.PlateSettingViewModel.Wells;
                cmbScale.SelectedIndex = 0;
                colorSelect.InitComboSelectValue();
                bound = true;
            }
            // Runs on every Reload, so the curve follows the latest analysis setting and result.
            curve.AnalysisSetting = Experiment.Analysis.Setting;
            curve.ShowGraph(BuildCurves(Experiment), Experiment.Analysis.Result);
            targetSelect.BindAnalysisSetting(Experiment.Analysis.Setting);
            plateBuilder.Build(ExperimentViewModel, (w, c) => ResultPlateBuilder.FillCt(Experiment, w, c));
        }

        /// <summary>The analysed amplification data as one point list per channel and well (null where there is none).</summary>
        internal static ObservableCollection<SingleFlrLine>[,] BuildCurves(Experiment exp)
        {
            var data = exp.Analysis.CtData;
            // The channel count is the longest Intensities entry, with null entries counting as 0.
            // For example, entries of length 2 and 4 give 4 channels, and no entries give an empty
            // array.
            int channels = data.Intensities.Count == 0 ? 0 : data.Intensities.Max(c => c?.Length ?? 0);
            int wells = exp.GetWellCount();
            var curves = new ObservableCollection<SingleFlrLine>[channels, wells];
            for (int ch = 0; ch < channels; ch++)
            {
                for (int well = 0; well < wells; well++)
                {
                    var values = data.GetIntensities(ch, well);
                    // Wells with no data stay null in the array.
                    if (values == null) continue;
                    // Each value's position in the list becomes its 0-based cycle index.
                    curves[ch, well] = new ObservableCollection<SingleFlrLine>(values.Select((v, i) =>
                        new SingleFlrLine { Intensity = v, CycleIndex = (byte)i, ChannelIndex = ch, WellIndex = well }));
                }
            }
            return curves;
        }

        private void TargetChanged(TargetSelectItem item)
        {
            // Passed on before the null check, so a null item still reaches the curve.
            curve.SelectedItem = item;
            if (item == null) return;
            channelSelect.TargetSelectItem = item;
            curve.showHiddenContainerContent(item);
            var holder = targetSelect.CurrentThresholdHolder;
            // The all-targets item has no single threshold to show, so its text is cleared.
            if (holder != null && !item.IsAll) ShowThreshold(holder.Threshold);
            else txtThreshold.Text = "";
        }

        private void ShowWells(System.Func<WellViewModel, bool> match)
        {
            // Flattens the plate rows into one list of matching wells. When nothing matches, an
            // empty list is passed rather than the null the plate uses.
            curve.SelectedWell = ExperimentViewModel.PlateSettingViewModel.Wells.SelectMany(r => r.RowWells).Where(match).ToList();
        }

        private void ShowThreshold(double threshold)
        {
            curve.ThresholdValue = threshold;
            // The message template takes the threshold as its argument.
            txtThreshold.Text = I18nHelper.GetMessage("Analysis.Plot.ThresholdA", threshold);
        }

        private void cmbScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            curve.ComboBox_SelectionChanged(sender, e);
        }

        private void btnClearWells_Click(object sender, RoutedEventArgs e)
        {
            plateBuilder.Clear();
        }
    }
}
