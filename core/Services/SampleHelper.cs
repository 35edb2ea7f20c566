/*
 * Writes query result rows to a CSV file, sending each header and each cell through one escaping
 * helper so that commas and quotes inside values keep their columns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PellaRa.BridaRa.Services
{
    public static partial class SampleHelper
    {
        // Writes the rows of a query result view (DataRowView items, values in header order) as CSV, UTF-8 with BOM.
        public static void ExportQueryToCsv(IEnumerable itemsSource, string path, List<string> headers)
        {
            // Overwrites any existing file; the true argument makes UTF8Encoding write a
            // byte-order mark.
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                writer.WriteLine(string.Join(",", headers.Select(Csv)));
                foreach (DataRowView row in itemsSource)
                {
                    writer.WriteLine(string.Join(",", row.Row.ItemArray.Select(v => Csv(System.Convert.ToString(v, CultureInfo.CurrentCulture)))));
                }
            }
        }

        private static string Csv(string value)
        {
            value = value ?? "";
            // Null becomes empty, and a value holding a comma, quote, CR or LF is wrapped in
            // quotes with its inner quotes doubled, so a"b is written as "a""b".
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
