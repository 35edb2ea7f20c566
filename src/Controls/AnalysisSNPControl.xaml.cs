/*
 * Plots each well's SNP analysis result as a coloured scatter point on a DynamicDataDisplay
 * plotter and lets the user reclassify, filter and select those points. Assigning ExperimentVM
 * drives a full rebuild: in Ct mode the two threshold thumbs are placed and genotypes are
 * recomputed from them, then the points are drawn, filtered by the selected target and counted per
 * genotype. In fluorescence mode a cycle slider re-runs the analysis service for another cycle
 * instead. Dragging a threshold, moving the slider, choosing a manual call or a target, and range
 * selection all reuse the shared point lists and dictionaries. Results and changes are reported to
 * the host through public events.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.ViewportConstraints;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows.Controls.Primitives;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Interaction logic for AnalysisSNPControl.xaml
    /// </summary>
    public partial class AnalysisSNPControl : UserControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set after a manual genotype call from the drop-down list; when any detector setting
        /// keeps manual calls, the next ExperimentVM assignment skips threshold reclassification so
        /// the manual calls survive. The setter resets it once it has redrawn.
        /// </summary>
        private bool ddbCallBool = false;

        #endregion

        #region Constructors

        public AnalysisSNPControl()
        {
            InitializeComponent();
            InitDropDownItems();
            // Plotter zoom events are re-raised with this control as sender so hosts need not
            // reach into the plotter.
            plotter.OnZoomIn += (s, e) =>
            {
                if (OnZoomIn != null) OnZoomIn(this, e);
            };
            plotter.OnZoomOut += (s, e) =>
            {
                if (OnZoomOut != null) OnZoomOut(this, e);
            };
            lbKind.SelectionChanged += lbKind_SelectionChanged;
            cmbTarget.SelectionChanged += cmbTarget_SelectionChanged;
            plotter.SelectionMouseNavigation.OnRangeSelected += SelectionMouseNavigation_OnRangeSelected;
            plotter.LegendVisible = false;
        }

        /// <summary>
        /// ShowHiddenGraphs must run before createDetails and the highlight, because both only
        /// count or mark points whose marker is Visible under the new target filter.
        /// </summary>
        private void cmbTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowHiddenGraphs();
            createDetails();
            HeihtLightSelectedPoints();
            plotter.FitToView();
        }

        #endregion

        #region Event Handlers

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Binding needs the experiment's targets, so nothing happens until ExperimentVM has
            // been assigned.
            if (null == ExperimentVM) return;

            ComboBoxHelper.BindTargetSelectComboBox(cmbTarget, ExperimentVM.Experiment, false);

            // Selecting the first target raises cmbTarget_SelectionChanged, which applies the
            // filter, counts and fit for the initial view.
            if (cmbTarget.Items.Count > 0 && cmbTarget.SelectedIndex == -1)
            {
                cmbTarget.SelectedIndex = 0;
            }
        }

        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        public event EventHandler<AddedEventArgs<SnpWdResult>> OnPointSelectionChanged;
        public event EventHandler<EventArgs> OnCycleChangedReAnalysised;
        public event EventHandler<EventArgs> OnIsManualChanged;

        private void setSelectedCall()
        {
            // Only selected wells whose point is currently visible get the new call; the event
            // below is raised even when nothing was selected.
            var selected = SelectedVisibleResult;
            if (selected.Count > 0)
            {
                foreach (var res in selected)
                {
                    // lbKind is bound to a SnpGenotype-to-text dictionary, so the selected item is
                    // a KeyValuePair and its Key is the chosen genotype.
                    resetSnpGenotype(res, ((KeyValuePair<SnpGenotype, string>)lbKind.SelectedItem).Key);
                }
            }
            if (OnIsManualChanged != null)
            {
                OnIsManualChanged(this, EventArgs.Empty);
            }
        }

        public System.Collections.Generic.List<SnpWdResult> SelectedResult
        {
            get
            {
                var list = new System.Collections.Generic.List<SnpWdResult>();
                if (null != SelectedWell)
                {
                    foreach (var item in SelectedWell)
                    {
                        // FirstOrDefault takes the first plotted entry for the well index, so a
                        // well with several detectors contributes at most one result here.
                        var flr = pointGraphViewModelList.FirstOrDefault(p => p.WellInfo.WellIndex == item.WellIndex);
                        if (flr != null)
                        {
                            list.Add(flr.WdSnpAnalysisResult);
                        }
                    }
                }
                return list;
            }
        }

        public System.Collections.Generic.List<SnpWdResult> SelectedVisibleResult
        {
            get
            {
                var list = new System.Collections.Generic.List<SnpWdResult>();
                if (null != SelectedWell)
                {
                    foreach (var item in SelectedWell)
                    {
                        // Same lookup as SelectedResult, but entries hidden by the target filter
                        // are ignored.
                        var flr = pointGraphViewModelList.FirstOrDefault(p => p.WellInfo.WellIndex == item.WellIndex
                            && p.LineAndMarker.MarkerGraph.Visibility == System.Windows.Visibility.Visible);
                        if (flr != null)
                        {
                            list.Add(flr.WdSnpAnalysisResult);
                        }
                    }
                }
                return list;
            }
        }

        public System.Collections.Generic.List<LineAndMarker<MarkerPointsGraph>> SelectedPointsGraph
        {
            get
            {
                var selected = new System.Collections.Generic.List<LineAndMarker<MarkerPointsGraph>>();
                if (null != SelectedWell)
                {
                    foreach (var item in SelectedWell)
                    {
                        // Omitted wells are never highlighted, even when selected.
                        if (!item.Well.Omit)
                        {
                            var ll = pointGraphViewModelList.FirstOrDefault(p => p.WellInfo.WellIndex == item.WellIndex && p.LineAndMarker.MarkerGraph.Visibility == Visibility.Visible);
                            if (ll != null)
                            {
                                selected.Add(ll.LineAndMarker);
                            }
                        }
                    }
                }
                return selected;
            }
        }

        #endregion

        #region Public Properties

        private ExperimentViewModel experiment;
        public ExperimentViewModel ExperimentVM
        {
            set
            {
                experiment = value;
                // Without a result there is nothing to plot; the previous graphs stay on screen
                // and ddbCallBool is not reset.
                if (experiment != null && experiment.Experiment.HasResult())
                {
                    if (!IsSnpAnalysisDataKindFluorescence)
                    {
                        // No detector keeps manual calls, so genotypes are always recomputed from
                        // the thresholds.
                        if (experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings.Where(x => x.IsKeepManualCalls).Count() == 0)
                        {
                            SetContainerThumbParen();
                            SetGenotypeResult();
                        }
                        else
                        {
                            SetContainerThumbParen();
                            // A manual call was just made and manual calls are kept, so only the
                            // thumbs are positioned and the stored genotypes are left as set.
                            if (!ddbCallBool)
                            {
                                SetGenotypeResult();
                            }

                        }

                        containerThumbParentX.Visibility = System.Windows.Visibility.Visible;
                        containerThumbParentY.Visibility = System.Windows.Visibility.Visible;
                        spThreshold.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        containerThumbParentX.Visibility = System.Windows.Visibility.Hidden;
                        containerThumbParentY.Visibility = System.Windows.Visibility.Hidden;
                        spThreshold.Visibility = Visibility.Hidden;
                    }
                    // Order matters: old series are removed before the bounding line and points
                    // are added, and the target filter is applied before the per-genotype counts,
                    // which count visible points only.
                    InitCycCount();
                    clearOldData();
                    DrawLineGraph();
                    DrawGraph();
                    ShowHiddenGraphs();
                    createDetails();
                    plotter.FitToView();

                    ddbCallBool = false;
                }
            }
            get { return experiment; }
        }

        /// <summary>
        /// Both shortcuts dereference ExperimentVM, so they may only be used after an experiment
        /// has been assigned.
        /// </summary>
        private AnalysisResult AnalysisResult => ExperimentVM.Experiment.Analysis.Result;

        private SnpResult SnpResult => AnalysisResult.SnpResult;

        /// <summary>
        /// Static, so the stacking counter is shared by every instance of this control; it starts
        /// above the ZIndex of 1 that new points get, so highlighted points draw on top.
        /// </summary>
        private static int PointZIndex = 2;

        #endregion

        #region Private Methods

        /// <summary>
        /// Setting SelectedIndex to -1 at the end re-enters this handler, and this early return
        /// stops that re-entry from applying a call.
        /// </summary>
        private void lbKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbKind.SelectedIndex == -1)
            {
                return;
            }
            // The list behaves as a one-shot menu: the drop-down closes, the call is applied, and
            // the selection is cleared so the same genotype can be chosen again.
            ddbCall.IsOpen = false;
            ddbCallBool = true;
            if (lbKind.SelectedItem != null)
            {
                setSelectedCall();
                createDetails();
            }
            lbKind.SelectedIndex = -1;
        }

        private void InitDropDownItems()
        {
            lbKind.ItemsSource = createSnpGenotypeDic();
            lbKind.SelectedValuePath = "Key";
            lbKind.DisplayMemberPath = "Value";
        }

        /// <summary>
        /// Adds the five genotypes in a fixed order; Dictionary.Add throws if the same genotype is
        /// added twice.
        /// </summary>
        private Dictionary<SnpGenotype, string> createSnpGenotypeDic()
        {
            var list = new Dictionary<SnpGenotype, string>();
            createSnpGenotypeDic(list, SnpGenotype.Hetero);
            createSnpGenotypeDic(list, SnpGenotype.Homo1);
            createSnpGenotypeDic(list, SnpGenotype.Homo2);
            createSnpGenotypeDic(list, SnpGenotype.NTC);
            createSnpGenotypeDic(list, SnpGenotype.Undetermined);
            return list;
        }

        private void createSnpGenotypeDic(Dictionary<SnpGenotype, string> dic, SnpGenotype type)
        {
            dic.Add(type, EnumHelper.GetLocalizationString(type));
        }

        /// <summary>
        /// Each call raises the shared Z counter by one, so the newest selection is stacked above
        /// any earlier highlighted points.
        /// </summary>
        private void HeihtLightSelectedPoints()
        {
            PointZIndex++;
            // Previous highlights are reset to the transparent normal pen before the new selection
            // is marked, so only the current selection stays outlined.
            foreach (var item in lastHeihtLightedPoint)
            {
                item.Pen.Brush = normalPen.Brush;
                item.Pen.Thickness = normalPen.Thickness;
            }
            lastHeihtLightedPoint.Clear();
            foreach (var item in SelectedPointsGraph)
            {
                item.MarkerGraph.ZIndex = PointZIndex;
                var marker = item.MarkerGraph;
                // Every marker is created as a CirclePointMarker in createPoints, so this cast
                // finds a pen to change.
                var c = marker.Marker as CirclePointMarker;
                c.Pen.Brush = heihtLightPen.Brush;
                c.Pen.Thickness = heihtLightPen.Thickness;
                lastHeihtLightedPoint.Add(c);
            }
        }

        private System.Windows.Media.Pen heihtLightPen = new System.Windows.Media.Pen(new SolidColorBrush(UIColorTables.Genotype.Selected), 2);
        private System.Windows.Media.Pen normalPen = new System.Windows.Media.Pen(new SolidColorBrush(System.Windows.Media.Colors.Transparent), 1);

        /// <summary>
        /// Holds the wells last selected by the host; assigning a non-null list re-highlights
        /// immediately, while null only clears the reference.
        /// </summary>
        private IList<WellViewModel> chaceSelectedWell = null;

        public IList<WellViewModel> SelectedWell
        {
            get { return chaceSelectedWell; }
            set
            {
                chaceSelectedWell = value;
                if (value != null)
                {
                    HeihtLightSelectedPoints();
                }
            }
        }

        /// <summary>
        /// One entry per drawn result, linking the well, assay, analysis result and marker graph;
        /// rebuilt by DrawGraph after each clear.
        /// </summary>
        private List<FlrGraphModel> pointGraphViewModelList = new List<FlrGraphModel>();
        /// <summary>
        /// Markers currently outlined with the highlight pen, kept so the next highlight can
        /// restore them.
        /// </summary>
        private List<Microsoft.Research.DynamicDataDisplay.PointMarkers.CirclePointMarker> lastHeihtLightedPoint = new List<Microsoft.Research.DynamicDataDisplay.PointMarkers.CirclePointMarker>();

        /// <summary>
        /// Converts every well result into a point and registers it, skipping results whose well
        /// has no targets or no target named like the result's detector.
        /// </summary>
        private void DrawGraph()
        {
            foreach (var item in SnpResult.WdResults)
            {
                var pen = new Pen();
                var c = getColorWithSnpGenotype(item.Genotype);

                Point p;
                if (!IsSnpAnalysisDataKindFluorescence)
                {
                    // In Ct mode a value of 0 is drawn at the upper axis edge from
                    // GetGenotypeMaxData. For example, with a 40-cycle Step stage and Y values up
                    // to 38, a result (0, 25) is plotted at (41, 25).
                    if (item.Data[0] == 0 && item.Data[1] == 0)
                    {
                        p = new Point(GetGenotypeMaxData()[0], GetGenotypeMaxData()[1]);
                    }
                    else if (item.Data[0] == 0 && item.Data[1] != 0)
                    {
                        p = new Point(GetGenotypeMaxData()[0], item.Data[1]);
                    }
                    else if (item.Data[0] != 0 && item.Data[1] == 0)
                    {
                        p = new Point(item.Data[0], GetGenotypeMaxData()[1]);
                    }
                    else
                    {
                        p = new Point(item.Data[0], item.Data[1]);
                    }
                }
                else
                {
                    p = new Point(item.Data[0], item.Data[1]);
                }

                var flr = new FlrGraphModel();
                flr.WellInfo = getWellsFromWellViewModel(item.WellIndex);

                var detectorName = item.DetectorName;

                if (flr.WellInfo.Targets.Count <= 0) continue;
                var targetList = flr.WellInfo.Targets;
                var targetViewModel = targetList.FirstOrDefault(t => t.TargetName == detectorName);
                if (targetViewModel == null) continue;
                flr.Assay = targetViewModel.DetectorViewModel.Assay;

                flr.WdSnpAnalysisResult = item;
                // The series key combines well and channel, e.g. well 5 on channel 2 gives 5002; a
                // repeated key appends the point to the existing series instead of creating a new
                // marker graph.
                var id = item.WellIndex * 1000 + flr.Assay.ChannelIndex;
                var pointGraph = createPoint(id, p, c, pen);
                flr.LineAndMarker = pointGraph;
                flr.LineAndMarker.MarkerGraph.ToolTip = GetToopTipContent(flr);
                // Recolouring here matters after a cycle change or threshold drag, when
                // createPoints reuses an existing marker whose fill still shows the previous
                // genotype.
                setPointSnpGenotype(pointGraph, item.Genotype);
                pointGraphViewModelList.Add(flr);
            }
        }

        /// <summary>
        /// Per-series point collections and marker graphs, keyed like DrawGraph's well/channel id;
        /// both dictionaries are filled and cleared together.
        /// </summary>
        private Dictionary<int, ObservableCollection<Point>> pointDic = new Dictionary<int, ObservableCollection<Point>>();
        private Dictionary<int, LineAndMarker<MarkerPointsGraph>> markerDic = new Dictionary<int, LineAndMarker<MarkerPointsGraph>>();

        /// <summary>
        /// Raised while InitCycCount configures the slider so its ValueChanged handler ignores
        /// those programmatic changes.
        /// </summary>
        private bool setCyccount = false;

        /// <summary>
        /// Full reset used before a complete redraw: series, dictionaries and the model list are
        /// all dropped.
        /// </summary>
        private void clearOldData()
        {
            clearAllChildGraphs();
            pointGraphViewModelList.Clear();
        }

        private void clearAllChildGraphs()
        {
            foreach (var item in pointDic)
            {
                item.Value.Clear();
            }
            pointDic.Clear();

            markerDic.Clear();
            // Removing a child shifts the later ones down, so the index steps back to avoid
            // skipping the next child; children of other types such as the threshold thumbs are
            // kept.
            for (int i = 0; i < plotter.Children.Count; i++)
            {
                var c = plotter.Children[i];
                if (c is LineGraph || c is MarkerPointsGraph)
                {
                    plotter.Children.Remove(c);
                    i--;
                }
            }
        }

        /// <summary>
        /// Lighter reset for in-place redraws: the point collections are emptied but the
        /// dictionaries and plotter children stay, so DrawGraph refills the existing series through
        /// createPoints' reuse branch.
        /// </summary>
        private void clearDataForCycleChanged()
        {
            foreach (var item in pointDic)
            {
                item.Value.Clear();
            }
            pointGraphViewModelList.Clear();
        }

        private LineAndMarker<MarkerPointsGraph> createPoint(int idx, Point point, System.Windows.Media.Color c, System.Windows.Media.Pen pen)
        {
            return createPoints(idx, new Point[] { point }, c, pen).First();
        }

        /// <summary>
        /// The first point for an id creates an observable data source and a graph with a
        /// transparent zero-width line, so only the 10-pixel circle shows. Later points for that id
        /// are added to the same collection, which updates the graph through the data source.
        /// </summary>
        private System.Collections.Generic.List<LineAndMarker<MarkerPointsGraph>> createPoints(int idx, Point[] points, System.Windows.Media.Color c, System.Windows.Media.Pen pen)
        {
            var list = new System.Collections.Generic.List<LineAndMarker<MarkerPointsGraph>>();
            foreach (var item in points)
            {
                if (!pointDic.ContainsKey(idx))
                {
                    var rawData = new ObservableCollection<Point>();
                    rawData.Add(item);
                    var ds = new EnumerableDataSource<Point>(rawData);
                    ds.SetXMapping(p => p.X);
                    ds.SetYMapping(p => p.Y);
                    var marker = plotter.AddLineGraph(ds,
                        new Pen(System.Windows.Media.Brushes.Transparent, 0),
                        new CirclePointMarker
                        {
                            Fill = new SolidColorBrush(c),
                            Pen = pen,
                            Size = 10
                        },
                        null);
                    marker.MarkerGraph.ZIndex = 1;
                    list.Add(marker);
                    plotter.LegendVisible = false;
                    markerDic.Add(idx, marker);
                    pointDic.Add(idx, rawData);
                }
                else
                {
                    var collection = pointDic[idx];
                    list.Add(markerDic[idx]);
                    collection.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Only the first detector setting decides the mode for the whole control; it reads the
        /// field directly, so an experiment must be assigned first.
        /// </summary>
        private bool IsSnpAnalysisDataKindFluorescence => experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.Fluorescence;

        private void InitCycCount()
        {
            if (IsSnpAnalysisDataKindFluorescence == false)
            {
                gridCyc.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                gridCyc.Visibility = System.Windows.Visibility.Visible;
                setCyccount = true;
                // The slider is 1-based while the stored CycleIndex is 0-based, hence the +1 here
                // and the -1 when re-analysing.
                sldCyc.Minimum = 1;
                sldCyc.Maximum = ExperimentVM.Experiment.Analysis.CtData.GetCycleCount();
                sldCyc.Value = ExperimentVM.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].CycleIndex + 1;
                sldCyc.Ticks = getTicks(sldCyc.Maximum);
                sldCyc.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
                sldCyc.AutoToolTipPrecision = 0;
                sldCyc.AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.TopLeft;
                sldCyc.SmallChange = 1;
                sldCyc.LargeChange = 5;
                // Resetting to -1 ensures the next user move re-analyses even if it lands on the
                // value set above.
                lastSldValue = -1;
                setCyccount = false;
            }
        }

        /// <summary>
        /// Ticks every 5 cycles plus the maximum, with 1 inserted at the front. For a maximum of 42
        /// this gives 1, 0, 5, …, 40, 42.
        /// </summary>
        private DoubleCollection getTicks(double maxValue)
        {
            var dc = new DoubleCollection();
            int i = 0;
            while (i <= maxValue)
            {
                addDouble(dc, i);
                i += 5;
            }
            // After the loop i is always past maxValue, so this branch always runs; for a maximum
            // that is a multiple of 5 the Contains check in addDouble stops it being added twice.
            if (i != maxValue)
            {
                addDouble(dc, maxValue);
            }
            dc.Insert(0, 1);
            return dc;
        }

        private void addDouble(DoubleCollection dc, double dou)
        {
            if (dc.Contains(dou) == false)
            {
                dc.Add(dou);
            }
        }

        private void sldCyc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ExperimentVM == null) return;
            if (IsSnpAnalysisDataKindFluorescence == false) return;
            if (setCyccount) return;
            // The slider value is rounded to a whole cycle, and moves that stay on the same cycle
            // are ignored so the analysis runs once per cycle change.
            var v = (int)Math.Round(e.NewValue, 0);
            if (v == lastSldValue)
            {
                return;
            }
            lastSldValue = v;
            // The analysis service recomputes the SNP results for the chosen 0-based cycle before
            // the points are cleared and redrawn from SnpResult.
            ServiceHelper.GetAnalysisService().ExcuteForSnpCycleChanged(ExperimentVM.Experiment, v - 1);
            clearDataForCycleChanged();
            DrawGraph();
            plotter.FitToView();
            createDetails();
            if (OnCycleChangedReAnalysised != null)
            {
                OnCycleChangedReAnalysised(this, new EventArgs());
            }
        }

        private int lastSldValue = -1;

        /// <summary>
        /// GetWellLocation gives a location whose Y indexes the plate row and X the well within
        /// that row.
        /// </summary>
        private WellViewModel getWellsFromWellViewModel(int idx)
        {
            var plateVM = ExperimentVM.PlateSettingViewModel.Wells;
            var wv = ExperimentVM.Experiment.Plate.PlateType.GetWellLocation(idx);
            return plateVM[wv.Y].RowWells[wv.X];
        }

        /// <summary>
        /// Count text blocks per genotype, created once by createSingleDetail and updated on later
        /// calls.
        /// </summary>
        private Dictionary<SnpGenotype, TextBlock> detailDic = new Dictionary<SnpGenotype, TextBlock>();

        /// <summary>
        /// Any genotype not matched below falls through to the NTC colour.
        /// </summary>
        private System.Windows.Media.Color getColorWithSnpGenotype(SnpGenotype type)
        {
            if (type == SnpGenotype.Undetermined)
            {
                return UIColorTables.Genotype.Undetermined;
            }
            else if (type == SnpGenotype.Homo1)
            {
                return UIColorTables.Genotype.Homozygote1;
            }
            else if (type == SnpGenotype.Homo2)
            {
                return UIColorTables.Genotype.Homozygote2;
            }
            else if (type == SnpGenotype.Hetero)
            {
                return UIColorTables.Genotype.Heterozygote;
            }
            else
            {
                return UIColorTables.Genotype.NTC;
            }
        }

        /// <summary>
        /// Marker and line graph of each entry are shown or collapsed together according to the
        /// target filter; collapsed points drop out of the counts, highlights and visible
        /// selections.
        /// </summary>
        public void ShowHiddenGraphs(TargetSelectItem targetItem)
        {
            var func = FlrGraphFilterHelper.GetTargetSelectFilter(targetItem);
            foreach (var item in pointGraphViewModelList)
            {

                var v = func(item) ? Visibility.Visible : Visibility.Collapsed;
                item.LineAndMarker.MarkerGraph.Visibility = item.LineAndMarker.LineGraph.Visibility = v;
            }
        }

        public void ShowHiddenGraphs()
        {
            var selectedTarget = cmbTarget.SelectedItem as TargetSelectItem;
            ShowHiddenGraphs(selectedTarget);
        }

        /// <summary>
        /// The first call builds the five legend rows; later calls only refresh their counts, and
        /// createSingleDetail then returns null, which is discarded.
        /// </summary>
        private void createDetails()
        {
            if (panelDetail.Children.Count > 0)
            {
                createSingleDetail(SnpGenotype.Hetero);
                createSingleDetail(SnpGenotype.Homo1);
                createSingleDetail(SnpGenotype.Homo2);
                createSingleDetail(SnpGenotype.NTC);
                createSingleDetail(SnpGenotype.Undetermined);
            }
            else
            {
                panelDetail.Children.Add(createSingleDetail(SnpGenotype.Hetero));
                panelDetail.Children.Add(createSingleDetail(SnpGenotype.Homo1));
                panelDetail.Children.Add(createSingleDetail(SnpGenotype.Homo2));
                panelDetail.Children.Add(createSingleDetail(SnpGenotype.NTC));
                panelDetail.Children.Add(createSingleDetail(SnpGenotype.Undetermined));
            }
        }

        private StackPanel createSingleDetail(SnpGenotype type)
        {
            // Counts only points left visible by the target filter, so the legend matches what the
            // plot shows.
            var count = pointGraphViewModelList.Count(p => p.WdSnpAnalysisResult.Genotype == type && p.LineAndMarker.MarkerGraph.Visibility == System.Windows.Visibility.Visible);
            if (detailDic.ContainsKey(type))
            {
                detailDic[type].Text = count.ToString();
                return null;
            }
            else
            {
                var sp = new StackPanel();
                sp.Margin = new System.Windows.Thickness(40, 0, 0, 0);
                sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
                var c = getColorWithSnpGenotype(type);
                var brush = new SolidColorBrush(c);
                var el = new Ellipse();
                el.Height = 15;
                el.Width = 15;
                el.Fill = brush;
                sp.Children.Add(el);

                var tx1 = new TextBlock();
                tx1.Margin = new System.Windows.Thickness(3, 0, 0, 0);
                tx1.Foreground = brush;
                Style style1 = (Style)FindResource("CustomGrayFontStyle");
                tx1.Style = style1;
                tx1.Text = EnumHelper.GetLocalizationString(type);
                sp.Children.Add(tx1);

                var tx2 = new TextBlock();
                tx2.Margin = new System.Windows.Thickness(10, 0, 0, 0);
                tx2.Style = (Style)FindResource("CustomGrayFontStyle");
                tx2.Text = count.ToString();
                sp.Children.Add(tx2);
                if (!detailDic.ContainsKey(type))
                {
                    detailDic.Add(type, tx2);
                }
                return sp;
            }
        }

        private DataTemplate toolTipDataTemplate = null;

        private FrameworkElement GetToopTipContent(FlrGraphModel fgm)
        {
            if (fgm == null)
            {
                return null;
            }
            // The template is looked up once and cached, but LoadContent gives each point its own
            // tooltip element.
            if (toolTipDataTemplate == null)
            {
                toolTipDataTemplate = (DataTemplate)FindResource("toolTipTemplate");
            }

            DockPanel toolTipElement = toolTipDataTemplate.LoadContent() as DockPanel;

            var model = new GraphTooltipModel();
            var wellInfo = fgm.WellInfo;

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
            var customString = wellInfo.Well.Name + " : " + fgm.Assay.Detector.Name;
            model.CustomString = customString;
            model.WellName = wellInfo.Well.Name;

            if (fgm.WdSnpAnalysisResult != null)
            {
                // A zero channel value is shown as "-", matching the edge placement used when
                // drawing; other values are rounded to two decimals, e.g. 31.456 becomes "31.46".
                if (fgm.WdSnpAnalysisResult.Data[0] == 0)
                    model.XValue = "-";
                else
                    model.XValue = Math.Round(fgm.WdSnpAnalysisResult.Data[0], 2).ToString();
                if (fgm.WdSnpAnalysisResult.Data[1] == 0)
                    model.YValue = "-";
                else
                    model.YValue = Math.Round(fgm.WdSnpAnalysisResult.Data[1], 2).ToString();
            }

            toolTipElement.DataContext = model;
            return toolTipElement;
        }

        /// <summary>
        /// Cleared while one selection check box unchecks the other, so that box's Unchecked
        /// handler does not apply the intermediate state; only the final state is applied.
        /// </summary>
        bool canChangeCheckStatus = true;
        private void setCheckStatus()
        {
            if (!canChangeCheckStatus)
            {
                return;
            }
            // Neither box checked restores the default pan and zoom navigation; each box alone
            // switches the plotter to its selection mode.
            if (chkCustomSelection.IsChecked == false && chkRectSelection.IsChecked == false)
            {
                plotter.NavigationBehavior = NavigationBehavior.Default;
                plotter.LegendVisible = false;
            }
            else if (chkRectSelection.IsChecked == true && chkCustomSelection.IsChecked == false)
            {
                plotter.NavigationBehavior = NavigationBehavior.Select;
                plotter.SelectionMouseNavigation.SelectionMode = SelectionMode.RectSelect;
                plotter.LegendVisible = false;
            }
            else if (chkRectSelection.IsChecked == false && chkCustomSelection.IsChecked == true)
            {
                plotter.NavigationBehavior = NavigationBehavior.Select;
                plotter.SelectionMouseNavigation.SelectionMode = SelectionMode.CustomSelect;
                plotter.LegendVisible = false;
            }
        }

        /// <summary>
        /// The two selection modes exclude each other: checking one unchecks the other before the
        /// navigation mode is updated.
        /// </summary>
        private void chkRectSelection_Checked(object sender, RoutedEventArgs e)
        {
            if (chkCustomSelection.IsChecked.GetValueOrDefault())
            {
                canChangeCheckStatus = false;
                chkCustomSelection.IsChecked = false;
                canChangeCheckStatus = true;
            }
            setCheckStatus();
        }

        private void chkRectSelection_Unchecked(object sender, RoutedEventArgs e)
        {
            setCheckStatus();
        }

        private void chkCustomSelection_Checked(object sender, RoutedEventArgs e)
        {
            if (chkRectSelection.IsChecked.GetValueOrDefault())
            {
                canChangeCheckStatus = false;
                chkRectSelection.IsChecked = false;
                canChangeCheckStatus = true;
            }
            setCheckStatus();
        }

        private void chkCustomSelection_Unchecked(object sender, RoutedEventArgs e)
        {
            setCheckStatus();
        }

        /// <summary>
        /// The hit test uses the plotted positions, so a zero channel value is tested at the axis
        /// edge where DrawGraph draws it.
        /// </summary>
        private void SelectionMouseNavigation_OnRangeSelected(GraphSelectedRange selectedRange)
        {
            var selectedValue = new System.Collections.Generic.List<SnpWdResult>();
            // Every entry is tested, including points hidden by the target filter.
            foreach (var item in pointGraphViewModelList)
            {
                var data = new Point(item.WdSnpAnalysisResult.Data[0], item.WdSnpAnalysisResult.Data[1]);
                if (!IsSnpAnalysisDataKindFluorescence)
                {
                    if (data.X == 0) data.X = GetGenotypeMaxData()[0];
                    if (data.Y == 0) data.Y = GetGenotypeMaxData()[1];
                }
                if (selectedRange.ContainsData(data))
                {
                    selectedValue.Add(item.WdSnpAnalysisResult);
                }
            }
            // The event is raised only when at least one point lies inside the selected range.
            if (selectedValue.Count != 0 && OnPointSelectionChanged != null) OnPointSelectionChanged(this, new AddedEventArgs<SnpWdResult>(selectedValue));
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Clears every graph and collection; assigning null to ExperimentVM and SelectedWell only
        /// drops the references, because both setters skip their redraw and highlight work on null.
        /// </summary>
        public void Dispose()
        {
            plotter.Children.Clear();

            foreach (var item in pointDic)
            {
                item.Value.Clear();
            }
            pointDic.Clear();

            markerDic.Clear();

            SelectedPointsGraph.Clear();

            pointGraphViewModelList.Clear();
            lastHeihtLightedPoint.Clear();

            ExperimentVM = null;

            SelectedWell = null;
        }

        #endregion
        /// <summary>
        /// Positions the threshold thumbs from the first detector setting. When both thresholds are
        /// 0, defaults come from the longest Step stage: 35 cycles or fewer gives 32. Longer runs
        /// store the cycle count minus 3 in the settings (40 cycles gives 37), while the thumbs and
        /// text use the runtime cycle count minus 3.
        /// </summary>
        private void SetContainerThumbParen()
        {
            var tempX = experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold;
            var tempY = experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold;
            if (tempX == 0 && tempY == 0)
            {
                int tag = 0;
                foreach (var item in ExperimentVM.Experiment.RunInfo.Program.Stages)
                {
                    if (item.CycleCount > tag && item.StageType == RunStageType.Step)
                        tag = item.CycleCount;
                }

                if (tag <= 35)
                {
                    experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold = 32;
                    tempX = 32;
                    experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold = 32;
                    tempY = 32;
                }
                else
                {
                    experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold = tag - 3;
                    tempX = ExperimentVM.Experiment.RuntimeInfo.CycleCount - 3;
                    experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold = tag - 3;
                    tempY = ExperimentVM.Experiment.RuntimeInfo.CycleCount - 3;
                }
            }

            containerThumbParentX.Position = new System.Windows.Point(tempX, 0);
            containerThumbParentY.Position = new System.Windows.Point(0, tempY);
            txtXThreshold.Text = tempX.ToString("0.##");
            txtYThreshold.Text = tempY.ToString("0.##");
        }

        /// <summary>
        /// Reclassifies every result by its quadrant relative to the thumbs, after moving zero
        /// values to the axis edge as DrawGraph does. With both thresholds at 32: (40, 40) is NTC,
        /// (20, 20) Hetero, (20, 35) Homo1, (35, 20) Homo2. A point exactly on one threshold and
        /// strictly beyond the other matches no branch and keeps its previous genotype.
        /// </summary>
        private void SetGenotypeResult()
        {
            for (int i = 0; i < SnpResult.WdResults.Count; i++)
            {
                var targetX = SnpResult.WdResults[i].Data[0];
                var targetY = SnpResult.WdResults[i].Data[1];
                Point data;
                if (targetX == 0 && targetY == 0)
                {
                    data = new Point(GetGenotypeMaxData()[0], GetGenotypeMaxData()[1]);
                }
                else if (targetX == 0 && targetY != 0)
                {
                    data = new Point(GetGenotypeMaxData()[0], targetY);
                }
                else if (targetX != 0 && targetY == 0)
                {
                    data = new Point(targetX, GetGenotypeMaxData()[1]);
                }
                else
                {
                    data = new Point(targetX, targetY);
                }
                if ((data.X > containerThumbParentX.Position.X) && (data.Y > containerThumbParentY.Position.Y))
                {
                    //set NTC
                    SnpResult.WdResults[i].Genotype = SnpGenotype.NTC;
                }
                else if (data.X <= containerThumbParentX.Position.X && data.Y <= containerThumbParentY.Position.Y)
                {
                    //set Hetero
                    SnpResult.WdResults[i].Genotype = SnpGenotype.Hetero;
                }
                else if (data.X < (containerThumbParentX.Position.X) && data.Y >= containerThumbParentY.Position.Y)
                {
                    //set Homo1
                    SnpResult.WdResults[i].Genotype = SnpGenotype.Homo1;
                }
                else if (data.X >= (containerThumbParentX.Position.X) && data.Y < containerThumbParentY.Position.Y)
                {
                    //set Homo2
                    SnpResult.WdResults[i].Genotype = SnpGenotype.Homo2;
                }
            }
        }

        /// <summary>
        /// Adds an invisible line from the origin to the far axis edge so FitToView always includes
        /// the origin and the edge where zero values are drawn; for a 40-cycle run with Y values up
        /// to 38 the line ends at (41, 41).
        /// </summary>
        private void DrawLineGraph()
        {
            Point p1 = new Point();
            p1.X = 0;
            p1.Y = 0;
            Point p2 = new Point();
            int tag = 0;
            foreach (var item in ExperimentVM.Experiment.RunInfo.Program.Stages)
            {
                if (item.CycleCount > tag && item.StageType == RunStageType.Step)
                    tag = item.CycleCount;
            }
            if (tag >= 33)
            {
                p2.X = tag + 1;
                if (GetGenotypeMaxData()[1] <= 32) p2.Y = tag + 1; else p2.Y = GetGenotypeMaxData()[1];
            }
            else
            {
                p2.X = 33;
                if (GetGenotypeMaxData()[1] <= 32) p2.Y = 33; else p2.Y = GetGenotypeMaxData()[1];
            }

            Point[] p = new Point[] { p1, p2 };
            plotter.AddLineGraph(new RawDataSource(p), System.Windows.Media.Colors.Transparent, 3);
        }

        /// <summary>
        /// Returns the axis-edge coordinates [x, y] used for zero values. X is the longest Step
        /// stage plus 1, with a floor of 33. Y is the same, unless the largest Y value exceeds it,
        /// when Y is that value plus 1. Each call rescans all results and stages.
        /// </summary>
        private System.Collections.Generic.List<double> GetGenotypeMaxData()
        {
            System.Collections.Generic.List<double> li = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> yfl = new System.Collections.Generic.List<double>();
            foreach (var item in SnpResult.WdResults)
            {
                yfl.Add(item.Data[1]);
            }
            var yflMax = 0.0;
            if (yfl.Count > 0) yflMax = yfl.Max();
            int tag = 0;
            foreach (var item in ExperimentVM.Experiment.RunInfo.Program.Stages)
            {
                if (item.CycleCount > tag && item.StageType == RunStageType.Step)
                    tag = item.CycleCount;
            }
            if (tag <= 32)
            {
                li.Add(33);
                if (yflMax <= 32) li.Add(33); else li.Add(yflMax + 1);
            }
            else
            {
                li.Add(tag + 1);
                if (yflMax <= tag) li.Add(tag + 1); else li.Add(yflMax + 1);
            }
            return li;
        }

        private void thumbX_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // The mouse position is converted to data coordinates through the viewport transform,
            // so the threshold follows the pointer in Ct units.
            Point location = Mouse.GetPosition(plotter.Viewport);
            var transform = plotter.Viewport.Transform;
            var viewerPostion = location.ScreenToData(transform);
            var tempX = viewerPostion.X;
            // Clamped to the range 16 up to one below the axis edge; with an edge of 41, dragging
            // to 45 gives 40 and dragging to 10 gives 16.
            if (tempX >= GetGenotypeMaxData()[0]) tempX = GetGenotypeMaxData()[0] - 1;
            if (tempX < 16) tempX = 16;
            containerThumbParentX.Position = new System.Windows.Point(tempX, containerThumbParentX.Position.Y);
            experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold = containerThumbParentX.Position.X;
            txtXThreshold.Text = tempX.ToString("0.##");
            // Every result, including manually called ones, is reclassified with the new threshold
            // and the existing series are refilled in place.
            clearDataForCycleChanged();
            SetGenotypeResult();
            DrawGraph();
            createDetails();
            if (OnCycleChangedReAnalysised != null)
            {
                OnCycleChangedReAnalysised(this, new EventArgs());
            }
        }

        private void thumbY_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            Point location = Mouse.GetPosition(plotter.Viewport);
            var transform = plotter.Viewport.Transform;
            var viewerPostion = location.ScreenToData(transform);
            var tempY = viewerPostion.Y;
            // Same clamping and in-place reclassification as thumbX_DragDelta, applied to the Y
            // threshold.
            if (tempY >= GetGenotypeMaxData()[1]) tempY = GetGenotypeMaxData()[1] - 1;
            if (tempY < 16) tempY = 16;
            containerThumbParentY.Position = new System.Windows.Point(containerThumbParentY.Position.X, tempY);
            experiment.Experiment.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold = containerThumbParentY.Position.Y;
            txtYThreshold.Text = tempY.ToString("0.##");
            clearDataForCycleChanged();
            SetGenotypeResult();
            DrawGraph();
            createDetails();
            if (OnCycleChangedReAnalysised != null)
            {
                OnCycleChangedReAnalysised(this, new EventArgs());
            }
        }

        /// <summary>
        /// Marks the result as manual before setting its genotype, then recolours every currently
        /// selected visible point, so the recolouring is repeated once per selected result.
        /// </summary>
        private void resetSnpGenotype(SnpWdResult res, SnpGenotype type)
        {
            res.IsManual = true;
            res.Genotype = type;
            foreach (var graph in SelectedPointsGraph)
            {
                setPointSnpGenotype(graph, type);
            }
        }

        private void setPointSnpGenotype(LineAndMarker<MarkerPointsGraph> marker, SnpGenotype type)
        {
            var c = marker.MarkerGraph;
            var shapeMarker = c.Marker as CirclePointMarker;
            // Each marker owns the brush created for it in createPoints, so changing its colour in
            // place repaints only this point.
            var brush = (SolidColorBrush)shapeMarker.Fill;
            brush.Color = getColorWithSnpGenotype(type);
        }
    }
}
