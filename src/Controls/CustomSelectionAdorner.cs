/*
 * Draws a filled, outlined closed polygon over the adorned element through an ordered list of
 * points. Callers add points with AddPoint, which triggers a redraw, and OnRender rebuilds the
 * polygon from the current list each time. The last built polygon is exposed through Geometry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public sealed class CustomSelectionAdorner : Adorner
    {
        /// <summary>
        /// AffectsRender makes WPF re-render the adorner when a new brush is set. The default is
        /// grey with alpha 60 of 255, so the element stays visible under the fill.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register("Fill", typeof(Brush), typeof(CustomSelectionAdorner), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(60, 100, 100, 100)), FrameworkPropertyMetadataOptions.AffectsRender));

        private List<Point> points = new List<Point>();
        /// <summary>
        /// Assigning a new list here does not invalidate the visual, so the new shape appears only
        /// on the next render.
        /// </summary>
        public List<Point> Points
        {
            get { return this.points; }
            set { this.points = value; }
        }
        public void AddPoint(Point p)
        {
            this.Points.Add(p);
            this.InvalidateVisual();
        }
        public Brush Fill
        {
            get { return (Brush)this.GetValue(FillProperty); }
            set { this.SetValue(FillProperty, value); }
        }

        private Pen pen;

        /// <summary>
        /// Pen is a plain field, not a dependency property, so changing it does not trigger a
        /// redraw by itself.
        /// </summary>
        public Pen Pen
        {
            get { return this.pen; }
            set { this.pen = value; }
        }

        private PathGeometry pathLines = new PathGeometry();

        /// <summary>
        /// Each draw with at least two points replaces pathLines with a new PathGeometry, so a
        /// reference taken earlier keeps the older shape. Before the first such draw it is empty.
        /// </summary>
        public Geometry Geometry
        {
            get { return this.pathLines; }

        }

        public CustomSelectionAdorner(UIElement element)
            : base(element)
        {
            this.pen = new Pen(Brushes.Black, 1d);
        }

        private void DrawPath(DrawingContext dc)
        {
            if (points.Count < 2) return;

            pathLines = new PathGeometry();
            pathLines.Figures.Clear();


            // The figure is closed back to the first point without adding to the shared list.
            var figure = new PathFigure();
            figure.IsClosed = true;
            figure.StartPoint = points[0];
            // With points A, B, C this starts at A and adds segments to B and C, giving a triangle
            // once the figure closes.
            for (int i = 1; i < points.Count; i++)
            {
                figure.Segments.Add(new LineSegment(points[i], true));
            }

            pathLines.Figures.Add(figure);
            // Fewer than two points draws nothing.
            dc.DrawGeometry(Fill, Pen, pathLines);
        }

        protected override void OnRender(DrawingContext dc)
        {
            DrawPath(dc);
        }
    }
}
