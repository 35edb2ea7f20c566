/*
 * Shows high-resolution melt results as a grid of wells with their group, and a plot of their
 * curves. Reload builds one WellRow per HRM result and then draws. Draw plots the selected rows,
 * or all rows when none are selected, as normalised or difference curves depending on the kind
 * box. Each curve is coloured by its group and keyed by well index times 8 plus channel index, and
 * that key is split again to name the well.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>High-resolution melt: normalised melt curves (or their differences to the reference) coloured by the well's group, and the wells with their group.</summary>
    public partial class AnalysisHighMeltCurve_P : PcrSubPage
    {
        /// <summary>
        /// One grid row; Group holds the result's GroupIndex plus one, so it is 1-based.
        /// </summary>
        public class WellRow
        {
            public HRMWcResult Result { get; set; }
            public string Well { get; set; }
            public string Sample { get; set; }
            public string Target { get; set; }
            public int Group { get; set; }
        }

        public AnalysisHighMeltCurve_P()
        {
            InitializeComponent();
            cmbKind.ItemsSource = new[] { I18nHelper.GetMessage("Analysis.HRM.Normalized"), I18nHelper.GetMessage("Analysis.HRM.Difference") };
            colWell.Header = I18nHelper.GetMessage("Analysis.Plot.Well");
            colSample.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Sample");
            colTarget.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            colGroup.Header = I18nHelper.GetMessage("Analysis.HRM.Group");
            plotter.LegendVisible = false;
        }

        public override bool RequireNavigateIn() => Experiment.HasMeltResult();

        public override void Reload()
        {
            gridWells.ItemsSource = Experiment.Analysis.Result.HRMResults.Select(r =>
            {
                // Sample stays null when no plate well has this index.
                var well = Experiment.Plate.Wells.FirstOrDefault(w => w.WellIndex == r.WellIndex);
                return new WellRow
                {
                    Result = r,
                    Well = Experiment.Plate.GetWellName(r.WellIndex),
                    Sample = well?.SampleId,
                    Target = Experiment.GetAssay(r.WellIndex, r.ChannelIndex)?.GetDisplayString(),
                    Group = r.GroupIndex + 1
                };
            }).ToList();
            // Chooses normalised curves on the first load, and keeps the user's choice on later
            // reloads.
            if (cmbKind.SelectedIndex < 0) cmbKind.SelectedIndex = 0;
            Draw();
        }

        private void cmbKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Draws only once the page is loaded; before that, Reload draws itself after choosing
            // the kind.
            if (IsLoaded) Draw();
        }

        private void gridWells_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Draw();
        }

        private void Draw()
        {
            var rows = gridWells.SelectedItems.Cast<WellRow>().ToList();
            if (rows.Count == 0) rows = gridWells.Items.Cast<WellRow>().ToList();
            // Index 1 is the Difference entry of the kind box.
            bool difference = cmbKind.SelectedIndex == 1;
            // For example, well 13 on channel 2 gives key 106, and 106 / 8 gives back well 13 for
            // the name. ToDictionary throws on a repeated key, so each well and channel pair may
            // appear only once.
            var groups = rows.ToDictionary(r => r.Result.WellIndex * 8 + r.Result.ChannelIndex, r => r.Result.GroupIndex);
            AnalysisMeltCurve_P.DrawCurves(plotter,
                rows.Select(r => new KeyValuePair<int, IList<Point>>(r.Result.WellIndex * 8 + r.Result.ChannelIndex,
                    AnalysisMeltCurve_P.Curve(r.Result.StartTemp, r.Result.EndTemp, difference ? r.Result.Differences : r.Result.Normalized))),
                key => BridaRa.Services.ColorTables.GetWellColor(groups[key]).DrawingColor2MediaColor(),
                key => Experiment.Plate.GetWellName(key / 8));
        }
    }
}
