/*
 * Shows melt curves for the analysed wells of the current experiment. Reload fills the target and
 * kind pickers from the plate's used assays, rebuilds the result plate with each well's melt
 * peaks, and then draws. Draw filters the melt assay results by the picked assay and by the wells
 * picked on the plate, and turns each well's derivative or intensity array into points over its
 * temperature range. DrawCurves then swaps them into the plotter. A change in either picker, a
 * click on a well tile and clearing the picks each lead back to Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Melt curves: per well and assay the derivative (or the fluorescence) over temperature, and the result plate with the Tm peaks.</summary>
    public partial class AnalysisMeltCurve_P : PcrSubPage
    {
        private readonly ResultPlateBuilder plateBuilder;

        public AnalysisMeltCurve_P()
        {
            InitializeComponent();
            // The callback ignores the well list it is given and redraws, because Draw reads
            // plateBuilder.Selected itself.
            plateBuilder = new ResultPlateBuilder(plate, wells => Draw());
            cmbKind.ItemsSource = new[] { I18nHelper.GetMessage("Analysis.Melt.Derivative"), I18nHelper.GetMessage("Analysis.Melt.Fluorescence") };
            btnClearWells.Content = I18nHelper.GetMessage("Analysis.Plot.AllWells");
            plotter.LegendVisible = false;
        }

        public override bool RequireNavigateIn() => Experiment.HasMeltResult();

        public override void Reload()
        {
            var assays = Experiment.Plate.GetUsedAssays().ToList();
            cmbTarget.ItemsSource = new[] { new KeyValuePair<string, Assay>(I18nHelper.GetMessage("Analysis.Plot.AllTargets"), null) }
                .Concat(assays.Select(a => new KeyValuePair<string, Assay>(a.GetDisplayString(), a))).ToList();
            // A new ItemsSource can leave nothing selected, so the first entry ("all targets",
            // whose value is null) is picked.
            if (cmbTarget.SelectedIndex < 0) cmbTarget.SelectedIndex = 0;
            if (cmbKind.SelectedIndex < 0) cmbKind.SelectedIndex = 0;
            plateBuilder.Build(ExperimentViewModel, (w, c) => ResultPlateBuilder.FillMelt(Experiment, w, c));
            Draw();
        }

        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires while the pickers are filled, before the page is loaded;
            // drawing is skipped then, and Reload draws once at its end.
            if (IsLoaded) Draw();
        }

        private void Draw()
        {
            var assay = cmbTarget.SelectedItem is KeyValuePair<string, Assay> pair ? pair.Value : null;
            // Index 0 (derivative) and -1 (nothing picked) both give the derivative; only index 1
            // shows the fluorescence.
            bool derivative = cmbKind.SelectedIndex != 1;
            var wells = plateBuilder.Selected.Select(w => w.WellIndex).ToList();
            // A null assay keeps every assay result, and an empty well list keeps every well.
            // Otherwise a result must match both the assay's detector name and its channel.
            var curves = Experiment.Analysis.Result.MeltResult.AssayResults
                .Where(a => assay == null || (a.DetectorName == assay.Detector?.Name && a.ChannelIndex == assay.ChannelIndex))
                .SelectMany(a => a.WcResults)
                .Where(r => wells.Count == 0 || wells.Contains(r.WellIndex))
                .Select(r => new KeyValuePair<int, IList<Point>>(r.WellIndex, Curve(r.StartTemp, r.EndTemp, derivative ? r.Derivatives : r.Intensities)));
            DrawCurves(plotter, curves, w => ColorTables.GetWellColor(w).DrawingColor2MediaColor(), Experiment.Plate.GetWellName);
        }

        /// <summary>Points of values spread evenly from the start to the end temperature.</summary>
        internal static IList<Point> Curve(double startTemp, double endTemp, double[] values)
        {
            if (values == null || values.Length == 0) return new Point[0];
            // The values are spread evenly from start to end. For example, start 60, end 95 and 36
            // values give a step of 1.0, so x runs 60, 61, …, 95. A single value gives a step of 0
            // and one point at the start temperature.
            double step = values.Length > 1 ? (endTemp - startTemp) / (values.Length - 1) : 0;
            return values.Select((v, i) => new Point(startTemp + i * step, v)).ToList();
        }

        /// <summary>Replaces the plotter's curves with the given ones (by key: colour and tooltip).</summary>
        internal static void DrawCurves(PcrGraphBase plotter, IEnumerable<KeyValuePair<int, IList<Point>>> curves, Func<int, Color> colorOf, Func<int, string> nameOf)
        {
            // The list is copied before removing so that Children is not changed while it is
            // enumerated. Only LineGraph children go; the other plotter children stay.
            foreach (var child in plotter.Children.OfType<LineGraph>().ToList()) plotter.Children.Remove(child);
            // Curves with no points are skipped, so a well without values adds no graph.
            foreach (var curve in curves.Where(c => c.Value.Count > 0))
            {
                var graph = plotter.AddLineGraph(new RawDataSource(curve.Value), colorOf(curve.Key), 1);
                graph.ToolTip = nameOf(curve.Key);
            }
            plotter.FitToView();
        }

        private void btnClearWells_Click(object sender, RoutedEventArgs e)
        {
            // Clear reports the empty selection through the callback, which redraws with all
            // wells.
            plateBuilder.Clear();
        }
    }
}
