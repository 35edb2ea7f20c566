/*
 * Keeps an operator log in a database table. The single OperatorLogManager adds entries stamped
 * with the logged-in user and the current time. QueryLog reads them back newest first, with
 * optional filters on part of the user name and a time range. AppLogModel turns an entry into text
 * columns for a grid, and DefaultLogExcelServiceImpl writes such rows to an .xls or .xlsx workbook
 * under a header row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace PellaRa.BridaRa.Services
{
    public class OperatorLog
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public DateTime OperateTime { get; set; }
        public string OperateType { get; set; }
        public string Content { get; set; }
    }

    // UserName: part of a user name; StartTime (inclusive) and EndTime (exclusive) as "yyyy-MM-dd HH:mm:ss".
    public class OperatorLogCondQuery
    {
        /// <summary>
        /// The other three properties are applied as filters only when this is true.
        /// </summary>
        public bool HasCondition { get; set; }
        public string UserName { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }

    public class OperatorLogManager
    {
        /// <summary>
        /// The private constructor makes this the only instance.
        /// </summary>
        public static OperatorLogManager Instance { get; } = new OperatorLogManager();

        private OperatorLogManager()
        {
        }

        // A run was started on the instrument for the document with this title.
        public void AddPrcRunLog(string documentTitle)
        {
            // Stored with type Run and the title as content.
            Add("Run", documentTitle);
        }

        private void Add(string type, string content)
        {
            // Opens a connection for each entry. The user name is null when no one is logged in,
            // and the time is stored in the form Database.ToDb gives.
            using (var conn = Database.Open())
            {
                conn.Execute("INSERT INTO operator_log (user_name, operate_time, operate_type, content) VALUES ($u, $t, $o, $c)",
                    ("$u", UserManager.Instance.LoginUser?.UserName), ("$t", Database.ToDb(DateTime.Now)), ("$o", type), ("$c", content));
            }
        }

        // cond: null (or without HasCondition) for every entry. Newest first.
        public IEnumerable<OperatorLog> QueryLog(OperatorLogCondQuery cond)
        {
            // Starts with an always-true condition so each filter can be appended with AND. Values
            // go in as parameters; when a filter is absent its parameter is still bound but
            // unused.
            var where = "WHERE 1 = 1";
            if (cond != null && cond.HasCondition)
            {
                // Matches any user name containing the text, so "adm" matches "admin".
                if (!string.IsNullOrEmpty(cond.UserName)) where += " AND user_name LIKE '%' || $u || '%'";
                if (!string.IsNullOrEmpty(cond.StartTime)) where += " AND operate_time >= $s";
                if (!string.IsNullOrEmpty(cond.EndTime)) where += " AND operate_time < $e";
            }
            using (var conn = Database.Open())
            {
                // Entries with the same time are ordered by descending id, so the newest-first
                // order holds within one second.
                return conn.Query("SELECT id, user_name, operate_time, operate_type, content FROM operator_log " + where + " ORDER BY operate_time DESC, id DESC",
                    r => new OperatorLog
                    {
                        Id = r.GetInt32(0),
                        UserName = r.Text("user_name"),
                        OperateTime = r.Time("operate_time"),
                        OperateType = r.Text("operate_type"),
                        Content = r.Text("content")
                    },
                    ("$u", cond?.UserName), ("$s", cond?.StartTime), ("$e", cond?.EndTime));
            }
        }
    }

    // One row of the log query grid (every property is a column) and of its Excel export.
    public class AppLogModel
    {
        public AppLogModel(OperatorLog log)
        {
            UserName = log.UserName;
            // Formatted with Database.TimeFormat and the invariant culture, so the text is the
            // same under every locale.
            OperateTime = log.OperateTime.ToString(Database.TimeFormat, CultureInfo.InvariantCulture);
            OperateType = log.OperateType;
            Content = log.Content;
        }

        public string UserName { get; }
        public string OperateTime { get; }
        public string OperateType { get; }
        public string Content { get; }
    }

    public class DefaultLogExcelServiceImpl
    {
        // Writes .xlsx when the path says so, otherwise the older .xls format.
        public void ExportCommonLogData(List<AppLogModel> rows, string path)
        {
            // The extension is checked case-insensitively, so "log.XLSX" gives an XSSF workbook
            // and any other path gives HSSF.
            IWorkbook book = path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? new XSSFWorkbook() : (IWorkbook)new HSSFWorkbook();
            var sheet = book.CreateSheet("Log");
            // The first row holds the property names as headers, followed by one row per model in
            // the same column order.
            var values = new List<string[]> { new[] { nameof(AppLogModel.UserName), nameof(AppLogModel.OperateTime), nameof(AppLogModel.OperateType), nameof(AppLogModel.Content) } };
            rows.ForEach(r => values.Add(new[] { r.UserName, r.OperateTime, r.OperateType, r.Content }));
            for (int i = 0; i < values.Count; i++)
            {
                var row = sheet.CreateRow(i);
                for (int j = 0; j < values[i].Length; j++)
                {
                    // Null values become empty cells.
                    row.CreateCell(j).SetCellValue(values[i][j] ?? "");
                }
            }
            // File.Create overwrites an existing file; the workbook is written only after every
            // cell is set.
            using (var stream = File.Create(path))
            {
                book.Write(stream);
            }
        }
    }
}
