/*
 * Draws each plotted data point as a bar for the DynamicDataDisplay plotter. The bar is a
 * rectangle that runs vertically from the point to data y = 0 and is ChartWidth data units wide.
 * CreateMarker builds a Canvas holding one Rectangle. SetPosition measures the screen distance
 * from the point to the zero line, stores it in RectangleHeight, resizes the rectangle through
 * SetMarkerProperties, and then places the canvas. RectangleHeight is shared between those two
 * calls, so the height must be stored before SetMarkerProperties runs. Every conversion goes
 * through Plotter.Viewport, so the marker cannot work after Dispose clears Plotter.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MediaBrush = System.Windows.Media.Brush;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// It's similar to some kind of bar chart, it draw multi-colour rectangle from x to z axis
    /// provided data series X,Y
    /// </summary>
    public class D3BarChartMarker : ShapeElementPointMarker, IDisposable
    {

        public Plotter2D Plotter { get; private set; }

        public double ChartWidth
        {
            get
            {
                return this._chartWidth;
            }
            set
            {
                this._chartWidth = value;
            }
        }

        double _chartWidth = 1.0;

        /// <summary>
        /// Bar height in screen pixels, written by SetPosition and read by SetMarkerProperties. One
        /// instance can serve many markers, so it only holds the value for the most recently
        /// positioned one.
        /// </summary>
        double RectangleHeight = 5.0;

        public D3BarChartMarker(Plotter2D p)
        {
            Plotter = p;
          
        }

        protected CoordinateTransform Transform
        {
            get
            {
                return Plotter.Viewport.Transform;
            }
        }



        public override UIElement CreateMarker()
        {
            Canvas canvas = new Canvas();
            Rectangle rect = new Rectangle();
            canvas.Children.Add(rect);

            SetMarkerProperties(canvas);

            return canvas;
        }

        /// <summary>
        /// The marker must be a Canvas with a Rectangle child, as built by CreateMarker. The first
        /// Rectangle found is resized, and the canvas takes the same size.
        /// </summary>
        public void SetMarkerProperties(UIElement marker)
        {
            Canvas canvas = (System.Windows.Controls.Canvas)marker;
            Rectangle rect = null;
            foreach (var item in canvas.Children)
            {
                if (item is Rectangle)
                {
                    rect = item as Rectangle;
                    break;
                }
            }

            rect.Width = this.getChartScreenWidth();
            // A zero height (a point lying on the axis) becomes 2 pixels, so the bar stays
            // visible.
            rect.Height = RectangleHeight > 0d ? RectangleHeight : 2;
            rect.Stroke = Brush;
            rect.Fill = Fill;

            canvas.Width = rect.Width;
            canvas.Height = rect.Height;

            // add tooltip
            if (!string.IsNullOrEmpty(ToolTipText))
            {
                var tip = new ToolTip();
                tip.Content = ToolTipText;
                rect.ToolTip = tip;
            }
        }


        /// <summary>
        /// Pixel width of ChartWidth data units, taken as the screen distance between x =
        /// ChartWidth and x = 0. For example, at 20 pixels per unit and ChartWidth 1 this is 20.
        /// </summary>
        protected double getChartScreenWidth()
        {
            return new Point(ChartWidth, 0.0).DataToScreen(Transform).X - new Point(0.0, 0.0).DataToScreen(Transform).X;
        }

        /// <summary>
        /// Pixels per one data unit on y. It is positive when screen y grows downward while data y
        /// grows upward.
        /// </summary>
        protected double get1DataHeight()
        {
            return new Point(0, 0).DataToScreen(Transform).Y - new Point(0, 1.0).DataToScreen(Transform).Y;
        }

        /// <summary>
        /// Maps the screen point back to data, then measures from the zero line at the same x to
        /// the point. For example, if zero is at screen y 300 and the point is at 250, the result
        /// is 50, which is positive because the point lies above the axis.
        /// </summary>
        protected double getChartScreenHeight(Point screenPoint)
        {
            var dataPoint = screenPoint.ScreenToData(Transform);
            var dataZero = new Point(dataPoint.X, 0);
            var screenValue = dataZero.DataToScreen(Transform).Y - screenPoint.Y;
            return screenValue;
        }

        /// <summary>
        /// For a positive height the bar's top is the point itself. For a negative height the top
        /// is point.Y + height, which is the zero line. For example, with zero at 300 and the point
        /// at 340, height is -40, the top is 300 and the bar is 40 pixels tall.
        /// </summary>
        public override void SetPosition(UIElement marker, Point screenPoint)
        {
            var height = getChartScreenHeight(screenPoint);
            this.RectangleHeight = Math.Abs(height);
            this.SetMarkerProperties(marker);

            var newTop = height > 0 ? screenPoint.Y : screenPoint.Y + height;


            Canvas.SetLeft(marker, screenPoint.X);
            Canvas.SetTop(marker, newTop);
        }

        /// <summary>
        /// After this, Transform dereferences a null Plotter, so the marker must not be positioned
        /// again.
        /// </summary>
        public virtual void Dispose()
        {
            Plotter = null;
        }
    }
}
