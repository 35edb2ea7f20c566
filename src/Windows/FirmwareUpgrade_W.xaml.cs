/*
 * Upgrades instrument firmware over a serial port. The user picks a port and a binary file, and
 * UpgradeButton_Click starts FirmwareUpgradeService.Upgrade on a background task. A
 * DispatcherTimer ticking every 300 ms polls the service from the UI thread and moves the progress
 * bar. When the service reports IsFinished, the timer shows the error or the success message.
 * EnableInput locks the inputs and shows the bar while a run is active. Closing during an
 * unfinished run asks first: Yes aborts the upgrade and closes, and No keeps the window open.
 */
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// FirmwareUpgrade_W.xaml 的交互逻辑
    /// </summary>
    public partial class FirmwareUpgrade_W : Window
    {
        private FirmwareUpgradeService _upgradeService;

        private DispatcherTimer _timer;

        public FirmwareUpgrade_W()
        {
            InitializeComponent();
            // Port names are sorted as plain strings, so, for example, COM10 is listed before
            // COM2.
            cmbPorts.ItemsSource = InstrumentAddress.GetPortNames().OrderBy(x => x).ToArray();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(300);
            _timer.Tick += _timer_Tick;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_upgradeService != null && !_upgradeService.IsFinished)
            {
                MsgBoxResult result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SaveItBeforeClose"));
                if (result == MsgBoxResult.Yes)
                {
                    if (!_upgradeService.IsFinished) _upgradeService.AbortUpgrade();
                }
                else if (result == MsgBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        private void SelectBinFilePathButton_Click(object sender, RoutedEventArgs e)
        {
            var filterStr = I18nHelper.GetMessage("FirmwareUpgradeWindow.UpgradeFileFilter");
            var filename = FileDlgHelper.Open(filterStr).GetFilename();
            if (!string.IsNullOrEmpty(filename))
                txtBinFilePath.Text = filename;
        }

        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // A missing port or file moves focus to that input and starts nothing.
            if (cmbPorts.SelectedValue == null)
            {
                cmbPorts.Focus();
                return;
            }
            if (txtBinFilePath.Text == string.Empty)
            {
                txtBinFilePath.Focus();
                return;
            }

            var port = cmbPorts.SelectedValue.ToString();
            var binFilePath = txtBinFilePath.Text;

            // Each run gets a new service that replaces the previous one. The inputs stay disabled
            // until the timer sees the run finished, so the button cannot start a second run
            // meanwhile.
            _upgradeService = new FirmwareUpgradeService(port, binFilePath);

            EnableInput(false);

            // Upgrade runs on a thread-pool task that is not awaited. The timer started next is
            // what observes its completion.
            new Task(_upgradeService.Upgrade).Start();
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_upgradeService.IsFinished)
            {
                EnableInput(true);
                _timer.Stop();
                // An error takes priority over the success flag. When neither is set, the run ends
                // without a message.
                if (_upgradeService.Error != null)
                {
                    AppHelper.Logger.Error(_upgradeService.Error);
                    MsgBoxHelper.MsgBox.ShowError(_upgradeService.Error.Message);
                }
                else if (_upgradeService.IsUpgradeSuccess)
                {
                    MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("FirmwareUpgradeWindow.UpgradeSuccess"));
                }
            }
            else
            {
                // Progress is scaled by 10000 to fit the bar's 0 to 10000 range set in
                // EnableInput, so 0.25 gives 2500.
                prbProgress.Value = _upgradeService.Progress * 10000;
            }
        }

        private void EnableInput(bool enabled)
        {
            cmbPorts.IsEnabled = enabled;
            btnSelectBinFilePath.IsEnabled = enabled;
            btnUpgrade.IsEnabled = enabled;
            // Disabling the inputs also resets the bar to zero, so each run starts with an empty
            // bar.
            if (!enabled)
            {
                prbProgress.Minimum = 0;
                prbProgress.Maximum = 10000;
                prbProgress.Value = 0;
                prbProgress.Visibility = Visibility.Visible;
            }
            else
            {
                prbProgress.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 鼠标拖动标题栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
