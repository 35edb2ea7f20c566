/*
 * A MenuItem drawn with a button-like style whose header click is handled by Button_Click, wired
 * in XAML. A click first raises the bubbling MenuHeaderClick routed event and then runs the bound
 * Command, if there is one.
 */
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// ToolbarMenu.xaml 的交互逻辑
    /// </summary>
    public partial class ToolbarMenu : MenuItem
    {
        public ToolbarMenu()
        {
            this.InitializeComponent();
            this.Style = (Style)this.FindResource("buttonLikeMenuItemStyle");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element becomes the event's source.
            this.RaiseEvent(new RoutedEventArgs(MenuHeaderClickEvent, sender));

            if (this.Command != null)
            {
                this.Command.Execute(this.CommandParameter);
            }
        }

        #region event
        public event RoutedEventHandler MenuHeaderClick
        {
            add { AddHandler(MenuHeaderClickEvent, value); }
            remove { RemoveHandler(MenuHeaderClickEvent, value); }
        }

        /// <summary>
        /// A bubbling routed event, so ancestors of the menu can handle header clicks.
        /// </summary>
        public static readonly RoutedEvent MenuHeaderClickEvent =
            EventManager.RegisterRoutedEvent("MenuHeaderClick", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(ToolbarMenu));
        #endregion
    }
}
