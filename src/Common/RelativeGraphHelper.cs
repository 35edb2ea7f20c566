/*
 * Builds and maintains an RQ bar chart on a D3 plotter. Initialize turns each SD result that has
 * an RQ value and a known detector into a bar context, with values transformed for the graph type,
 * and numbers the bars in order. BuildGroupedResults hides every bar, then shows only the selected
 * ones, grouped by sample or by detector, and renumbers them. FitToView works out an extent from
 * the visible bars and moves an invisible two-point line so the plotter's fit covers it. Changing
 * PlotType, GraphType or SelectedResults after Initialize reruns the needed steps, and the axis
 * providers read the same bar list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using ToolTip = System.Windows.Controls.ToolTip;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// 相对定量图表绘制辅助类
    /// </summary>
    public class RelativeGraphHelper
    {
        /// <summary>
        /// The _bars
        /// </summary>
        private readonly List<RqBarChartContext> _bars = new List<RqBarChartContext>();

        /// <summary>
        /// 拟合线点坐标
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<Point> _fitLinePoints = new System.Collections.ObjectModel.ObservableCollection<Point>();

        /// <summary>
        /// The _plot type
        /// </summary>
        private RqPlotType _plotType = RqPlotType.ByDetectors;
        /// <summary>
        /// The _graph type
        /// </summary>
        private RqGraphType _graphType = RqGraphType.Relative;
        /// <summary>
        /// The _selected results
        /// </summary>
        private IEnumerable<RqAnalysisResultTableViewModel> _selectedResults;

        /// <summary>
        /// The _grp results
        /// </summary>
        private readonly Dictionary<int, RqGroupedResultInfo> _grpResults = new Dictionary<int, RqGroupedResultInfo>();
        /// <summary>
        /// 获取RQ分析图图形化柱数据集
        /// </summary>
        /// <value>The bar models.</value>
        public IEnumerable<RqBarChartContext> BarModels
        {
            get { return _bars; }
        }

        /// <summary>
        /// Gets or sets the type of the plot.
        /// </summary>
        /// <value>The type of the plot.</value>
        public RqPlotType PlotType
        {
            get
            {
                return _plotType;
            }
            set
            {
                // The refresh runs only when the value really changes and a result is loaded.
                // Before Initialize, only the field is stored.
                if (_plotType != value)
                {
                    _plotType = value;

                    if (RqResult != null)
                    {
                        // 刷新Bar颜色
                        foreach (var bar in _bars)
                        {
                            // Bar colour depends on the plot type, so every brush is rebuilt
                            // before the bars are regrouped.
                            bar.MarkerFill = CreateBarChartBackgroundBrush(bar.RqResult);
                        }
                        // 刷新分组信息
                        BuildGroupedResults();
                        // 刷新ErrorBar及FitLine位置
                        FitToView();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the graph.
        /// </summary>
        /// <value>The type of the graph.</value>
        public RqGraphType GraphType
        {
            get
            {
                return _graphType;
            }
            set
            {
                if (_graphType != value)
                {
                    // The field must be set before the loop, because TransformRq reads _graphType.
                    _graphType = value;
                    
                    if (RqResult != null)
                    {
                        foreach (var bar in _bars)
                        {
                            // The value is derived again from the untransformed SD value, not from
                            // the current RQ value, so switching back and forth never stacks
                            // transforms. For example, an average of 100 becomes 2 in Log10 and
                            // 100 again in Relative.
                            bar.RqResult.Avg = TransformRq(bar.SdResult.Avg);
                            bar.RqResult.Min = TransformRq(bar.SdResult.Min);
                            bar.RqResult.Max = TransformRq(bar.SdResult.Max);
                        }
                        // Assigns each visible bar's DisplayIndex to itself, which runs the bar's
                        // DisplayIndex setter without changing the order.
                        RefreshRelativeBars();
                        FitToView();
                    }
                }
            }
        }

        /// <summary>
        /// 设置选择分析结果列表集
        /// </summary>
        /// <value>The selected results.</value>
        public IEnumerable<RqAnalysisResultTableViewModel> SelectedResults
        {
            get { return _selectedResults; }
            set
            {
                // A null or empty selection shows every bar (see IsInSelectedResults).
                _selectedResults = value;
                if (RqResult != null)
                {
                    BuildGroupedResults();
                    FitToView();
                }
            }
        }

        public readonly PcrGraphBase Plotter;

        /// <summary>
        /// Gets the rq result.
        /// </summary>
        /// <value>The rq result.</value>
        public RqResultViewModel RqResult { get; private set; }

        #region ViewModel

        // ~ 构造函数
        /// <summary>
        /// Initializes a new instance of the <see cref="RelativeGraphHelper"/> class.
        /// </summary>
        /// <param name="plotter">The plotter.</param>
        public RelativeGraphHelper(PcrGraphBase plotter)
        {
            Plotter = plotter;

            Plotter.AxisGrid.DrawHorizontalTicks = true;
            Plotter.AxisGrid.DrawVerticalTicks = false;

            // Needs the plotter to already hold a double axis (Y) and an int axis (X); otherwise
            // First throws InvalidOperationException.
            var axisY = plotter.Children.OfType<AxisBase<double>>().First();
            // The formatter reads GraphType on each call, so the labels follow later graph-type
            // changes without being registered again. For example, 1.234 shows as "1.23" in both
            // modes.
            axisY.LabelProvider.CustomFormatter = (x) =>
            {
                if (GraphType == RqGraphType.Relative)
                    return Math.Round(x.Tick, 2).ToString("#0.00");
                else
                    return string.Format("{0:0.00}", x.Tick);
            };

            var axisX = Plotter.Children.OfType<AxisBase<int>>().First();
            // Both providers get the live bar list, so bars added later by Initialize are seen
            // without rebuilding them.
            axisX.AxisControl.LabelProvider = new Controls.D3Graph.RelativeXAxisLabelProvider(this.BarModels);
            axisX.AxisControl.TicksProvider = new Controls.D3Graph.RelativeXAxisTicksProvider(this.BarModels);
        }

        #endregion

        #region 保护的方法

        /// <summary>
        /// Initializes the specified rq result.
        /// </summary>
        /// <param name="rqResult">The rq result.</param>
        /// <param name="plotType">Type of the plot.</param>
        /// <param name="graphType">Type of the graph.</param>
        /// <returns>System.Int32.</returns>
        public int Initialize(RqResultViewModel rqResult, RqPlotType plotType, RqGraphType graphType)
        {
            // 数据赋值
            RqResult = rqResult;

            // The fields are set directly, so the property setters' refresh logic does not run
            // before any bars exist.
            _plotType = plotType;
            _graphType = graphType;

            // 清理准备
            ClearLineAndMakers();

            // 绘图
            if (rqResult != null)
            {
                // Only results with an RQ value are drawn. They are sorted by sample id and then
                // by detector name, so a sample's bars are adjacent in detector order.
                var results = rqResult.Result.SdResults
                    .Where(x => x.HasRqResult()).ToList();
                results = results.OrderBy(x => x.SampleId).ThenBy(x => x.DetectorName).ToList();

                // For this theme, when samples carry a SamplingTime property, the reference sample
                // comes first and the rest follow in sampling-time order. Every sample must carry
                // the key; otherwise the default order is kept.
                if (ThemeHelper.IsCalvetix() && rqResult.Samples.Count() > 0 && rqResult.Samples.All(x => x.Properties.ContainsKey("SamplingTime")))
                {
                    // The new order is the reference sample first, then the other samples by
                    // SamplingTime. For example, with reference A (time 3), B (time 1) and C (time
                    // 2), the order is A, B, C. Results of each sample keep their detector order,
                    // and results whose sample is not in Samples are dropped.
                    var newresults = new List<RqSdResult>();
                    var newsamples = new List<Sample>();
                    var samples = rqResult.Samples.OrderBy(x => { return x.Properties["SamplingTime"]; }).ToList();
                    var refresult = rqResult.Samples.Where(x => x.SampleId.Equals(rqResult.Setting.ReferenceSampleId)).FirstOrDefault();
                    if (refresult != null)
                    {
                        newsamples.Add(refresult);
                        samples.Remove(refresult);
                    }
                    foreach (var s in samples)
                    {
                        newsamples.Add(s);
                    }
                    foreach (var t in newsamples)
                    {
                        foreach (var resu in results)
                        {
                            if (resu.SampleId.Equals(t.SampleId))
                            {
                                newresults.Add(resu);
                            }
                        }
                    }
                    results = newresults;
                }
                
                // 准备数据集
                var displayIndex = 0;
                foreach (var result in results)
                {
                    // A bar whose detector name has no match is skipped and takes no display
                    // index, so the indices stay contiguous.
                    var detector = rqResult.Detectors.FirstOrDefault(d => d.Name == result.DetectorName);
                    if (detector == null)
                        continue;

                    var rq = new RelativeQuanResult
                    {
                        Detector = detector,
                        Avg = TransformRq(result.Avg),
                        Max = TransformRq(result.Max),
                        Min = TransformRq(result.Min)
                    };
                    // An empty sample id gets a placeholder sample. Otherwise the sample must
                    // exist, or First throws.
                    if (string.IsNullOrEmpty(result.SampleId))
                        rq.Sample = new Sample(null);
                    else
                        rq.Sample = rqResult.Samples.First(sp => sp.SampleId == result.SampleId);

                    _bars.Add(new RqBarChartContext(this, result, rq, displayIndex));
                    displayIndex++;
                }

                // 整理分组信息
                BuildGroupedResults();

                // FitToView
                FitToView();

                // The count of bars created. It is 0 when rqResult is null.
                return displayIndex;
            }

            return 0;
        }

        /// <summary>
        /// 初始化绘图组件和各属性
        /// </summary>
        public void Reset()
        {
            // RqResult is cleared first, so the property assignments below only store values:
            // their refresh branches need a loaded result.
            RqResult = null;

            ClearLineAndMakers();

            this.SelectedResults = null;
            this.PlotType = RqPlotType.ByDetectors;
            this.GraphType = RqGraphType.Relative;

            // With the points emptied, the next DrawFitLine adds a new line graph instead of
            // reusing the old points.
            _fitLinePoints.Clear();
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            _bars.Clear();
            // Unlike ClearLineAndMakers, this removes every plotter child, not only marker and
            // line graphs.
            Plotter.Children.Clear();
            _fitLinePoints.Clear();
        }

        /// <summary>
        /// Clears the line and markers.
        /// </summary>
        private void ClearLineAndMakers()
        {
            for (var i = 0; i < Plotter.Children.Count; i++)
            {
                var item = Plotter.Children[i];
                // Only marker-point graphs and line graphs are removed; other children such as the
                // axes stay.
                if (item is ElementMarkerPointsGraph || item is Microsoft.Research.DynamicDataDisplay.LineGraph)
                {
                    if (item is ElementMarkerPointsGraph && (item as ElementMarkerPointsGraph).Marker is IDisposable)
                    {
                        ((item as ElementMarkerPointsGraph).Marker as IDisposable).Dispose();
                    }

                    Plotter.Children.Remove(item);
                    // Steps back after a removal, so the element shifted into this slot is not
                    // skipped.
                    i--;
                }
            }
            _bars.Clear();
        }

        /// <summary>
        /// Creates the bar chart background brush.
        /// </summary>
        /// <param name="rqResult">The rq result.</param>
        /// <returns>Brush.</returns>
        public Brush CreateBarChartBackgroundBrush(RelativeQuanResult rqResult)
        {
            Color color;
            // In ByDetectors mode the colour comes from the detector's first assay, so each
            // detector needs at least one assay. Otherwise it comes from the sample.
            if (PlotType == RqPlotType.ByDetectors)
                color = rqResult.Detector.Assays[0].RenderSetting.GetBackColor();
            else
                color = rqResult.Sample.RenderSetting.GetBackColor();

            // A horizontal gradient of the colour, white at the centre, and the colour again,
            // across the bar width.
            var stopCollection = new GradientStopCollection();
            stopCollection.Add(new GradientStop(color, 0.0));
            stopCollection.Add(new GradientStop(Colors.White, 0.5));
            stopCollection.Add(new GradientStop(color, 1.0));
            var brush = new LinearGradientBrush(stopCollection);
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(1, 0);
            return brush;
        }

        /// <summary>
        /// Shows the graph legend.
        /// </summary>
        /// <param name="ctrlLegend">The control legend.</param>
        public void ShowGraphLegend(System.Windows.Controls.Panel ctrlLegend)
        {
            ctrlLegend.Children.Clear();

            System.Func<RqBarChartContext, string> getLegendName = x =>
            {
                if (PlotType == RqPlotType.ByDetectors)
                    return x.RqResult.Detector.Name;
                return x.RqResult.Sample.SampleId;
            };
            // Sorting by legend name puts duplicate names next to each other, so the lastLegend
            // check below keeps one entry per name. That entry uses the fill of the first bar with
            // the name.
            var bars = BarModels.Where(x => x.IsVisible).OrderBy(x => getLegendName(x)).ToArray();
            string lastLegend = null;
            foreach (var bar in bars)
            {
                if (getLegendName(bar) == lastLegend)
                    continue;
                lastLegend = getLegendName(bar);

                var panelBar = new System.Windows.Controls.StackPanel()
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 0),
                };
                var rect = new System.Windows.Shapes.Rectangle() { Width = 15, Height = 10, Fill = bar.MarkerFill };
                panelBar.Children.Add(rect);
                var txt = new System.Windows.Controls.TextBlock()
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    MinWidth = 30,
                    
                };
                txt.Text = lastLegend;
                txt.FontSize = 15;
                txt.Foreground = new SolidColorBrush(Colors.Gray);
                panelBar.Children.Add(txt);

                ctrlLegend.Children.Add(panelBar);
            }
        }

        /// <summary>
        /// Fits to view.
        /// </summary>
        private void FitToView()
        {
            var bars = _bars.Where(bc => bc.IsVisible).ToList();
            if (bars.Count > 0)
            {
                // Bars sit at DisplayIndex*2+0.5, and one more unit covers the last bar. For
                // example, indices 0 to 2 give an x range of 0.5 to 5.5.
                var xMin = bars.Min(b => (b.DisplayIndex * 2) + 0.5);
                var xMax = bars.Max(b => (b.DisplayIndex * 2) + 0.5) + 1;
                // With a single bar the span is 1. It is widened by 0.5 on each side, so index 0
                // gives 0 to 2.
                if (xMax - xMin == 1)
                {
                    xMin -= 0.5;
                    xMax += 0.5;
                }

                var yMin = bars.Min(b => b.RqResult.Min);
                var yMax = bars.Max(b => b.RqResult.Max);
                // Zero is pulled into the range: if all values are negative, yMax becomes 0;
                // otherwise, if all are positive, yMin becomes 0.
                if (yMax < 0) yMax = 0;
                else if (yMin > 0) yMin = 0;

                if (GraphType == RqGraphType.Log10)
                {
                    // A minimum height of 0.1 applies in Log10. If every value is 0, yMax is not
                    // above 0, so yMin becomes -0.1.
                    if (yMax - yMin < 0.1)
                    {
                        if (yMax > 0)
                            yMax = yMin + 0.1;
                        else
                            yMin = yMax - 0.1;
                    }
                }
                else
                {
                    // A minimum height of 1 applies in Relative, but only when yMax is above 0.
                    // For example, values from 0.2 to 0.6 give a range of 0 to 1.
                    if (yMax - yMin < 1)
                    {
                        if (yMax > 0)
                            yMax = yMin + 1;
                    }
                }
                if (xMin < 0) xMin = 0;

                // The transparent line spans the computed corners, so the plotter's fit-to-view
                // below includes at least this extent.
                DrawFitLine(new Point(xMin, yMin), new Point(xMax, yMax));
            }
            
            // This runs even when no bar is visible. In that case the fit line keeps its last
            // position.
            Plotter.FitToView();
            try
            {
                // Any exception from the layout pass is swallowed, so the legend is still hidden
                // below.
                Plotter.UpdateLayout();
            }
            catch { };
            // The built-in plotter legend is hidden; ShowGraphLegend fills a separate panel
            // instead.
            Plotter.Legend.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Draws the fit line.
        /// </summary>
        /// <param name="pf">The pf.</param>
        /// <param name="pt">The pt.</param>
        private void DrawFitLine(Point pf, Point pt)
        {
            // The first call creates a transparent line graph bound to the observable collection.
            // Later calls only replace the two points.
            if (_fitLinePoints.Count == 0)
            {
                _fitLinePoints.Add(pf);
                _fitLinePoints.Add(pt);

                var source = new EnumerableDataSource<Point>(_fitLinePoints);
                source.SetXMapping(p => p.X);
                source.SetYMapping(p => p.Y);
                Plotter.AddLineGraph(source, Colors.Transparent);
            }
            else
            { 
                _fitLinePoints.Clear();
                _fitLinePoints.Add(pf);
                _fitLinePoints.Add(pt);
            }
        }

        /// <summary>
        /// 整理分组信息
        /// </summary>
        private void BuildGroupedResults()
        {
            // Every bar is hidden first, so bars outside the current selection stay hidden.
            foreach (var bar in _bars)
            {
                bar.IsVisible = false;
            }

            //整理分组信息
            IEnumerable<IGrouping<string, RqBarChartContext>> colors = null;
            // In ByDetectors mode bars are grouped by sample and ordered by detector inside each
            // group. In the other mode it is the reverse. Groups keep the order in which they
            // first appear in _bars.
            if (PlotType == RqPlotType.ByDetectors)
                colors = _bars.Where(x => IsInSelectedResults(x)).GroupBy(x => x.RqResult.Sample.SampleId).ToList();
            else
                colors = _bars.Where(x => IsInSelectedResults(x)).GroupBy(x => x.RqResult.Detector.Name).ToList();

            var displayIndex = 0;
            foreach (var color in colors)
            {
                IEnumerable<RqBarChartContext> ss = null;
                if (PlotType == RqPlotType.ByDetectors)
                    ss = color.OrderBy(x => x.RqResult.Detector.Name).ToArray();
                else
                    ss = color.OrderBy(x => x.RqResult.Sample.SampleId).ToArray();

                foreach (var bar in ss)
                {
                    bar.IsVisible = true;
                    // The numbering runs on across groups. For example, sample S1 with detectors
                    // D1 and D2, then S2 with D1, gives 0, 1, 2. Hidden bars keep their old index.
                    bar.DisplayIndex = displayIndex++;
                }
            }
        }

        /// <summary>
        /// Determines whether [is in selected results] [the specified item].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Boolean.</returns>
        private bool IsInSelectedResults(RqBarChartContext item)
        {
            if (_selectedResults == null || _selectedResults.Count() == 0)
                return true;

            // A bar matches only when both its sample id and its detector name equal a selected
            // row's.
            return _selectedResults.Any(r => item.RqResult.Sample.SampleId == r.SampleId && item.RqResult.Detector.Name == r.DetectorName);
        }

        /// <summary>
        /// Refreshes the relative bars.
        /// </summary>
        private void RefreshRelativeBars()
        {
            foreach (var item in _bars)
            {
                if (!item.IsVisible)
                    continue;

                item.DisplayIndex = item.DisplayIndex;
            }
        }

        /// <summary>
        /// Transforms the rq.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.Double.</returns>
        private double TransformRq(double value)
        {
            // In Log10 mode, values of 0 or below map to 0. For example, 100 gives 2, 0.01 gives
            // -2, and 0 gives 0.
            if (_graphType == RqGraphType.Log10)
                return value > 0 ? Math.Log10(value) : 0;
            
            return value;
        }

        /// <summary>
        /// RQ分析结果内部使用存储类
        /// </summary>
        private class RqGroupedResultInfo
        {
            /// <summary>
            /// Gets or sets the index of the display.
            /// </summary>
            /// <value>The index of the display.</value>
            public int DisplayIndex { get; set; }

            /// <summary>
            /// Gets or sets the name of the group.
            /// </summary>
            /// <value>The name of the group.</value>
            public string GroupName { get; set; }

            /// <summary>
            /// Gets or sets the bar model.
            /// </summary>
            /// <value>The bar model.</value>
            public RqBarChartContext BarModel { get; set; }
        }

        #endregion
    }
}
