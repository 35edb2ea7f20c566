using System;

namespace PellaRa.BridaRa.Models
{
    public class AppUser
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        // The plain password: known after login, for a remembered user, or when set to be saved; null otherwise.
        public string PassWord { get; set; }
        // Flags of PermissionItems in ToString() form, e.g. "PermissionExport, 导出结果数据".
        public string Permission { get; set; } = PermissionItems.D00.ToString();
        // A UserType value.
        public int UserType { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsRemembered { get; set; }
    }

    public enum UserType
    {
        None = 0,
        Admin = 1,
        Viewer = 2,
        Operator = 3,
        Stator = 4
    }

    // D00 marks "no permission"; 导出结果数据 gates the CSV export of query results, PermissionExport the .rdb export.
    [Flags]
    public enum PermissionItems
    {
        D00 = 1,
        PermissionExport = 2,
        导出结果数据 = 4
    }

    public enum LoginResult
    {
        Success,
        UserNotExist,
        PasswordError,
        UserDisabled
    }
}
