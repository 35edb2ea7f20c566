/*
 * Dialog for the automatic logout time, where 0 means never log out. On first render it reads the
 * current value from UserManager and checks either the Never or the Custom box. The Checked
 * handlers of those boxes keep the pair exclusive, enable or disable the time box and recolor the
 * labels. OK parses the custom text, or uses 0, and saves the result as a string.
 */
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class UserManager_LogoutTime_W : Window
    {
        public UserManager_LogoutTime_W()
        {
            this.InitializeComponent();

            this.ContentRendered += UserManager_LogoutTime_W_ContentRendered;
            ///  控制弹出窗口的位置

            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Label colors: blue marks the chosen option, gray marks the other.
        /// </summary>
        Brush color_blue = new SolidColorBrush(Color.FromRgb(48, 190, 249));
        Brush color_gray = new SolidColorBrush(Colors.DimGray);
        int logoutTime = 0;

        private void UserManager_LogoutTime_W_ContentRendered(object sender, EventArgs e)
        {
            this.logoutTime = UserManager.Instance.LogoutTime();
            var strTime = "";

            // Checking a box here raises its Checked handler, which sets up the text box and the
            // label colors.
            if (this.logoutTime == 0)
            {
                this.chkNever.IsChecked = true;
            }
            else
            {
                this.chkCustom.IsChecked = true;
                strTime = this.logoutTime.ToString();
            }

            this.txtLogoutTime.Text = string.Format("{0}", strTime);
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

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            var time = 0;
            // If neither box is checked, the time falls through to 0 as for Never; an empty or
            // non-numeric custom entry shows an error and keeps the dialog open.
            if (this.chkCustom.IsChecked.Value)
            {
                if (!int.TryParse(this.txtLogoutTime.Text, out time))
                {
                    MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerLogoutWindow.Error.LogoutTime"));
                    return;
                }
            }
            else
            {
                time = 0;
            }

            UserManager.Instance.SetLogoutTime("" + time);
            this.DialogResult = true;
            this.Close();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed text that does not parse as an integer, so letters or a lone minus sign
            // are refused while digits pass.
            if (!int.TryParse(e.Text, out _)) e.Handled = true;
        }
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here by key, separately from the text filter.
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void chkNever_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking the other box here is what keeps the two check boxes mutually exclusive.
            this.chkCustom.IsChecked = false;
            this.txtLogoutTime.IsEnabled = false;
            this.txtCustom.Foreground = color_gray;
            this.txtNever.Foreground = color_blue;
            this.logoutTime = 0;
        }

        private void chkNever_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void chkCustom_Checked(object sender, RoutedEventArgs e)
        {
            this.chkNever.IsChecked = false;
            this.txtLogoutTime.IsEnabled = true;
            this.txtNever.Foreground = color_gray;
            this.txtCustom.Foreground = color_blue;
        }

        private void chkCustom_Unchecked(object sender, RoutedEventArgs e)
        {
        }
    }
}
