/*
 * Asks the user for a serial number and accepts it only when, after trimming, it is exactly 12
 * ASCII letters or digits.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// SerialNo_W.xaml 的交互逻辑
    /// </summary>
    public partial class SerialNo_W : Window
    {
        /// <summary>
        /// Reads and writes the text box directly, so a caller can prefill it and read the trimmed
        /// value after DialogResult true.
        /// </summary>
        public string SerialNo
        {
            get { return txtSerialNo.Text; }
            set { txtSerialNo.Text = value; }
        }

        public SerialNo_W()
        {
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            txtSerialNo.Text = txtSerialNo.Text.Trim();
            // Surrounding spaces are removed and written back into the box first, so "
            // AB12CD34EF56 " passes, while 11 characters or any dash fails.
            if (Regex.IsMatch(txtSerialNo.Text, "^[A-Za-z0-9]{12}$"))
                this.DialogResult = true;
            else
            {
                // The finally block selects the text and refocuses the box even if showing the
                // warning throws, so the user can retype at once.
                try
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SerialNoWindow.WrongSerialNo"));
                }
                finally
                {
                    txtSerialNo.SelectAll();
                    txtSerialNo.Focus();
                }
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
