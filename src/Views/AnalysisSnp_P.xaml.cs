/*
 * Shows SNP calls per well next to the allele plot. Reload hands the experiment view model to the
 * plot and rebuilds the call table, one row per well result. Selection is mirrored both ways:
 * points picked in the plot select the matching rows, and rows picked in the table set the plot's
 * selected wells. The selecting flag keeps a row selection made from the plot from being sent back
 * to the plot. The table is rebuilt after a manual call changes and after a re-analysis at another
 * cycle.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>SNP allelic discrimination: the allele plot (thresholds, cycle, manual calls) and the calls per well; picking rows or points marks the same wells in both.</summary>
    public partial class AnalysisSnp_P : PcrSubPage
    {
        /// <summary>
        /// One table row; it keeps its SnpWdResult so that rows can be matched to the result
        /// objects the plot reports as picked.
        /// </summary>
        public class ResultRow
        {
            public SnpWdResult Result { get; set; }
            public string Well { get; set; }
            public string Sample { get; set; }
            public string Target { get; set; }
            public string Genotype { get; set; }
            public bool Manual { get; set; }
        }

        /// <summary>
        /// True only while the rows are being selected from the plot, so that
        /// gridResults_SelectionChanged does not push that selection back.
        /// </summary>
        private bool selecting;

        public AnalysisSnp_P()
        {
            InitializeComponent();
            colWell.Header = I18nHelper.GetMessage("Analysis.Plot.Well");
            colSample.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Sample");
            colTarget.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            colGenotype.Header = I18nHelper.GetMessage("Analysis.Snp.Genotype");
            colManual.Header = I18nHelper.GetMessage("Analysis.Snp.Manual");
            var zoomer = new GridCellZoomer(new GridCellZoomer.ZoomCellPosition(mainGrid, 0, 0));
            snp.OnZoomIn += (s, e) => zoomer.ZoomIn();
            snp.OnZoomOut += (s, e) => zoomer.ZoomOut();
            snp.OnIsManualChanged += (s, e) => ShowResults();
            snp.OnCycleChangedReAnalysised += (s, e) => ShowResults();
            snp.OnPointSelectionChanged += (s, e) =>
            {
                selecting = true;
                gridResults.SelectedItems.Clear();
                // Rows are matched by their result object, not by well name, so only rows built
                // from the same results the plot holds are selected.
                foreach (var row in gridResults.Items.Cast<ResultRow>().Where(r => e.Items.Contains(r.Result))) gridResults.SelectedItems.Add(row);
                selecting = false;
            };
        }

        public override bool RequireNavigateIn() => Experiment.HasResult();

        public override void Reload()
        {
            snp.ExperimentVM = ExperimentViewModel;
            ShowResults();
        }

        private void ShowResults()
        {
            // Sample comes from the first plate well with the same index, or null when there is
            // none. Target is the detector name.
            gridResults.ItemsSource = Experiment.Analysis.Result.SnpResult.WdResults.Select(r => new ResultRow
            {
                Result = r,
                Well = Experiment.Plate.GetWellName(r.WellIndex),
                Sample = Experiment.Plate.Wells.FirstOrDefault(w => w.WellIndex == r.WellIndex)?.SampleId,
                Target = r.DetectorName,
                Genotype = EnumHelper.GetLocalizationString(r.Genotype),
                Manual = r.IsManual
            }).ToList();
        }

        private void gridResults_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (selecting) return;
            var wells = gridResults.SelectedItems.Cast<ResultRow>().Select(r => r.Result.WellIndex).ToList();
            // The plot receives the WellViewModels of the plate, flattened from its rows and
            // filtered to the well indexes of the picked rows. No picked rows gives an empty list.
            snp.SelectedWell = ExperimentViewModel.PlateSettingViewModel.Wells.SelectMany(w => w.RowWells).Where(w => wells.Contains(w.WellIndex)).ToList();
        }
    }
}
