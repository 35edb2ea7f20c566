/*
 * Shows a channel picker centred on the main window, with one grid row per valid channel in the
 * app configuration. OK commits any pending cell edit, collects the indices of selected rows into
 * SelectedChannels and closes with DialogResult true; Cancel closes with false.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.Services;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// AdjustXAxis_W.xaml 的交互逻辑
    /// </summary>
    public partial class AdjustXAxis_W : Window
    {
        private readonly ObservableCollection<_ViewModel> _viewModels;

        /// <summary>
        /// Stays null until OK is clicked, so callers should read it only after ShowDialog returns
        /// true.
        /// </summary>
        public byte[] SelectedChannels { get; private set; }

        public AdjustXAxis_W()
        {
            InitializeComponent();

            // CenterOwner only has an effect once Owner is set, so the owner is assigned first.
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _viewModels = new ObservableCollection<_ViewModel>();
            var validChannelCount = AppHelper.Config.GetValidChannelCount();
            for (byte channelIndex = 0; channelIndex < validChannelCount; channelIndex++) {
                _viewModels.Add(new _ViewModel(channelIndex));
                if (channelIndex == 0)
                    _viewModels[0].Selected = true;
            }
            dgChannels.ItemsSource = _viewModels;
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            // Without this commit, a checkbox toggled just before clicking OK may not have reached
            // its view model yet and would be missed.
            this.dgChannels.CommitEdit();
            SelectedChannels = _viewModels.Where(x => x.Selected).Select(x => x.ChannelIndex).ToArray();
            DialogResult = true;
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private class _ViewModel : ViewModelBase
        {
            public readonly byte ChannelIndex;

            /// <summary>
            /// Labels are 1-based, so index 0 shows as Channel 1.
            /// </summary>
            public string Channel => $"Channel {(ChannelIndex + 1)}";

            private bool _selected = false;
            public bool Selected {
                get { return this._selected; }
                set {
                    this._selected = value;
                    // Channel 0 cannot be deselected. The notification still fires, so a cleared
                    // checkbox is redrawn as checked.
                    if (this.ChannelIndex == 0)
                        this._selected = true;
                    this.OnPropertyChanged(nameof(Selected));
                }
            }

            public _ViewModel(byte channelIndex)
            {
                ChannelIndex = channelIndex;
            }
        }


        #region 窗口拖动功能
        //窗口拖动 
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // 窗体拖动
            if (e.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }

        // 关闭Window
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
