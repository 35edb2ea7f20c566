/*
 * Dialog that lists an InnerStationCollection through InnerStationViewModels, with the same
 * structure as CurrentSetting_W but with inputs limited to the range 1 to 250. CanEdit and
 * CurrentCollection must be assigned before the content is rendered, because the view model and OK
 * button visibility are set up only then. OK saves only when editing is allowed and the view model
 * reports changes.
 */
using System;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Windows.Input;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// InnerStationSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class InnerStationSetting_W
    {
        public bool CanEdit { get; set; }
        InnerStationViewModels currentViewModels = null;
        public InnerStationCollection _currentInfoCollection;
        public InnerStationCollection CurrentCollection
        {
            get
            {
                return _currentInfoCollection;
            }
            set
            {
                _currentInfoCollection = value;
            }
        }

        /// <summary>
        /// Upper bound for the text boxes; TextBox_TextChanged also enforces a lower bound of 1.
        /// </summary>
        int MaxCurrent = 250;

        public InnerStationSetting_W()
        {
            InitializeComponent();
            this.ContentRendered += InnerStationSetting_ContentRendered;
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void InnerStationSetting_ContentRendered(object sender, EventArgs e)
        {
            InitDataContext();
            if (!CanEdit)
            {
                this.btnOk.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnOk.Visibility = Visibility.Visible;
            }
        }

        private void InitDataContext()
        {
            currentViewModels = new InnerStationViewModels(_currentInfoCollection);
            this.lvCurrent.ItemsSource = currentViewModels;
        }


        /// <summary>
        /// Save runs only for editable, changed data; setting DialogResult true closes the window
        /// when it was shown with ShowDialog.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (CanEdit && currentViewModels.HasChanged())
            {
                currentViewModels.Save();
            }
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Cancels any typed chunk that contains a non-digit, so minus signs and decimal points
        /// cannot be typed.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!isNumberic(e.Text.ToString()))
               e.Handled = true;
            else
               e.Handled = false;
        }
        public static bool isNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string))
                return false;
            foreach (char c in _string)
            {
                if (!char.IsDigit(c)) return false;
            }
            return true;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox cmb = sender as TextBox;
            if (cmb != null)
            {
                int value = 0;
                // An empty or unparseable box leaves value at 0, which the lower-bound check below
                // turns into "1".
                int.TryParse(cmb.Text, out value);
                if (value > MaxCurrent)
                {
                    cmb.Text = MaxCurrent.ToString();
                }
                // For any one value, at most one of the two checks applies. Example: 300 becomes
                // "250" and deleting all text becomes "1"; each rewrite raises this handler again
                // with an in-range value and stops there.
                if (value < 1)
                {
                    cmb.Text = "1";
                }
            }
        }
    }
}
