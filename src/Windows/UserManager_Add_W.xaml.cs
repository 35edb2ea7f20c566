/*
 * Dialog for creating a user. It lists every permission except D00 as a checkable entry, validates
 * the typed name and passwords, folds the ticked permissions into one PermissionItems value and
 * adds the user through UserManager. The permission list is built once in the constructor from
 * arrs, and BtnOK_Click reads the same PermList back when saving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PellaRa.BridaRa.View.ViewModels;
using System.Collections.ObjectModel;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class UserManager_Add_W : Window
    {
        public ObservableCollection<AppUserPermissionModel> PermList = null;

        private PermissionItems[] arrs = null;

        public UserManager_Add_W()
        {
            InitializeComponent();
            // Enum.GetValues returns one entry per named constant, so Distinct drops repeats from
            // names that share a value. D00 is left out of the list, and BtnOK_Click uses it as
            // the starting value of the permission fold.
            arrs = Enum.GetValues(typeof(PermissionItems)).Cast<PermissionItems>().Where(x => x != PermissionItems.D00).Distinct().ToArray();
            InitDataSource();
        }

        private void InitDataSource()
        {
            this.PermList = GetPermissionModels();
            this.lbPerms.ItemsSource = PermList;
        }

        private void UserManager_Add_W_ContentRendered(object sender, EventArgs e)
        {
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private ObservableCollection<AppUserPermissionModel> GetPermissionModels()
        {
            var list = new ObservableCollection<AppUserPermissionModel>();

            foreach (var item in arrs)
            {
                var key = item.ToString();

                // Parsing the name back yields a PermissionItems value equal to item.
                var enum1 = (PermissionItems)Enum.Parse(typeof(PermissionItems), key);

                var label = I18nHelper.GetEnumText(item);

                var isSelectable = true;

                var model = new AppUserPermissionModel(enum1) { Label = label, Text = key, IsSelectable = isSelectable };

                list.Add(model);
            }
            return list;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        { 
            this.DialogResult = false;
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            var account = this.txtUserName.Text.Trim();
            var psw = this.txtPassword.Password;
            var chkpsw = this.txtConfirmPassword.Password;

            // Checks run in this order, and the first failure shows its message and returns with
            // the dialog still open: name present, name unused, password present, confirmation
            // present, both passwords equal.
            if (string.IsNullOrEmpty(account))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerAddWindow.Error.UserNameNeeded"));
                return;
            }
            if (UserManager.Instance.IsExistUserName(account))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerAddWindow.Error.UserNameRepeat", account));
                return;
            }

            if (string.IsNullOrEmpty(psw))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerAddWindow.Error.PswNeeded"));
                return;
            }
            if (string.IsNullOrEmpty(chkpsw))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerAddWindow.Error.ChkPswNeeded"));
                return;
            }
            if (!psw.Equals(chkpsw))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("UserManagerAddWindow.Error.ChkPswFailed"));
                return;
            }

            // The name was trimmed above; the passwords are stored exactly as typed.
            var appUser = new AppUser() { UserName = account, PassWord = psw, IsDisabled = false };
            var perm = PermissionItems.D00;
            var isSelected = false;
            foreach (var item in this.PermList)
            {
                if (item.IsSelected)
                {
                    perm = perm | item.PermEm;
                    isSelected = true;
                }
            }
            // With nothing ticked, the stored permission is D00 itself. Otherwise each ticked flag
            // is ORed onto D00, one is subtracted from the combined underlying value, and the
            // result is stored in its ToString form.
            if (isSelected)
                perm = perm - 1;
            appUser.Permission = perm.ToString();
            UserManager.Instance.AddUser(appUser);
            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog; the exception is swallowed so that Close still runs.
                this.DialogResult = true;
            }
            catch (Exception)
            {
            }
            this.Close();
        }
    }
}
