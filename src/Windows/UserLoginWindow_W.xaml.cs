/*
 * Login panel shown as a layer. InitDataSource fills the user combo box and preselects the last
 * user, and selecting a user prefills a remembered password. The login button validates input and
 * calls UserManager.Login; on success it goes through Close, which clears an unremembered password
 * and hides the panel under the name "Login" through the JLayer passed to the constructor. Cancel
 * warns when more than one PCR document is open and otherwise runs the application-wide Exit
 * command.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class UserLoginWindow_W : UserControl,ILayerControl
    {
        /// <summary>
        /// Combo box entry pairing a display name with the user Id used to find the AppUser again.
        /// </summary>
        public class ListItem
        {
            public string Name { get; set; }
            public int Id { get; set; }
        }
        List<AppUser> _allUsers;

        JLayer JLayer;
        public string LayerName => "Login";


        public UserLoginWindow_W(JLayer jLayer)
        {
            this.InitializeComponent();

            this.JLayer = jLayer;
        }

        public void InitDataSource()
        {
            var users = UserManager.Instance.QueryUser(null);
            // Users whose UserType is None are left out of both the combo list and the lookup
            // list.
            this._allUsers = users.Where(x => x.UserType != (int)UserType.None).ToList();

            var list = _allUsers.Select(x => new ListItem { Name = x.UserName, Id = x.Id }).ToList();
            cmbUserNames.ItemsSource = list;

            var lastUser = UserManager.Instance.LastUser;
            var lastIndex = -1;
            if (lastUser != null)
            {
                // Stays -1 when there is no last user or it is not in the filtered list, which
                // leaves nothing selected.
                lastIndex = list.FindIndex(x => x.Id == lastUser.Id);
            }
            //触发选中用户的加载
            cmbUserNames.SelectionChanged += CmbUserNames_SelectionChanged;
            // The handler is subscribed just before, so this assignment runs it for the
            // preselected user.
            cmbUserNames.SelectedIndex = lastIndex;
        }

        private void CmbUserNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = cmbUserNames.SelectedIndex;
            if (index >= 0 && cmbUserNames.Items.Count > 0)
            {
                var selectedItem = cmbUserNames.Items[index] as ListItem;
                // Combo entries are built from _allUsers, so First finds a match for any selected
                // entry.
                var item = _allUsers.First(x => x.Id == selectedItem.Id);
                if (item.IsRemembered)
                {
                    txtPassword.Password = item.PassWord;
                    chkRecordPsw.IsChecked = true;
                }
                else
                {
                    txtPassword.Clear();
                    chkRecordPsw.IsChecked = false;
                }
            }
            else
            {
                txtPassword.Clear();
                chkRecordPsw.IsChecked = false;
            }
        }

        void LoginClick(object sender, RoutedEventArgs e)
        {
            // Text is the combo box's current text. Only an empty name is rejected here, and the
            // name is trimmed only when passed to Login, so a name made of spaces reaches Login as
            // an empty string.
            var account = cmbUserNames.Text;
            var password = txtPassword.Password;
            if (string.IsNullOrEmpty(account))
            {
                MsgBoxHelper.MsgBox.ShowError("请输入用户名");
            }
            else if (string.IsNullOrEmpty(password))
            {
                MsgBoxHelper.MsgBox.ShowError("请输入密码");

            }
            else
            {
                var isAutoLogin = chkRecordPsw.IsChecked.Value;

                var r = UserManager.Instance.Login(account.Trim(), password, isAutoLogin);
                if (r == LoginResult.Success)
                {
                    Close();
                }
                else
                {
                    MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetEnumText(r));
                }
            }
        }
        public void Close()
        {
            if (UserManager.Instance.LastUser != null && UserManager.Instance.LastUser.IsRemembered == false)
            {
                txtPassword.Clear();
            }
            this.JLayer.Hide("Login");
        }

        void CancleClick(object sender, RoutedEventArgs e)
        {
            if (AppCommon.PcrDocuments.Count() > 1)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("LogWindow.Msg.Cancle"));
            }
            else Common.ManagedDocumentCommands.Exit.Execute(null, this);
        }
    }
}
