/*
 * Password-change dialog for the user in the AppUser property, which the caller must set before OK
 * is clicked. OK checks that all three fields are filled, that the old password matches the stored
 * one and that the new password equals its confirmation, then saves through
 * UserManager.UpdateUser.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;
using System;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class UserManager_Edit_W : Window
    {
        public AppUser AppUser { get; set; }

        public UserManager_Edit_W()
        {
            this.InitializeComponent();

            this.ContentRendered += UserManager_Edit_W_ContentRendered;
            ///  控制弹出窗口的位置

            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void UserManager_Edit_W_ContentRendered(object sender, EventArgs e)
        {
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
            var oldpsw = this.txtOldPassword.Password;
            var newpsw = this.txtNewPassword.Password;
            var chkpsw = this.txtConfirmPassword.Password;

            if (string.IsNullOrEmpty(oldpsw))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerEditWindow.Error.OldPswNeeded"));
                return;
            }

            if (string.IsNullOrEmpty(newpsw))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerEditWindow.Error.NewPswNeeded"));
                return;
            }
            if (string.IsNullOrEmpty(chkpsw))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerEditWindow.Error.ChkPswNeeded"));
                return;
            }

            // Compared by exact string equality; a mismatch clears only the old-password box, so
            // the other entries are kept.
            if (!AppUser.PassWord.Equals(oldpsw))
            {
                //密码·与关联的用户名不匹配
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerEditWindow.Error.OldPassword"));

                this.txtOldPassword.Clear();
                return;
            }
            // A mismatch clears only the confirmation box, keeping the new password typed.
            if (!newpsw.Equals(chkpsw))
            {
                //新密码与确认密码不符
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerEditWindow.Error.ChkPswFail"));

                this.txtConfirmPassword.Clear();
                return;
            }
            AppUser.PassWord = newpsw;
            UserManager.Instance.UpdateUser(AppUser);
            // The new password is also written onto the current login user object so that it
            // matches what was saved.
            UserManager.Instance.LoginUser.PassWord = newpsw;
            // DialogResult is not set, so a ShowDialog caller gets false here just as after
            // BtnClose.
            this.Close();
        }
    }
}
