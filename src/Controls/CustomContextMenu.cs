using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>The plots' context menu: fit to view (item 0), zoom in/out, raw data; it brings the cursor-coordinate graph along.</summary>
    public class CustomContextMenu : ContextMenu, IPlotterElement
    {
        private readonly MenuItem zoomIn, zoomOut, rawData;

        public CustomContextMenu()
        {
            Items.Add(Item("GraphContextMenu.FitToView", (s, e) => FitToViewReqiured?.Invoke(this, EventArgs.Empty)));
            zoomIn = Item("GraphContextMenu.ZoomIn", (s, e) => OnZoomIn?.Invoke(this, EventArgs.Empty));
            zoomOut = Item("GraphContextMenu.ZoomOut", (s, e) => OnZoomOut?.Invoke(this, EventArgs.Empty));
            rawData = Item("GraphContextMenu.RawData", (s, e) => ShowRawData?.Invoke(this, EventArgs.Empty));
            rawData.IsCheckable = true;
            Items.Add(zoomIn);
            Items.Add(zoomOut);
            Items.Add(rawData);
        }

        private static MenuItem Item(string key, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = I18nHelper.GetMessage(key) };
            item.Click += click;
            return item;
        }

        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        public event EventHandler<EventArgs> ShowRawData;
        public event EventHandler<EventArgs> FitToViewReqiured;

        public CursorCoordinateGraph CursorCoordinateGraph { get; } = new CursorCoordinateGraph();

        public bool ShowZoomMenuItems
        {
            get { return zoomIn.Visibility == Visibility.Visible; }
            set { zoomIn.Visibility = zoomOut.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsUseRawData
        {
            get { return rawData.IsChecked; }
            set { rawData.IsChecked = value; }
        }

        public bool IsShowRawDataMenuItem
        {
            get { return rawData.Visibility == Visibility.Visible; }
            set { rawData.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public object RemoveMenuItem(int index)
        {
            var item = Items[index];
            Items.RemoveAt(index);
            return item;
        }

        public void InsertMenuItem(int index, object item)
        {
            Items.Insert(index, item);
        }

        /// <summary>Makes this menu the plotter's menu again (after something else replaced it).</summary>
        public void ResetPlotterContextMenu(Plotter plotter)
        {
            plotter.ContextMenu = this;
        }

        public Plotter Plotter { get; private set; }

        public void OnPlotterAttached(Plotter plotter)
        {
            Plotter = plotter;
            plotter.ContextMenu = this;
            plotter.Children.Add(CursorCoordinateGraph);
        }

        public void OnPlotterDetaching(Plotter plotter)
        {
            if (plotter.ContextMenu == this) plotter.ContextMenu = null;
            plotter.Children.Remove(CursorCoordinateGraph);
            Plotter = null;
        }
    }
}
