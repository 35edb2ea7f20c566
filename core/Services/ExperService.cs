/*
 * Keeps SQLite records of experiment files and template files, one table each, and builds an
 * experiment record from a loaded experiment. Each public method opens its own connection through
 * Database.Open and disposes it before returning, so no connection is shared between calls. Rows
 * are read by each service's private Select, which maps columns by name. The experiment insert and
 * update bind one shared parameter set from Values. Experiment records are found and updated by
 * full file path but deleted by id, and listings filter on the deleted flag and on whitelisted
 * columns and operators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    // Records of the experiment files saved with results (experiment management).
    public class ExperService
    {
        /// <summary>
        /// Maps the property names a QueryCond may carry to column names; a condition naming
        /// anything else is dropped by GetAllExperData, so only these column names reach the SQL
        /// text.
        /// </summary>
        private static readonly Dictionary<string, string> Columns = new Dictionary<string, string>
        {
            { "ExperName", "exper_name" }, { "StartTime", "start_time" }, { "EndTime", "end_time" }
        };

        /// <summary>
        /// Allowed operators, matched case-sensitively by Contains, so "LIKE" or "Like" is dropped;
        /// only these strings are put into the SQL text.
        /// </summary>
        private static readonly string[] Operators = { "like", "=", ">", ">=", "<", "<=" };

        public ExperFileInfo findExperInfoByPath(string fullPath)
        {
            using (var conn = Database.Open())
            {
                // Returns null when no row has the path; if several do, the first row read is
                // returned, with no ORDER BY deciding which.
                return Select(conn, "WHERE exper_full_path = $p", new[] { ("$p", (object)fullPath) }).FirstOrDefault();
            }
        }

        public void InsertExperData(ExperFileInfo info)
        {
            // One timestamp is taken so that filled-in create and update times are equal.
            var now = DateTime.Now;
            // DateTime.MinValue counts as unset, and only unset times get the current time, so a
            // record from SetExperFileInfo keeps its own times.
            if (info.CreateTime == DateTime.MinValue) info.CreateTime = now;
            if (info.UpdateTime == DateTime.MinValue) info.UpdateTime = now;
            using (var conn = Database.Open())
            {
                conn.Execute("INSERT INTO exper_file (exper_type, exper_name, exper_full_path, notes, serial_no, start_time, end_time, create_time, update_time, deleted, purpose) " +
                    "VALUES ($type, $name, $path, $notes, $serial, $start, $end, $create, $update, $deleted, $purpose)", Values(info));
                // last_insert_rowid() gives the rowid of the last insert on this same connection,
                // so it must run before the connection is disposed; the id is written back into
                // info.
                info.ExperID = Convert.ToInt32(conn.Scalar("SELECT last_insert_rowid()"));
            }
        }

        // Matched by ExperFullPath; the creation time stays.
        public void updateExperDataByPath(ExperFileInfo info)
        {
            // Only an unset update time is replaced; a caller that sets UpdateTime keeps it.
            if (info.UpdateTime == DateTime.MinValue) info.UpdateTime = DateTime.Now;
            using (var conn = Database.Open())
            {
                // $create is filtered out so create_time stays as it was, and $path only selects
                // the row, so the path cannot change here; with no matching row the statement
                // changes nothing.
                conn.Execute("UPDATE exper_file SET exper_type = $type, exper_name = $name, notes = $notes, serial_no = $serial, start_time = $start, " +
                    "end_time = $end, update_time = $update, deleted = $deleted, purpose = $purpose WHERE exper_full_path = $path", Values(info).Where(v => v.Item1 != "$create").ToArray());
            }
        }

        // Returns a List. Conditions on ExperName, StartTime, EndTime; a date value compares whole days
        // ("=" that day, ">" after it, "<=" up to its end).
        public IEnumerable<ExperFileInfo> GetAllExperData(UpperExperQueryCond cond)
        {
            // A listing holds either live or deleted records, never both, depending on
            // cond.isDeleted.
            var where = "WHERE deleted = $deleted";
            var args = new List<(string, object)> { ("$deleted", cond.isDeleted ? 1 : 0) };
            // A null condition list means no filter beyond the deleted flag.
            foreach (var c in cond.queryConds ?? new List<QueryCond>())
            {
                // Conditions that are null, have a null value, name an unmapped property or use an
                // unlisted operator are skipped without notice.
                if (c == null || c.Value == null || !Columns.TryGetValue(c.Name ?? "", out var column) || !Operators.Contains(c.Operator)) continue;
                // The name comes from the argument count, and a date condition adds two arguments,
                // so names stay unique: after one date condition, $deleted, $v1 and $v1n are taken
                // and the next condition gets $v3.
                var p = "$v" + args.Count;
                if (c.Value is DateTime day)
                {
                    // The time of day is dropped. Example: ">" with day D at 14:30 becomes column
                    // >= D+1 at 00:00, so only later days match, while "<=" gives column < D+1 at
                    // 00:00 and takes all of day D.
                    day = day.Date;
                    var next = Database.ToDb(day.AddDays(1));
                    switch (c.Operator)
                    {
                        case "=": where += $" AND {column} >= {p} AND {column} < {p}n"; break;
                        case ">": where += $" AND {column} >= {p}n"; break;
                        case "<=": where += $" AND {column} < {p}n"; break;
                        // Other listed operators compare against midnight of the day: ">=" takes
                        // the whole day onward, "<" everything before it.
                        default: where += $" AND {column} {c.Operator} {p}"; break;
                    }
                    // Both parameters are bound whichever branch ran, even when the SQL uses only
                    // one.
                    args.Add((p, Database.ToDb(day)));
                    args.Add((p + "n", next));
                }
                else if (c.Operator == "like")
                {
                    where += $" AND {column} LIKE '%' || {p} || '%'";
                    // The value is wrapped in % on both sides, so it matches anywhere in the
                    // column; % or _ inside the value still act as LIKE wildcards.
                    args.Add((p, c.Value.ToString()));
                }
                else
                {
                    where += $" AND {column} {c.Operator} {p}";
                    // Non-date values are bound as their ToString() text.
                    args.Add((p, c.Value.ToString()));
                }
            }
            using (var conn = Database.Open())
            {
                // Newest starts come first, with equal start times ordered by the higher id.
                // Select returns a List, so all rows are read before the connection is disposed.
                return Select(conn, where + " ORDER BY start_time DESC, exper_id DESC", args.ToArray());
            }
        }

        // keepRecord: a record still listed is only marked deleted (it then shows among the deleted experiments);
        // otherwise, or when it is already marked, the record is removed. Returns 1 when done, 0 when there is no record.
        public int DeleteExperData(int experId, bool keepRecord)
        {
            using (var conn = Database.Open())
            {
                // A null result means no row has the id, and the call ends with 0.
                var deleted = conn.Scalar("SELECT deleted FROM exper_file WHERE exper_id = $id", ("$id", experId));
                if (deleted == null)
                {
                    return 0;
                }
                // Only a live record with keepRecord set is marked deleted; an already-marked
                // record is removed even when keepRecord is true.
                if (keepRecord && Convert.ToInt32(deleted) == 0)
                {
                    // The mark also stamps update_time with the current time; the affected-row
                    // count is returned.
                    return conn.Execute("UPDATE exper_file SET deleted = 1, update_time = $t WHERE exper_id = $id", ("$t", Database.ToDb(DateTime.Now)), ("$id", experId));
                }
                return conn.Execute("DELETE FROM exper_file WHERE exper_id = $id", ("$id", experId));
            }
        }

        /// <summary>
        /// Builds the parameter set shared by insert and update: times go through Database.ToDb,
        /// Deleted becomes 1 or 0, and a null Purpose is written as "Normal".
        /// </summary>
        private static (string, object)[] Values(ExperFileInfo i)
        {
            return new (string, object)[]
            {
                ("$type", i.ExperType), ("$name", i.ExperName), ("$path", i.ExperFullPath), ("$notes", i.Notes), ("$serial", i.SerialNo),
                ("$start", Database.ToDb(i.StartTime)), ("$end", Database.ToDb(i.EndTime)), ("$create", Database.ToDb(i.CreateTime)),
                ("$update", Database.ToDb(i.UpdateTime)), ("$deleted", i.Deleted ? 1 : 0), ("$purpose", i.Purpose ?? "Normal")
            };
        }

        /// <summary>
        /// Reads by column name, not position; a null purpose reads back as "Normal", matching what
        /// Values writes.
        /// </summary>
        private static List<ExperFileInfo> Select(SqliteConnection conn, string where, (string, object)[] args)
        {
            return conn.Query("SELECT * FROM exper_file " + where, r => new ExperFileInfo
            {
                ExperID = r.GetInt32(r.GetOrdinal("exper_id")),
                ExperType = r.Text("exper_type"),
                ExperName = r.Text("exper_name"),
                ExperFullPath = r.Text("exper_full_path"),
                Notes = r.Text("notes"),
                SerialNo = r.Text("serial_no"),
                StartTime = r.Time("start_time"),
                EndTime = r.Time("end_time"),
                CreateTime = r.Time("create_time"),
                UpdateTime = r.Time("update_time"),
                Deleted = r.GetInt32(r.GetOrdinal("deleted")) != 0,
                Purpose = r.Text("purpose") ?? "Normal"
            }, args);
        }
    }

    // Records of the saved template files (template management).
    public class TemplateService
    {
        public List<TemplateInfo> GetTemplateDatas()
        {
            using (var conn = Database.Open())
            {
                // Rows come sorted by category, then by name.
                return Select(conn, "ORDER BY template_category, template_name");
            }
        }

        // Matched by TemplateFullPath; null when the template is new.
        public TemplateInfo FindTemplate(TemplateInfo info)
        {
            using (var conn = Database.Open())
            {
                // Only the TemplateFullPath of info is used.
                return Select(conn, "WHERE template_full_path = $p", ("$p", info.TemplateFullPath)).FirstOrDefault();
            }
        }

        public void SaveTemplateData(TemplateInfo info)
        {
            using (var conn = Database.Open())
            {
                // Unlike InsertExperData, the times are written as given, with no fill-in for
                // unset values.
                conn.Execute("INSERT INTO template (template_category, template_name, template_full_path, plate_type, create_time, update_time) VALUES ($c, $n, $p, $t, $create, $update)",
                    ("$c", info.TemplateCategory), ("$n", info.TemplateName), ("$p", info.TemplateFullPath), ("$t", info.PlateType),
                    ("$create", Database.ToDb(info.CreateTime)), ("$update", Database.ToDb(info.UpdateTime)));
                // The new rowid is read on the same connection and stored in info.TemplateID.
                info.TemplateID = Convert.ToInt32(conn.Scalar("SELECT last_insert_rowid()"));
            }
        }

        // Matched by TemplateFullPath; the creation time stays.
        public void UpdateTemplateData(TemplateInfo info)
        {
            using (var conn = Database.Open())
            {
                // The path only selects the row; when no row has it, nothing changes.
                conn.Execute("UPDATE template SET template_category = $c, template_name = $n, plate_type = $t, update_time = $update WHERE template_full_path = $p",
                    ("$c", info.TemplateCategory), ("$n", info.TemplateName), ("$p", info.TemplateFullPath), ("$t", info.PlateType), ("$update", Database.ToDb(info.UpdateTime)));
            }
        }

        // Returns 1 when the record was removed.
        public int DeleteTemplateData(int id)
        {
            using (var conn = Database.Open())
            {
                // Returns 0 when no row has the id.
                return conn.Execute("DELETE FROM template WHERE template_id = $id", ("$id", id));
            }
        }

        /// <summary>
        /// params lets callers pass no arguments, as GetTemplateDatas does.
        /// </summary>
        private static List<TemplateInfo> Select(SqliteConnection conn, string where, params (string, object)[] args)
        {
            return conn.Query("SELECT * FROM template " + where, r => new TemplateInfo
            {
                TemplateID = r.GetInt32(r.GetOrdinal("template_id")),
                TemplateCategory = r.Text("template_category"),
                TemplateName = r.Text("template_name"),
                TemplateFullPath = r.Text("template_full_path"),
                PlateType = r.GetInt32(r.GetOrdinal("plate_type")),
                CreateTime = r.Time("create_time"),
                UpdateTime = r.Time("update_time")
            }, args);
        }
    }

    /// <summary>
    /// Builds an ExperFileInfo in the shape that InsertExperData and updateExperDataByPath take.
    /// </summary>
    public static class ExperManagementHelper
    {
        // The record of a saved experiment (its path is set by the caller). withRunTimes: take the run's start and end.
        public static ExperFileInfo SetExperFileInfo(Experiment exper, bool withRunTimes, string serialNo)
        {
            // One timestamp serves both times, so create and update times start equal. Without run
            // times, start and end stay MinValue.
            var now = DateTime.Now;
            return new ExperFileInfo
            {
                ExperName = exper.Experiment_Property.Name,
                ExperType = I18nHelper.GetEnumName(exper.Experiment_Property.ExperimentType),
                Purpose = string.IsNullOrEmpty(exper.Experiment_Property.Purpose) ? ExperimentPurpose.Normal : exper.Experiment_Property.Purpose,
                Notes = exper.Experiment_Property.Properties.Get("Notes"),
                SerialNo = serialNo,
                StartTime = withRunTimes ? exper.RunInfo.StartTime : DateTime.MinValue,
                EndTime = withRunTimes ? exper.RunInfo.EndTime : DateTime.MinValue,
                CreateTime = now,
                UpdateTime = now
            };
        }
    }
}
