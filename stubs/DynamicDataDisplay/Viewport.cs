// Stand-in for the DynamicDataDisplay library: the viewport, the data-to-screen transform and viewport restrictions.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay.ViewportConstraints;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// The plotting area. Visible is the data rectangle shown, Output the screen rectangle (this element's own
    /// coordinates). Until Visible is set from outside, the viewport follows its graphs' data (as after FitToView).
    /// </summary>
    public class Viewport2D : Grid
    {
        private static readonly Rect DefaultVisible = new Rect(0, 0, 1, 1);
        private Rect visible = DefaultVisible;
        private bool fitted = true;
        private DispatcherOperation pendingFit;

        internal Viewport2D(Plotter2D plotter)
        {
            Plotter = plotter;
            Background = Brushes.Transparent;
            ClipToBounds = true;
            Transform = new CoordinateTransform(visible, Output);
            SizeChanged += (s, e) => Update();
        }

        public Plotter2D Plotter { get; }

        public RestrictionCollection Restrictions { get; } = new RestrictionCollection();

        public Rect Output => new Rect(0, 0, ActualWidth, ActualHeight);

        public CoordinateTransform Transform { get; private set; }

        public Rect Visible
        {
            get { return visible; }
            set
            {
                fitted = false;
                SetVisible(value);
            }
        }

        public event EventHandler<ExtendedPropertyChangedEventArgs> PropertyChanged;

        /// <summary>Every new visible area passes the restrictions in order; a degenerate result is refused.</summary>
        private void SetVisible(Rect value)
        {
            foreach (var restriction in Restrictions.ToArray())
            {
                value = restriction.Apply(visible, value, this);
            }
            if (value.IsEmpty || !(value.Width > 0) || !(value.Height > 0) || double.IsInfinity(value.Width) || double.IsInfinity(value.Height)
                || double.IsNaN(value.X) || double.IsNaN(value.Y) || value == visible)
            {
                return;
            }
            visible = value;
            Update();
            PropertyChanged?.Invoke(this, new ExtendedPropertyChangedEventArgs("Visible"));
        }

        /// <summary>Shows the union of all shown graphs' data; with no data, or data without width or height, (0,0,1,1).</summary>
        internal void FitToView()
        {
            fitted = true;
            Rect bounds = Rect.Empty;
            foreach (var graph in Plotter.Children.OfType<PointsGraphBase>().Where(g => g.Visibility == Visibility.Visible))
            {
                bounds.Union(graph.GetDataBounds());
            }
            SetVisible(bounds.IsEmpty || bounds.Width == 0 || bounds.Height == 0 ? DefaultVisible : bounds);
        }

        /// <summary>A change of the graphs or their data refits the view once, later, while the view follows the data.</summary>
        internal void OnContentChanged()
        {
            if (fitted && pendingFit == null)
            {
                pendingFit = Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    pendingFit = null;
                    if (fitted)
                    {
                        FitToView();
                    }
                }));
            }
        }

        private void Update()
        {
            Transform = new CoordinateTransform(visible, Output);
            Plotter.OnViewportChanged();
        }
    }

    /// <summary>Maps data points linearly onto the viewport's screen area, with Y growing upwards in data.</summary>
    public sealed class CoordinateTransform
    {
        private readonly Rect visible;
        private readonly Rect output;

        internal CoordinateTransform(Rect visible, Rect output)
        {
            this.visible = visible;
            this.output = output;
        }

        private double ScreenWidth => output.Width > 0 ? output.Width : 1;

        private double ScreenHeight => output.Height > 0 ? output.Height : 1;

        /// <summary>
        /// This stub maps data points straight onto the screen rectangle, unlike the library's
        /// transform, which first passes points through its DataTransform (for example a
        /// logarithmic one).
        /// </summary>
        public Point DataToScreen(Point data)
        {
            return new Point(output.Left + (data.X - visible.Left) * ScreenWidth / visible.Width,
                output.Top + ScreenHeight - (data.Y - visible.Top) * ScreenHeight / visible.Height);
        }

        public Point ScreenToData(Point screen)
        {
            return new Point(visible.Left + (screen.X - output.Left) * visible.Width / ScreenWidth,
                visible.Top + (output.Top + ScreenHeight - screen.Y) * visible.Height / ScreenHeight);
        }
    }

    public static class CoordinateTransformExtensions
    {
        public static Point DataToScreen(this Point data, CoordinateTransform transform) => transform.DataToScreen(data);

        public static Point ScreenToData(this Point screen, CoordinateTransform transform) => transform.ScreenToData(screen);
    }

    public static class RectExtensions
    {
        public static Rect FromCenterSize(Point center, Size size)
        {
            return new Rect(center.X - size.Width / 2, center.Y - size.Height / 2, size.Width, size.Height);
        }
    }

    public static class EventExtensions
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }
    }

    public abstract class DataTransform
    {
        public abstract Point DataToViewport(Point pt);

        public abstract Point ViewportToData(Point pt);

        public abstract DataRect DataDomain { get; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common
{
    /// <summary>
    /// This stub keeps the rectangle but exposes none of it, unlike the library's DataRect, which
    /// offers its minimum corner, width and height as properties.
    /// </summary>
    public struct DataRect
    {
        private readonly Rect rect;

        private DataRect(Rect rect)
        {
            this.rect = rect;
        }

        public static DataRect FromPoints(double x1, double y1, double x2, double y2)
        {
            return new DataRect(new Rect(new Point(x1, y1), new Point(x2, y2)));
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public interface IViewportRestriction
    {
        Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport);
    }

    public abstract class ViewportRestrictionBase : IViewportRestriction
    {
        public abstract Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport);
    }
}

namespace Microsoft.Research.DynamicDataDisplay.ViewportConstraints
{
    public sealed class RestrictionCollection : System.Collections.ObjectModel.Collection<IViewportRestriction>
    {
    }
}
