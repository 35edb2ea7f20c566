/*
 * A context menu that attaches itself to a DynamicDataDisplay plotter as a plotter element. Its
 * four items only raise events (fit to view, zoom in, zoom out, raw data) and leave the action to
 * whoever subscribes. Properties show or hide the zoom and raw-data items and read or set the
 * raw-data check. Attaching makes it the plotter's context menu and adds the cursor coordinate
 * graph; detaching removes both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The plots' context menu, a plotter child: fit to view, zoom in/out (raised for the page) and the raw-data switch.
    /// It also brings the cursor coordinates element to the plotter.
    /// </summary>
    public class CustomContextMenu : ContextMenu, IPlotterElement
    {
        private readonly MenuItem zoomInItem, zoomOutItem, rawDataItem;
        private Plotter plotter;

        public CustomContextMenu()
        {
            AddItem("GraphContextMenu.FitToView", () => FitToViewReqiured?.Invoke(this, EventArgs.Empty));
            zoomInItem = AddItem("GraphContextMenu.ZoomIn", () => OnZoomIn?.Invoke(this, EventArgs.Empty));
            zoomOutItem = AddItem("GraphContextMenu.ZoomOut", () => OnZoomOut?.Invoke(this, EventArgs.Empty));
            rawDataItem = AddItem("GraphContextMenu.RawData", () => ShowRawData?.Invoke(this, EventArgs.Empty));
            // Only the raw-data item can be checked, and its check is the state IsUseRawData reads
            // and sets.
            rawDataItem.IsCheckable = true;
        }

        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        public event EventHandler<EventArgs> ShowRawData;
        public event EventHandler<EventArgs> FitToViewReqiured;

        public CursorCoordinateGraph CursorCoordinateGraph { get; } = new CursorCoordinateGraph();

        public bool ShowZoomMenuItems
        {
            // Visibility is read from the zoom-in item alone; the setter keeps both zoom items in
            // step.
            get => zoomInItem.Visibility == Visibility.Visible;
            set => zoomInItem.Visibility = zoomOutItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The raw-data item's check: the plot shows raw rather than corrected data.</summary>
        public bool IsUseRawData
        {
            get => rawDataItem.IsChecked;
            set => rawDataItem.IsChecked = value;
        }

        public bool IsShowRawDataMenuItem
        {
            get => rawDataItem.Visibility == Visibility.Visible;
            set => rawDataItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        Plotter IPlotterElement.Plotter => plotter;

        public object RemoveMenuItem(int index)
        {
            // Items are removed and inserted by position; after the constructor, positions 0 to 3
            // are fit to view, zoom in, zoom out and raw data.
            var item = Items[index];
            Items.RemoveAt(index);
            return item;
        }

        public void InsertMenuItem(int index, object item)
        {
            Items.Insert(index, item);
        }

        /// <summary>Makes this the plotter's context menu again (after the items were changed).</summary>
        public void ResetPlotterContextMenu(FrameworkElement plotterElement)
        {
            plotterElement.ContextMenu = this;
        }

        public void OnPlotterAttached(Plotter plotter)
        {
            this.plotter = plotter;
            plotter.ContextMenu = this;
            plotter.Children.Add(CursorCoordinateGraph);
        }

        public void OnPlotterDetaching(Plotter plotter)
        {
            plotter.Children.Remove(CursorCoordinateGraph);
            // The plotter's context menu is cleared only if it is still this menu, so a menu set
            // by other code after attaching is kept.
            if (plotter.ContextMenu == this) plotter.ContextMenu = null;
            this.plotter = null;
        }

        private MenuItem AddItem(string key, Action click)
        {
            // The header text is looked up once, when the item is made.
            var item = new MenuItem { Header = I18nHelper.GetMessage(key) };
            item.Click += (s, e) => click();
            Items.Add(item);
            return item;
        }
    }
}
