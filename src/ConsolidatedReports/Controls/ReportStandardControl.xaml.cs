/*
 * Draws the standard-curve report: a fitted line for each qualifying standard result, marker
 * points for standards and for other quantified wells, and a details panel. UpdateView rebuilds
 * everything from the experiment's analysis result. It first removes the plotted graphs and clears
 * the three lists that record what was drawn. Each line spans the Ct range of its assay's
 * quantified wells, projected back onto log10 concentration through the result's slope and
 * intercept. Point entries pair a marker with its well view model, assay and well result; imported
 * standards, whose well index lies past the plate, get new wells named Std.1, Std.2 and so on.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.UI.Controls.D3Graph;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// ReportStandardControl.xaml 的交互逻辑
    /// </summary>
    public partial class ReportStandardControl : UserControl
    {
        private PellaRa.BridaRa.View.Models.Models.ExperimentViewModel _experimentViewModel = null;

        /// <summary>
        /// One entry per standard result that reached the drawing step; it feeds the details panel,
        /// and a non-empty list is what triggers the non-standard points and the fit to view.
        /// </summary>
        private List<StandardCurveResultModel> standardCurveResultList = new List<StandardCurveResultModel>();
        /// <summary>
        /// D3Point
        /// </summary>
        private List<FlrGraphModel> pointGraphViewModelList = new List<FlrGraphModel>();
        /// <summary>
        /// D3Line
        /// </summary>
        private List<FlrGraphModel> lineGraphViewModelList = new List<FlrGraphModel>();
        /// <summary>
        /// Dereferences ExperimentViewModel, so the view model must be set before UpdateView runs.
        /// </summary>
        private PellaRa.BridaRa.Models.Experiment Experiment
        {
            get { return ExperimentViewModel.Experiment; }
        }
        /// <summary>
        /// Created on first use and then shared as the outline by every standard-point marker in
        /// every rebuild.
        /// </summary>
        Pen penFors = null;
        private Pen penForStandard
        {
            get
            {
                if (penFors == null)
                {
                    penFors = new Pen(Brushes.Red, 1);
                }
                return penFors;
            }
        }
        /// <summary>
        /// Created on first use and then shared as the outline by every non-standard marker.
        /// </summary>
        Pen penForus = null;
        private Pen penForUnStandard
        {
            get
            {
                if (penForus == null)
                {
                    penForus = new Pen(Brushes.Gray, 1);
                }
                return penForus;
            }
        }

        /// <summary>
        /// Filled on the first createDetailsForStandard call that has results, so the resource
        /// lookup runs once per control.
        /// </summary>
        private DataTemplate dtStandardCurveResultTemp = null;

        public PellaRa.BridaRa.View.Models.Models.ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set { _experimentViewModel = value; }
        }

        /// <summary>
        /// Null while no view model is set; getWellsFromWellViewModel indexes this grid row by row.
        /// </summary>
        private ObservableCollection<RowWellViewModel> WellList
        {
            get { return ExperimentViewModel == null ? null : ExperimentViewModel.PlateSettingViewModel.Wells; }
        }

        public ReportStandardControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(plotter);
        }

        /// <summary>
        /// View窗体update的时候显示一次
        /// </summary>
        public void UpdateView()
        {
            // Each call discards the previous drawing and rebuilds from the current analysis
            // result.
            createGraphWithFullDataSource();
        }
        /// <summary>
        /// 清除所有画的图，不包括底图
        /// </summary>
        private void clearAllChildGraphs()
        {
            // Steps i back after a removal because the next child shifts into slot i; without
            // that, every child right after a removed one would be skipped.
            for (int i = 0; i < plotter.Children.Count; i++)
            {
                IPlotterElement d = plotter.Children[i];
                // Only drawn lines and markers go; axes and other base children of the plotter
                // stay.
                if (d is LineGraph || d is MarkerPointsGraph)
                {
                    plotter.Children.Remove(d);
                    i--;
                }
            }
        }

        private void clearOldData()
        {
            clearAllChildGraphs();
            lineGraphViewModelList.Clear();
            pointGraphViewModelList.Clear();
            standardCurveResultList.Clear();
            // Reset so that imported standards are numbered from Std.1 again on every rebuild.
            _importedStdAddedIndex = 0;
        }

        /// <summary>
        /// 创建graph
        /// </summary>
        private void createGraphWithFullDataSource()
        {
            // Clearing comes before the guards, so any early return leaves an empty chart rather
            // than stale graphs.
            clearOldData();
            if (Experiment == null || Experiment.Analysis.Result == null) return;
            // Nothing is drawn while the analysis settings report a change.
            if (ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                return;

            if (Experiment.Analysis.Result.StandardResults.Count == 0)
                return;

            var res = Experiment.Analysis.Result;

            //绘制标准曲线以及标准品
            foreach (var stdResult in Experiment.Analysis.Result.StandardResults)
            {
                // A curve needs at least two valid standards; with fewer, the result is left out
                // of both the chart and the details panel.
                if (stdResult.NumberOfValidStandard < 2) continue;
                var det = ExperimentViewModel.Experiment.Detector_Collection.FirstOrDefault(x => x.Name == stdResult.DetectorName);
                if (det == null) continue;
                // The assay must match the result's channel, detector name and assay name; any
                // miss skips this result entirely.
                var assay = det.Assays.FirstOrDefault(a => a.ChannelIndex == stdResult.ChannelIndex && stdResult.DetectorName == a.Detector.Name && stdResult.AssayName == a.Name);
                if (assay == null) continue;
                var c = assay.RenderSetting.GetBackColor();
                var wcs = Experiment.GetCtWcResults(assay).ToList();
                // Zero and negative concentrations are dropped before the Ct range is taken; if
                // none remain, the curve is skipped.
                wcs = wcs.Where(x => x.Concentration > double.Epsilon).ToList();
                if (wcs.Count == 0) continue;

                var minCtY = wcs.Min(x => x.Ct);
                var maxCtY = wcs.Max(x => x.Ct);
                // The line is Ct = Slop * x + Intercept with x = log10 concentration, so x = (Ct -
                // Intercept) / Slop. Example: Intercept 38, Slop -3.3 and Ct 18 give x = (18 - 38)
                // / -3.3 ≈ 6.06.
                var minCtX = (minCtY - stdResult.Intercept) / stdResult.Slop;
                var maxCtX = (maxCtY - stdResult.Intercept) / stdResult.Slop;

                //标准曲线的绘制
                var lineGraph = createLineGraph(new Point(minCtX, minCtY), new Point(maxCtX, maxCtY), c);

                // The first well, in index order, whose targets match this detector, assay name
                // and 1-based channel (ChannelIndex + 1) supplies the assay view model for the
                // line entry.
                TargetSelectViewModel targetInfo = null;
                //查找和当前graph对应的wellViewModel
                for (int i = 0; i < Experiment.Plate.Wells.Count; i++)
                {
                    var wellVm = getWellsFromWellViewModel(WellList, i);
                    targetInfo = wellVm.Targets.FirstOrDefault(t => t.TargetName == stdResult.DetectorName && t.Channel == assay.ChannelIndex + 1 && t.AssayName == assay.Name);
                    if (targetInfo != null)
                        break;
                }
                // Without a matching target the line still appears on the chart but gets no entry
                // in lineGraphViewModelList.
                if (targetInfo != null)
                {
                    var flrGraph = new FlrGraphModel()
                    {
                        LineGraph = lineGraph,
                        Assay = targetInfo.DetectorViewModel.Assay
                    };

                    lineGraphViewModelList.Add(flrGraph);
                }

                //圈出标准品的点
                //  1. 已知浓度的
                wcs = wcs.Where(wcResult =>
                {
                    // Indices at or past the plate's well count are imported standards and are
                    // kept. Plate wells are kept only if they are alternative standards with a
                    // positive known concentration.
                    if (wcResult.WellIndex >= Experiment.GetWellCount())
                        return true;
                    var task = Experiment.Plate.Wells[(int)wcResult.WellIndex].FindAssayTask(assay);
                    if (task == null)
                        return false;
                    return task.TaskType == AssayTaskType.AlternativeStandard && task.KnownConcentration > 0;
                }).ToList();
                // Markers are drawn only for two or more such standards, while the result is added
                // to the details list either way.
                if (wcs.Count >= 2)
                {
                    createStandardPoints(wcs, c);
                }
                standardCurveResultList.Add(new StandardCurveResultModel(stdResult, assay));
            }

            // Non-standard points, the details panel and the fit run once, after all curves, and
            // only if at least one curve reached the list.
            if (standardCurveResultList.Count > 0)
            {
                createUnStandardPoints(res);
                createDetailsForStandard(standardCurveResultList);
                plotter.FitToView();
            }
            plotter.LegendVisible = false;
        }

        /// <summary>
        /// 根据多维数组下标获取对应WellViewModel
        /// </summary>
        /// <param name="wells"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            // Column count comes from the first row, so the mapping relies on every row having
            // that length. Example: with 12 columns, index 26 gives row 2, column 2.
            var colCount = wells[0].RowWells.Count;//计算列数
            var row = idx / colCount;//计算原本的行下标
            var col = idx % colCount;//计算原本的列下标
            return wells[row].RowWells[col];
        }

        /// <summary>
        /// 创建标准线
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        private LineGraph createLineGraph(Point startPoint, Point endPoint, Color c)
        {
            // With a two-point source the line runs straight between the Ct extremes.
            var datasource = new RawDataSource(new List<Point>() { startPoint, endPoint });
            var lineGraph = plotter.AddLineGraph(datasource, c, 1 /* thickness */);
            return lineGraph;
        }
        private void createStandardPoints(IList<CtWcResult> stdRes, Color color)
        {
            // While an imported curve setting is in use, only imported standards are marked and
            // plate standards are dropped.
            if (Experiment.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
                stdRes = stdRes.Where(x => x.WellIndex >= Experiment.GetWellCount()).ToList();
            //根据此分析结果归为当前的 标准品 
            foreach (var item in stdRes)
            {
                Point point;
                if (item.WellIndex >= Experiment.GetWellCount())
                {
                    // Subtracting the plate size gives the index into the imported list; for
                    // example, 96 wells and well index 98 give imported item 2.
                    var stdIdx = item.WellIndex - Experiment.GetWellCount();
                    var res = Experiment.Analysis.Setting.StdCurveSetting.ImportedSetting.GetImportedStdCurve(stdIdx);
                    //Log10Ct
                    point = new Point(Math.Log10(res.Concentration), item.Ct);
                }
                else
                {
                    var well = Experiment.Plate.Wells.FirstOrDefault(x => x.WellIndex == item.WellIndex);
                    // The known concentration comes from the well's first task on the same
                    // channel; First throws if the well has no such task.
                    var task = well.FindAssayTasks(x => x.ChannelIndex == item.ChannelIndex).First();
                    //Log10Ct
                    point = new Point(Math.Log10(task.KnownConcentration), item.Ct);
                }
                var lineAndMarkers = createPoints(point, color, penForStandard, true);
                var pointGraph = new FlrGraphModel
                {
                    Tag = true,//isStandardPoint
                    LineAndMarker = lineAndMarkers.First(),
                };
                // Standard markers are drawn above non-standard ones (998) where they overlap.
                pointGraph.LineAndMarker.MarkerGraph.ZIndex = 999;
                // Well and result details are attached only when the view model grid exists;
                // otherwise the entry holds just the marker and the Tag.
                if (WellList != null && WellList.Count > 0)
                {
                    if (item.WellIndex < Experiment.GetWellCount())
                    {
                        pointGraph.WellInfo = getWellsFromWellViewModel(WellList, item.WellIndex);
                        pointGraph.Assay = Experiment.GetAssay((int)item.WellIndex, (int)item.ChannelIndex);
                    }
                    else
                    {
                        //标准曲线导入的标准品
                        pointGraph.WellInfo = new WellViewModel(new Well(item.WellIndex), ExperimentViewModel, null)
                        {
                            WellName = string.Format("Std.{0}", _importedStdAddedIndex+1)
                        };
                        // The imported entry supplies both the concentration and the detector name
                        // and channel used to resolve the assay.
                        var stdIdx = item.WellIndex - Experiment.GetWellCount();
                        var res = default(ImportedStdCurveItem);
                        var usedAssay = default(ImportedStdCurveUsedAssay);
                        Experiment.Analysis.Setting.StdCurveSetting.ImportedSetting.GetImportedStdCurveAndUsedAssay(stdIdx, ref res, ref usedAssay);
                        pointGraph.SetStandardConcentration(res.Concentration);
                        pointGraph.Assay = Experiment.Detector_Collection.First(x => x.Name == usedAssay.DetectorName).Assays.First(x => x.ChannelIndex == usedAssay.ChannelIndex);
                        // Advances only for imported points, so their names run Std.1, Std.2
                        // across all curves of one rebuild.
                        _importedStdAddedIndex++;
                    }
                    pointGraph.WdAnalysisResult = item;
                }
                pointGraphViewModelList.Add(pointGraph);
            }
        }
        private int _importedStdAddedIndex = 0;

        private void createUnStandardPoints(AnalysisResult res)
        {
            if (res == null || res.WcResults.Count == 0)
                return;
            for (int i = 0; i < res.WcResults.Count; i++)
            {
                CtWcResult item = res.WcResults[i];
                // A zero or negative concentration has no finite log10 position, so the result is
                // skipped.
                if (item.Concentration <= 0)
                    continue;
                var assay = Experiment.GetAssay((int)item.WellIndex, (int)item.ChannelIndex);
                if (assay == null)
                    continue;
                var c = assay.RenderSetting.GetBackColor();
                var lineAndMarkers = createPoints(new Point(Math.Log10(item.Concentration), item.Ct), c, penForUnStandard, false);
                var pointGraph = new FlrGraphModel
                {
                    Tag = false,//isStandardPoint
                    LineAndMarker = lineAndMarkers.First(),
                };
                pointGraph.LineAndMarker.MarkerGraph.ZIndex = 998;
                if (WellList != null && WellList.Count > 0)
                {
                    pointGraph.WellInfo = getWellsFromWellViewModel(WellList, item.WellIndex);
                    // The target match uses only the detector name and the 1-based channel;
                    // without a match, Assay stays unset on the entry.
                    var targetInfo = pointGraph.WellInfo.Targets.FirstOrDefault(t => t.TargetName == assay.Detector.Name && t.Channel == item.ChannelIndex + 1);
                    if (targetInfo != null)
                    {
                        pointGraph.Assay = targetInfo.DetectorViewModel.Assay;
                    }
                    pointGraph.WdAnalysisResult = item;
                }
                pointGraphViewModelList.Add(pointGraph);
            }
        }

        private List<Microsoft.Research.DynamicDataDisplay.LineAndMarker<MarkerPointsGraph>> createPoints(Point point, Color c, Pen pen, bool isStandardPoint)
        {
            return createPoints(new Point[] { point }, c, pen, isStandardPoint);
        }

        /// <summary>
        /// 创建一个点
        /// </summary>
        /// <param name="points"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        private List<Microsoft.Research.DynamicDataDisplay.LineAndMarker<MarkerPointsGraph>> createPoints(Point[] points, Color c, Pen pen, bool isStandardPoint)
        {
            var result = new List<Microsoft.Research.DynamicDataDisplay.LineAndMarker<MarkerPointsGraph>>();
            foreach (var item in points)
            {
                // Each point gets its own data source and graph, so every marker can carry its own
                // style, layer and well entry.
                var datasource = new RawDataSource(new List<Point>() { item });
                ShapePointMarker shape = null;
                if (isStandardPoint)
                    shape = new StandardCurveCirclePointMarker() { Size = 8.0 };
                else
                    shape = new CirclePointMarker() { Size = 6.0 };
                shape.Fill = new SolidColorBrush(c);
                shape.Pen = pen;
                // The connecting line uses a transparent zero-width pen and is then collapsed, so
                // only the marker shows.
                var pointGraph = plotter.AddLineGraph(datasource, new Pen(Brushes.Transparent, 0), shape, null);
                pointGraph.LineGraph.Visibility = Visibility.Collapsed;
                result.Add(pointGraph);
            }
            return result;
        }
         
        /// <summary>
        /// 标准品的详细信息
        /// </summary>
        /// <param name="standardCurveResultList"></param>
        private void createDetailsForStandard(List<StandardCurveResultModel> standardCurveResultList)
        {
            // The panel is cleared first, so an empty list leaves no details behind.
            gridDetail.Children.Clear();
            if (standardCurveResultList.Count == 0) return;
            if (dtStandardCurveResultTemp == null)
            {
                //可以在窗体的资源里面找此静态资源
                dtStandardCurveResultTemp = (DataTemplate)this.FindResource("standardCurveResultTemp");
            }
            var spStdCurveContent = new StackPanel();
            spStdCurveContent.Margin = new Thickness(3);
            spStdCurveContent.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            foreach (var item in standardCurveResultList)
            {
                // Each LoadContent call builds a new WrapPanel from the template, bound to one
                // curve result.
                var wpStdCurveContent = dtStandardCurveResultTemp.LoadContent() as WrapPanel;
                wpStdCurveContent.DataContext = item;
                wpStdCurveContent.Margin = new Thickness(10, 5, 10, 5);
                spStdCurveContent.Children.Add(wpStdCurveContent);
            }
            gridDetail.Children.Add(spStdCurveContent);
        }
    }
}
