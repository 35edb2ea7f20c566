/*
 * Lists application users in a grid and lets the logged-in user edit them, with each edit written
 * straight back through UserManager. On first render LoadSource queries all users and filters them
 * by the login user's type. It wraps each user in a row model that carries one selectable entry
 * per permission value. Handlers catch property changes on a row or on one of its permission
 * entries, update the affected AppUser and call UpdateUser. The buttons add and delete users,
 * reset passwords, hand over the admin role and open the logout-time dialog, and selection changes
 * decide which buttons are enabled.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// UserManager_W.xaml 的交互逻辑
    /// </summary>
    public partial class UserManager_W : Window
    {

        /// <summary>
        /// Rows bound to dgUser; LoadSource refills it, and the delete and close handlers shrink
        /// it.
        /// </summary>
        private ObservableCollection<AppUserModel> userList;

        /// <summary>
        /// Permission values offered as entries on every row, filled once in the constructor.
        /// </summary>
        private PermissionItems[] arrs;

        private void UserManager_W_ContentRendered(object sender, EventArgs e)
        {
            LoadSource();

        }

        public void LoadSource()
        {
            // Unbinding before the rebuild keeps the grid from tracking each Clear and Add;
            // rebinding at the end shows the finished list.
            dgUser.ItemsSource = null;
            userList.Clear();
            var userMang = UserManager.Instance;
            var list = userMang.QueryUser(null);
            // Stator users are never listed. A Stator login also hides operators, and an Admin
            // login sees only operators. For example, users of types Admin, Operator and Viewer
            // show as Admin and Viewer to a Stator login, and as the Operator alone to an Admin
            // login.
            var displayList = list.Where(x => x.UserType != (int)UserType.Stator);

            if (userMang.LoginUser.UserType == (int)UserType.Stator)
            {
                displayList = displayList.Where(x => x.UserType != (int)UserType.Operator);
            }
            if (userMang.LoginUser.UserType == (int)UserType.Admin)
            {
                displayList = displayList.Where(x => x.UserType == (int)UserType.Operator);
            }
            int index = 1;

            // DisplayIndex numbers the rows from 1 in listed order.
            foreach (var item in displayList)
            {
                var viewmodel = new AppUserModel(item);
                viewmodel.DisplayIndex = index;
                viewmodel.PermissionModels = CovertToPermissionModels(viewmodel);
                // The handler is attached only after DisplayIndex and the permission entries are
                // set, so filling the row does not write the user back.
                viewmodel.PropertyChanged += Model_PropertyChanged;
                userList.Add(viewmodel);
                index++;
            }
            dgUser.ItemsSource = userList;
        }



        /// <summary>
        /// Sends the whole AppUser behind a changed row to UserManager, whichever property changed.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var m = sender as AppUserModel;
            AppUser user = m.appUser;
            UserManager.Instance.UpdateUser(user);
        }


        /// <summary>
        /// Builds one entry per value in arrs, each one selected when the user's parsed permission
        /// value contains that flag.
        /// </summary>
        private ObservableCollection<AppUserPermissionModel> CovertToPermissionModels(AppUserModel userModel)
        {
            var result = new ObservableCollection<AppUserPermissionModel>();

            string userPerStr = userModel.Permissions;
            // Enum.Parse accepts a name, a comma-separated list of names or a number. It throws if
            // the stored string is null, empty or none of those, and that stops the whole load.
            PermissionItems perms = (PermissionItems)(Enum.Parse(typeof(PermissionItems), userPerStr));
            foreach (var item in arrs)
            {
                string m = item.ToString();
                var pi = (PermissionItems)(Enum.Parse(typeof(PermissionItems), m));
                var flag = perms.HasFlag(pi);
                var l = I18nHelper.GetEnumText(item);
                var s = true;
                // Every entry is selectable. The row model and the flag go into the constructor so
                // that M_PropertyChanged can reach both later.
                var p = new AppUserPermissionModel(userModel, pi)
                {
                    Label = l,
                    Text = m,
                    IsSelected = flag,
                    IsSelectable = s
                };

                // Subscribed after IsSelected is set, so the initial state does not trigger a
                // save.
                p.PropertyChanged += M_PropertyChanged;
                result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the whole permission value from all entries of the changed entry's row, so the
        /// stored string always matches the current selections.
        /// </summary>
        private void M_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var m = sender as AppUserPermissionModel;

            var parent = m.Parent;
            // Starts from the value 1 and adds each selected entry's flag by bitwise OR. ToString
            // gives the text that CovertToPermissionModels later parses back.
            PermissionItems p = (PermissionItems)1;
            foreach (var item in parent.PermissionModels)
            {
                if (item.IsSelected)
                {
                    p |= item.PermEm;
                }
            }

            AppUser user = parent.appUser;
            user.Permission = p.ToString();
            UserManager.Instance.UpdateUser(user);

        }

        /// <summary>
        /// Item of the per-row disabled combo; Id is the value written to UserDisabledInt.
        /// </summary>
        public class DisabledItem
        {
            public string Name { get; set; }
            public int Id { get; set; }
        }

        /// <summary>
        /// One shared list, used as ItemsSource by every row's combo.
        /// </summary>
        private Collection<DisabledItem> AllDisabledItems;


        public UserManager_W()
        {
            InitializeComponent();

            userList = new ObservableCollection<AppUserModel>();
            // D00 is left out, and Distinct drops enum members that share a value, so each value
            // gets one entry.
            arrs = Enum.GetValues(typeof(PermissionItems)).Cast<PermissionItems>().Where(x => x != PermissionItems.D00).Distinct().ToArray();
            // LoadSource waits for ContentRendered, so the grid fills after the window has first
            // appeared.
            ContentRendered += UserManager_W_ContentRendered;


            // Ids 0 to 3 follow the order of the combo items: 0 is the enable entry, and 1 to 3
            // are the texts of Admin, Viewer and Operator.
            AllDisabledItems = new Collection<DisabledItem>
               {
                    new DisabledItem { Id=0, Name= I18nHelper.GetMessage("UserSecurityTabView.Combox.Item.Enable") },
                    new DisabledItem { Id=1, Name= I18nHelper.GetEnumText(UserType.Admin) },
                    new DisabledItem { Id=2, Name= I18nHelper.GetEnumText(UserType.Viewer) },
                    new DisabledItem { Id=3, Name= I18nHelper.GetEnumText(UserType.Operator) }
               };
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Detaches both handlers from every row and entry before closing, so later changes to
            // these model objects are not written to UserManager.
            foreach (var item in userList)
            {
                item.PropertyChanged -= Model_PropertyChanged;
                foreach (var child in item.PermissionModels)
                {
                    child.PropertyChanged -= M_PropertyChanged;
                }
            }
            userList.Clear();
            this.Close();
        }



        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Owned, so that a message box (owned by the main window, which it activates on closing) leaves it in front.
            var userManageAdd = new UserManager_Add_W { Owner = this };
            var boolval = userManageAdd.ShowDialog();
            if (boolval == true)
            {
                LoadSource();
            }
        }

        /// <summary>
        /// Resets the selected user's password to the fixed default named in the confirmation text,
        /// only after the user answers OK.
        /// </summary>
        private void btnInitPsw_Click(object sender, RoutedEventArgs e)
        {
            if (dgUser.SelectedItem == null) { return; }
            AppUserModel userModel = dgUser.SelectedItem as AppUserModel;
            AppUser user = userModel.appUser;

            if (MsgBoxHelper.MsgBox.ShowOkCancel(I18nHelper.GetMessage("UserManagerAddWindow.Msg.InitPsw", "123456")) == MsgBoxResult.OK)
            {
                user.PassWord = "123456";
                UserManager.Instance.UpdateUser(user);
            }
        }

        /// <summary>
        /// After Yes, deletes the selected user from storage and from the grid, then renumbers the
        /// remaining rows from 1. For example, deleting row 2 of 3 makes the old row 3 show 2.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (dgUser.SelectedItem == null) { return; }


            AppUserModel userModel = dgUser.SelectedItem as AppUserModel;
            AppUser user = userModel.appUser;

            if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("UserManagerAddWindow.Msg.DelUser", user.UserName)) == MsgBoxResult.Yes)
            {
                UserManager.Instance.DeleteUser(user.Id);
                userList.Remove(userModel);

                int index = 1;
                foreach (var m in userList)
                {
                    m.DisplayIndex = index;
                    index++;
                }
            }
        }

        /// <summary>
        /// Hands the admin role to the selected user. That user is saved as Admin and the login
        /// user as Operator, and the login user's row, if listed, is relabeled before the window
        /// closes.
        /// </summary>
        private void btnTrans_Click(object sender, RoutedEventArgs e)
        {
            if (dgUser.SelectedItem == null) { return; }

            AppUserModel userModel = dgUser.SelectedItem as AppUserModel;
            AppUser user = userModel.appUser;
            if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("UserManagerAddWindow.Msg.TransAdmin", user.UserName)) == MsgBoxResult.Yes)
            {
                user.UserType = (int)UserType.Admin;
                UserManager.Instance.UpdateUser(user);
                userModel.UserTypeNm = I18nHelper.GetEnumText(UserType.Admin);


                var loginUser = UserManager.Instance.LoginUser;
                loginUser.UserType = (int)UserType.Operator;
                UserManager.Instance.UpdateUser(loginUser);

                foreach (var item in userList)
                {
                    if (item.appUser.Id == loginUser.Id)
                    {
                        item.appUser.UserType = (int)UserType.Operator;
                        item.UserTypeNm = I18nHelper.GetEnumText(UserType.Operator);
                    }
                }
                this.Close();
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        private void DisabledComboBox_Initialized(object sender, EventArgs e)
        {
            ComboBox box = (ComboBox)sender;
            box.ItemsSource = AllDisabledItems;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only while the grid has both a current and a selected row; a combo with no
            // selected item is ignored.
            if (dgUser.CurrentItem != null && dgUser.SelectedItem != null)
            {
                if ((sender as ComboBox).SelectedItem == null) { return; }
                // The row of this combo, not the selected row: a combo built while another row is selected writes its own user.
                AppUserModel userModel = (sender as ComboBox).DataContext as AppUserModel;
                DisabledItem item = ((ComboBox)sender).SelectedItem as DisabledItem;
                userModel.UserDisabledInt = item.Id;
            }
        }

        private void DgUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, the row buttons and the transfer button are disabled.
            if (dgUser.CurrentItem == null || dgUser.SelectedItem == null)
            {
                SetEnabledBtn(false);
                btnTranserAdmin.IsEnabled = false;
            }
            else
            {
                AppUserModel userModel = dgUser.SelectedItem as AppUserModel;
                AppUser user = userModel.appUser;
                // Transfer is offered only to an Admin login, and only for an enabled Operator
                // row.
                if (user.UserType == (int)UserType.Operator && UserManager.Instance.LoginUser.UserType ==
                    (int)UserType.Admin && user.IsDisabled == false)
                {
                    btnTranserAdmin.IsEnabled = true;
                }
                else
                {
                    btnTranserAdmin.IsEnabled = false;
                }
                SetEnabledBtn(true);
            }

        }
        /// <summary>
        /// The password-reset button follows val. Delete is enabled for every login except Stator,
        /// and a Stator login may add only while the grid has no rows.
        /// </summary>
        private void SetEnabledBtn(bool val)
        {
            btnDel.IsEnabled = val;
            btnInitPsw.IsEnabled = val;

            btnDel.IsEnabled = (UserManager.Instance.LoginUser.UserType != (int)UserType.Stator);
            if (UserManager.Instance.LoginUser.UserType == (int)UserType.Stator)
            {
                btnAdd.IsEnabled = !dgUser.HasItems;
            }

        }

        /// <summary>
        /// Errors from creating or showing the logout-time dialog are logged and shown in a message
        /// box instead of leaving the handler.
        /// </summary>
        private void btnLogoutTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var logoutTimeholder = new UserManager_LogoutTime_W();
                logoutTimeholder.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }
}
