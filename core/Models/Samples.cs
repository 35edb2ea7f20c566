/*
 * Holds the sample records of an experiment and the typed column definitions used by sample,
 * report, query and setting tables. A Sample answers three known column names from its own fields
 * and every other name from its PropertyBag, where values sit as invariant text. ColumnDef
 * converts between that stored text and typed values: Parse reads it, AsString writes it back in
 * invariant form, and Format turns either form into text for display in the current culture.
 * ColumnSetting keeps each definition once and, per category name, an ordered list of the column
 * names shown; GetColumns resolves those names to definitions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace PellaRa.BridaRa.Models
{
    public class Sample
    {
        /// <summary>
        /// Leaves SampleId and SampleName null; Properties and RenderSetting still start as empty
        /// objects from their initializers.
        /// </summary>
        public Sample()
        {
        }

        public Sample(string sampleId)
        {
            SampleId = sampleId;
        }

        public string SampleId { get; set; }
        public string SampleName { get; set; }
        /// <summary>Values of the other sample columns, e.g. "SamplingTime", kept in the column's stored form.</summary>
        public PropertyBag Properties { get; set; } = new PropertyBag();
        public RenderSetting RenderSetting { get; set; } = new RenderSetting();

        /// <summary>The sample's value in a column, by column name.</summary>
        public object Get(string name)
        {
            // SampleId, SampleName and Color come from fields; Color yields RenderSetting's back
            // color, or null when RenderSetting is null. Every other name, TestItem and
            // SamplingTime included, is looked up in Properties and returned as the stored string,
            // not parsed to the column's type.
            switch (name)
            {
                case KnownColumns.SampleId:
                    return SampleId;
                case KnownColumns.SampleName:
                    return SampleName;
                case KnownColumns.Color:
                    return RenderSetting?.BackColor;
                default:
                    return Properties.Get(name);
            }
        }
    }

    public class SampleCollection : List<Sample>
    {
    }

    /// <summary>
    /// The first three names are answered by Sample's own fields in Sample.Get; the rest live in
    /// Sample.Properties.
    /// </summary>
    public static class KnownColumns
    {
        public const string SampleId = "SampleId";
        public const string SampleName = "SampleName";
        public const string Color = "Color";
        public const string TestItem = "TestItem";
        public const string Genotype = "Genotype";
        public const string ReferenceConcentration = "ReferenceConcentration";
        public const string SamplingTime = "SamplingTime";
    }

    /// <summary>
    /// A typed column of sample, report and query tables. Values are stored as invariant strings (AsString), read back
    /// typed (Parse) and shown through Format. Properties: "IsCustom" ("True" for user columns), "Required" and
    /// "Optional" (comma lists of the categories where the column must or may appear), "LocalizedName[.culture]".
    /// </summary>
    public class ColumnDef
    {
        /// <summary>
        /// Used by both AsString and Format, so a Date column is stored and shown without a time
        /// part, and a DateTime column to whole seconds.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public string Name { get; set; }
        public ColumnDataType DataType { get; set; }
        public PropertyBag Properties { get; set; } = new PropertyBag();

        public string GetLocalizedName(string culture = null)
        {
            culture = culture ?? CultureInfo.CurrentUICulture.Name;
            // Lookup order is the exact culture key (for example "LocalizedName.de-DE"), then the
            // culture-neutral key, then Name, so a column with no localization still shows its
            // plain name.
            return Properties.Get("LocalizedName." + culture) ?? Properties.Get("LocalizedName") ?? Name;
        }

        public void SetLocalizedName(string name)
        {
            // Both keys are written, so the new name also becomes the fallback for every culture
            // that has no name of its own.
            Properties.Set("LocalizedName." + CultureInfo.CurrentUICulture.Name, name);
            Properties.Set("LocalizedName", name);
        }

        /// <summary>
        /// The match ignores case, so "true" and "TRUE" also mark a custom column.
        /// </summary>
        public bool IsCustom() => string.Equals(Properties.Get("IsCustom"), "True", StringComparison.OrdinalIgnoreCase);

        public bool IsRequired(string categoryName) => InList("Required", categoryName);

        /// <summary>
        /// A custom column is optional in every category, whatever its Optional list holds.
        /// </summary>
        public bool IsOptional(string categoryName) => IsCustom() || InList("Optional", categoryName);

        private bool InList(string key, string categoryName)
        {
            var list = Properties.Get(key);
            // Entries are trimmed and then compared exactly, with case: "Sample, Query" matches
            // "Query" but not "query". A missing or empty list matches nothing.
            return !string.IsNullOrEmpty(list) && list.Split(',').Any(c => c.Trim() == categoryName);
        }

        public Type GetDataType()
        {
            // Date and DateTime both map to DateTime. Any data type not listed here maps to
            // string.
            switch (DataType)
            {
                case ColumnDataType.StringBuilder: return typeof(System.Text.StringBuilder);
                case ColumnDataType.Int: return typeof(int);
                case ColumnDataType.Long: return typeof(long);
                case ColumnDataType.Double: return typeof(double);
                case ColumnDataType.Boolean: return typeof(bool);
                case ColumnDataType.Date:
                case ColumnDataType.DateTime: return typeof(DateTime);
                case ColumnDataType.Color: return typeof(Color);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Stored text to typed value; null when empty or not readable as the column's type. A number is also read in the current
        /// culture, as the print-setting editors write it.
        /// </summary>
        public object Parse(string text)
        {
            // Empty text counts as no value for every type, so a blank stored cell never reads as
            // 0 or false.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (DataType)
            {
                case ColumnDataType.Int:
                    return int.TryParse(text, NumberStyles.Integer, inv, out int i) ? (object)i : null;
                case ColumnDataType.Long:
                    return long.TryParse(text, NumberStyles.Integer, inv, out long l) ? (object)l : null;
                case ColumnDataType.Double:
                    // The invariant reading is tried first, so "1.5" is 1.5 in any culture. Only
                    // when it fails is the current culture tried. NumberStyles.Float allows no
                    // thousands separator, so under a comma-decimal culture "1,500" fails the
                    // invariant read and is taken as 1.5.
                    return double.TryParse(text, NumberStyles.Float, inv, out double d) || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? (object)d : null;
                case ColumnDataType.Boolean:
                    // bool.TryParse accepts "True" or "false" in any case. Any other text, "1"
                    // included, gives null.
                    return bool.TryParse(text, out bool b) ? (object)b : null;
                case ColumnDataType.Date:
                case ColumnDataType.DateTime:
                    // Reads the yyyy-MM-dd forms that AsString writes. A Date column drops any
                    // time part of the parsed value.
                    if (DateTime.TryParse(text, inv, DateTimeStyles.None, out DateTime t))
                    {
                        return DataType == ColumnDataType.Date ? t.Date : t;
                    }
                    return null;
                case ColumnDataType.Color:
                    // Colors are stored as "#" and eight hex ARGB digits, and the "#" is optional
                    // when reading. "#FF0000FF" parses to a negative int, which FromArgb takes as
                    // the same bit pattern: opaque blue.
                    return int.TryParse(text.TrimStart('#'), NumberStyles.HexNumber, inv, out int argb) ? (object)Color.FromArgb(argb) : null;
                default:
                    // String and StringBuilder columns keep the text unchanged.
                    return text;
            }
        }

        /// <summary>Typed value (or text) to its stored, invariant text.</summary>
        public string AsString(object value)
        {
            // Text is parsed in the column's type first. For a Double column under a comma-decimal
            // culture, "1,5" is stored as "1.5". Text that does not parse becomes null, and so
            // does the result.
            if (value is string text)
            {
                value = Parse(text);
            }
            if (value == null)
            {
                return null;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (value)
            {
                case DateTime t:
                    return t.ToString(DataType == ColumnDataType.Date ? DateFormat : DateTimeFormat, inv);
                case Color c:
                    // Uppercase X8 gives the same eight-digit form that Parse reads back.
                    return "#" + c.ToArgb().ToString("X8", inv);
                case double d:
                    // The "R" format round-trips, so Parse of the stored text gives back the same
                    // double.
                    return d.ToString("R", inv);
                case IFormattable f:
                    // Int and long columns are written in invariant form. A bool is not
                    // IFormattable and falls to ToString, giving "True" or "False", which Parse
                    // reads back.
                    return f.ToString(null, inv);
                default:
                    return value.ToString();
            }
        }

        /// <summary>Text shown for a value (typed or stored text).</summary>
        public string Format(object value)
        {
            // Stored text is parsed first. Text that does not parse is shown as it is rather than
            // blanked.
            var typed = value is string text ? Parse(text) ?? text : value;
            switch (typed)
            {
                case null:
                    return string.Empty;
                case DateTime t:
                    return t.ToString(DataType == ColumnDataType.Date ? DateFormat : DateTimeFormat, CultureInfo.CurrentCulture);
                case double d:
                    // Nonzero magnitudes below 0.01 use two-decimal scientific notation, so
                    // 0.000345 shows as 3.45E-4. Other values show up to four decimals with no
                    // trailing zeros: 12.5 stays 12.5, 1/3 shows as 0.3333, and 0 shows as 0.
                    return d.ToString(d != 0 && Math.Abs(d) < 1e-2 ? "0.00E+0" : "0.####", CultureInfo.CurrentCulture);
                case Color c:
                    // Colors are shown in the same invariant "#AARRGGBB" form as stored, whatever
                    // the culture.
                    return "#" + c.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(typed, CultureInfo.CurrentCulture);
            }
        }
    }

    public class ColumnCategory
    {
        [XmlAttribute]
        public string Name { get; set; }
        public List<string> ColumnNames { get; set; } = new List<string>();
    }

    /// <summary>
    /// Column definitions and, per category ("Sample", "AbsoluteReport", "AbsoluteReportSetting", "SnpReport", "Query",
    /// "QueryCond", "MeltReportSetting"), the ordered names of the columns shown.
    /// </summary>
    public class ColumnSetting
    {
        public List<ColumnDef> Columns { get; set; } = new List<ColumnDef>();
        public List<ColumnCategory> Categories { get; set; } = new List<ColumnCategory>();

        public IEnumerable<ColumnDef> GetColumns(string category)
        {
            // An unknown category yields an empty list. Names with no definition are skipped. The
            // result follows the category's order, not the order of Columns.
            var names = Categories.FirstOrDefault(c => c.Name == category)?.ColumnNames ?? new List<string>();
            return names.Select(n => Columns.FirstOrDefault(c => c.Name == n)).Where(c => c != null).ToList();
        }

        public void SetColumnNames(string category, string[] names)
        {
            // The first call for a category adds it. Later calls replace its whole name list, and
            // the given order becomes the display order.
            var entry = Categories.FirstOrDefault(c => c.Name == category);
            if (entry == null)
            {
                Categories.Add(entry = new ColumnCategory { Name = category });
            }
            entry.ColumnNames = names.ToList();
        }

        public IEnumerable<ColumnDef> GetSampleColumns() => GetColumns("Sample");

        public IEnumerable<ColumnDef> GetQueryColumns() => GetColumns("Query");

        public IEnumerable<ColumnDef> GetQueryCondColumns() => GetColumns("QueryCond");

        public IEnumerable<ColumnDef> GetMeltReportSettingColumns() => GetColumns("MeltReportSetting");

        public ColumnSetting DeepClone() => ModelCopy.Clone(this);
    }

    public class SelectableColumn
    {
        public SelectableColumn()
        {
        }

        public SelectableColumn(string columnName, string localizedName)
        {
            ColumnName = columnName;
            LocalizedName = localizedName;
        }

        public string ColumnName { get; set; }
        public string LocalizedName { get; set; }
        /// <summary>The remembered choices offered for the column.</summary>
        public List<string> SelectItems { get; set; } = new List<string>();
    }
}
