/*
 * Plots each SNP well-detector result as a coloured point on a scatter graph and shows genotype
 * counts beside it. UpdateView first clears earlier markers and models. DrawGraph then builds one
 * FlrGraphModel per result, placing its point at the result's first two data values and colouring
 * it by genotype. Finally createDetails fills or refreshes the count panel from those models.
 * pointDic and markerDic share one key per well and channel, so results with the same key land on
 * one marker graph, and detailDic keeps the count TextBlocks so that later calls update their text
 * instead of adding new rows.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Collections.ObjectModel;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Shapes;
using System;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportSnpGraphControl.xaml
    /// </summary>
    public partial class ReportSnpGraphControl
    {
        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set { _experimentViewModel = value; }
        }

        /// <summary>
        /// The cast uses as, so a result of any other type yields null here.
        /// </summary>
        private SnpResult SnpResult
        {
            get
            {
                return ExperimentViewModel.Experiment.Analysis.Result.SnpResult as SnpResult;
            }
        }

        /// <summary>
        /// Holds one model per plotted result in draw order; createSingleDetail counts genotypes
        /// from this list.
        /// </summary>
        List<FlrGraphModel> pointGraphViewModelList = new List<FlrGraphModel>();

        /// <summary>
        /// Maps each key from DrawGraph to its point collection and marker graph; the two
        /// dictionaries are filled and cleared together.
        /// </summary>
        Dictionary<int, ObservableCollection<Point>> pointDic = new Dictionary<int, ObservableCollection<Point>>();
        Dictionary<int, LineAndMarker<MarkerPointsGraph>> markerDic = new Dictionary<int, LineAndMarker<MarkerPointsGraph>>();

        /// <summary>
        /// Holds the count TextBlock for each genotype, reused across updates.
        /// </summary>
        Dictionary<SnpGenotype, TextBlock> detailDic = new Dictionary<SnpGenotype, TextBlock>();

        public ReportSnpGraphControl()
        {
            InitializeComponent();

            Helper.RemoveSysControlsFromGraph(this.plotter);
        }

        public void UpdateView()
        {
            DrawGraph();
            createDetails();
        }

        #region Plot

        /// <summary>
        /// Each point collection is emptied before the dictionary drops it, and then the helper
        /// removes the line and point graphs from the plotter.
        /// </summary>
        private void clearAllChildGraphs()
        {
            foreach (KeyValuePair<int, ObservableCollection<Point>> kv in pointDic)
            {
                kv.Value.Clear();
            }
            pointDic.Clear();
        
            markerDic.Clear();

            Helper.RemoveLineAndPointsFromGrahp(this.plotter);
            
        }


        private void clearOldData()
        {
            clearAllChildGraphs();
            pointGraphViewModelList.Clear();
        }
            
        private void DrawGraph()
        {
            // Clearing first makes each call draw only the current results instead of adding to
            // earlier points.
            clearOldData();

            Debug.Assert(SnpResult != null);
            var wdResults = SnpResult.WdResults;

            foreach (SnpWdResult wdResult in wdResults)
            {
                double startTime1 = Environment.TickCount;

                Pen defaultPen = new Pen();
                Color pointColor = getColorWithSnpGenotype(wdResult.Genotype);

                // X comes from Data[0] and Y from Data[1].
                Point point = new Point(wdResult.Data[0], wdResult.Data[1]);

                FlrGraphModel pointGraphViewModel = new FlrGraphModel();
                pointGraphViewModel.WellInfo = Helper.GetWellsFromWellViewModel(this.ExperimentViewModel, wdResult.WellIndex);
                string detectorName = wdResult.DetectorName;
                // Takes the assay of the well target whose name matches the result's detector
                // name.
                pointGraphViewModel.Assay = pointGraphViewModel.WellInfo.Targets.FirstOrDefault(t => t.TargetName == detectorName).DetectorViewModel.Assay;
                pointGraphViewModel.WdSnpAnalysisResult = wdResult;
                // Composite key: well 3 on channel 2 gives 3 * 1000 + 2 = 3002, and results that
                // share a key reuse one marker graph.
                int metaIdx = wdResult.WellIndex * 1000 + pointGraphViewModel.Assay.ChannelIndex;

                //add a new point or update a exist point in the same idnex.
                LineAndMarker<MarkerPointsGraph> marker = createPoint(metaIdx, point, pointColor, defaultPen);

                pointGraphViewModel.LineAndMarker = marker;
                // Sets the marker's fill colour again; on a reused marker this recolours every
                // point on it to this result's genotype.
                setPointSnpGenotype(marker, wdResult.Genotype);
                pointGraphViewModelList.Add(pointGraphViewModel);
            }
        }

        private void setPointSnpGenotype(LineAndMarker<MarkerPointsGraph> marker, SnpGenotype type)
        {
            // These casts rely on createPoints having built the marker with a CirclePointMarker
            // and a SolidColorBrush fill.
            MarkerPointsGraph graph = marker.MarkerGraph as MarkerPointsGraph;
            CirclePointMarker pointMarker = (graph.Marker as CirclePointMarker);
            SolidColorBrush graphFillCircle =  (pointMarker.Fill as SolidColorBrush);
            graphFillCircle.Color= getColorWithSnpGenotype(type);
           
        }

        private LineAndMarker<MarkerPointsGraph> createPoint(int idx, Point point, Color c, Pen pen)
        {
            // Wraps the point in a one-element array; createPoints returns one marker per input
            // point, so First is the marker for this point.
            return this.createPoints(idx, new Point[] { point }, c, pen).First();

        }

        private List<LineAndMarker<MarkerPointsGraph>> createPoints(int idx, Point[] points, Color c, Pen pen)
        {
            List<LineAndMarker<MarkerPointsGraph>> resultList = new List<LineAndMarker<MarkerPointsGraph>>();

            foreach (Point tmpPoint in points)
            {
                // For a new key, builds an observable collection as the data source, adds a graph
                // with a transparent zero-width line so only the circle markers show, and records
                // both under the key.
                if (!pointDic.ContainsKey(idx))
                {
                    ObservableCollection<Point> collection = new ObservableCollection<Point>();
                    collection.Add(tmpPoint);

                    EnumerableDataSource<Point> pointSource = new EnumerableDataSource<Point>(collection);
                    pointSource.SetXMapping(p => p.X);
                    pointSource.SetYMapping(p => p.Y);

                    double t2 = Environment.TickCount;
                    var marker = plotter.AddLineGraph(pointSource, new Pen(Brushes.Transparent, 0), new CirclePointMarker { Fill = new SolidColorBrush(c), Pen = pen, Size = 10 }, null);
                    // ZIndex 1 places the markers above elements at the default z-order.
                    marker.MarkerGraph.ZIndex = 1;

                    resultList.Add(marker);

                    // Turns off the plotter's own legend after each graph is added.
                    plotter.LegendVisible = false;
             
                    markerDic.Add(idx, marker);
                    pointDic.Add(idx, collection);
                }
                else
                {
                    // For an existing key, the point is appended to the collection that the
                    // existing data source was built on, and the existing marker is returned.
                    ObservableCollection<Point> exist = pointDic[idx];
                    resultList.Add(markerDic[idx]);

                    exist.Add(tmpPoint);

                }

            }

            return resultList;
        }

        private Color getColorWithSnpGenotype(SnpGenotype type)
        {
            // Any genotype other than the four tested here falls through to the NTC colour.
            if (type == SnpGenotype.Undetermined)
                return UIColorTables.Genotype.Undetermined;
            else if (type == SnpGenotype.Homozygote1)
                return UIColorTables.Genotype.Homozygote1;
            else if (type == SnpGenotype.Homozygote2)
                return UIColorTables.Genotype.Homozygote2;
            else if (type == SnpGenotype.Heterozygote)
                return UIColorTables.Genotype.Heterozygote;
            else
                return UIColorTables.Genotype.NTC;
        }

        private void createDetails()
        {
            // When the panel already has children, the five calls only refresh the stored count
            // texts, and their null returns are ignored.
            if (this.panelDetail.Children.Count > 0)
            {
                createSingleDetail(SnpGenotype.Heterozygote);
                createSingleDetail(SnpGenotype.Homozygote1);
                createSingleDetail(SnpGenotype.Homozygote2);                
                createSingleDetail(SnpGenotype.NTC);
                createSingleDetail(SnpGenotype.Undetermined);
                return;
            }
            // On the first call, adds one row per genotype in a fixed display order.
            this.panelDetail.Children.Add(createSingleDetail(SnpGenotype.Heterozygote));
            this.panelDetail.Children.Add(createSingleDetail(SnpGenotype.Homozygote1));
            this.panelDetail.Children.Add(createSingleDetail(SnpGenotype.Homozygote2));            
            this.panelDetail.Children.Add(createSingleDetail(SnpGenotype.NTC));// add NTC here.
            this.panelDetail.Children.Add(createSingleDetail(SnpGenotype.Undetermined));
        }

        private StackPanel createSingleDetail(SnpGenotype type)
        {
            // Counts only results of this genotype whose marker graph is visible.
            int count = this.pointGraphViewModelList.Count(p =>
                {
                    return p.WdSnpAnalysisResult.Genotype == type && p.LineAndMarker.MarkerGraph.Visibility == Visibility.Visible;
                });

            // For a genotype seen before, updates its count text and returns null, which callers
            // must not add to the panel.
            if (detailDic.ContainsKey(type))
            {
                detailDic[type].Text = count.ToString();
                return null;
            }
            //use a stackpanel show a rectangle and a txtblock to identify the color of SnpGenotype and the count of wells.
            StackPanel stackPanel = new StackPanel();
            stackPanel.Margin = new Thickness(20, 0, 0, 0);
            stackPanel.Orientation = Orientation.Horizontal;
            
            Color c = getColorWithSnpGenotype(type);
            SolidColorBrush brush = new SolidColorBrush(c);
            // A 10 by 10 ellipse filled with the genotype colour serves as the swatch, and the
            // heading text uses the same brush.
            Ellipse rect = new Ellipse();
            rect.Height = 10;
            rect.Width = 10;
            rect.Fill = brush;
            stackPanel.Children.Add(rect);

            TextBlock tbHead = new TextBlock();
            tbHead.Foreground = brush;
            
            tbHead.Text = EnumHelper.GetLocalizationString(type);
           
            stackPanel.Children.Add(tbHead);

            TextBlock tbCount = new TextBlock();
            tbCount.Margin = new Thickness(5, 0, 0, 0);
            tbCount.Text = count.ToString();
            stackPanel.Children.Add(tbCount);

            // Keeps a single TextBlock per genotype, the one the update path above later
            // refreshes.
            if (!detailDic.ContainsKey(type))
            {
                detailDic.Add(type, tbCount);
            }
            return stackPanel;
        }
        #endregion

        
    }
}
