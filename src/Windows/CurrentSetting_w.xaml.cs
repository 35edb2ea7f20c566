/*
 * Dialog that lists a CurrentCollection through CurrentInfoViewModels for viewing or editing, with
 * digit-only text boxes capped at 1024. The caller sets CanEdit and CurrentCollection after
 * construction. Both are read only once the content is rendered, when the view model is built and
 * the OK button is shown or collapsed. OK saves through the view model only when editing is
 * allowed and something changed.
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
    /// CurrentSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class CurrentSetting_W
    {
        public bool CanEdit { get; set; }
        CurrentInfoViewModels currentViewModels = null;
        public CurrentCollection _currentInfoCollection;
        public CurrentCollection CurrentCollection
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
        /// Upper bound enforced by TextBox_TextChanged; this dialog applies no lower bound.
        /// </summary>
        int MaxCurrent = 1024;

        public CurrentSetting_W()
        {
            InitializeComponent();
            // Binding waits for ContentRendered, so properties assigned between construction and
            // showing are already in place.
            this.ContentRendered += CurrentSettingWindow_ContentRendered;
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void CurrentSettingWindow_ContentRendered(object sender, EventArgs e)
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
            currentViewModels = new CurrentInfoViewModels(_currentInfoCollection);
            this.lvCurrent.ItemsSource = currentViewModels;
        }


        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (CanEdit && currentViewModels.HasChanged())
            {
                currentViewModels.Save();
            }
            // On a window shown with ShowDialog, setting DialogResult also closes it, so no Close
            // call follows.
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
        /// Each typed chunk must consist only of digits; otherwise the input is cancelled.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!isNumberic(e.Text.ToString()))
               e.Handled = true;
            else
               e.Handled = false;
        }
        /// <summary>
        /// Returns false for null or empty input; char.IsDigit accepts any Unicode decimal digit,
        /// not only 0-9.
        /// </summary>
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

        /// <summary>
        /// Rejects the space key at the key level, in addition to the digit filter.
        /// </summary>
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
                // Text that does not parse, including an empty box, leaves value at 0 and is left
                // unchanged. Example: typing 2000 sets the text to 1024, which raises this handler
                // again with 1024 and stops.
                int.TryParse(cmb.Text, out value);
                if (value > MaxCurrent)
                {
                    cmb.Text = MaxCurrent.ToString();
                }
            }
        }
    }
}
