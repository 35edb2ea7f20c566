/*
 * Wraps application users and their permission check boxes for binding in the user management
 * window. AppUserModel reads the name and permission text straight from the wrapped AppUser, and
 * writes only the disabled flag back to it; DisplayIndex and UserTypeNm are kept in the row
 * itself. Neither class derives from ViewModelBase, so each raises PropertyChanged itself, and
 * only when a value actually changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.ViewModels
{
    // A row of the user management grid; every change is raised so that the window saves the user.
    public class AppUserModel : INotifyPropertyChanged
    {
        private int _displayIndex;
        private string _userTypeNm;

        public AppUserModel(AppUser user)
        {
            appUser = user;
            // The type text is translated once here, so a later change to user.UserType does not
            // update it.
            _userTypeNm = I18nHelper.GetEnumText((UserType)user.UserType);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AppUser appUser { get; }

        public ObservableCollection<AppUserPermissionModel> PermissionModels { get; set; }

        public string UserName => appUser.UserName;

        public string Permissions => appUser.Permission;

        public int DisplayIndex
        {
            get => _displayIndex;
            set => Set(ref _displayIndex, value);
        }

        public string UserTypeNm
        {
            get => _userTypeNm;
            set => Set(ref _userTypeNm, value);
        }

        // 0 = enabled; any other entry of the status box disables the user.
        public int UserDisabledInt
        {
            // Maps the stored flag to the status box index: 1 when disabled, 0 when enabled.
            get => appUser.IsDisabled ? 1 : 0;
            set
            {
                // Any nonzero value means disabled, so setting 2 on a user already disabled stores
                // nothing and raises nothing.
                if (appUser.IsDisabled != (value != 0))
                {
                    appUser.IsDisabled = value != 0;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserDisabledInt)));
                }
            }
        }

        /// <summary>
        /// Follows the same compare-then-notify rule as ViewModelBase.Set, but returns nothing.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    // One permission check box, of a user row (Parent) or of the add-user window.
    public class AppUserPermissionModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public AppUserPermissionModel(PermissionItems permission)
        {
            PermEm = permission;
        }

        /// <summary>
        /// Links the box to a user row; the one-argument constructor leaves Parent null.
        /// </summary>
        public AppUserPermissionModel(AppUserModel parent, PermissionItems permission) : this(permission)
        {
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AppUserModel Parent { get; }
        public PermissionItems PermEm { get; }
        public string Label { get; set; }
        public string Text { get; set; }
        public bool IsSelectable { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Raises the event only on a real change, so setting the same value again notifies
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
    }
}
