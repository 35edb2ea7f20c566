/*
 * Write rebuilds both tables from scratch inside one transaction. Query first reads the columns
 * table, then checks each condition's column name against it and its operator against a fixed list
 * before either enters the SQL text. Condition values only ever travel as parameters. Every
 * matching row comes back as a dictionary of invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.DataQuery
{
    // A result data file (.rdb): an SQLite file with the table "results" (one row per sample, well and assay result,
    // one column per query column) and the table "columns" (each column's kind: text, number or date).
    public class DataAccessor
    {
        /// <summary>
        /// Kind names stored in the columns table; Number columns are created as REAL and the other
        /// two as TEXT.
        /// </summary>
        public const string Text = "text", Number = "number", Date = "date";
        /// <summary>
        /// Only these operators are accepted, because the operator is placed into the SQL text
        /// instead of being bound as a parameter.
        /// </summary>
        private static readonly string[] Operators = { "like", "=", ">", ">=", "<", "<=" };

        public DataAccessor(string dbPath)
        {
            DbPath = dbPath;
        }

        public string DbPath { get; }

        // Rows matching every condition; keys are column names, empty cells are left out. A date value compares
        // whole days ("=" that day, ">" after it, "<=" up to its end); "like" finds the text anywhere.
        public IEnumerable<Dictionary<string, string>> Query(IList<QueryCond> conds)
        {
            // Checked first because opening a missing path with Microsoft.Data.Sqlite's default
            // open mode would create an empty database file.
            if (!File.Exists(DbPath))
            {
                throw new FileNotFoundException("The data file does not exist.", DbPath);
            }
            using (var conn = Database.OpenFile(DbPath))
            {
                // The kinds map doubles as the list of valid column names; a condition on a column
                // the file lacks throws below.
                var kinds = conn.Query("SELECT name, data_type FROM columns", r => (Name: r.GetString(0), Kind: r.GetString(1)))
                    .ToDictionary(c => c.Name, c => c.Kind);
                var where = "WHERE 1 = 1";
                var args = new List<(string, object)>();
                foreach (var c in conds ?? new List<QueryCond>())
                {
                    if (!kinds.TryGetValue(c.Name, out var kind))
                    {
                        throw new InvalidOperationException($"The data file has no column \"{c.Name}\"; export the experiments again.");
                    }
                    if (!Operators.Contains(c.Operator))
                    {
                        throw new ArgumentException("Unknown operator " + c.Operator);
                    }
                    var column = Quote(c.Name);
                    // Parameter names follow the argument count, so a date condition, which adds
                    // two arguments, shifts the next name: $v0 and $v0n, then $v2.
                    var p = "$v" + args.Count;
                    if (c.Operator == "like")
                    {
                        where += $" AND {column} LIKE '%' || {p} || '%'";
                        args.Add((p, Convert.ToString(c.Value, CultureInfo.InvariantCulture)));
                    }
                    else if (kind == Date && c.Value is DateTime day)
                    {
                        // Both bounds are midnight text in TimeFormat, compared as strings. For a
                        // day D, "=" keeps D's midnight up to but not including the next midnight,
                        // ">" starts at the next midnight, "<=" stops before it, and ">=" and "<"
                        // compare against D's midnight.
                        var from = day.Date.ToString(Database.TimeFormat, CultureInfo.InvariantCulture);
                        var to = day.Date.AddDays(1).ToString(Database.TimeFormat, CultureInfo.InvariantCulture);
                        switch (c.Operator)
                        {
                            case "=": where += $" AND {column} >= {p} AND {column} < {p}n"; break;
                            case ">": where += $" AND {column} >= {p}n"; break;
                            case "<=": where += $" AND {column} < {p}n"; break;
                            default: where += $" AND {column} {c.Operator} {p}"; break;
                        }
                        args.Add((p, from));
                        args.Add((p + "n", to));
                    }
                    else
                    {
                        where += $" AND {column} {c.Operator} {p}";
                        // Number columns get a double, so SQLite compares numerically. Non-numeric
                        // text throws FormatException, and a null value becomes 0. A date column
                        // with a non-DateTime value lands here and is compared as text.
                        args.Add((p, kind == Number ? Convert.ToDouble(c.Value, CultureInfo.InvariantCulture) : (object)Convert.ToString(c.Value, CultureInfo.InvariantCulture)));
                    }
                }
                var names = kinds.Keys.ToList();
                // Database.Query reads the whole list before the connection is disposed, so the
                // returned rows stay usable. ORDER BY rowid returns rows in the order they were
                // written.
                return conn.Query($"SELECT {string.Join(", ", names.Select(Quote))} FROM results {where} ORDER BY rowid", r =>
                {
                    var row = new Dictionary<string, string>();
                    for (int i = 0; i < names.Count; i++)
                    {
                        if (!r.IsDBNull(i))
                        {
                            row[names[i]] = Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture);
                        }
                    }
                    return row;
                }, args.ToArray());
            }
        }

        // Replaces the file's contents with these columns (name, kind) and rows (values in column order; dates as DateTime).
        internal void Write(IList<(string Name, string Kind)> columns, IEnumerable<object[]> rows)
        {
            using (var conn = Database.OpenFile(DbPath))
            {
                // Drops and recreates both tables inside a transaction opened here and committed
                // after the last row, so an old column list never mixes with new rows.
                conn.Execute("BEGIN; DROP TABLE IF EXISTS results; DROP TABLE IF EXISTS columns; CREATE TABLE columns (name TEXT PRIMARY KEY, data_type TEXT NOT NULL);");
                conn.Execute($"CREATE TABLE results ({string.Join(", ", columns.Select(c => Quote(c.Name) + (c.Kind == Number ? " REAL" : " TEXT")))})");
                foreach (var c in columns)
                {
                    conn.Execute("INSERT INTO columns (name, data_type) VALUES ($n, $t)", ("$n", c.Name), ("$t", c.Kind));
                }
                // Positional parameters $p0 to $pN-1, so every row must list its values in the
                // same order and count as columns.
                var insert = $"INSERT INTO results VALUES ({string.Join(", ", columns.Select((c, i) => "$p" + i))})";
                foreach (var values in rows)
                {
                    // DateTime values become TimeFormat text, and DateTime.MinValue becomes NULL;
                    // other values are bound as given.
                    conn.Execute(insert, values.Select((v, i) => ("$p" + i, v is DateTime t ? Database.ToDb(t) : v)).ToArray());
                }
                conn.Execute("COMMIT");
            }
        }

        private static string Quote(string name)
        {
            // Wraps an identifier in double quotes, doubling any quote inside: a"b becomes "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
