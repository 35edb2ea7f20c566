// Stand-in for the DynamicDataDisplay library: axes with their tick and label providers, axis titles and viewport UI containers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes.Numeric;

namespace Microsoft.Research.DynamicDataDisplay
{
    public interface ITicksProvider<T>
    {
        Charts.ITicksInfo<T> GetTicks(Charts.Range<T> range, int ticksCount);

        int IncreaseTickCount(int ticksCount);

        int DecreaseTickCount(int ticksCount);

        ITicksProvider<T> MinorProvider { get; }

        ITicksProvider<T> MayorProvider { get; }

        event EventHandler Changed;
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public interface ITicksInfo<T>
    {
        T[] Ticks { get; }

        double[] TickSizes { get; }

        object Info { get; }
    }

    internal sealed class TicksInfo<T> : ITicksInfo<T>
    {
        internal TicksInfo(T[] ticks)
        {
            Ticks = ticks;
            TickSizes = ticks.Select(t => 1.0).ToArray();
        }

        public T[] Ticks { get; }

        public double[] TickSizes { get; }

        public object Info => null;
    }

    public struct Range<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; }

        public T Max { get; }
    }

    /// <summary>Makes one text label per tick, through CustomFormatter when one is set.</summary>
    public class LabelProviderBase<T>
    {
        private Func<LabelTickInfo<T>, string> customFormatter;

        internal event EventHandler Changed;

        public Func<LabelTickInfo<T>, string> CustomFormatter
        {
            get { return customFormatter; }
            set
            {
                customFormatter = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual UIElement[] CreateLabels(ITicksInfo<T> ticksInfo)
        {
            return ticksInfo.Ticks.Select(tick => (UIElement)new TextBlock
            {
                Text = CustomFormatter != null ? CustomFormatter(new LabelTickInfo<T> { Tick = tick }) : Convert.ToString(tick, CultureInfo.CurrentCulture)
            }).ToArray();
        }
    }

    public abstract class GeneralAxis : ContentControl, IPlotterElement, IViewportListener
    {
        private Plotter2D plotter;

        internal GeneralAxis()
        {
        }

        internal abstract bool IsHorizontal { get; }

        Plotter IPlotterElement.Plotter => plotter;

        public void OnPlotterAttached(Plotter plotter)
        {
            this.plotter = (Plotter2D)plotter;
            if (IsHorizontal)
            {
                this.plotter.BottomPanel.Children.Insert(0, this);
            }
            else
            {
                this.plotter.LeftPanel.Children.Add(this);
            }
            Update(this.plotter);
        }

        public void OnPlotterDetaching(Plotter plotter)
        {
            (Parent as Panel)?.Children.Remove(this);
            Update(null);
            this.plotter = null;
        }

        void IViewportListener.OnViewportChanged()
        {
            Update(plotter);
        }

        internal abstract void Update(Plotter2D plotter);
    }

    public abstract class AxisBase<T> : GeneralAxis
    {
        private readonly bool horizontal;

        internal AxisBase(bool horizontal, ITicksProvider<T> ticksProvider, Func<T, double> toDouble, Func<double, T> fromDouble)
        {
            this.horizontal = horizontal;
            AxisControl = new AxisControl<T>(horizontal, ticksProvider, toDouble, fromDouble);
            Content = AxisControl;
        }

        internal override bool IsHorizontal => horizontal;

        public AxisControl<T> AxisControl { get; }

        public LabelProviderBase<T> LabelProvider => AxisControl.LabelProvider;

        internal override void Update(Plotter2D plotter)
        {
            AxisControl.Plotter = plotter;
            AxisControl.Refresh();
        }
    }

    /// <summary>Draws the axis line and ticks and places the labels at the ticks inside the visible range.</summary>
    public class AxisControl<T> : Panel
    {
        private const double TickLength = 5;
        private static readonly Pen TickPen = CreateTickPen();
        private readonly bool horizontal;
        private readonly Func<T, double> toDouble;
        private readonly Func<double, T> fromDouble;
        private LabelProviderBase<T> labelProvider;
        private ITicksProvider<T> ticksProvider;
        private double[] tickPositions = new double[0];

        internal AxisControl(bool horizontal, ITicksProvider<T> ticksProvider, Func<T, double> toDouble, Func<double, T> fromDouble)
        {
            this.horizontal = horizontal;
            this.toDouble = toDouble;
            this.fromDouble = fromDouble;
            LabelProvider = new LabelProviderBase<T>();
            TicksProvider = ticksProvider;
        }

        internal Plotter2D Plotter { get; set; }

        internal HorizontalAlignment LabelAlignment { get; set; } = HorizontalAlignment.Right;

        public bool IsStaticAxis { get; set; }

        public LabelProviderBase<T> LabelProvider
        {
            get { return labelProvider; }
            set
            {
                if (labelProvider != null)
                {
                    labelProvider.Changed -= OnProviderChanged;
                }
                labelProvider = value;
                if (labelProvider != null)
                {
                    labelProvider.Changed += OnProviderChanged;
                }
                Refresh();
            }
        }

        public ITicksProvider<T> TicksProvider
        {
            get { return ticksProvider; }
            set
            {
                if (ticksProvider != null)
                {
                    ticksProvider.Changed -= OnProviderChanged;
                }
                ticksProvider = value;
                if (ticksProvider != null)
                {
                    ticksProvider.Changed += OnProviderChanged;
                }
                Refresh();
            }
        }

        private static Pen CreateTickPen()
        {
            var pen = new Pen(Brushes.Gray, 1);
            pen.Freeze();
            return pen;
        }

        private void OnProviderChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        internal void Refresh()
        {
            InternalChildren.Clear();
            tickPositions = new double[0];
            InvalidateMeasure();
            InvalidateVisual();
            if (Plotter == null || ticksProvider == null || labelProvider == null)
            {
                return;
            }
            var visible = Plotter.Viewport.Visible;
            double min = horizontal ? visible.Left : visible.Top;
            double max = horizontal ? visible.Right : visible.Bottom;
            double length = horizontal ? Plotter.Viewport.Output.Width : Plotter.Viewport.Output.Height;
            var info = ticksProvider.GetTicks(new Range<T>(fromDouble(min), fromDouble(max)), Math.Max(2, (int)(length / (horizontal ? 80 : 40))));
            if (info?.Ticks == null || info.Ticks.Length == 0)
            {
                return;
            }
            var labels = labelProvider.CreateLabels(info) ?? new UIElement[0];
            var positions = new List<double>();
            double margin = (max - min) * 1e-9;
            for (int i = 0; i < info.Ticks.Length && i < labels.Length; i++)
            {
                double position = toDouble(info.Ticks[i]);
                if (position >= min - margin && position <= max + margin && labels[i] != null)
                {
                    positions.Add(position);
                    InternalChildren.Add(labels[i]);
                }
            }
            tickPositions = positions.ToArray();
        }

        private double ScreenOf(double value)
        {
            var screen = Plotter.Viewport.Transform.DataToScreen(horizontal ? new Point(value, 0) : new Point(0, value));
            return horizontal ? screen.X : screen.Y;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double extent = 0;
            foreach (UIElement label in InternalChildren)
            {
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                extent = Math.Max(extent, horizontal ? label.DesiredSize.Height : label.DesiredSize.Width);
            }
            return horizontal ? new Size(0, TickLength + extent + 2) : new Size(TickLength + extent + 4, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double room = finalSize.Width - TickLength - 2;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                var label = InternalChildren[i];
                var size = label.DesiredSize;
                double at = ScreenOf(tickPositions[i]);
                if (horizontal)
                {
                    label.Arrange(new Rect(at - size.Width / 2, TickLength + 1, size.Width, size.Height));
                }
                else
                {
                    double x = LabelAlignment == HorizontalAlignment.Left ? 0
                        : LabelAlignment == HorizontalAlignment.Center ? (room - size.Width) / 2 : room - size.Width;
                    label.Arrange(new Rect(x, at - size.Height / 2, size.Width, size.Height));
                }
            }
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (Plotter == null)
            {
                return;
            }
            if (horizontal)
            {
                dc.DrawLine(TickPen, new Point(0, 0.5), new Point(ActualWidth, 0.5));
                foreach (var position in tickPositions)
                {
                    double x = ScreenOf(position);
                    dc.DrawLine(TickPen, new Point(x, 0), new Point(x, TickLength));
                }
            }
            else
            {
                double x = ActualWidth - 0.5;
                dc.DrawLine(TickPen, new Point(x, 0), new Point(x, ActualHeight));
                foreach (var position in tickPositions)
                {
                    double y = ScreenOf(position);
                    dc.DrawLine(TickPen, new Point(x - TickLength, y), new Point(x, y));
                }
            }
        }
    }

    public class HorizontalAxis : AxisBase<double>
    {
        public HorizontalAxis()
            : base(true, new NumericTicksProvider(), d => d, d => d)
        {
        }
    }

    public class VerticalAxis : AxisBase<double>
    {
        public VerticalAxis()
            : base(false, new NumericTicksProvider(), d => d, d => d)
        {
        }

        public HorizontalAlignment HorizontalLabelAlignment
        {
            get { return AxisControl.LabelAlignment; }
            set
            {
                AxisControl.LabelAlignment = value;
                AxisControl.InvalidateArrange();
            }
        }
    }

    /// <summary>A title beside the vertical axes.</summary>
    public class VerticalAxisTitle : ContentControl, IPlotterElement
    {
        private Plotter plotter;

        public VerticalAxisTitle()
        {
            VerticalAlignment = VerticalAlignment.Center;
            LayoutTransform = new RotateTransform(-90);
        }

        Plotter IPlotterElement.Plotter => plotter;

        public void OnPlotterAttached(Plotter plotter)
        {
            this.plotter = plotter;
            ((Plotter2D)plotter).LeftPanel.Children.Insert(0, this);
        }

        public void OnPlotterDetaching(Plotter plotter)
        {
            ((Plotter2D)plotter).LeftPanel.Children.Remove(this);
            this.plotter = null;
        }
    }

    /// <summary>A title below the horizontal axes.</summary>
    public class HorizontalAxisTitle : ContentControl, IPlotterElement
    {
        private Plotter plotter;

        public HorizontalAxisTitle()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
        }

        Plotter IPlotterElement.Plotter => plotter;

        public void OnPlotterAttached(Plotter plotter)
        {
            this.plotter = plotter;
            ((Plotter2D)plotter).BottomPanel.Children.Add(this);
        }

        public void OnPlotterDetaching(Plotter plotter)
        {
            ((Plotter2D)plotter).BottomPanel.Children.Remove(this);
            this.plotter = null;
        }
    }

    /// <summary>Shows its content in the viewport with the content's left edge, vertically centred, at Position (data coordinates).</summary>
    public class ViewportUIContainer : ContentControl, IPlotterElement, IViewportListener
    {
        private Plotter2D plotter;
        private Point position;

        public ViewportUIContainer()
        {
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            SizeChanged += (s, e) => UpdatePosition();
        }

        public Point Position
        {
            get { return position; }
            set
            {
                position = value;
                UpdatePosition();
            }
        }

        Plotter IPlotterElement.Plotter => plotter;

        public void OnPlotterAttached(Plotter plotter)
        {
            this.plotter = (Plotter2D)plotter;
            this.plotter.Viewport.Children.Add(this);
            UpdatePosition();
        }

        public void OnPlotterDetaching(Plotter plotter)
        {
            this.plotter.Viewport.Children.Remove(this);
            this.plotter = null;
        }

        void IViewportListener.OnViewportChanged()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (plotter != null)
            {
                var screen = plotter.Viewport.Transform.DataToScreen(position);
                RenderTransform = new TranslateTransform(screen.X, screen.Y - ActualHeight / 2);
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public class LabelTickInfo<T>
    {
        public T Tick { get; internal set; }
    }

    public class HorizontalIntegerAxis : AxisBase<int>
    {
        public HorizontalIntegerAxis()
            : base(true, new IntegerTicksProvider(), i => i, d => (int)Math.Round(Math.Max(int.MinValue, Math.Min(int.MaxValue, d))))
        {
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes.Numeric
{
    /// <summary>Ticks at round steps (1, 2 or 5 times a power of ten) across the range.</summary>
    public class NumericTicksProvider : ITicksProvider<double>
    {
        public event EventHandler Changed
        {
            add { }
            remove { }
        }

        /// <summary>
        /// In this stub the provider has no minor ticks, so axes show major ticks only; in
        /// DynamicDataDisplay the numeric ticks provider returns a minor numeric ticks provider
        /// here.
        /// </summary>
        public ITicksProvider<double> MinorProvider => null;

        public ITicksProvider<double> MayorProvider => null;

        public ITicksInfo<double> GetTicks(Range<double> range, int ticksCount)
        {
            return new TicksInfo<double>(RoundTicks(range.Min, range.Max, ticksCount, 0));
        }

        public int IncreaseTickCount(int ticksCount) => ticksCount * 2;

        public int DecreaseTickCount(int ticksCount) => Math.Max(1, ticksCount / 2);

        internal static double[] RoundTicks(double min, double max, int ticksCount, double minStep)
        {
            double span = max - min;
            if (!(span > 0) || double.IsInfinity(span))
            {
                return new double[0];
            }
            double raw = span / Math.Max(1, ticksCount);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = new[] { 1, 2, 5, 10 }.Select(m => m * magnitude).First(s => s >= raw);
            step = Math.Max(step, minStep);
            double first = Math.Ceiling(min / step), last = Math.Floor(max / step);
            if (last - first > 1000 || double.IsInfinity(first) || double.IsInfinity(last))
            {
                return new double[0];
            }
            int digits = Math.Max(0, Math.Min(15, -(int)Math.Floor(Math.Log10(step))));
            var ticks = new List<double>();
            for (double k = first; k <= last; k++)
            {
                ticks.Add(Math.Round(k * step, digits));
            }
            return ticks.ToArray();
        }
    }

    /// <summary>Ticks at whole numbers, at round steps of at least one.</summary>
    public class IntegerTicksProvider : ITicksProvider<int>
    {
        public event EventHandler Changed
        {
            add { }
            remove { }
        }

        public ITicksProvider<int> MinorProvider => null;

        public ITicksProvider<int> MayorProvider => null;

        public ITicksInfo<int> GetTicks(Range<int> range, int ticksCount)
        {
            return new TicksInfo<int>(NumericTicksProvider.RoundTicks(range.Min, range.Max, ticksCount, 1).Select(t => (int)t).ToArray());
        }

        public int IncreaseTickCount(int ticksCount) => ticksCount * 2;

        public int DecreaseTickCount(int ticksCount) => Math.Max(1, ticksCount / 2);
    }
}
