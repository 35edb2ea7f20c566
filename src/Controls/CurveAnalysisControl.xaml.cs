/*
 * Draws one line for each well and channel from a two-dimensional array of intensity series on a
 * DynamicDataDisplay plotter, adds lines for imported standard-curve wells, and lets the user
 * filter, highlight and inspect those lines and drag a threshold line. ShowGraph passes the array
 * to a background delegate, which queues UpdateUserInterface on the plotter's dispatcher.
 * UpdateUserInterface clears the old graphs, builds one FlrGraphModel per drawn line, sets the
 * threshold range, colours the lines, can add point markers and then applies the filters.
 * Visibility is recomputed by running the predicates in lineFilterList over flrGraphViewModelList
 * whenever the selected item, wells, imported-curve indices or display choices change. The combo
 * box switches the data sources, the adjust line, the axis ticks and the threshold position
 * between linear and base-10 log y values, and the drag thumb converts mouse positions back
 * through the same mapping before raising OnThresholdChanged.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Events.Delegates;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes.Numeric;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public partial class CurveAnalysisControl : UserControl, IDisposable
    {
        /// <summary>
        /// Raised from the plotter's own zoom events, which the constructor wires up; this control
        /// is the sender and the plotter's event args are passed through.
        /// </summary>
        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;

        /// <summary>
        /// Raised by thumb_DragDelta only when the rounded, clamped threshold differs from the
        /// value reported by the previous drag.
        /// </summary>
        public event EventHandler<ChangedEventArgs<double>> OnThresholdChanged;
        /// <summary>
        /// Raised at the end of every initDragLine call, even when the limit did not change; it
        /// carries the previous and the new upper limit.
        /// </summary>
        public event EventHandler<ChangedEventArgs<double?>> OnThresholdMaxValueChanged;

        /// <summary>
        /// Lower clamp for the dragged threshold, in raw intensity units, in both scale modes.
        /// </summary>
        private double ThresholdMinValue = 1;
        /// <summary>
        /// Upper clamp for the dragged threshold in raw intensity units, set by initDragLine; null
        /// means no series had points, and thumb_DragDelta then ignores drags.
        /// </summary>
        private double? ThresholdMaxValue = null;

        public AnalysisSetting AnalysisSetting { get; set; }

        /// <summary>
        /// Line graph most recently entered by the pointer, so its stroke can be set back to 1 when
        /// the pointer enters another line.
        /// </summary>
        private LineGraph lastEnterLg = null;

        /// <summary>
        /// Holds one entry per drawn line, in build order; the filters, colour switching,
        /// highlighting, tooltips and marker creation all walk this list.
        /// </summary>
        private List<FlrGraphModel> flrGraphViewModelList = new List<FlrGraphModel>();

        private MenuPlotMinIntensityHelper menuHelper;

        private IList<double[,]> _Intensities;

        public IList<double[,]> Intensities
        {
            get { return _Intensities; }
            set { _Intensities = value; }
        }

        ObservableCollection<RowWellViewModel> wellList;
        public ObservableCollection<RowWellViewModel> WellList
        {
            get { return wellList; }
            set
            {
                // The menu helper is created only on the first assignment, from the experiment
                // reached through these wells, so later assignments keep the helper built for the
                // first list.
                wellList = value;
                if (menuHelper == null)
                {
                    menuHelper = new MenuPlotMinIntensityHelper(this.experiment, this.plotter,
                        MenuPlotMinIntensityKind.AnalysisQuanPlot);
                    // setAdjustPoint returns early until this helper exists, so the adjust line
                    // can only appear after WellList has been set.
                    menuHelper.SetAdjustPoint += menuHelper_SetAdjustPoint;
                    menuHelper.setMaxScale();
                }
            }
        }

        Experiment experiment
        {
            get
            {
                // The experiment is read again from the first well of the first row on every
                // access; it is null while no wells are set, and UpdateUserInterface and
                // getWellsFromWellViewModel use it directly, so WellList must be set before graphs
                // are built.
                if (WellList == null || WellList.Count == 0) return null;
                return WellList.First().RowWells[0].ExperimentViewModel.Experiment;
            }
        }

        /// <summary>
        /// Indexed [channel, well]: the rows are zero-based channel indices and the columns are
        /// flat well indices; null or empty cells are skipped when drawing.
        /// </summary>
        private ObservableCollection<SingleFlrLine>[,] singleFlrLineArray = null;

        public ObservableCollection<SingleFlrLine>[,] SingleFlrLineArray
        {
            get { return singleFlrLineArray; }
            set { singleFlrLineArray = value; }
        }

        /// <summary>
        /// Colour mode pushed into each FlrGraphModel; setCurveColor reassigns it after a rebuild
        /// so the newly built models receive it too.
        /// </summary>
        private GraphColorDisplayType graphColorDisplayType = GraphColorDisplayType.BY_ASSAY;

        /// <summary>
        /// Data sources of the well lines created by CreateFlrGraph, kept so that a scale change
        /// can swap their y mapping; while the list is empty, the combo handler does nothing.
        /// </summary>
        private List<Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<SingleFlrLine>> dsList = new List<EnumerableDataSource<SingleFlrLine>>();

        public GraphColorDisplayType GraphColorDisplayType
        {
            get { return graphColorDisplayType; }
            set
            {
                graphColorDisplayType = value;
                setGraphColor(value);
            }
        }

        private double thresholdValue = 1;

        public double ThresholdValue
        {
            get { return thresholdValue; }

            // The value is stored in raw intensity; the setter rewrites the threshold text and
            // moves the drag line, converting to log10 first when the log scale is active.
            set
            {
                thresholdValue = value;
                setDragLinePos(thresholdValue);
            }
        }

        /// <summary>
        /// Predicates that a line must all pass to be visible; initFilters adds them in the order
        /// channel, assay, standard curve, and evaluation stops at the first that fails.
        /// </summary>
        private List<Predicate<FlrGraphModel>> lineFilterList = new List<Predicate<FlrGraphModel>>();

        private List<Predicate<FlrGraphModel>>

            makerFilterList =
            new List<Predicate<FlrGraphModel>>();

        private List<int> _selectedImportedCurveWellIndexList = new List<int>();

        public List<int> SelectedImportedCurveWellIndexList
        {
            get { return _selectedImportedCurveWellIndexList; }
            // Assigning a new list reruns the filters at once; the standard-curve predicate reads
            // this list.
            set
            {
                _selectedImportedCurveWellIndexList = value;
                doFilter();
            }
        }

        /// <summary>
        /// Display choices from the item panel; null means no restriction. Channel values are
        /// stored one-based, so the channel filter adds 1 to the zero-based ChannelIndex.
        /// </summary>
        private List<byte> showChannelList = null;
        private List<Assay> showAssayList = null;

        public CurveAnalysisControl()
        {
            InitializeComponent();
            // Starting visible area is x from 0 to 41 and y from 0 to 1025, used until data is
            // fitted.
            Rect v = new Rect(0, 0, 41, 1025);
            plotter.Viewport.Visible = v;
            // Keeps the threshold container's x on the viewport's left edge during panning and
            // zooming.
            this.plotter.Viewport.PropertyChanged += Viewport_PropertyChanged;
            this.plotter.Legend.Visibility = Visibility.Hidden;
            plotter.Legend.ManageEventsOnPlotterChildrenChanged = false;

            plotter.OnZoomIn += (s, e) =>
            {
                if (OnZoomIn != null) OnZoomIn(this, e);
            };

            plotter.OnZoomOut += (s, e) =>
            {
                if (OnZoomOut != null) OnZoomOut(this, e);
            };

            // Before a manual fit, the top point of the transparent adjust line is set to exactly
            // 500, and afterwards to the larger of the menu helper's minimum and 500, so the
            // fitted y range takes that line into account.
            plotter.OnBeforeManualFitToView = (p) =>
            {
                this.setAdjustPoint(500);
            };

            plotter.OnAfterManualFitToView = (p) =>
            {
                this.setAdjustPoint();
            };

            dateAxis.AxisControl.IsStaticAxis = true;
            this.verAxis.LabelProvider.CustomFormatter = PcrGraphBase.DefaultDoubleCustomFormatter;
            // The linear ticks provider is kept here so that switching back from log mode can
            // restore it.
            this.DefaultYTicksProvider = verAxis.AxisControl.TicksProvider;
            initFilters();
        }

        TargetSelectItem _selectedItem = null;

        public TargetSelectItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Reassigning the same item does nothing; a new non-null item drops the assay and
                // channel display choices so they do not carry over, and the filters rerun even
                // when the new item is null.
                if (_selectedItem == value) return;
                _selectedItem = value;
                if (value != null)
                {
                    showAssayList = null;
                    showChannelList = null;
                }
                doFilter();
            }
        }

        IList<WellViewModel> _selectedWell = null;

        public IList<WellViewModel> SelectedWell
        {
            get { return _selectedWell; }
            // Replacing the selected wells reruns the filters immediately.
            set { _selectedWell = value; doFilter(); }
        }

        public void ShowHiddenGraph(TargetSelectItem targetItem,
            IList<WellViewModel> selectedWell, bool fitToView)
        {
            // A different non-null item drops the display choices, as the SelectedItem setter
            // does.
            if (targetItem != null && targetItem != this.SelectedItem)
            {
                this.showAssayList = null;
                this.showChannelList = null;
            }
            // Item and wells are written to the fields, bypassing the setters, so filtering runs
            // once, through doFilter2, which hides every line when targetItem is null.
            this._selectedItem = targetItem;
            this._selectedWell = selectedWell;
            doFilter2(targetItem);

            if (fitToView)
            {
                this.fitToView();
            }
        }

        public void HighlightGraph(WellViewModel well)
        {
            foreach (var lineGraphViewModel in flrGraphViewModelList)
            {
                // Only the line whose WellInfo compares equal to the given well gets stroke 3, and
                // every other line goes back to 1.
                bool bHeightlight = lineGraphViewModel.WellInfo == well;
                if (bHeightlight)
                {
                    lineGraphViewModel.LineGraph.StrokeThickness = 3;
                }
                else
                {
                    lineGraphViewModel.LineGraph.StrokeThickness = 1;
                }
            }
        }


        /// <summary>
        /// Clears and refills lineFilterList; the standard-curve predicate builds its filter afresh
        /// on each call from the current SelectedItem, SelectedWell and imported index list.
        /// </summary>
        private void initFilters()
        {
            this.lineFilterList.Clear();
            lineFilterList.Add(getChannelSelectFilter);
            lineFilterList.Add(getAssaySelectFilter);
            Predicate<FlrGraphModel> selectStandardCurveFilter = (model) =>
            {
                return FlrGraphFilterHelper.getGraphFilterForStdCurve(SelectedItem, SelectedWell,
                    SelectedImportedCurveWellIndexList)(model);
            };
            lineFilterList.Add(selectStandardCurveFilter);
        }

        private bool getChannelSelectFilter(FlrGraphModel model)
        {
            // Applies only when the "all" item is selected and a channel list is set, and every
            // line passes otherwise; for example, a line with ChannelIndex 0 passes when the list
            // holds 1.
            if (SelectedItem != null && SelectedItem.IsAll && showChannelList != null)
            {
                return showChannelList.Contains((byte)((model.Assay.ChannelIndex) + 1));
            }
            return true;
        }

        private bool getAssaySelectFilter(FlrGraphModel model)
        {
            // Applies only to a detector item that has an assay list; a line passes when any
            // listed assay AreEqual its assay.
            if (SelectedItem != null && SelectedItem.IsDetector && this.showAssayList != null)
            {
                return showAssayList.Any(a => a.AreEqual(model.Assay));
            }
            return true;
        }

        private bool isCurrentLogMode
        {
            // True when the scale index is 1; the y mappings, tick labels, drag conversion and
            // marker visibility all branch on this value.
            get { return CmbGraphTypeSelectedIndex == 1; }
        }

        private void setMakerVisbSelector(AnalysisCtPointChartMaker maker, Func<FlrGraphModel, bool> fun)
        {
            if (!this.isCurrentLogMode)
            {
                maker.VisbSelector = f => false;
            }
            else
                maker.VisbSelector = fun;
        }

        private void showHiddenMakers()
        {
            // Markers are visible only in log mode and only for visible lines; each selector
            // captures the value computed here, so this must run again after any change to
            // visibility or scale.
            if (markerList.Count == 0) return;
            foreach (FlrGraphModel f in flrGraphViewModelList)
            {
                // Markers are matched to lines by their Data reference, and a line without a
                // marker is left alone.
                var m = this.markerList.FirstOrDefault(w => w.Data == f);

                if (m != null)
                {
                    var vis = this.isCurrentLogMode && (f.Visibility == Visibility.Visible);
                    if (m != null)
                    {
                        m.VisbSelector = fx => vis;
                    }
                }
            }
        }

        private void doFilter()
        {
            // Each line's Visibility is rewritten on every call: it is collapsed at the first
            // predicate that returns false and made visible only when all predicates pass.
            foreach (var fgvm in flrGraphViewModelList)
            {
                bool isVisible = true;
                foreach (var predicate in lineFilterList)
                {
                    bool check = predicate(fgvm);
                    if (!check)
                    {
                        fgvm.Visibility = Visibility.Collapsed;
                        isVisible = false;
                        break;
                    }
                }

                if (isVisible)
                {
                    fgvm.Visibility = Visibility.Visible;
                }
            }

            showHiddenMakers();
        }

        private void doFilter2(TargetSelectItem targetItem)
        {
            foreach (var fgvm in flrGraphViewModelList)
            {
                bool isVisible = true;
                // Unlike doFilter, a null target hides every line without consulting the
                // predicates.
                if (targetItem == null)
                {
                    isVisible = false;
                }
                else
                {
                    foreach (var predicate in lineFilterList)
                    {
                        bool check = predicate(fgvm);
                        if (!check)
                        {
                            fgvm.Visibility = Visibility.Collapsed;
                            isVisible = false;
                            break;
                        }
                    }
                }
                if (isVisible)
                {
                    fgvm.Visibility = Visibility.Visible;
                }
                else
                {
                    fgvm.Visibility = Visibility.Collapsed;
                }
            }
            showHiddenMakers();
        }

        public void fitToView()
        {
            this.plotter.FitToView();
        }

        public void ctrlgtcsc_OnDisplayItemChanged(object sender, ChangedEventArgs<GraphDisplayInfo> e)
        {
            // Assay choices replace showAssayList; otherwise channel choices replace
            // showChannelList. When neither flag is set, both lists stay as they were, but the
            // filter and the fit still rerun.
            GraphDisplayInfo info = e.NewValue;
            if (info.IsDisplayAssay)
            {
                this.showAssayList = info.AssayList;
            }
            else if (info.IsDisplayChannel)
            {
                showChannelList = info.ChannelList;
            }
            doFilter();
            this.fitToView();
        }

        private void setCurveColor()
        {
            // Self-assignment through the property, so the setter pushes the current mode into the
            // models built by the last rebuild.
            this.GraphColorDisplayType = this.graphColorDisplayType;
        }

        void Viewport_PropertyChanged(object sender, ExtendedPropertyChangedEventArgs e)
        {
            // Only changes to "Visible" matter; the container keeps its y, which is the threshold,
            // and takes the viewport's left x.
            if (e.PropertyName == "Visible")
            {
                Viewport2D viewport = sender as Viewport2D;
                this.containerThumbParent.Position = new Point(viewport.Visible.Left,
                    this.containerThumbParent.Position.Y);
            }
        }

        private void chart_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void chart_MouseEnter(object sender, MouseEventArgs e)
        {
            // The thick stroke moves from the last line entered to this one.
            if (lastEnterLg != null)
            {
                lastEnterLg.StrokeThickness = 1;
            }
            LineGraph lg = sender as LineGraph;
            var flr = flrGraphViewModelList.FirstOrDefault(f => f.LineGraph == lg);
            lg.StrokeThickness = 3;

            // A new tooltip is built on every entry, so the X and Y it shows come from the point
            // where the pointer entered; a line that is not in flrGraphViewModelList gets null
            // content.
            ToolTip tip = new ToolTip();
            tip.StaysOpen = true;
            tip.Content = GetToopTipContent(flr);
            ((FrameworkElement)lg).ToolTip = tip;

            lastEnterLg = lg;
        }

        /// <summary>
        /// Last threshold reported by a drag, in raw intensity; it starts at -1, and since the
        /// lower clamp is 1, the first drag always raises OnThresholdChanged.
        /// </summary>
        private double lastYValue = -1;

        private void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (ThresholdMaxValue == null) return;
            // The mouse position is used rather than the drag delta, and the viewport transform
            // converts it into plotted data coordinates.
            Point screenPos = Mouse.GetPosition(plotter);
            CoordinateTransform t = plotter.Viewport.Transform;
            Point dataPos = CoordinateTransformExtensions.ScreenToData(screenPos, t);
            double dY = dataPos.Y;
            double newY = dY;
            // In log mode the plotted y is log10 of intensity, so it is raised back to raw
            // intensity; a plotted 3 becomes 1000.
            if (this.isCurrentLogMode)
            {
                dY = Math.Pow(10, dY);
            }
            // Rounding to 2 places comes before the clamp; dY is clamped in raw units while newY
            // is clamped in plotted units. For example, with a maximum of 2060 in log mode the
            // thumb stops at log10(2060), about 3.31.
            dY = Math.Round(dY, 2);
            if (dY < this.ThresholdMinValue)
            {
                if (this.isCurrentLogMode)
                {
                    newY = Math.Log10(this.ThresholdMinValue);
                }
                else newY = this.ThresholdMinValue;
                dY = this.ThresholdMinValue;
            }
            else if (dY > this.ThresholdMaxValue)
            {
                if (this.isCurrentLogMode)
                {
                    newY = Math.Log10(this.ThresholdMaxValue.Value);
                }
                else newY = (this.ThresholdMaxValue.Value);
                dY = ThresholdMaxValue.Value;
            }
            if (lastYValue != dY)
            {
                if (OnThresholdChanged != null)
                {
                    OnThresholdChanged(this, new ChangedEventArgs<double>(lastYValue, dY));
                }
            }
            lastYValue = dY;

            // The text shows raw intensity, while the thumb position uses the plotted y.
            txtThreshold.Text = Math.Round(dY, 2).ToString();
            containerThumbParent.Position = new Point(containerThumbParent.Position.X, newY);
        }

        int _cmbGraphTypeSelectedIndex = 0;

        /// <summary>
        /// Setting this only changes which mapping later-built sources and markers use;
        /// ComboBox_SelectionChanged is what remaps the existing sources.
        /// </summary>
        public int CmbGraphTypeSelectedIndex
        {
            get { return _cmbGraphTypeSelectedIndex; }
            set { _cmbGraphTypeSelectedIndex = value; }
        }

        public void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;
            Func<SingleFlrLine, double> yMapping;

            // Before the first rebuild the sources list is empty, so the scale and the stored
            // index stay unchanged.
            if (dsList.Count == 0) return;
            if (cmb.SelectedIndex == 1)
            {
                yMapping = logMapping;
                verAxis.AxisControl.TicksProvider = new MyLogarithmicTicksProvider();
                // Log ticks are in log10 units, so each label shows 10 to the tick, rounded to an
                // integer; tick 2 is labelled 100.
                verAxis.LabelProvider.CustomFormatter = (f) =>
                {
                    double v = Math.Pow(10, f.Tick);
                    return Convert.ToInt32(Math.Round(v)).ToString();
                };
                _cmbGraphTypeSelectedIndex = 1;
            }
            else
            {
                verAxis.AxisControl.TicksProvider = DefaultYTicksProvider;
                yMapping = linearMapping;

                verAxis.LabelProvider.CustomFormatter = PcrGraphBase.DefaultDoubleCustomFormatter;
                _cmbGraphTypeSelectedIndex = 0;
            }
            foreach (var pointMarkerMaker in this.markerList)
            {
                pointMarkerMaker.IsLogModel = this.isCurrentLogMode;
            }
            // Every well line and the adjust line get the same mapping so they share one y axis;
            // AdjuxstPoint must already exist, which the rebuild's setAdjustPoint call ensures
            // once menuHelper is set.
            foreach (var ds in dsList)
            {
                ds.SetYMapping(yMapping);
            }
            this.AdjuxstPoint.SetYMapping(yMapping);

            setCursorCoordinate();
            showHiddenMakers();
            // Self-assignment reruns the setter, which moves the drag line to the threshold's
            // position in the new scale.
            this.ThresholdValue = this.ThresholdValue;
            this.fitToView();
        }

        private void setCursorCoordinate()
        {
            if (this.isCurrentLogMode)
            {
                // The readout adds 0.5 and truncates, which rounds non-negative values half up; in
                // log mode a plotted 2 reads 100.
                this.plotter.CursorCoordinateGraph.YTextMapping = d => ((int)(Math.Pow(10, d) + 0.5))
                    .ToString();
            }
            else
            {
                this.plotter.CursorCoordinateGraph.YTextMapping = d => ((int)(d + 0.5))
                   .ToString();
            }
        }

        public void ShowGraph(ObservableCollection<SingleFlrLine>[,] singleFlrLineArray)
        {
            // Clears any earlier result, so normal wells drawn by this overload have no Ct result
            // and their tooltips leave out Ct and concentration.
            this.analysisResult = null;
            this.SingleFlrLineArray = singleFlrLineArray;
            ShowGraphSync();
        }

        public void ShowGraph(ObservableCollection<SingleFlrLine>[,] singleFlrLineArray, AnalysisResult result)
        {
            this.SingleFlrLineArray = singleFlrLineArray;
            this.analysisResult = result;
            ShowGraphSync();
        }

        private void ShowGraphSync()
        {
            // BeginInvoke runs SyncCreateGraph on a thread-pool thread, which only queues
            // UpdateUserInterface on the plotter's dispatcher, so the graphs appear later and use
            // whatever SingleFlrLineArray holds when SyncCreateGraph runs.
            NoArgDelegate d = new NoArgDelegate(SyncCreateGraph);
            d.BeginInvoke(null, null);
        }

        private void SyncCreateGraph()
        {
            plotter.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new OneArgDelegate<ObservableCollection<SingleFlrLine>[,]>(UpdateUserInterface),
                    SingleFlrLineArray);
        }

        AnalysisResult analysisResult;

        private void clearOldData()
        {
            // Models, markers, plotted graphs and data sources are emptied together so the lists
            // stay in step with the plotter; the adjust line survives because clearAllChildGraphs
            // skips it.
            this.flrGraphViewModelList.Clear();
            this.markerList.Clear();
            this.clearAllChildGraphs();
            this.dsList.Clear();
        }

        private void menuHelper_SetAdjustPoint(object sender, EventArgs e)
        {
            setAdjustPoint();
        }

        /// <summary>
        /// Keeps a transparent two-point line at x 1 that runs from intensity 0 to m. m is
        /// minIntensity when that is positive and otherwise the helper's MinIntensity, and never
        /// less than 500. For example, a helper value of 200 with no argument gives 500 and 800
        /// gives 800. The first call creates and plots the line; later calls only change the top
        /// point's Intensity.
        /// </summary>
        private void setAdjustPoint(int minIntensity = -1)
        {
            if (this.menuHelper == null) return;
            int m = this.menuHelper.MinIntensity;
            if (minIntensity > 0)
            {
                m = minIntensity;
            }
            if (m < 500) m = 500;

            if (AdjustPoints.Count() == 0)
            {
                SingleFlrLine s1 = new SingleFlrLine()
                {
                    FlrHorIndex = 1,
                    Intensity = 0
                };
                SingleFlrLine s2 = new SingleFlrLine()
                {
                    FlrHorIndex = 1,
                    Intensity = m
                };
                AdjustPoints.Add(s1);
                AdjustPoints.Add(s2);
                AdjuxstPoint = new
                    EnumerableDataSource<SingleFlrLine>(AdjustPoints);
                AdjuxstPoint.SetXMapping(i =>
                    i.FlrHorIndex);
                if (this.isCurrentLogMode)
                {
                    AdjuxstPoint.SetYMapping(logMapping);
                }
                else
                {
                    AdjuxstPoint.SetYMapping(linearMapping);
                }
                AdjustChart = plotter.AddLineGraph(AdjuxstPoint, Colors.Transparent);
            }
            else
            {
                AdjustPoints[1].Intensity = m;
            }
        }

        private void UpdateUserInterface(ObservableCollection<SingleFlrLine>[,] singleFlrLineArray)
        {
            // Runs on the dispatcher thread, queued by SyncCreateGraph.
            this.clearOldData();
            this.setAdjustPoint();
            int rowCount = singleFlrLineArray.GetLength(0);
            int columnCount = singleFlrLineArray.GetLength(1);
            for (int channelIndex = 0; channelIndex < rowCount; channelIndex++)
            {
                for (int wellIndex = 0; wellIndex < columnCount; wellIndex++)
                {
                    // Cell [c, w] becomes a line only when it has points, its well is not omitted
                    // and the well has a target on channel c + 1 with an assay; the line takes the
                    // well's colour.
                    ObservableCollection<SingleFlrLine> sfLines = singleFlrLineArray[channelIndex, wellIndex];
                    if (sfLines != null && sfLines.Count > 0)
                    {
                        // Converts the flat well index into a row and column through the plate
                        // layout.
                        WellViewModel wellViewModel = getWellsFromWellViewModel(WellList, wellIndex);
                        if (!wellViewModel.Well.Omit)
                        {
                            Assay assay = null;
                            TargetSelectViewModel tvm = wellViewModel.GetTargetWithChannel(channelIndex + 1);
                            if (tvm != null)
                            {
                                assay = tvm.DetectorViewModel.Assay;
                            }
                            if (assay != null)
                            {
                                LineGraph lineGraph = CreateFlrGraph(sfLines, wellViewModel.WellColor);
                                FlrGraphModel graphModel = new FlrGraphModel()
                                {
                                    LineGraph = lineGraph,
                                    SingleFlrLineList = sfLines,
                                    WellInfo = wellViewModel,
                                    WdAnalysisResult = this.getAnalysisResult(wellViewModel, channelIndex, wellIndex),
                                    Assay = assay
                                };
                                this.flrGraphViewModelList.Add(graphModel);
                            }
                        }
                    }
                }
            }

            // Imported standard curves are appended as extra lines whose well indices follow the
            // experiment's normal wells, so index = GetExWellIndex + GetWellCount; used assays
            // with a negative ImportedAssayId and curves without a result are skipped.
            if (experiment.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
            {
                int stdCount = 0;
                var rowWellViewModel = this.WellList.First().RowWells[0];
                ExperimentViewModel experimentViewModel = rowWellViewModel.ExperimentViewModel;
                int normalWellCount = experiment.GetWellCount();
                ImportedStdCurveSetting importedSetting = experiment.Analysis.Setting.StdCurveSetting.ImportedSetting;
                foreach (ImportedStdCurveUsedAssay usedAssay in importedSetting.UsedAssays)
                {
                    if (usedAssay.ImportedAssayId < 0)
                    {
                        continue;
                    }
                    // First throws InvalidOperationException when no detector name or channel
                    // matches, which stops the rebuild.
                    Assay assay =
                        experiment.Detector_Collection.First(x => x.Name == usedAssay.DetectorName).Assays.First(
                            x => x.ChannelIndex == usedAssay.ChannelIndex);
                    ImportedStdCurveAssay importedAssay = importedSetting.GetImportedAssay(usedAssay);
                    foreach (var curve in importedAssay.Curves)
                    {
                        int wellIndex = importedSetting.GetExWellIndex(usedAssay, curve) + normalWellCount;
                        var exWcResult =
                        experiment.Analysis.Result.ExWcResults.FirstOrDefault(
                            x => x.WellIndex == wellIndex);
                        if (exWcResult == null)
                        {
                            continue;
                        }
                        // The Select lambda captures cycleIndex and increments it for each element
                        // while the ObservableCollection constructor enumerates the sequence, so
                        // the points are numbered 0, 1, 2 and so on.
                        byte cycleIndex = 0;
                        IEnumerable<SingleFlrLine> m =
                            experiment.Analysis.CtData.GetIntensities(assay.ChannelIndex, exWcResult.WellIndex).Select(
                                x =>
                                    new SingleFlrLine()
                                    {
                                        Intensity = x,
                                        CycleIndex = cycleIndex++
                                    });
                        var singleFlrLines = new ObservableCollection<SingleFlrLine>(m);
                        // Colours continue the well colour table after the normal wells, and names
                        // run Std.1, Std.2 and so on across all imported assays.
                        LineGraph lineGraph = CreateFlrGraph(singleFlrLines,
                            ColorHelper.DrawingColor2MediaColor(ColorTables.GetWellColor(normalWellCount + stdCount)));
                        FlrGraphModel graphModel = new FlrGraphModel()
                        {
                            LineGraph = lineGraph,
                            SingleFlrLineList = singleFlrLines,
                            WellInfo =
                                new WellViewModel(new Well(exWcResult.WellIndex), experimentViewModel, null)
                                {
                                    WellName = $"Std.{stdCount + 1}"
                                },
                            WdAnalysisResult = exWcResult,
                            Assay = assay
                        };
                        this.flrGraphViewModelList.Add(graphModel);
                        stdCount++;
                    }
                }
            }

            this.plotter.Legend.Visibility = Visibility.Hidden;
            // The threshold range comes only from the normal well array, not from the imported
            // curves.
            initDragLine(singleFlrLineArray);

            this.setCurveColor();
            // Markers are added only when the current Ct setting allows editing the threshold, so
            // AnalysisSetting must be set before a rebuild.
            if (ExperimentHelper.CanEditThreshold(this.AnalysisSetting.CtSetting))
                drawPoints();
            doFilter();
            this.fitToView();            
        }

        private void setGraphColor(GraphColorDisplayType type)
        {
            foreach (var item in flrGraphViewModelList)
            {
                item.GraphColorDisplayType = type;
            }
        }

        /// <summary>
        /// Data source for the adjust line: x is FlrHorIndex, which is 1, and y follows the current
        /// scale mapping.
        /// </summary>
        EnumerableDataSource<SingleFlrLine> AdjuxstPoint;

        private ObservableCollection<SingleFlrLine> AdjustPoints = new ObservableCollection<SingleFlrLine>();

        /// <summary>
        /// Plotted adjust line, kept so that clearAllChildGraphs leaves it on the plotter across
        /// rebuilds.
        /// </summary>
        LineGraph AdjustChart = null;

        private LineGraph CreateFlrGraph(ObservableCollection<SingleFlrLine> source, Color c)
        {
            EnumerableDataSource<SingleFlrLine> ds = new EnumerableDataSource<SingleFlrLine>(source);
            dsList.Add(ds);

            // Cycle index + 1 goes on x so the first cycle sits at 1; y goes through the current
            // scale's mapping, and the source is registered in dsList so later scale changes reach
            // it.
            ds.SetXMapping(pi => pi.CycleIndex + 1);
            if (this.isCurrentLogMode)
            {
                ds.SetYMapping(logMapping);
            }
            else
            {
                ds.SetYMapping(linearMapping);
            }

            Pen p = new Pen(new SolidColorBrush(c), 1);
            var lg = plotter.AddLineGraph(ds, p, null);

            // Hover handlers drive the highlight and the tooltip.
            lg.MouseEnter += chart_MouseEnter;
            lg.MouseLeave += chart_MouseLeave;

            return lg;
        }

        private void clearAllChildGraphs()
        {
            // Removes every line and marker graph except the adjust line, disposing disposable
            // element markers first.
            for (int i = 0; i < this.plotter.Children.Count; i++)
            {
                var item = this.plotter.Children[i];
                if (item == AdjustChart)
                {
                    continue;
                }
                if (item is LineGraph || item is MarkerPointsGraph)
                {
                    if (item is ElementMarkerPointsGraph &&
                        (item as ElementMarkerPointsGraph).Marker is IDisposable)
                    {
                        ((item as ElementMarkerPointsGraph).Marker as IDisposable).Dispose();
                    }
                    this.plotter.Children.Remove(item);
                    // Steps the index back because the next child shifts into the removed slot.
                    i--;
                }
            }
        }

        /// <summary>
        /// One marker per model, rebuilt by drawPoints; each marker is tied to its FlrGraphModel,
        /// which showHiddenMakers matches through Data.
        /// </summary>
        private List<AnalysisCtPointChartMaker> markerList = new List<AnalysisCtPointChartMaker>();

        private void drawPoints()
        {
            markerList.Clear();

            // All markers share one composite marker, drawn on a single transparent graph with one
            // dummy point at the origin.
            CompositePointMarker compositePointMarker = new CompositePointMarker();
            var raw = new RawDataSource(new[] { new Point(0, 0) });
            
            foreach (var flrGraphModel in this.flrGraphViewModelList)
            {
                var marker = new AnalysisCtPointChartMaker(this.plotter, flrGraphModel)
                {
                    Fill = Brushes.Blue,
                };
                marker.IsLogModel = this.isCurrentLogMode;
                compositePointMarker.Markers.Add(marker);
                markerList.Add(marker);
            }

            plotter.AddLineGraph(raw, new Pen(Brushes.Transparent, 0), compositePointMarker, null);
        }

        public void showHiddenContainerContent(TargetSelectItem selectedItem)
        {
            // The container stays hidden without a setting, or when the named algorithm cannot
            // edit thresholds.
            if (this.AnalysisSetting != null)
            {
                var algs = UIServiceDataProvider.GetAlgorithmInfos(experiment);
                var curAlg = algs.FirstOrDefault(a => a.Name == this.AnalysisSetting.CtSetting.AlgorithmName);
                if (!curAlg.CanEditThreshold)
                {
                    setThresholdVisible(Visibility.Hidden);
                    return;
                }
                else
                {
                    setThresholdVisible(Visibility.Visible);
                }
            }
            else
            {
                setThresholdVisible(Visibility.Hidden);
                return;
            }

            // Otherwise it shows only for one assay, meaning an assay item or a detector item with
            // exactly one assay, and that assay's colour and display text go on the thumb; the
            // "all" item or no item hides it.
            if (selectedItem == null || selectedItem.IsAll)
            {
                setThresholdVisible(Visibility.Hidden);
            }
            else if (selectedItem.IsDetector)
            {
                if (selectedItem.Detector.Assays.Count != 1)
                {
                    setThresholdVisible(Visibility.Hidden);
                }
                else
                {
                    setThresholdVisible(Visibility.Visible);
                    setThumbInfo(selectedItem.Detector.Assays[0]);
                }
            }
            else if (selectedItem.IsAssay)
            {
                setThresholdVisible(Visibility.Visible);
                setThumbInfo(selectedItem.Assay);
            }
        }

        public void setThresholdVisible(Visibility vis)
        {
            this.containerThumbParent.Visibility = vis;
        }

        private void setThumbInfo(Assay a)
        {
            this.thumb.Background = new SolidColorBrush(a.RenderSetting.GetBackColor());
            this.thumb.ToolTip = a.GetDisplayString();
        }

        private void setDragLinePos(double y)
        {
            // The text shows the raw value rounded to 2 places, while the position uses log10 in
            // log mode, so 100 is placed at 2.
            this.txtThreshold.Text = Math.Round(y, 2).ToString();
            if (this.isCurrentLogMode)
            {
                y = Math.Log10(y);
            }
            containerThumbParent.Position = new Point(containerThumbParent.Position.X, y);
        }

        private void initDragLine(ObservableCollection<SingleFlrLine>[,] singleFlrLineArray)
        {
            // Scans every non-empty cell for the overall minimum and maximum intensity; only the
            // maximum sets the range.
            int rowCount = singleFlrLineArray.GetLength(0);
            int columnCount = singleFlrLineArray.GetLength(1);
            double min = double.MaxValue;
            double max = double.MinValue;
            var ThresholdMaxValueOld = ThresholdMaxValue;
            for (int channelIndex = 0; channelIndex < rowCount; channelIndex++)
            {
                for (int wellIndex = 0; wellIndex < columnCount; wellIndex++)
                {
                    ObservableCollection<SingleFlrLine> sfLines = singleFlrLineArray[channelIndex, wellIndex];

                    if (sfLines != null && sfLines.Count > 0)
                    {
                        var lineMin = sfLines.Min(l => l.Intensity);
                        if (lineMin < min)
                        {
                            min = lineMin;
                        }
                        var lineMax = sfLines.Max(l => l.Intensity);
                        if (lineMax > max)
                        {
                            max = lineMax;
                        }
                    }
                }
            }

            if (min != double.MaxValue && max != double.MinValue)
            {
                // The limit is 3% above the largest intensity and at least
                // AnalysisHelper.MaxThresholdWhenNoIntensity; a largest intensity of 5000 gives
                // 5150 when that floor is lower.
                this.ThresholdMaxValue = max * 1.03;
                if (this.ThresholdMaxValue < AnalysisHelper.MaxThresholdWhenNoIntensity)
                    this.ThresholdMaxValue = AnalysisHelper.MaxThresholdWhenNoIntensity;
            }
            else
            {
                // With no points at all the limit becomes null, which makes thumb_DragDelta ignore
                // drags.
                this.ThresholdMaxValue = null;
            }

            if (OnThresholdMaxValueChanged != null)
            {
                OnThresholdMaxValueChanged(this, new ChangedEventArgs<double?>(ThresholdMaxValueOld, ThresholdMaxValue));
            }
        }

        /// <summary>
        /// 取得well index为w,通道为c的计算结果
        /// </summary>
        private CtWcResult getAnalysisResult(WellViewModel wvm, int c, int w)
        {
            // Looks the result up by well index and zero-based channel, narrowed to short and
            // byte; returns null when ShowGraph received no result.
            if (this.analysisResult != null)
            {
                return this.analysisResult.GetWcResult((short)w, (byte)c);
            }
            return null;
        }

        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            // The plate type maps the flat index to a point whose Y is the row in WellList and
            // whose X is the column.
            System.Drawing.Point pt = experiment.Plate.PlateType.GetWellLocation(idx);
            return wells[pt.Y].RowWells[pt.X];
        }

        private double GetCurrentX()
        {
            System.Windows.Point dataPos = getmousePosInData();
            double currentX = dataPos.X;
            return currentX;
        }

        private Point getmousePosInData()
        {
            // The position is taken relative to the viewport and mapped into data units, so in log
            // mode Y is log10 of intensity.
            Point screenPos = Mouse.GetPosition(this.plotter.Viewport);
            CoordinateTransform t = plotter.Viewport.Transform;
            Point dataPos = CoordinateTransformExtensions.ScreenToData(screenPos, t);
            return dataPos;
        }

        private double getCurrentY()
        {
            System.Windows.Point dataPos = getmousePosInData();
            double currentY = dataPos.Y;
            return currentY;
        }

        private double getCurrentY(List<Point> pointList, double currentX)
        {
            // Interpolates the line's y at currentX through GraphHelper and falls back to the
            // pointer's own data y when that throws.
            try
            {
                return GraphHelper.GetYCrossValue(pointList, currentX);
            }
            catch
            {
                return this.getCurrentY();
            }
        }

        /// <summary>
        /// Loaded from resources on the first tooltip and reused; each tooltip gets fresh content
        /// from it.
        /// </summary>
        DataTemplate toolTipDataTemplate = null;

        private FrameworkElement GetToopTipContent(FlrGraphModel fgm)
        {
            if (fgm == null) return null;

            if (this.toolTipDataTemplate == null)
            {
                toolTipDataTemplate = this.FindResource("toolTipTemplate") as DataTemplate;
            }
            var p = toolTipDataTemplate.LoadContent() as DockPanel;
            GraphTooltipModel t = new GraphTooltipModel();
            WellViewModel wvm = fgm.WellInfo;
            // Sample name and id rows are shown only when StringHelper finds the value non-empty;
            // otherwise they are flagged hidden.
            if (!StringHelper.IsNullOrEmptyOrBackspace(wvm.SampleName))
            {
                t.SampleName = wvm.SampleName;
            }
            else
            {
                t.IsShowSampleName = false;
            }

            if (!StringHelper.IsNullOrEmptyOrBackspace(wvm.SampleId))
            {
                t.SampleId = wvm.SampleId;
            }
            else
            {
                t.IsShowSampleId = false;
            }
            string s = fgm.GetWellTargetInfoString();
            t.CustomString = s;
            //算横坐标纵坐标
            var pointList = fgm.SingleFlrLineList.Select(s1 => new Point(s1.CycleIndex + 1, s1.Intensity)).ToList();
            double xValue_ = this.GetCurrentX();
            var xValue = Math.Round(xValue_, 2).ToString();
            var CurrentYValue = this.getCurrentY(pointList, xValue_);
            string YValue = Math.Round(CurrentYValue, 2).ToString();

            t.XValue = xValue;
            t.YValue = YValue;
            // Ct and concentration appear only for lines that carry a result.
            if (fgm.WdAnalysisResult != null)
            {
                t.CtValue = Math.Round(fgm.WdAnalysisResult.Ct, 2).ToString();
                t.Concentration = Math.Round(fgm.WdAnalysisResult.Concentration, 2).ToString();
            }
            p.DataContext = t;
            return p;
        }

        private void clearViewportUIContainer()
        {
            // Removes every ViewportUIContainer child, stepping the index back after each removal.
            for (int i = 0; i < this.plotter.Children.Count; i++)
            {
                var item = this.plotter.Children[i];
                if (item is ViewportUIContainer)
                {
                    this.plotter.Children.Remove(item);
                    i--;
                }
            }
        }

        public void Dispose()
        {
            // Removes the line, marker and container children from the plotter; the adjust line is
            // kept because clearAllChildGraphs skips it.
            this.clearAllChildGraphs();
            this.clearViewportUIContainer();
        }

        /// <summary>
        /// The log scale maps intensity to log10, and a zero or negative intensity is plotted at 0;
        /// 1000 maps to 3.
        /// </summary>
        static Func<SingleFlrLine, double> logMapping = i => i.Intensity > 0 ? Math.Log10(i.Intensity) : 0;
        static Func<SingleFlrLine, double> linearMapping = i => i.Intensity;
        /// <summary>
        /// Set in the constructor from the axis, before any switch to the log scale.
        /// </summary>
        private ITicksProvider<double> DefaultYTicksProvider = null;
    }
}
