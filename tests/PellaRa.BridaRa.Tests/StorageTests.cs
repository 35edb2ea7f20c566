/*
 * Checks user accounts, the operator log, experiment records, the queryable result database, CSV
 * export and custom columns against the configuration that ConfigInTempFolder provides.
 * UserManager and OperatorLogManager are reached through Instance, so login state carries over
 * between tests; the constructor logs out first, and each test logs in as it needs. The admin
 * account that a fresh configuration already holds serves as the second user. Exper and BuildRdb
 * write three experiments through ExperToDbExporter into a new data file, which DataAccessor then
 * queries with QueryCond filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.DataQuery;
using Xunit;

// Code under test in any class may write the log into the data folder a Config-replacing test is deleting.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PellaRa.BridaRa.Tests
{
    // Tests that replace AppHelper.Config share this collection so that they do not run at the same time.
    [Collection("AppHelper.Config")]
    public class StorageTests : ConfigInTempFolder
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test, after the
        /// base constructor, and clears a login left by an earlier test.
        /// </summary>
        public StorageTests()
        {
            UserManager.Instance.Logout();
        }

        /// <summary>
        /// Permission defaults to D00 and the type is stored as its int; the returned object is the
        /// one that was added, and later steps use its Id.
        /// </summary>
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

            // Each failure leaves nobody logged in, and a wrong password, an unknown name and a
            // disabled account each give a different result.
            Assert.Equal(LoginResult.PasswordError, users.Login("admin", "wrong", false));
            Assert.Equal(LoginResult.UserNotExist, users.Login("nobody", "123456", false));
            Assert.Equal(LoginResult.UserDisabled, users.Login("off", "pw", false));
            Assert.Null(users.LoginUser);

            // Logging in with remember set records the user as LastUser, with its password, and
            // marks it remembered; a later login without it clears IsRemembered.
            Assert.Equal(LoginResult.Success, users.Login("admin", "123456", true));
            Assert.Equal("admin", users.LoginUser.UserName);
            Assert.Equal("123456", users.LoginUser.PassWord);
            var last = users.LastUser;
            Assert.Equal(users.LoginUser.Id, last.Id);
            Assert.True(last.IsRemembered);
            Assert.Equal("123456", last.PassWord);

            Assert.Equal(LoginResult.Success, users.Login("admin", "123456", false));
            Assert.False(users.LastUser.IsRemembered);
            // The list from QueryUser carries no password, while the logged-in user does.
            Assert.Null(users.QueryUser(null).Single(u => u.UserName == "admin").PassWord);
        }

        [Fact]
        public void AddUser_TakenName_IsReportedAndRefused()
        {
            AddUser("op1", "pw", UserType.Operator);
            // The name check ignores case, and a second user with a taken name is refused with an
            // exception.
            Assert.True(UserManager.Instance.IsExistUserName("OP1"));
            Assert.False(UserManager.Instance.IsExistUserName("op2"));
            Assert.ThrowsAny<Exception>(() => AddUser("op1", "other", UserType.Operator));
        }

        [Fact]
        public void AddUser_WithoutType_TakesTheRoleTheAddingUserMayCreate()
        {
            var users = UserManager.Instance;
            users.Login("admin", "123456", false);
            // With UserType.None, the new user's role follows the logged-in user: admin creates an
            // Operator, and a Stator creates an Admin.
            Assert.Equal((int)UserType.Operator, AddUser("op", "pw", UserType.None).UserType);
            AddUser("stator", "pw", UserType.Stator);
            users.Login("stator", "pw", false);
            Assert.Equal((int)UserType.Admin, AddUser("adm2", "pw", UserType.None).UserType);
        }

        [Fact]
        public void LogoutTime_NeverUntilSet_AndDeletedUsersAreGone()
        {
            var users = UserManager.Instance;
            // Zero means no automatic logout until a value is set; the text 15 is read as 15.
            Assert.Equal(0, users.LogoutTime());
            users.SetLogoutTime("15");
            Assert.Equal(15, users.LogoutTime());
            var op = AddUser("op", "pw", UserType.Operator);
            users.DeleteUser(op.Id);
            Assert.Equal(LoginResult.UserNotExist, users.Login("op", "pw", false));
        }

        [Fact]
        public void PermissionsAndPassword_RoundTripThroughUpdateUser()
        {
            var users = UserManager.Instance;
            // Permissions are stored as the enum's ToString text, and combined flags read back
            // through Enum.Parse.
            var op = AddUser("op", "pw", UserType.Operator, PermissionItems.导出结果数据.ToString());
            users.Login("op", "pw", false);
            Assert.True(users.HasPermission(PermissionItems.导出结果数据));
            Assert.False(users.HasPermission(PermissionItems.PermissionExport));

            var stored = users.QueryUser(null).Single(u => u.Id == op.Id);
            stored.Permission = (PermissionItems.PermissionExport | PermissionItems.导出结果数据).ToString();
            users.UpdateUser(stored);
            // The changed permission is checked after a fresh login, which loads the updated
            // record.
            Assert.Equal(LoginResult.Success, users.Login("op", "pw", false));
            Assert.True(users.HasPermission(PermissionItems.PermissionExport));
            Assert.Equal(PermissionItems.PermissionExport | PermissionItems.导出结果数据,
                (PermissionItems)Enum.Parse(typeof(PermissionItems), users.LoginUser.Permission));

            stored.PassWord = "new";
            users.UpdateUser(stored);
            Assert.Equal(LoginResult.PasswordError, users.Login("op", "pw", false));
            Assert.Equal(LoginResult.Success, users.Login("op", "new", false));

            // Admin has PermissionExport even though this test never grants it.
            users.Login("admin", "123456", false);
            Assert.True(users.HasPermission(PermissionItems.PermissionExport));
        }

        [Fact]
        public void LogQuery_FiltersByUserAndDateRange()
        {
            var users = UserManager.Instance;
            AddUser("alice", "pw", UserType.Operator);
            users.Login("alice", "pw", false);
            // Each log entry is written under the user who is logged in at that moment.
            OperatorLogManager.Instance.AddPrcRunLog("run A");
            users.Login("admin", "123456", false);
            OperatorLogManager.Instance.AddPrcRunLog("run B");

            string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd HH:mm:ss");
            // The user filter matches part of a name, so ali finds alice.
            var byUser = OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, UserName = "ali" }).ToList();
            Assert.Equal("run A", Assert.Single(byUser).Content);
            // Days are given as midnight text. Today to tomorrow holds both entries, and starting
            // tomorrow holds none. Ending at today's midnight excludes entries written later
            // today.
            Assert.Equal(2, OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, StartTime = Day(0), EndTime = Day(1) }).Count());
            Assert.Empty(OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, StartTime = Day(1) }));
            Assert.Empty(OperatorLogManager.Instance.QueryLog(new OperatorLogCondQuery { HasCondition = true, EndTime = Day(0) }));

            var models = OperatorLogManager.Instance.QueryLog(null).Select(x => new AppLogModel(x)).ToList();
            var xls = Path.Combine(_dir, "log.xls");
            new DefaultLogExcelServiceImpl().ExportCommonLogData(models, xls);
            using (var stream = File.OpenRead(xls))
            {
                var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheetAt(0);
                // LastRowNum 2 means a header and two rows; the later entry, run B, comes first,
                // with its content in column 3.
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
            // The path lookup ignores case.
            var update = service.findExperInfoByPath(@"c:\E\A.pcr");
            update.Notes = "checked";
            service.updateExperDataByPath(update);

            List<ExperFileInfo> Query(bool deleted, params QueryCond[] conds) =>
                new ExperService().GetAllExperData(new UpperExperQueryCond { isDeleted = deleted, queryConds = conds.ToList() }) as List<ExperFileInfo>;
            QueryCond C(string name, string op, object value) => new QueryCond { Name = name, Operator = op, Value = value };

            // like matches part of the name, while = matches only the whole name.
            Assert.Equal("checked", Assert.Single(Query(false, C("ExperName", "like", "covid"))).Notes);
            Assert.Empty(Query(false, C("ExperName", "=", "covid")));
            // Date conditions compare whole days. The record started at 9:00 on the day counts as
            // =, <= and >= to it, but neither > nor <, and only the next day's record is >.
            Assert.Equal("covid run", Assert.Single(Query(false, C("StartTime", "=", (DateTime?)day))).ExperName);
            Assert.Equal("hbv", Assert.Single(Query(false, C("StartTime", ">", day))).ExperName);
            Assert.Equal(2, Query(false, C("StartTime", ">=", day)).Count);
            Assert.Equal("covid run", Assert.Single(Query(false, C("StartTime", "<=", day))).ExperName);
            Assert.Empty(Query(false, C("StartTime", "<", day)));
            // The other record has no EndTime, so only covid run falls before the third day.
            Assert.Equal("covid run", Assert.Single(Query(false, C("EndTime", "<", day.AddDays(3)))).ExperName);

            // The first delete only marks the record, which then shows up only in the deleted
            // query. The second delete removes it, and a third finds nothing and returns 0.
            Assert.Equal(1, service.DeleteExperData(update.ExperID, true));
            Assert.Equal("hbv", Assert.Single(Query(false)).ExperName);
            Assert.True(Assert.Single(Query(true)).Deleted);
            Assert.Equal(1, service.DeleteExperData(update.ExperID, true));
            Assert.Empty(Query(true));
            Assert.Equal(0, service.DeleteExperData(update.ExperID, true));
        }
        /// <summary>
        /// Builds a minimal experiment: one cycling stage and the HBV target with one assay. Each
        /// tuple adds one well with a task, a sample with its Age property set, and a Ct with
        /// concentration 0. Raw data is added only when quantified is true.
        /// </summary>
        private static Experiment Exper(string name, DateTime start, bool quantified, params (string Id, string SampleName, double Ct, string Age)[] wells)
        {
            var e = new Experiment();
            e.Experiment_Property.Name = name;
            e.RunInfo.StartTime = start;
            e.Run_Program.Stages.Add(new RunStage { StageType = RunStageType.Cycling });
            if (quantified) e.RawData.Add(new RawFlrData());
            var target = new Detector { Name = "HBV" };
            var assay = new Assay { Name = "HBV-FAM", Detector = target };
            target.Assays.Add(assay);
            e.Detector_Collection.Add(target);
            for (short i = 0; i < wells.Length; i++)
            {
                e.Plate.Wells[i].SampleId = wells[i].Id;
                e.Plate.Wells[i].Tasks.Add(new WellTask { DetectorName = "HBV", AssayTasks = { new AssayTask { Assay = assay } } });
                var sample = new Sample(wells[i].Id) { SampleName = wells[i].SampleName };
                sample.Properties.Set("Age", wells[i].Age);
                e.Sample_Collection.Add(sample);
                e.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = i, Ct = wells[i].Ct, Concentration = 0 });
            }
            return e;
        }

        private DataAccessor BuildRdb()
        {
            var accessor = new DataAccessor(Path.Combine(_dir, "q.rdb"));
            // The third experiment has no raw data, and none of its samples reach the database, so
            // S4 never appears in the queries.
            new ExperToDbExporter(new List<Experiment>
            {
                Exper("covid run", new DateTime(2024, 3, 5, 10, 0, 0), true, ("S1", "Doe, J", 20, "40"), ("S2", "Roe", 30, "60")),
                Exper("hbv", new DateTime(2024, 3, 6, 10, 0, 0), true, ("S3", "Poe", 25, "50"), ("N1", "NTC", 0, "45")),
                Exper("not run", new DateTime(2024, 3, 6), false, ("S4", "Moe", 22, "30"))
            }, accessor).BatchExecute();
            return accessor;
        }

        [Theory]
        [InlineData(null, null, null, "S1,S2,S3,N1")]
        [InlineData("ExperName", "like", "cov", "S1,S2")]
        [InlineData("SampleId", "=", "S3", "S3")]
        [InlineData("Ct", ">", "20", "S2,S3")]
        [InlineData("Ct", ">=", "20", "S1,S2,S3")]
        [InlineData("Ct", "<", "25", "S1")]
        [InlineData("Ct", "<=", "25", "S1,S3")]
        [InlineData("Age", ">=", "50", "S2,S3")]
        [InlineData("RunTime", "=", "2024-03-05", "S1,S2")]
        [InlineData("RunTime", ">", "2024-03-05", "S3,N1")]
        [InlineData("RunTime", "<=", "2024-03-05", "S1,S2")]
        public void Rdb_FromTwoExperiments_AnswersEachOperator(string column, string op, string value, string expected)
        {
            var conds = new List<QueryCond>();
            if (column != null)
            {
                // RunTime values are passed as DateTime; every other value is passed as text.
                conds.Add(new QueryCond { Name = column, Operator = op, Value = column == "RunTime" ? (object)DateTime.Parse(value) : value });
            }
            // Worked cases: the Cts are S1 20, S2 30, S3 25 and N1 0. N1's 0 matches none of the
            // Ct comparisons, so < 25 gives only S1. Ages 40, 60, 50 and 45 leave S2 and S3 for >=
            // 50. RunTime compares by day, so the first experiment's day gives S1 and S2.
            var rows = BuildRdb().Query(conds).ToList();
            Assert.Equal(expected, string.Join(",", rows.Select(r => r[KnownColumns.SampleId])));
            // No row ever carries a concentration column.
            Assert.DoesNotContain(rows, r => r.ContainsKey(ColumnHelper.Concentration));
        }

        [Fact]
        public void Rdb_RowsCarryResultAndSampleColumns_AndUnknownColumnsAreRefused()
        {
            var accessor = BuildRdb();
            // Well index 1 reads as A2 and the test item is the target's name. Ct and RunTime come
            // back as text, with the time formatted as yyyy-MM-dd HH:mm:ss.
            var row = accessor.Query(new[] { new QueryCond { Name = "SampleId", Operator = "=", Value = "S2" } }).Single();
            Assert.Equal("covid run", row["ExperName"]);
            Assert.Equal("A2", row["Well"]);
            Assert.Equal("HBV", row[KnownColumns.TestItem]);
            Assert.Equal("Unknown", row["TaskType"]);
            // TaskType serves as the suffix of a DataQuery_W. message key.
            Assert.Equal("Unknown", I18nHelper.GetMessage("DataQuery_W." + row["TaskType"]));
            Assert.Equal("30", row["Ct"]);
            Assert.Equal("2024-03-05 10:00:00", row["RunTime"]);
            Assert.Equal("Roe", row[KnownColumns.SampleName]);
            // A condition on a column that the database lacks throws.
            Assert.ThrowsAny<Exception>(() => accessor.Query(new[] { new QueryCond { Name = "NoSuchColumn", Operator = "=", Value = "x" } }));
        }

        [Fact]
        public void QueryResult_ExportsToCsv()
        {
            var columns = new[] { "SampleId", "SampleName", "Ct" };
            var table = new DataTable();
            // _SeqNo numbers the rows from 1, and ExportQueryToCsv writes the given headers in
            // place of the column names.
            table.Columns.Add("_SeqNo", typeof(int));
            foreach (var c in columns) table.Columns.Add(c);
            foreach (var r in BuildRdb().Query(new[] { new QueryCond { Name = "ExperName", Operator = "like", Value = "covid" } }))
            {
                var row = table.NewRow();
                row["_SeqNo"] = table.Rows.Count + 1;
                foreach (var c in columns) row[c] = r[c];
                table.Rows.Add(row);
            }
            var csv = Path.Combine(_dir, "q.csv");
            SampleHelper.ExportQueryToCsv(table.DefaultView, csv, new List<string> { "#", "Sample ID", "Sample Name", "Ct" });
            // A sample name that contains a comma is quoted.
            Assert.Equal(new[] { "#,Sample ID,Sample Name,Ct", "1,S1,\"Doe, J\",20", "2,S2,Roe,30" }, File.ReadAllLines(csv));
        }

        [Fact]
        public void CustomColumns_KeepTheirNamesAndSurviveTheSettingFile()
        {
            // Custom columns are named Item00, Item01 and so on, and the given text becomes the
            // localized name. Setting Ward again and adding Bed keeps Ward at Item00 and gives Bed
            // Item01.
            ColumnHelper.SetCustomColumnsNew(new[] { "Ward" }, new[] { (int)ColumnDataType.String }, new int[0], new string[0]);
            ColumnHelper.SetCustomColumnsNew(new[] { "Ward", "Bed" }, new[] { (int)ColumnDataType.String, (int)ColumnDataType.DateTime }, new[] { (int)ColumnDataType.Int32 }, new[] { "Age" });
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.Sample, new[] { "SampleId", "Item01" });
            // Saving through the config file and loading it back keeps the names, texts and types
            // and the order of the sample columns.
            AppHelper.ConfigFile.GetColumnSettingFile().Save(ColumnHelper.ColumnSetting);

            var saved = AppHelper.ConfigFile.GetColumnSettingFile().Load();
            var custom = saved.Columns.Where(c => c.IsCustom()).ToList();
            Assert.Equal(new[] { "Item00:Ward:String", "Item01:Bed:DateTime" }, custom.Select(c => $"{c.Name}:{c.GetLocalizedName()}:{c.DataType}"));
            Assert.Equal("Bed", saved.GetColumns(ColumnHelper.Categoies.Sample).Last().GetLocalizedName());

            // When only Bed is left, it keeps the name Item01 rather than being renumbered.
            ColumnHelper.SetCustomColumnsNew(new[] { "Bed" }, new[] { (int)ColumnDataType.DateTime }, new int[0], new string[0]);
            Assert.Equal("Item01", ColumnHelper.AllColumns.Single(c => c.IsCustom()).Name);
        }
    }
}
