/*
 * Opens SQLite connections and wraps command building, parameter binding and reading, so callers
 * pass SQL text plus (name, value) pairs. Open adds a one-time preparation per database path per
 * process: it runs the schema script and seeds the first administrator. Times are written and read
 * as invariant text in TimeFormat, and DateTime.MinValue maps to NULL in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace PellaRa.BridaRa.Services
{
    // SQLite access: the program's database in the data folder (users, settings, operator log, experiment and
    // template records) and any other SQLite file (the .rdb result files).
    internal static class Database
    {
        /// <summary>
        /// Sortable format: comparing two stored times as text orders them by time, which the date
        /// conditions of result-file queries depend on.
        /// </summary>
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Paths already prepared in this process, compared ignoring case. The set also serves as
        /// the lock for preparation.
        /// </summary>
        private static readonly HashSet<string> Prepared = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private const string Schema = @"
CREATE TABLE IF NOT EXISTS users (id INTEGER PRIMARY KEY AUTOINCREMENT, user_name TEXT NOT NULL UNIQUE COLLATE NOCASE,
  pwd_salt TEXT NOT NULL, pwd_hash TEXT NOT NULL, remembered_pwd TEXT, permission TEXT NOT NULL, user_type INTEGER NOT NULL,
  is_disabled INTEGER NOT NULL DEFAULT 0, is_remembered INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT);
CREATE TABLE IF NOT EXISTS operator_log (id INTEGER PRIMARY KEY AUTOINCREMENT, user_name TEXT, operate_time TEXT NOT NULL,
  operate_type TEXT, content TEXT);
CREATE TABLE IF NOT EXISTS exper_file (exper_id INTEGER PRIMARY KEY AUTOINCREMENT, exper_type TEXT, exper_name TEXT,
  exper_full_path TEXT NOT NULL UNIQUE COLLATE NOCASE, notes TEXT, serial_no TEXT, start_time TEXT, end_time TEXT,
  create_time TEXT, update_time TEXT, deleted INTEGER NOT NULL DEFAULT 0, purpose TEXT);
CREATE TABLE IF NOT EXISTS template (template_id INTEGER PRIMARY KEY AUTOINCREMENT, template_category TEXT, template_name TEXT,
  template_full_path TEXT NOT NULL UNIQUE COLLATE NOCASE, plate_type INTEGER, create_time TEXT, update_time TEXT);";

        public static string AppDbPath => Path.Combine(AppHelper.Config.GetDataDir(), "BridaRa.db");

        // The program's database; the first open of a file creates the schema and the first administrator.
        public static SqliteConnection Open()
        {
            var path = AppDbPath;
            var conn = OpenFile(path);
            // The lock keeps two threads from preparing the same file at once. The schema uses IF
            // NOT EXISTS, so running it on a file that already has its tables changes nothing.
            lock (Prepared)
            {
                if (!Prepared.Contains(path))
                {
                    conn.Execute(Schema);
                    UserManager.SeedAdministrator(conn);
                    Prepared.Add(path);
                }
            }
            // The caller owns the returned connection and must dispose it.
            return conn;
        }

        public static SqliteConnection OpenFile(string path)
        {
            // No pooling: the file is released when the connection closes (a user may move or delete a .rdb file).
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            conn.Open();
            return conn;
        }

        public static int Execute(this SqliteConnection conn, string sql, params (string Name, object Value)[] args)
        {
            using (var cmd = Command(conn, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(this SqliteConnection conn, string sql, params (string Name, object Value)[] args)
        {
            using (var cmd = Command(conn, sql, args))
            {
                var v = cmd.ExecuteScalar();
                // SQL NULL comes back as null rather than DBNull.Value.
                return v is DBNull ? null : v;
            }
        }

        public static List<T> Query<T>(this SqliteConnection conn, string sql, Func<SqliteDataReader, T> map, params (string Name, object Value)[] args)
        {
            // All rows are read into a list before the reader closes, so the result stays usable
            // after the connection is disposed.
            var list = new List<T>();
            using (var cmd = Command(conn, sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(map(reader));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the command undisposed; Execute, Scalar and Query dispose it after use.
        /// </summary>
        public static SqliteCommand Command(SqliteConnection conn, string sql, IEnumerable<(string Name, object Value)> args)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var a in args)
            {
                // Null values are bound as DBNull.Value, that is SQL NULL.
                cmd.Parameters.AddWithValue(a.Name, a.Value ?? DBNull.Value);
            }
            return cmd;
        }

        public static string Text(this SqliteDataReader r, string column)
        {
            var i = r.GetOrdinal(column);
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        public static DateTime Time(this SqliteDataReader r, string column)
        {
            var s = r.Text(column);
            // Null or empty text gives DateTime.MinValue; text in any format other than TimeFormat
            // makes ParseExact throw FormatException.
            return string.IsNullOrEmpty(s) ? DateTime.MinValue : DateTime.ParseExact(s, TimeFormat, CultureInfo.InvariantCulture);
        }

        // Times are stored as sortable text; DateTime.MinValue (unset) as NULL.
        public static string ToDb(DateTime time)
        {
            // Inverse of Time: MinValue is written as NULL and read back as MinValue.
            return time == DateTime.MinValue ? null : time.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
