/*
 * Draws one bar of a relative quantitation chart. The constructor builds a data source over a
 * collection that always holds a single point, sets a RelativeResultBarChartMaker marker filled by
 * the helper, and adds both to the helper's plotter with a transparent zero-width pen, so only the
 * bar marker is visible. DisplayIndex moves the bar by replacing that point, IsVisible toggles the
 * line and marker graphs together, and GroupName picks the label according to the helper's plot
 * type.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class RqBarChartContext
    {
        private readonly ObservableCollection<Point> Points; 
        private readonly LineAndMarker<ElementMarkerPointsGraph> LineAndMarker;
        private readonly RelativeGraphHelper Helper;
        private int _displayIndex = 0;
        public RqBarChartContext(RelativeGraphHelper helper, RqSdResult sdResult, RelativeQuanResult rqResult, int displayIndex)
        {
            Helper = helper;
            SdResult = sdResult;
            RqResult = rqResult;

            Points = new ObservableCollection<Point>();
            // Must come after RqResult is assigned, because the DisplayIndex setter reads
            // RqResult.Avg.
            DisplayIndex = displayIndex;
            var graph = new EnumerableDataSource<Point>(Points);
            graph.SetXMapping(p => p.X);
            graph.SetYMapping(p => p.Y);

            var barMarker = new RelativeResultBarChartMaker(helper.Plotter, rqResult)

            {
                Fill = helper.CreateBarChartBackgroundBrush(rqResult),
                Brush = Brushes.Transparent //线的颜色
            };
            var pen = new Pen(Brushes.Transparent, 0); //去掉边线
            LineAndMarker = helper.Plotter.AddLineGraph(graph, pen, barMarker, null);
        }

        /// <summary>
        /// X轴显示索引
        /// </summary>
        public int DisplayIndex
        {
            get { return _displayIndex; }
            set
            {
                _displayIndex = value;
                Points.Clear();
                // Each index takes two x units with the bar at the half step, for example index 3
                // puts the bar at x 6.5 with height RqResult.Avg; clearing first keeps exactly one
                // point.
                Points.Add(new Point(_displayIndex*2 + 0.5, RqResult.Avg));
            }
        }

        public bool IsVisible
        {
            get { return LineAndMarker.LineGraph.Visibility == Visibility.Visible; }
            set
            {
                var visibility = value ? Visibility.Visible : Visibility.Collapsed;
                LineAndMarker.LineGraph.Visibility = visibility;
                LineAndMarker.MarkerGraph.Visibility = visibility;
            }
        }

        public Brush MarkerFill
        {
            // The cast works because the constructor installed a RelativeResultBarChartMaker as
            // the marker.
            get { return ((RelativeResultBarChartMaker) LineAndMarker.MarkerGraph.Marker).Fill; }
            set { ((RelativeResultBarChartMaker)LineAndMarker.MarkerGraph.Marker).Fill = value; }
        }

        public readonly RqSdResult SdResult;

        public readonly RelativeQuanResult RqResult;

        public string GroupName
        {
            get
            {
                // Well-by-well plots group by sample ID; every other plot type groups by detector
                // name.
                if(Helper.PlotType==RqPlotType.WellByWell)return RqResult.Sample.SampleId;
                return RqResult.Detector.Name;
            }
        }
    }
}
