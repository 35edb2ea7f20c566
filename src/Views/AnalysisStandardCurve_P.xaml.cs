/*
 * Plots standard curves with their standards and unknowns. Reload wraps each standard-curve
 * result, together with its assay (found by detector name and then by channel), as a table row and
 * draws every row. Selecting rows redraws only those, and an empty selection draws all of them
 * again. Draw plots each curve as its fitted line, ringed standards and red unknowns against log10
 * of their quantity. It skips curves with fewer than two valid standards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.UI.Controls.D3Graph;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Standard curves: per assay the fitted line Ct = slope · log10(quantity) + intercept, its standards (rings) and the
    /// unknowns at their calculated quantity (dots); the table lists slope, intercept and efficiency. Selecting rows
    /// shows only their curves.
    /// </summary>
    public partial class AnalysisStandardCurve_P : PcrSubPage
    {
        public AnalysisStandardCurve_P()
        {
            InitializeComponent();
            colAssay.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            colSlope.Header = I18nHelper.GetMessage("Analysis.Std.Slope");
            colIntercept.Header = I18nHelper.GetMessage("Analysis.Std.Intercept");
            colEfficiency.Header = I18nHelper.GetMessage("Analysis.Std.Efficiency");
            colStandards.Header = I18nHelper.GetMessage("Analysis.Std.Standards");
            plotter.LegendVisible = false;
        }

        public override bool RequireNavigateIn() => Experiment.HasQuanResult();

        public override void Reload()
        {
            // The assay is null when no detector has the result's name or the detector has no
            // assay on that channel; Draw then colours the curve blue.
            gridResults.ItemsSource = Experiment.Analysis.Result.StandardResults
                .Select(r => new StandardCurveResultModel(r, Experiment.Detector_Collection.FirstOrDefault(d => d.Name == r.DetectorName)?.Assays
                    .FirstOrDefault(a => a.ChannelIndex == r.ChannelIndex)))
                .ToList();
            Draw(gridResults.Items.Cast<StandardCurveResultModel>());
        }

        private void gridResults_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var picked = gridResults.SelectedItems.Cast<StandardCurveResultModel>().ToList();
            Draw(picked.Count > 0 ? picked : gridResults.Items.Cast<StandardCurveResultModel>());
        }

        private void Draw(IEnumerable<StandardCurveResultModel> curves)
        {
            // Only line and marker graphs are removed, so the rest of the plotter stays. The list
            // is copied before the collection is changed.
            foreach (var child in plotter.Children.Where(c => c is LineGraph || c is MarkerPointsGraph).ToList())
                plotter.Children.Remove(child);
            var result = Experiment.Analysis.Result;
            foreach (var curve in curves.Where(c => c.Result.NumberOfValidStandard >= 2))
            {
                var color = curve.Assay?.RenderSetting.GetBackColor() ?? Colors.Blue;
                // A fully transparent back colour would hide the curve, so blue is used instead.
                if (color.A == 0) color = Colors.Blue;
                var standards = new List<Point>();
                var unknowns = new List<Point>();
                foreach (var well in Experiment.Plate.Wells.Where(w => !w.Omit))
                {
                    // The first matching assay task is taken (same detector name and channel). The
                    // Ct result is then looked up by well index and channel.
                    var task = well.FindAssayTasks(t => t.Assay != null && t.Assay.Detector?.Name == curve.Result.DetectorName
                        && t.Assay.ChannelIndex == curve.Result.ChannelIndex).FirstOrDefault();
                    var wc = task == null ? null : result.WcResults.FirstOrDefault(r => r.WellIndex == well.WellIndex && r.ChannelIndex == curve.Result.ChannelIndex);
                    // A Ct of NaN also fails this test, because every comparison with NaN is
                    // false. Wells without a task or a Ct above zero add no point.
                    if (wc == null || !(wc.Ct > 0)) continue;
                    // A concentration above zero is required because log10 is undefined otherwise.
                    // Other task types add no point.
                    if (task.TaskType == AssayTaskType.Standard && task.KnownConcentration > 0)
                        standards.Add(new Point(Math.Log10(task.KnownConcentration), wc.Ct));
                    else if (task.TaskType == AssayTaskType.Unknown && wc.Concentration > 0)
                        unknowns.Add(new Point(Math.Log10(wc.Concentration), wc.Ct));
                }
                var xs = standards.Concat(unknowns).Select(p => p.X).ToList();
                // Without any point there is no range for the line, so the curve is skipped.
                if (xs.Count == 0) continue;
                // The line extends half a decade beyond the points. For example, x from 1 to 5
                // with slope -3.3 and intercept 38 runs from (0.5, 36.35) to (5.5, 19.85).
                double x0 = xs.Min() - 0.5, x1 = xs.Max() + 0.5;
                var line = new[] { new Point(x0, curve.Slop * x0 + curve.Intercept), new Point(x1, curve.Slop * x1 + curve.Intercept) };
                plotter.AddLineGraph(new RawDataSource(line), color, 1.5);
                // A transparent pen of width zero draws no connecting line, so only the markers
                // show.
                var none = new Pen(Brushes.Transparent, 0);
                plotter.AddLineGraph(new RawDataSource(standards), none,
                    new StandardCurveCirclePointMarker { Size = 9, Fill = new SolidColorBrush(color), Pen = new Pen(new SolidColorBrush(color), 1) }, null);
                plotter.AddLineGraph(new RawDataSource(unknowns), none,
                    new CirclePointMarker { Size = 5, Fill = Brushes.Red, Pen = new Pen(Brushes.Red, 1) }, null);
            }
            plotter.FitToView();
        }
    }
}
