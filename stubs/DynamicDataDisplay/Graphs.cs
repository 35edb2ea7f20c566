// Stand-in for the DynamicDataDisplay library: graphs drawn in the viewport from their point data sources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>An element that covers the viewport and is redrawn whenever the visible area changes.</summary>
    public abstract class ViewportElement2D : FrameworkElement, IPlotterElement, IViewportListener
    {
        protected ViewportElement2D()
        {
            IsVisibleChanged += (s, e) => Viewport?.OnContentChanged();
        }

        public Plotter2D Plotter2D { get; private set; }

        public Viewport2D Viewport => Plotter2D?.Viewport;

        Plotter IPlotterElement.Plotter => Plotter2D;

        public Description Description { get; set; }

        public int ZIndex
        {
            get { return Panel.GetZIndex(this); }
            set { Panel.SetZIndex(this, value); }
        }

        public virtual void OnPlotterAttached(Plotter plotter)
        {
            Plotter2D = (Plotter2D)plotter;
            Viewport.Children.Add(this);
        }

        public virtual void OnPlotterDetaching(Plotter plotter)
        {
            Viewport.Children.Remove(this);
            Plotter2D = null;
        }

        void IViewportListener.OnViewportChanged()
        {
            OnViewportChanged();
        }

        internal virtual void OnViewportChanged()
        {
            InvalidateVisual();
        }
    }

    /// <summary>A graph of the points of a data source; it follows the source's changes.</summary>
    public abstract class PointsGraphBase : ViewportElement2D
    {
        internal PointsGraphBase(IPointDataSource dataSource)
        {
            DataSource = dataSource;
            dataSource.DataChanged += OnDataSourceChanged;
        }

        public IPointDataSource DataSource { get; }

        public event EventHandler DataChanged;

        private void OnDataSourceChanged(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler(OnDataSourceChanged), sender, e);
                return;
            }
            OnViewportChanged();
            Viewport?.OnContentChanged();
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        internal Rect GetDataBounds()
        {
            var bounds = Rect.Empty;
            foreach (var point in FinitePointsFilter.Filter(DataSource.GetPoints()))
            {
                bounds.Union(point);
            }
            return bounds;
        }

        /// <summary>The source's finite points in screen coordinates.</summary>
        internal List<Point> GetScreenPoints()
        {
            var transform = Viewport.Transform;
            return FinitePointsFilter.Filter(DataSource.GetPoints()).Select(transform.DataToScreen).ToList();
        }
    }

    public class LineGraph : PointsGraphBase
    {
        public static readonly DependencyProperty LinePenProperty = DependencyProperty.Register("LinePen", typeof(Pen), typeof(LineGraph),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public LineGraph(IPointDataSource dataSource)
            : base(dataSource)
        {
        }

        public Pen LinePen
        {
            get { return (Pen)GetValue(LinePenProperty); }
            set { SetValue(LinePenProperty, value); }
        }

        public double StrokeThickness
        {
            get { return LinePen?.Thickness ?? 0; }
            set
            {
                var pen = LinePen == null ? new Pen(Brushes.Black, value) : LinePen.IsFrozen ? LinePen.Clone() : LinePen;
                pen.Thickness = value;
                LinePen = pen;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Viewport == null || LinePen == null)
            {
                return;
            }
            var points = GetScreenPoints();
            if (points.Count < 2)
            {
                return;
            }
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, LinePen, geometry);
        }
    }

    public class MarkerPointsGraph : PointsGraphBase
    {
        public MarkerPointsGraph(IPointDataSource dataSource, PointMarker marker)
            : base(dataSource)
        {
            Marker = marker;
            marker.Changed += (s, e) => InvalidateVisual();
        }

        public PointMarker Marker { get; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Viewport == null)
            {
                return;
            }
            foreach (var point in GetScreenPoints())
            {
                Marker.Render(drawingContext, point);
            }
        }
    }

    /// <summary>Places one marker element per point, created by the marker and positioned at the point's screen position.</summary>
    public class ElementMarkerPointsGraph : PointsGraphBase
    {
        private readonly Canvas canvas = new Canvas();

        public ElementMarkerPointsGraph(IPointDataSource dataSource, ElementPointMarker marker)
            : base(dataSource)
        {
            Marker = marker;
            marker.Changed += (s, e) => OnViewportChanged();
            AddVisualChild(canvas);
        }

        public ElementPointMarker Marker { get; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => canvas;

        protected override Size MeasureOverride(Size availableSize)
        {
            canvas.Measure(availableSize);
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            canvas.Arrange(new Rect(finalSize));
            return finalSize;
        }

        internal override void OnViewportChanged()
        {
            if (Viewport == null)
            {
                return;
            }
            var points = GetScreenPoints();
            while (canvas.Children.Count > points.Count)
            {
                canvas.Children.RemoveAt(canvas.Children.Count - 1);
            }
            while (canvas.Children.Count < points.Count)
            {
                canvas.Children.Add(Marker.CreateMarker());
            }
            for (int i = 0; i < points.Count; i++)
            {
                Marker.SetPosition(canvas.Children[i], points[i]);
            }
        }

        public override void OnPlotterAttached(Plotter plotter)
        {
            base.OnPlotterAttached(plotter);
            OnViewportChanged();
        }
    }

    public class LineAndMarker<T>
    {
        public LineGraph LineGraph;

        public T MarkerGraph;
    }

    public static class Plotter2DExtensions
    {
        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Color color)
        {
            return AddLineGraph(plotter, pointSource, color, 1, null);
        }

        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Color color, double thickness)
        {
            return AddLineGraph(plotter, pointSource, color, thickness, null);
        }

        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Color color, double thickness, string description)
        {
            return AddLineGraph(plotter, pointSource, new Pen(new SolidColorBrush(color), thickness), new PenDescription(description));
        }

        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Pen linePen, Description description)
        {
            var graph = new LineGraph(pointSource) { LinePen = linePen, Description = description ?? new PenDescription(null) };
            plotter.Children.Add(graph);
            return graph;
        }

        public static LineAndMarker<MarkerPointsGraph> AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Pen linePen,
            PointMarker marker, Description description)
        {
            var line = AddLineGraph(plotter, pointSource, linePen, description);
            var markers = new MarkerPointsGraph(pointSource, marker) { Description = line.Description };
            plotter.Children.Add(markers);
            return new LineAndMarker<MarkerPointsGraph> { LineGraph = line, MarkerGraph = markers };
        }

        public static LineAndMarker<ElementMarkerPointsGraph> AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Pen linePen,
            ElementPointMarker marker, Description description)
        {
            var line = AddLineGraph(plotter, pointSource, linePen, description);
            var markers = new ElementMarkerPointsGraph(pointSource, marker) { Description = line.Description };
            plotter.Children.Add(markers);
            return new LineAndMarker<ElementMarkerPointsGraph> { LineGraph = line, MarkerGraph = markers };
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();

        event EventHandler DataChanged;
    }

    /// <summary>Maps each item to a point; a collection that reports its changes makes the source report them too.</summary>
    public class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly IEnumerable<T> data;
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            if (data is System.Collections.Specialized.INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += (s, e) => RaiseDataChanged();
            }
        }

        public event EventHandler DataChanged;

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
            RaiseDataChanged();
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
            RaiseDataChanged();
        }

        public IEnumerable<Point> GetPoints()
        {
            if (xMapping == null || yMapping == null)
            {
                return Enumerable.Empty<Point>();
            }
            return data.ToList().Select(item => new Point(xMapping(item), yMapping(item)));
        }

        private void RaiseDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RawDataSource : EnumerableDataSource<Point>
    {
        public RawDataSource(IEnumerable<Point> data)
            : base(data)
        {
            SetXMapping(p => p.X);
            SetYMapping(p => p.Y);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Filters
{
    /// <summary>Drops points that cannot be drawn (NaN or infinite, e.g. the log of zero).</summary>
    public static class FinitePointsFilter
    {
        public static IEnumerable<Point> Filter(IEnumerable<Point> points)
        {
            return points.Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.X) && !double.IsInfinity(p.Y));
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public abstract class PointMarker
    {
        internal event EventHandler Changed;

        public abstract void Render(DrawingContext dc, Point screenPoint);

        internal void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class ShapePointMarker : PointMarker
    {
        private Pen pen = new Pen(Brushes.Black, 1);
        private Brush fill = Brushes.Red;
        private double size = 5;

        public Pen Pen
        {
            get { return pen; }
            set { pen = value; RaiseChanged(); }
        }

        public Brush Fill
        {
            get { return fill; }
            set { fill = value; RaiseChanged(); }
        }

        public double Size
        {
            get { return size; }
            set { size = value; RaiseChanged(); }
        }
    }

    public class CirclePointMarker : ShapePointMarker
    {
        public override void Render(DrawingContext dc, Point screenPoint)
        {
            dc.DrawEllipse(Fill, Pen, screenPoint, Size / 2, Size / 2);
        }
    }

    public class CompositePointMarker : PointMarker
    {
        public List<PointMarker> Markers { get; } = new List<PointMarker>();

        public override void Render(DrawingContext dc, Point screenPoint)
        {
            foreach (var marker in Markers)
            {
                marker.Render(dc, screenPoint);
            }
        }
    }

    public abstract class ElementPointMarker
    {
        internal event EventHandler Changed;

        public abstract UIElement CreateMarker();

        public abstract void SetPosition(UIElement marker, Point screenPoint);

        internal void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class ShapeElementPointMarker : ElementPointMarker
    {
        private Brush brush = Brushes.Black;
        private Brush fill = Brushes.Red;
        private string toolTipText;

        public Brush Brush
        {
            get { return brush; }
            set { brush = value; RaiseChanged(); }
        }

        public Brush Fill
        {
            get { return fill; }
            set { fill = value; RaiseChanged(); }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set { toolTipText = value; RaiseChanged(); }
        }
    }
}
