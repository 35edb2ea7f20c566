// Stand-in for the DynamicDataDisplay library: the plotters, their children and the chart's legend and grid.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Common.Auxiliary;
using Microsoft.Research.DynamicDataDisplay.Navigation;

namespace Microsoft.Research.DynamicDataDisplay
{
    public interface IPlotterElement
    {
        void OnPlotterAttached(Plotter plotter);

        void OnPlotterDetaching(Plotter plotter);

        Plotter Plotter { get; }
    }

    /// <summary>Plotter children hear of every change of the visible area or of the viewport's size.</summary>
    internal interface IViewportListener
    {
        void OnViewportChanged();
    }

    [ContentProperty("Children")]
    public abstract class Plotter : ContentControl
    {
        protected Plotter()
        {
            Children = new PlotterChildrenCollection(this);
        }

        public PlotterChildrenCollection Children { get; }

        internal virtual void OnChildAdding(IPlotterElement child)
        {
        }

        internal virtual void OnChildAdded(IPlotterElement child)
        {
        }

        internal virtual void OnChildRemoved(IPlotterElement child)
        {
        }
    }

    /// <summary>Lays out the vertical axes on the left, the viewport, and the horizontal axes below it.</summary>
    public class Plotter2D : Plotter
    {
        internal readonly StackPanel LeftPanel = new StackPanel { Orientation = Orientation.Horizontal };
        internal readonly StackPanel BottomPanel = new StackPanel();

        public Plotter2D()
        {
            Viewport = new Viewport2D(this);
            var grid = new Grid { Margin = new Thickness(2, 8, 14, 2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(Viewport, 1);
            Grid.SetColumn(BottomPanel, 1);
            Grid.SetRow(BottomPanel, 1);
            grid.Children.Add(LeftPanel);
            grid.Children.Add(Viewport);
            grid.Children.Add(BottomPanel);
            Content = grid;
        }

        public Viewport2D Viewport { get; }

        public Rect Visible => Viewport.Visible;

        public void FitToView()
        {
            Viewport.FitToView();
        }

        internal void OnViewportChanged()
        {
            foreach (var child in Children)
            {
                (child as IViewportListener)?.OnViewportChanged();
            }
        }

        internal override void OnChildAdded(IPlotterElement child)
        {
            Viewport.OnContentChanged();
        }

        internal override void OnChildRemoved(IPlotterElement child)
        {
            Viewport.OnContentChanged();
        }
    }

    /// <summary>
    /// Starts with a horizontal and a vertical numeric axis and a mouse navigation; an axis added later replaces the one of its direction.
    /// </summary>
    public class ChartPlotter : Plotter2D
    {
        private GeneralAxis horizontalAxis;
        private GeneralAxis verticalAxis;

        /// <summary>
        /// This stub adds only the two axes and the mouse navigation as children, unlike the
        /// library's ChartPlotter, which by default also adds keyboard navigation, the default
        /// context menu, the axis grid and the legend. Here Legend and AxisGrid are plain objects
        /// that are never added to Children, so setting their properties has no visible effect.
        /// </summary>
        public ChartPlotter()
        {
            Children.Add(new HorizontalAxis());
            Children.Add(new Charts.VerticalAxis());
            Children.Add(new MouseNavigation());
        }

        public Legend Legend { get; } = new Legend();

        public AxisGrid AxisGrid { get; } = new AxisGrid();

        public bool LegendVisible
        {
            get { return Legend.Visibility == Visibility.Visible; }
            set { Legend.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public GeneralAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { SetAxis(horizontalAxis, value); }
        }

        public GeneralAxis MainHorizontalAxis
        {
            get { return horizontalAxis; }
            set { SetAxis(horizontalAxis, value); }
        }

        public GeneralAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { SetAxis(verticalAxis, value); }
        }

        private void SetAxis(GeneralAxis current, GeneralAxis value)
        {
            if (value != null)
            {
                Children.Add(value);
            }
            else if (current != null)
            {
                Children.Remove(current);
            }
        }

        protected virtual void OnHorizontalAxisChanged()
        {
        }

        protected virtual void OnVerticalAxisChanged()
        {
        }

        internal override void OnChildAdding(IPlotterElement child)
        {
            if (child is GeneralAxis axis)
            {
                var current = axis.IsHorizontal ? horizontalAxis : verticalAxis;
                if (current != null && current != axis)
                {
                    Children.Remove(current);
                }
            }
        }

        internal override void OnChildAdded(IPlotterElement child)
        {
            base.OnChildAdded(child);
            if (child is GeneralAxis axis)
            {
                if (axis.IsHorizontal)
                {
                    horizontalAxis = axis;
                    OnHorizontalAxisChanged();
                }
                else
                {
                    verticalAxis = axis;
                    OnVerticalAxisChanged();
                }
            }
        }

        internal override void OnChildRemoved(IPlotterElement child)
        {
            base.OnChildRemoved(child);
            if (child == horizontalAxis)
            {
                horizontalAxis = null;
            }
            if (child == verticalAxis)
            {
                verticalAxis = null;
            }
        }
    }

    /// <summary>The chart's legend; this stand-in draws none.</summary>
    public class Legend : Control
    {
        public double LegendLeft { get; set; } = double.NaN;

        public double LegendRight { get; set; } = 10;

        public bool ManageEventsOnPlotterChildrenChanged { get; set; } = true;
    }

    /// <summary>The chart's grid lines; this stand-in draws none.</summary>
    public class AxisGrid
    {
        public bool DrawHorizontalTicks { get; set; } = true;

        public bool DrawVerticalTicks { get; set; } = true;
    }

    public abstract class Description
    {
        protected Description(UIElement legendItem)
        {
            LegendItem = legendItem;
        }

        public UIElement LegendItem { get; }
    }

    public class PenDescription : Description
    {
        public PenDescription(string description)
            : base(new TextBlock { Text = description ?? string.Empty })
        {
        }
    }

    public class ExtendedPropertyChangedEventArgs : EventArgs
    {
        internal ExtendedPropertyChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Common.Auxiliary
{
    /// <summary>Attaches each element to the plotter when it is added and detaches it when it is removed.</summary>
    public sealed class PlotterChildrenCollection : Collection<IPlotterElement>
    {
        private readonly Plotter plotter;

        internal PlotterChildrenCollection(Plotter plotter)
        {
            this.plotter = plotter;
        }

        protected override void InsertItem(int index, IPlotterElement item)
        {
            if (item == null || Contains(item))
            {
                return;
            }
            plotter.OnChildAdding(item);
            base.InsertItem(Math.Min(index, Count), item);
            item.OnPlotterAttached(plotter);
            plotter.OnChildAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            item.OnPlotterDetaching(plotter);
            base.RemoveItem(index);
            plotter.OnChildRemoved(item);
        }

        protected override void SetItem(int index, IPlotterElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }
}
