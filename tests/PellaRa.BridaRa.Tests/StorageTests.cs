using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    // Tests that replace AppHelper.Config share this collection so that they do not run at the same time.
    [Collection("AppHelper.Config")]
    public class StorageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            var config = AppConfig.Load(Path.Combine(_dir, "AppConfig.xml"));
            config.Setting.DataDir = _dir;
            AppHelper.Config = config;
            UserManager.Instance.Logout();
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static AppUser AddUser(string name, string pwd, UserType type, string permission = "D00", bool disabled = false)
        {
            var user = new AppUser { UserName = name, PassWord = pwd, UserType = (int)type, Permission = permission, IsDisabled = disabled };
            UserManager.Instance.AddUser(user);
            return user;
        }

        [Fact]
        public void Login_ChecksPasswordAndState_AndRemembersPassword()
        {
            var users = UserManager.Instance;
            AddUser("off", "pw", UserType.Operator, disabled: true);

            Assert.Equal(LoginResult.PasswordError, users.Login("admin", "wrong", false));
            Assert.Equal(LoginResult.UserNotExist, users.Login("nobody", "123456", false));
            Assert.Equal(LoginResult.UserDisabled, users.Login("off", "pw", false));
            Assert.Null(users.LoginUser);

            Assert.Equal(LoginResult.Success, users.Login("admin", "123456", true));
            Assert.Equal("admin", users.LoginUser.UserName);
            Assert.Equal("123456", users.LoginUser.PassWord);
            var last = users.LastUser;
            Assert.Equal(users.LoginUser.Id, last.Id);
            Assert.True(last.IsRemembered);
            Assert.Equal("123456", last.PassWord);

            Assert.Equal(LoginResult.Success, users.Login("admin", "123456", false));
            Assert.False(users.LastUser.IsRemembered);
            Assert.Null(users.QueryUser(null).Single(u => u.UserName == "admin").PassWord);
        }

        [Fact]
        public void AddUser_TakenName_IsReportedAndRefused()
        {
            AddUser("op1", "pw", UserType.Operator);
            Assert.True(UserManager.Instance.IsExistUserName("OP1"));
            Assert.False(UserManager.Instance.IsExistUserName("op2"));
            Assert.ThrowsAny<Exception>(() => AddUser("op1", "other", UserType.Operator));
        }

        [Fact]
        public void AddUser_WithoutType_TakesTheRoleTheAddingUserMayCreate()
        {
            var users = UserManager.Instance;
            users.Login("admin", "123456", false);
            Assert.Equal((int)UserType.Operator, AddUser("op", "pw", UserType.None).UserType);
            AddUser("stator", "pw", UserType.Stator);
            users.Login("stator", "pw", false);
            Assert.Equal((int)UserType.Admin, AddUser("adm2", "pw", UserType.None).UserType);
        }

        [Fact]
        public void PermissionsAndPassword_RoundTripThroughUpdateUser()
        {
            var users = UserManager.Instance;
            var op = AddUser("op", "pw", UserType.Operator, PermissionItems.导出结果数据.ToString());
            users.Login("op", "pw", false);
            Assert.True(users.HasPermission(PermissionItems.导出结果数据));
            Assert.False(users.HasPermission(PermissionItems.PermissionExport));

            var stored = users.QueryUser(null).Single(u => u.Id == op.Id);
            stored.Permission = (PermissionItems.PermissionExport | PermissionItems.导出结果数据).ToString();
            users.UpdateUser(stored);
            Assert.Equal(LoginResult.Success, users.Login("op", "pw", false));
            Assert.True(users.HasPermission(PermissionItems.PermissionExport));
            Assert.Equal(PermissionItems.PermissionExport | PermissionItems.导出结果数据,
                (PermissionItems)Enum.Parse(typeof(PermissionItems), users.LoginUser.Permission));

            stored.PassWord = "new";
            users.UpdateUser(stored);
            Assert.Equal(LoginResult.PasswordError, users.Login("op", "pw", false));
            Assert.Equal(LoginResult.Success, users.Login("op", "new", false));

            users.Login("admin", "123456", false);
            Assert.True(users.HasPermission(PermissionItems.PermissionExport));
        }

        [Fact]
        public void LogQuery_FiltersByUserAndDateRange()
        {
            var users = UserManager.Instance;
            AddUser("alice", "pw", UserType.Operator);
            users.Login("alice", "pw", false);
            OperatorLogManager.Instance.AddPrcRunLog("run A");
            users.Login("admin", "123456", false);
            OperatorLogManager.Instance.AddPrcRunLog("run B");

            string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd HH:mm:ss");
            var byUser = OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, UserName = "ali" }).ToList();
            Assert.Equal("run A", Assert.Single(byUser).Content);
            Assert.Equal(2, OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, StartTime = Day(0), EndTime = Day(1) }).Count());
            Assert.Empty(OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, StartTime = Day(1) }));
            Assert.Empty(OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, EndTime = Day(0) }));

            var models = OperatorLogManager.Instance.QueryLog(null).Select(x => new AppLogModel(x)).ToList();
            var xls = Path.Combine(_dir, "log.xls");
            new DefaultLogExcelServiceImpl().ExportCommonLogData(models, xls);
            using (var stream = File.OpenRead(xls))
            {
                var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal(2, sheet.LastRowNum);
                Assert.Equal("run B", sheet.GetRow(1).GetCell(3).StringCellValue);
            }
        }

        [Fact]
        public void ExperRecords_QueryByNameAndDay_ThenSoftAndHardDelete()
        {
            var service = new ExperService();
            var day = new DateTime(2024, 3, 5);
            service.InsertExperData(new ExperFileInfo { ExperName = "covid run", ExperFullPath = @"C:\e\a.pcr", StartTime = day.AddHours(9), EndTime = day.AddHours(11) });
            service.InsertExperData(new ExperFileInfo { ExperName = "hbv", ExperFullPath = @"C:\e\b.pcr", StartTime = day.AddDays(1).AddHours(9) });
            var update = service.findExperInfoByPath(@"c:\E\A.pcr");
            update.Notes = "checked";
            service.updateExperDataByPath(update);

            List<ExperFileInfo> Query(bool deleted, params QueryCond[] conds) =>
                new ExperService().GetAllExperData(new UpperExperQueryCond { isDeleted = deleted, queryConds = conds.ToList() }) as List<ExperFileInfo>;
            QueryCond C(string name, string op, object value) => new QueryCond { Name = name, Operator = op, Value = value };

            Assert.Equal("checked", Assert.Single(Query(false, C("ExperName", "like", "covid"))).Notes);
            Assert.Empty(Query(false, C("ExperName", "=", "covid")));
            Assert.Equal("covid run", Assert.Single(Query(false, C("StartTime", "=", (DateTime?)day))).ExperName);
            Assert.Equal("hbv", Assert.Single(Query(false, C("StartTime", ">", day))).ExperName);
            Assert.Equal(2, Query(false, C("StartTime", ">=", day)).Count);
            Assert.Equal("covid run", Assert.Single(Query(false, C("StartTime", "<=", day))).ExperName);
            Assert.Empty(Query(false, C("StartTime", "<", day)));
            Assert.Equal("covid run", Assert.Single(Query(false, C("EndTime", "<", day.AddDays(3)))).ExperName);

            Assert.Equal(1, service.DeleteExperData(update.ExperID, true));
            Assert.Equal("hbv", Assert.Single(Query(false)).ExperName);
            Assert.True(Assert.Single(Query(true)).Deleted);
            Assert.Equal(1, service.DeleteExperData(update.ExperID, true));
            Assert.Empty(Query(true));
            Assert.Equal(0, service.DeleteExperData(update.ExperID, true));
        }
    }
}
