/*
 * Holds back the system-maintenance submenu items when the control is built and restores them on
 * request. It also rebuilds the connect-instrument submenu with one entry per port name each time
 * the submenu opens.
 */
using PellaRa.BridaRa.View.UI.Common;
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// MenuControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuControl
    {
        [Obsolete("Wait To Delete...", false)]
        public bool IsDiagnosisVersion => Services.AppHelper.IsDiagnosisVersion;
        [Obsolete("Wait To Delete...", false)]
        public bool IsCalvetix => ThemeHelper.IsCalvetix();

        public MenuControl()
        {
            InitializeComponent();
            // The XAML-defined children are copied before Items is cleared, because clearing first
            // would lose them.
            _systemMaintainChildren = MenuItemSystemMaintain.Items.Cast<object>().ToArray();
            MenuItemSystemMaintain.Items.Clear();
        }

        private object[] _systemMaintainChildren;
        /// <summary>
        /// Restores the held-back items once. Setting the field to null makes later calls do
        /// nothing, which prevents duplicate items.
        /// </summary>
        public void ShowSystemMaintainChildren()
        {
            if (_systemMaintainChildren != null)
            {
                foreach (var systemMaintainChild in _systemMaintainChildren)
                    MenuItemSystemMaintain.Items.Add(systemMaintainChild);

                _systemMaintainChildren = null;
            }
        }

        private void MenuItemConnectInstrument_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var menuConnect = (MenuItem)e.Source;

            // The first two items are kept. Everything after them comes from the previous opening
            // and is removed so that ports are not listed twice.
            while (menuConnect.Items.Count > 2)
                menuConnect.Items.RemoveAt(2);

            // Ports are sorted as strings, so "COM10" comes before "COM2". The separator is added
            // only when at least one port exists.
            var ports = PellaRa.BridaRa.Services.InstrumentAddress.GetPortNames().OrderBy(x => x).ToArray();
            if (ports.Length != 0)
                menuConnect.Items.Add(new Separator());

            foreach (var p in ports)
                menuConnect.Items.Add(new MenuItem { Header = p, Command = ManagedDocumentCommands.Connect, CommandParameter = p });
        }
    }
}
