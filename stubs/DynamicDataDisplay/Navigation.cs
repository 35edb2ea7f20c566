// Stand-in for the DynamicDataDisplay library: navigation elements of the plotter and the cursor coordinates element.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Navigation
{
    public abstract class NavigationBase : ViewportElement2D
    {
    }

    /// <summary>Dragging with the left button pans the view; the wheel zooms around the cursor.</summary>
    public class MouseNavigation : NavigationBase
    {
        private Point? dragStart;
        private Rect dragVisible;

        /// <summary>
        /// Only drag panning and wheel zoom are hooked up in this stub; the library's
        /// MouseNavigation also zooms into a rectangle dragged out with the mouse.
        /// </summary>
        public override void OnPlotterAttached(Plotter plotter)
        {
            base.OnPlotterAttached(plotter);
            Viewport.MouseLeftButtonDown += OnMouseLeftButtonDown;
            Viewport.MouseMove += OnMouseMove;
            Viewport.MouseLeftButtonUp += OnMouseLeftButtonUp;
            Viewport.LostMouseCapture += OnLostMouseCapture;
            Viewport.MouseWheel += OnMouseWheel;
        }

        public override void OnPlotterDetaching(Plotter plotter)
        {
            Viewport.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            Viewport.MouseMove -= OnMouseMove;
            Viewport.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            Viewport.LostMouseCapture -= OnLostMouseCapture;
            Viewport.MouseWheel -= OnMouseWheel;
            base.OnPlotterDetaching(plotter);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(Viewport);
            dragVisible = Viewport.Visible;
            Viewport.CaptureMouse();
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || Viewport.ActualWidth <= 0 || Viewport.ActualHeight <= 0)
            {
                return;
            }
            var point = e.GetPosition(Viewport);
            double dx = (point.X - dragStart.Value.X) * dragVisible.Width / Viewport.ActualWidth;
            double dy = (point.Y - dragStart.Value.Y) * dragVisible.Height / Viewport.ActualHeight;
            Viewport.Visible = new Rect(dragVisible.X - dx, dragVisible.Y + dy, dragVisible.Width, dragVisible.Height);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragStart != null)
            {
                Viewport.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            dragStart = null;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var center = Viewport.Transform.ScreenToData(e.GetPosition(Viewport));
            double factor = e.Delta > 0 ? 1 / 1.2 : 1.2;
            var visible = Viewport.Visible;
            Viewport.Visible = new Rect(center.X - (center.X - visible.X) * factor, center.Y - (center.Y - visible.Y) * factor,
                visible.Width * factor, visible.Height * factor);
            e.Handled = true;
        }
    }

    /// <summary>
    /// This stub's class is empty and does nothing, unlike the library's KeyboardNavigation, which
    /// pans and zooms the plotter from the keyboard.
    /// </summary>
    public class KeyboardNavigation : NavigationBase
    {
    }

    /// <summary>
    /// This stub's class is empty and adds no menu, unlike the library's DefaultContextMenu, which
    /// gives the plotter a right-click menu with commands such as fitting the view.
    /// </summary>
    public class DefaultContextMenu : NavigationBase
    {
    }

    /// <summary>
    /// This stub's class is empty, unlike the library's AxisNavigation, which lets the user pan and
    /// zoom by dragging on an axis.
    /// </summary>
    public class AxisNavigation : NavigationBase
    {
    }

    /// <summary>Draws the selection rectangle Border (screen coordinates of the adorned element).</summary>
    public class RectangleSelectionAdorner : Adorner
    {
        private static readonly Brush FillBrush = CreateFill();
        private static readonly Pen BorderPen = new Pen(Brushes.SteelBlue, 1);

        public RectangleSelectionAdorner(UIElement element)
            : base(element)
        {
        }

        public Rect? Border { get; set; }

        private static Brush CreateFill()
        {
            var brush = new SolidColorBrush(Color.FromArgb(0x40, 0x46, 0x82, 0xB4));
            brush.Freeze();
            return brush;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Border.HasValue && !Border.Value.IsEmpty)
            {
                drawingContext.DrawRectangle(FillBrush, BorderPen, Border.Value);
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    /// <summary>Shows the cursor's coordinates through the text mappings; this stand-in draws nothing.</summary>
    public class CursorCoordinateGraph : ViewportElement2D
    {
        public Func<double, string> XTextMapping { get; set; }

        public Func<double, string> YTextMapping { get; set; }
    }
}
