/*
 * Turns a list of raw fluorescence readings into one plotted line for each pair of channel row and
 * well column. Each reading's Intensities array is indexed [channel][well]. addPoint turns each
 * positive value into a SingleFlrLine, whose x is the reading's 1-based position in the list, and
 * adds it to the matching cell of singleFlrLineArray. Replacing RawFlrDataList rebuilds
 * everything: ResetData runs, points are filled in without graphs, and bw_DoWork then adds one
 * LineGraph and FlrGraphModel for each filled cell whose well qualifies. UpdateGraph redraws in
 * steps from a given reading onwards. A transparent two-point AdjustChart holds a lower limit on
 * the y range, and ExperimentViewModel must be set before any data arrives, because well lookups
 * and the menu helper depend on it.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.Commons.Util;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Microsoft.Research.DynamicDataDisplay.Common;
using PellaRa.BridaRa.View.Models.Enums;
using Microsoft.Research.DynamicDataDisplay;
using PellaRa.BridaRa.View.Models.Events.Delegates;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// RunningFlrControl.xaml 的交互逻辑
    /// </summary>
    public partial class RunningFlrControl : UserControl, IDisposable
    {
        private Dictionary<ObservableCollection<SingleFlrLine>, FlrGraphModel> graphCache = new Dictionary<ObservableCollection<SingleFlrLine>, FlrGraphModel>();
        private ObservableCollection<RawFlrData> rawFlrDataList = new ObservableCollection<RawFlrData>();
        public IList<WellViewModel> SelectedWell = null;
        /// <summary>
        /// The graph hovered last, kept so that its thickness goes back to 1 when the mouse enters
        /// another graph.
        /// </summary>
        private LineGraph lastEnterLg = null;
        /// <summary>
        /// Holds one model per plotted line; visibility filters, highlighting, colour changes and
        /// tooltips all work through this list.
        /// </summary>
        private List<FlrGraphModel> flrGraphViewModelList = new List<FlrGraphModel>();
        /// <summary>
        /// Indexed [channel row, well column] and sized from the first reading added. A cell stays
        /// null until that channel and well get a positive intensity. Each non-null collection is
        /// the data source of its line graph.
        /// </summary>
        private ObservableCollection<SingleFlrLine>[,] singleFlrLineArray = null;
        private GraphColorDisplayType graphColorDisplayType = GraphColorDisplayType.WellColor;
        /// <summary>
        /// Holds two points at x = 1, with y at newMax - 1000 and newMax. They are drawn in a
        /// transparent line, so a fit to view always takes in that height.
        /// </summary>
        private ObservableCollection<SingleFlrLine> AdjustPoints = new ObservableCollection<SingleFlrLine>();
        private LineGraph AdjustChart = null;
        private Dictionary<int, bool> cahcedDic = new Dictionary<int, bool>();
        private DataTemplate toolTipDataTemplate = null;
        private Func<FlrGraphModel, bool> defalutGrahpFilter;

        private MenuPlotMinIntensityHelper menuHelper;
        #region public

        #region methods

        public RunningFlrControl()
        {
            InitializeComponent();

            // The visible range before any data: x from 0 to 41 and y from 0 to 1025.
            Rect rect = new Rect(0, 0, 41, 1025);
            plotter.Viewport.Visible = rect;

            plotter.FocusVisualStyle = null;


            //关闭曲线元素动态变化
            plotter.Legend.ManageEventsOnPlotterChildrenChanged = false;

            plotter.OnZoomIn += (s, e) => { if (OnZoomIn != null) { OnZoomIn(this, e); } };
            plotter.OnZoomOut += (s, e) => { if (OnZoomOut != null) { OnZoomOut(this, e); } };
            // Before a manual fit, the adjust points drop to the current data maximum so the fit
            // follows the data. After the fit, the view is fitted again and the points are raised
            // back to at least the menu's minimum intensity.
            plotter.OnBeforeManualFitToView = (PcrGraphBase p) => { setAdjustPoint(true); };
            plotter.OnAfterManualFitToView = (PcrGraphBase p) => { plotter.FitToView(); setAdjustPoint(false); };
            plotter.ShowRawData += (s, e) => { if (ShowRawData != null) { ShowRawData(this, e); } };

            this.Loaded += RunningFlrControl_Loaded;
        }

        /// <summary>
        /// 从指定位置开始重新生成曲线点
        /// </summary>
        public void UpdateGraph(int changedIndex)
        {
            // Trims the tail of every line, dropping points whose x is greater than changedIndex,
            // then adds readings again from list index changedIndex onwards. For example,
            // changedIndex 5 keeps x 1 to 5 (readings 0 to 4), then adds reading 5 as x 6, and so
            // on.
            if (singleFlrLineArray != null)
            {
                foreach (ObservableCollection<SingleFlrLine> lines in singleFlrLineArray)
                {
                    if (lines == null) continue;
                    while (lines.Count > 0 && lines[lines.Count - 1].FlrHorIndex > changedIndex) lines.RemoveAt(lines.Count - 1);
                }
            }
            for (int idx = changedIndex; idx < RawFlrDataList.Count; idx++)
            {
                // Passes createGraphIfNew as true, so a cell that gets its first positive value
                // here gets its graph at once.
                addPoint(RawFlrDataList[idx], idx + 1, true);
                fitToView();
            }
        }

        /// <summary>
        /// Builds one point per channel and well from a reading at x = horIdx. Only intensities
        /// above zero are stored, so zero or negative values leave gaps. When createGraphIfNew is
        /// false, as in a full rebuild, no graphs are made here and bw_DoWork makes them later.
        /// Here a graph needs a non-null assay; unlike bw_DoWork, crosstalk correction experiments
        /// get no exception.
        /// </summary>
        private void addPoint(RawFlrData item, int horIdx, bool createGraphIfNew = true)
        {
            int rows = item.Intensities.Length;
            int cols = item.Intensities[0].Length;
            if (singleFlrLineArray == null)
            {
                singleFlrLineArray = new ObservableCollection<SingleFlrLine>[rows, cols];
            }
            for (int flr = 0; flr < rows; flr++)
            {
                for (int well = 0; well < cols; well++)
                {
                    SingleFlrLine point = new SingleFlrLine(item, flr, well);
                    point.Intensity = item.Intensities[flr][well];
                    point.FlrHorIndex = horIdx;
                    if (point.Intensity > 0)
                    {
                        if (singleFlrLineArray[flr, well] == null)
                        {
                            singleFlrLineArray[flr, well] = new ObservableCollection<SingleFlrLine>();
                            if (createGraphIfNew)
                            {
                                WellViewModel wellViewModel = getWellsFromWellViewModel(WellList, well);
                                // The loop index flr starts at 0, so it is passed as flr + 1 to
                                // the channel lookup.
                                var assay = wellViewModel.GetTargetWithChannel(flr + 1)?.DetectorViewModel.Assay;
                                if (assay != null)
                                {
                                    var line = createFlrGraph(singleFlrLineArray[flr, well], wellViewModel.WellColor);
                                    FlrGraphModel model = new FlrGraphModel()
                                    {
                                        LineGraph = line,
                                        SingleFlrLineList = singleFlrLineArray[flr, well],
                                        WellInfo = wellViewModel,
                                        Assay = assay
                                    };
                                    flrGraphViewModelList.Add(model);
                                }
                            }
                        }
                        // The point goes into the collection after the collection has been bound
                        // as the graph's source, so the graph receives it.
                        singleFlrLineArray[flr, well].Add(point);
                    }
                }
            }
        }

        /// <summary>
        /// For each cell, removes the first point whose RawFlrData is this very instance, compared
        /// by reference and not by value. singleFlrLineArray must already exist.
        /// </summary>
        private void removePoint(RawFlrData item)
        {
            int rows = item.Intensities.Length;
            int cols = item.Intensities[0].Length;
            for (int flr = 0; flr < rows; flr++)
            {
                for (int well = 0; well < cols; well++)
                {
                    if (singleFlrLineArray[flr, well] != null && singleFlrLineArray[flr, well].Count > 0)
                    {
                        SingleFlrLine point = singleFlrLineArray[flr, well].FirstOrDefault(flrLine => System.Object.ReferenceEquals(flrLine.RawFlrData, item));
                        if (point != null)
                        {
                            singleFlrLineArray[flr, well].Remove(point);
                        }
                    }
                }
            }
        }

        private void menuHelper_SetAdjustPoint(object sender, EventArgs e)
        {
            setAdjustPoint(false);
        }

        /// <summary>
        /// lastMax is the highest intensity among visible graphs that have points, or 0 if there
        /// are none. Before a manual fit, newMax is lastMax; otherwise it is the larger of the menu
        /// minimum and lastMax. In both cases the result is at least 1000. Example: menu minimum
        /// 5000 and data maximum 3200 give points 4000 and 5000; before a manual fit, a data
        /// maximum of 800 gives points 0 and 1000.
        /// </summary>
        private void setAdjustPoint(bool isBeforeManualFitToView)
        {
            if (menuHelper == null) return;
            var graphs = flrGraphViewModelList.Where(x => x.Visibility == Visibility.Visible && x.SingleFlrLineList.Count > 0).ToArray();
            double lastMax = graphs.Length == 0 ? 0 : graphs.Max(x => x.SingleFlrLineList.Max(y => y.Intensity));
            double newMax = menuHelper.MinIntensity;
            if (isBeforeManualFitToView)
            {
                newMax = lastMax;
            }
            else
            {
                if (newMax < lastMax) newMax = lastMax;
            }

            if (newMax < 1000)
            {
                newMax = 1000;
            }

            // The first call creates the hidden chart; later calls only change the two existing
            // points.
            if (AdjustPoints.Count() == 0)
            {
                SingleFlrLine startPoint = new SingleFlrLine() { FlrHorIndex = 1, Intensity = newMax - 1000 };
                SingleFlrLine endPoint = new SingleFlrLine() { FlrHorIndex = 1, Intensity = newMax };
                AdjustPoints.Add(startPoint);
                AdjustPoints.Add(endPoint);
                EnumerableDataSource<SingleFlrLine> startDs = new EnumerableDataSource<SingleFlrLine>(AdjustPoints);
                startDs.SetXMapping(i => i.FlrHorIndex);
                startDs.SetYMapping(i => i.Intensity);

                // Transparent, so it draws nothing but still counts when the view is fitted.
                AdjustChart = plotter.AddLineGraph(startDs, Colors.Transparent);
            }
            else
            {
                AdjustPoints[0].Intensity = newMax - 1000;
                AdjustPoints[1].Intensity = newMax;
            }
        }

        /// <summary>
        /// Hands the call to menuHelper, which exists only after ExperimentViewModel has been set.
        /// </summary>
        public void SetMaxScale()
        {
            menuHelper.setMaxScale();
        }

        private void RunningFlrControl_Loaded(object sender, RoutedEventArgs e)
        {
            cahcedDic.Clear();
        }

        /// <summary>
        /// Draws the hovered line at thickness 3 and sets the previous one back to 1. The tooltip
        /// is built again on every entry, so its x and y come from the mouse position at that
        /// moment. This handler is attached only when ShowTooltip was true at the time the graph
        /// was created.
        /// </summary>
        private void chart_MouseEnter(object sender, MouseEventArgs e)
        {
            if (lastEnterLg != null)
            {
                lastEnterLg.StrokeThickness = 1;
            }
            var lg = (sender as LineGraph);
            // model may be null here; in that case getToopTipContent returns null and the tooltip
            // is empty.
            FlrGraphModel model = flrGraphViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
            lg.StrokeThickness = 3;
            ToolTip tip = new ToolTip();
            tip.Content = getToopTipContent(model);
            lg.ToolTip = tip;

            lastEnterLg = lg;
        }



        private void chart_MouseLeave(object sender, MouseEventArgs e)
        {
            var lg = (sender as LineGraph);
        }

        #endregion

        #region properties

        /// <summary>
        /// 提供数据给Flr视图使用
        /// </summary>
        public ObservableCollection<RawFlrData> RawFlrDataList
        {
            get
            {
                return rawFlrDataList;
            }
            set
            {
                // Replacing the collection runs a full synchronous rebuild. Adding items to the
                // current collection does not redraw anything; UpdateGraph is used for that.
                rawFlrDataList = value;
                showGraphSync();
            }
        }

        public ObservableCollection<RowWellViewModel> WellList
        {
            get
            {
                // Reads through ExperimentViewModel, so that must be set before any points are
                // added.
                return ExperimentViewModel.PlateSettingViewModel.Wells;
            }
        }

        /// <summary>
        /// Read only when each graph is created; changing it later does not affect graphs that
        /// already exist.
        /// </summary>
        public bool ShowTooltip
        {
            get;
            set;
        }

        /// <summary>
        /// 默认的曲线显示规则
        /// </summary>
        public Func<FlrGraphModel, bool> DefalutGrahpFilter
        {
            get
            {
                return defalutGrahpFilter;
            }
            set
            {
                // A new filter is applied at once, and updateUserInterface applies it again after
                // every full rebuild.
                defalutGrahpFilter = value;
                if (defalutGrahpFilter != null)
                {
                    ShowHiddenGraphs(defalutGrahpFilter);
                }
            }
        }

        public ExperimentViewModel experimentViewModel;

        public ExperimentViewModel ExperimentViewModel
        {
            get
            {
                return experimentViewModel;
            }
            set
            {
                // Sets up the context menu from the experiment. menuHelper is created only on the
                // first assignment, so it keeps that first experiment. The adjust points are then
                // refreshed to the menu minimum.
                experimentViewModel = value;
                plotter.CoustomContextMenu.IsUseRawData = experimentViewModel.Experiment.IsUseRawData;
                plotter.CoustomContextMenu.IsShowRawDataMenuItem =experimentViewModel.Experiment.IsNormalExperiment();

                plotter.CoustomContextMenu.ResetPlotterContextMenu(plotter);
                if (menuHelper == null)
                {
                    menuHelper = new MenuPlotMinIntensityHelper(value.Experiment, plotter, MenuPlotMinIntensityKind.Run);
                    menuHelper.SetAdjustPoint += menuHelper_SetAdjustPoint;
                }
                setAdjustPoint(false);
            }
        }

        public GraphColorDisplayType GraphColorDisplayType
        {
            get
            {
                return graphColorDisplayType;
            }
            set
            {
                graphColorDisplayType = value;
                setGraphColor(value);
            }
        }


        #endregion

        #endregion
        #region Events
        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        public event EventHandler<EventArgs> ShowRawData;
        #endregion Events
        #region private

        #region methods
        private void showGraphSync()
        {
            updateUserInterface(RawFlrDataList);
        }

        private void syncCreateGraph()
        {
            // Queues updateUserInterface on the dispatcher at Normal priority, passing the current
            // rawFlrDataList.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new OneArgDelegate<ObservableCollection<RawFlrData>>(updateUserInterface), rawFlrDataList);
        }
        private void updateUserInterface(ObservableCollection<RawFlrData> rawFlrDataList)
        {
            createGraphWithFullDataSource(rawFlrDataList);
            if (DefalutGrahpFilter != null)
            {
                ShowHiddenGraphs(DefalutGrahpFilter);
            }
        }

        /// <summary>
        /// Like ResetData, but it also empties the current readings collection itself.
        /// </summary>
        public void ClearOldData()
        {
            cahcedDic.Clear();
            RawFlrDataList.Clear();
            if (singleFlrLineArray != null)
            {
                singleFlrLineArray = null;
            }
            flrGraphViewModelList.Clear();
            clearAllChildGraphs();
        }

        /// <summary>
        /// Drops all points and models and removes every line graph except AdjustChart. The
        /// readings are kept, so a rebuild can follow.
        /// </summary>
        public void ResetData()
        {
            cahcedDic.Clear();
            if (singleFlrLineArray != null)
            {
                singleFlrLineArray = null;
            }
            flrGraphViewModelList.Clear();
            clearAllChildGraphs();
        }


        /// <summary>
        /// The early return on an empty list comes before bw_DoWork, which reads the dimensions of
        /// the first reading.
        /// </summary>
        private void createGraphWithFullDataSource(ObservableCollection<RawFlrData> rawFlrDataList)
        {
            ResetData();

            #region “极小值”左边曲线调整
            setAdjustPoint(false);
            #endregion

            if (rawFlrDataList.Count == 0) return;

            #region 不分批处理数据
            for (int idx = 0; idx < rawFlrDataList.Count; idx++)
            {
                RawFlrData item = rawFlrDataList[idx];
                addPoint(item, idx + 1, false);
            }
            #endregion

            bw_DoWork();
        }

        /// <summary>
        /// Builds a graph for each cell that has points, provided the well has an assay on that
        /// channel or the experiment is a crosstalk correction parameter measurement; in that case
        /// Assay may be null. It fits the view once at the end.
        /// </summary>
        private void bw_DoWork()
        {
            int rows = rawFlrDataList[0].Intensities.Length;
            int cols = rawFlrDataList[0].Intensities[0].Length;
            for (int flr = 0; flr < rows; flr++)
            {
                for (int well = 0; well < cols; well++)
                {
                    var tmp = singleFlrLineArray[flr, well];
                    if (tmp != null)
                    {
                        WellViewModel wellViewModel = getWellsFromWellViewModel(WellList, well);
                        var assay = wellViewModel.GetTargetWithChannel(flr+1)?.DetectorViewModel.Assay;
                        if (assay != null || ExperimentPurpose.IsCrosstalkCorrectionParameterMeasurement(ExperimentViewModel.Experiment))
                        {
                            var line = createFlrGraph(tmp, wellViewModel.WellColor);
                            FlrGraphModel model = new FlrGraphModel()
                            {
                                LineGraph = line,
                                SingleFlrLineList = tmp,
                                WellInfo = wellViewModel,
                                Assay=assay
                            };
                            flrGraphViewModelList.Add(model);
                        }
                    }
                }
                ProcessWaiting.ProcessForword(0.2);
            }
            fitToView();
        }
        
        private void clearAllChildGraphs()
        {
            // idx is moved back after each removal so that the element sliding into the freed slot
            // is not skipped. AdjustChart is kept so its y limit survives resets.
            for (int idx = 0; idx < plotter.Children.Count; idx++)
            {
                IPlotterElement element = plotter.Children[idx];
                if (element is LineGraph && element != AdjustChart)
                {
                    plotter.Children.Remove(element);
                    idx--;
                }
            }
        }
        /// <summary>
        /// Empties each line's points but keeps the collections and their graphs.
        /// </summary>
        private void removeAllPoint()
        {
            if (singleFlrLineArray == null) return;
            int rows = singleFlrLineArray.GetLength(0);
            int cols = singleFlrLineArray.GetLength(1);
            for (int flr = 0; flr < rows; flr++)
            {
                for (int well = 0; well < cols; well++)
                {
                    if (singleFlrLineArray[flr, well] != null && singleFlrLineArray[flr, well].Count > 0)
                    {
                        singleFlrLineArray[flr, well].Clear();
                    }
                }
            }
        }

        #region flr graph control

        /// <summary>
        /// 根据规则显示或隐藏FlrGraph
        /// </summary>
        public void ShowHiddenGraphs(Func<FlrGraphModel, bool> fun)
        {
            // Does nothing before any data exists. Otherwise it shows each model the predicate
            // accepts, collapses the rest, and then tries to refit the view.
            if (singleFlrLineArray == null) return;
            foreach (FlrGraphModel model in flrGraphViewModelList)
            {
                var v= fun.Invoke(model);
                model.Visibility = v ? Visibility.Visible : Visibility.Collapsed;
            }
            fitToView();
        }

        /// <summary>
        /// 高亮某个曲线图
        /// </summary>
        public void HighlightGraph(WellViewModel well)
        {
            // Compares wells by reference, so every channel line of that well becomes thick and
            // all other lines go back to thickness 1.
            foreach (FlrGraphModel model in flrGraphViewModelList)
            {
                bool isGraphOfWell = System.Object.ReferenceEquals(model.WellInfo, well);
                model.LineGraph.StrokeThickness = isGraphOfWell ? 3 : 1;
            }
        }


        #endregion

        private void fitToView()
        {
            // Returns early when no well is selected, so in that case the adjust points are not
            // refreshed either.
            if (SelectedWell == null || SelectedWell.Count == 0) return;
            setAdjustPoint(false);
            plotter.FitToView();
        }




        /// <summary>
        /// 设置所有FLR视图的显示颜色类型
        /// </summary>
        /// <param name="type"></param>
        private void setGraphColor(GraphColorDisplayType type)
        {
            // Affects only models that already exist; graphs created later are not recoloured
            // here.
            foreach (var model in flrGraphViewModelList)
            {
                FlrGraphModel flrModel = (model as FlrGraphModel);
                flrModel.GraphColorDisplayType = type;
            }
        }

        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            // The plate type turns the flat well index into a column (X) and a row (Y), and wells
            // are looked up by row, then column.
            System.Drawing.Point point = ExperimentViewModel.Experiment.Plate.PlateType.GetWellLocation(idx);
            return wells[point.Y].RowWells[point.X];
        }

        /// <summary>
        /// Create a FLR graph with giving data
        /// </summary>
        /// <param name="source"></param>
        /// <param name="c"></param>
        /// <returns>Flr line graph</returns>
        private LineGraph createFlrGraph(ObservableCollection<SingleFlrLine> source, Color c)
        {
            var startDs = new EnumerableDataSource<SingleFlrLine>(source);
            startDs.SetXMapping(pi => pi.FlrHorIndex);
            startDs.SetYMapping(pi => pi.Intensity);

            // Line thickness is 1; the legend is hidden again each time a graph is added.
            var line = plotter.AddLineGraph(startDs, c, 1);
            if (ShowTooltip)
            {
                line.MouseEnter += chart_MouseEnter;
                line.MouseLeave += chart_MouseLeave;
            }
            plotter.LegendVisible = false;
            return line;
        }

        /// <summary>
        /// 获取ToopTip中的Content部分。fgm为null则返回null
        /// </summary>
        /// <param name="fgm"></param>
        /// <returns></returns>
        private FrameworkElement getToopTipContent(FlrGraphModel fgm)
        {
            // The template is found once and cached, and LoadContent makes a new instance on every
            // call. The root element is used as a DockPanel. Sample name and id are hidden when
            // the helper finds them null or empty.
            if (fgm == null) return null;
            
            //获取ToolTip的页面控件，在XAML里面并没有XmlNameSpace Binding，所以只能用代码获取
            if (toolTipDataTemplate == null)
            {
                toolTipDataTemplate=(DataTemplate)this.FindResource("toolTipTemplate");
            }
            var content = toolTipDataTemplate.LoadContent();
            var dockPanel = content as DockPanel;

            GraphTooltipModel model = new GraphTooltipModel();

            var wellInfo = fgm.WellInfo;
            var targetInfoStr = fgm.GetWellTargetInfoString();

            if (!StringHelper.IsNullOrEmptyOrBackspace(wellInfo.SampleName))
            {
                model.SampleName = wellInfo.SampleName;
            }
            else
            {
                model.IsShowSampleName = false;
            }

            if (!StringHelper.IsNullOrEmptyOrBackspace(wellInfo.SampleId))
            {
                model.SampleId = wellInfo.SampleId;
            }
            else
            {
                model.IsShowSampleId = false;
            }

            model.CustomString = targetInfoStr;


            // The curve points, in list order, are passed to GraphHelper to get y at the mouse x;
            // both values are rounded to 2 decimals.
            var tmPointList = fgm.SingleFlrLineList
                .Select(s => new Point(s.FlrHorIndex, s.Intensity))
                .ToList();
            double currentX = getCurrentX();
            double currentY = getCurrentY(tmPointList, currentX);

            model.XValue = Math.Round(currentX,2).ToString();
            model.YValue = Math.Round(currentY, 2).ToString();

            dockPanel.DataContext = model;

            return dockPanel;
        }

        /// <summary>
        /// 获取鼠标X像素位置对应的曲线的X值
        /// </summary>
        /// <returns></returns>
        private double getCurrentX()
        {
            Point mousePosInData = getmousePosInData();
            double x = mousePosInData.X;
            return x;
        }


        /// <summary>
        /// 获取鼠标位置在数据坐标系中的值
        /// </summary>
        /// <returns></returns>
        private Point getmousePosInData()
        {
            // The mouse position relative to the viewport is converted to data coordinates through
            // the viewport's transform.
            Point mousePosInScreen = Mouse.GetPosition(plotter.Viewport);
            Rect viewPort = plotter.Viewport.Visible;
            var transform = plotter.Viewport.Transform;
            Point mousePosInData = mousePosInScreen.ScreenToData(transform);
            return mousePosInData;
        }

        /// <summary>
        /// 根据给的x的坐标，获得对应曲线的Y坐标
        /// </summary>
        /// <param name="pointList"></param>
        /// <param name="currentX"></param>
        /// <returns></returns>
        private double getCurrentY(List<Point> pointList, double currentX)
        {
            // If GraphHelper throws, the tooltip uses the mouse's own y in data coordinates
            // instead.
            try
            {
                return GraphHelper.GetYCrossValue(pointList, currentX);
            }
            catch
            {
                return getCurrentY();
            }
        }

        /// <summary>
        /// 获取鼠标Y轴位置对应的值
        /// </summary>
        /// <returns></returns>
        private double getCurrentY()
        {
            Point mousePosInData = getmousePosInData();
            double y = mousePosInData.Y;
            return y;
        }

        #endregion methods

        #region IDisposable
        /// <summary>
        /// UI释放
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
        #endregion private

    }
}
