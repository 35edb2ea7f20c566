/*
 * Keeps the program's column setting: every column definition with its data type and display name,
 * and the columns each category lists. The setting is read through a model file in the current
 * data folder and cached until that folder changes. When the file gives nothing, built-in defaults
 * are used. SetCustomColumnsNew rewrites the user-defined columns in the cached setting. A second
 * file holds the remembered choices of choice-list columns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    public static partial class AppHelper
    {
        /// <summary>
        /// One shared instance. Its methods build a fresh ModelFile on every call, so the file
        /// paths always follow the current Config's data folder.
        /// </summary>
        public static ConfigFiles ConfigFile { get; } = new ConfigFiles();
    }

    // The setting files kept in the data folder.
    public class ConfigFiles
    {
        public ModelFile<ColumnSetting> GetColumnSettingFile() => new ModelFile<ColumnSetting>(Path.Combine(AppHelper.Config.GetDataDir(), "ColumnSetting.xml"));

        public ModelFile<List<SelectableColumn>> GetSelectableColumnFile() => new ModelFile<List<SelectableColumn>>(Path.Combine(AppHelper.Config.GetDataDir(), "SelectableColumns.xml"));
    }

    // The program's column setting: every column definition (sample, report and query columns) and the columns each
    // category shows. Read from the column setting file, or the defaults below until the first save.
    public static class ColumnHelper
    {
        public static class Categoies
        {
            public const string Sample = "Sample";
            public const string AbsoluteReport = "AbsoluteReport";
            public const string AbsoluteReportSetting = "AbsoluteReportSetting";
            public const string SnpReport = "SnpReport";
            public const string Query = "Query";
            public const string QueryCond = "QueryCond";
            public const string MeltReportSetting = "MeltReportSetting";
        }

        // Result columns written by ExperToDbExporter besides the sample columns.
        public const string ExperName = "ExperName", RunTime = "RunTime", SerialNo = "SerialNo", Well = "Well", TaskType = "TaskType",
            Ct = "Ct", Concentration = "Concentration";

        private const string SampleOptional = "Sex,Age,SamplingTime,SubmittingTime";
        private static ColumnSetting _setting;
        /// <summary>
        /// Path the cached setting came from; a different path on a later read forces a reload.
        /// </summary>
        private static string _settingPath;

        public static ColumnSetting ColumnSetting
        {
            get
            {
                var file = AppHelper.ConfigFile.GetColumnSettingFile();
                // Reloads when nothing is cached yet or when Config now points to another data
                // folder, so replacing Config never leaves the old folder's setting in use.
                if (_setting == null || _settingPath != file.Path)
                {
                    // A null from Load falls back to the built-in defaults, which are not written
                    // to the file here.
                    _setting = file.Load() ?? CreateDefault();
                    _settingPath = file.Path;
                }
                return _setting;
            }
        }

        public static IEnumerable<ColumnDef> AllColumns => ColumnSetting.Columns;

        // The custom columns become those named (display names, with their ColumnDataType values): a custom column
        // keeps its internal name while its display name is listed, a new one takes the first free "ItemNN".
        // The built-in importColumns take the given types where these mean another .NET type.
        public static void SetCustomColumnsNew(string[] names, int[] types, int[] selectedTypes, string[] importColumns)
        {
            // names and types are read in parallel, as are importColumns and selectedTypes, so
            // each pair must have equal lengths. The cached setting is changed in place, and
            // nothing in this method writes it to the file.
            var setting = ColumnSetting;
            // Every custom column from before the call, including those about to be dropped, so
            // none of their internal names is handed out again in this call.
            var old = setting.Columns.Where(c => c.IsCustom()).ToList();
            var custom = new List<ColumnDef>();
            for (int i = 0; i < names.Length; i++)
            {
                // Matches on display name. The Contains check stops two equal names from taking
                // the same old column; the second one becomes a new column instead.
                var col = old.FirstOrDefault(c => c.GetLocalizedName() == names[i] && !custom.Contains(c));
                if (col == null)
                {
                    // Takes the first of Item00 to Item99 not used by an old or already-added
                    // custom column. Example: old Item00 "Weight" and Item01 "Height" with names
                    // {"Height", "Dept"} give Height back Item01 and give Dept Item02, because
                    // Weight still holds Item00. With all 100 names taken, First throws.
                    col = new ColumnDef { Name = Enumerable.Range(0, 100).Select(n => $"Item{n:00}").First(n => !old.Concat(custom).Any(c => c.Name == n)) };
                    col.Properties.Set("IsCustom", true.ToString());
                    col.SetLocalizedName(names[i]);
                }
                // The type is set on reused columns too, so a custom column can change its type
                // while keeping its name.
                col.DataType = (ColumnDataType)types[i];
                custom.Add(col);
            }
            // Built-in columns keep their order and the custom ones follow in the order of names;
            // any custom column not named is dropped.
            setting.Columns = setting.Columns.Where(c => !c.IsCustom()).Concat(custom).ToList();
            for (int i = 0; i < importColumns.Length; i++)
            {
                var col = setting.Columns.FirstOrDefault(c => c.Name == importColumns[i]);
                var type = (ColumnDataType)selectedTypes[i];
                // A throwaway ColumnDef gives the .NET type the chosen ColumnDataType maps to. The
                // column changes only when that .NET type differs, so two choices mapping to the
                // same .NET type leave it alone. Import names matching no column are skipped.
                if (col != null && new ColumnDef { DataType = type }.GetDataType() != col.GetDataType())
                {
                    col.DataType = type;
                }
            }
        }

        private static ColumnSetting CreateDefault()
        {
            var s = new ColumnSetting();
            // Local helper that adds one column with its display name and, when given, the
            // category in which it is required or optional.
            void Def(string name, ColumnDataType type, string label, string required = null, string optional = null)
            {
                var col = new ColumnDef { Name = name, DataType = type };
                col.Properties.Set("LocalizedName", label);
                if (required != null) col.Properties.Set("Required", required);
                if (optional != null) col.Properties.Set("Optional", optional);
                s.Columns.Add(col);
            }
            Def(KnownColumns.SampleId, ColumnDataType.String, "Sample ID", Categoies.Sample);
            Def(KnownColumns.SampleName, ColumnDataType.String, "Sample Name", Categoies.Sample);
            Def(KnownColumns.Color, ColumnDataType.Color, "Color", null, Categoies.Sample);
            Def("Sex", ColumnDataType.StringBuilder, "Sex", null, Categoies.Sample);
            Def("Age", ColumnDataType.Int, "Age", null, Categoies.Sample);
            Def(KnownColumns.SamplingTime, ColumnDataType.DateTime, "Sampling Time", null, Categoies.Sample);
            Def("SubmittingTime", ColumnDataType.DateTime, "Submitting Time", null, Categoies.Sample);
            Def(ExperName, ColumnDataType.String, "Experiment");
            Def(RunTime, ColumnDataType.DateTime, "Run Time");
            Def(SerialNo, ColumnDataType.String, "Instrument");
            Def(Well, ColumnDataType.String, "Well");
            Def(KnownColumns.TestItem, ColumnDataType.String, "Target");
            Def(TaskType, ColumnDataType.Enum, "Task");
            Def(Ct, ColumnDataType.Double, "Ct");
            Def(Concentration, ColumnDataType.Double, "Concentration");
            Def(KnownColumns.Genotype, ColumnDataType.Enum, "Genotype");
            Def(KnownColumns.ReferenceConcentration, ColumnDataType.Double, "Reference Concentration");
            // Each category's list is given as comma-separated column names and split before being
            // stored.
            void Cat(string category, string names) => s.SetColumnNames(category, names.Split(','));
            Cat(Categoies.Sample, "SampleId,SampleName,Color");
            Cat(Categoies.AbsoluteReport, "SampleId,SampleName,Well,TestItem,Ct,Concentration");
            Cat(Categoies.AbsoluteReportSetting, KnownColumns.ReferenceConcentration);
            Cat(Categoies.SnpReport, "SampleId,SampleName,Well,TestItem,Genotype");
            Cat(Categoies.Query, "ExperName,RunTime,Well,SampleId,SampleName,TestItem,TaskType,Ct,Concentration,Genotype," + SampleOptional);
            Cat(Categoies.QueryCond, "ExperName,RunTime,SampleId,SampleName,TestItem,TaskType,Ct,Concentration,Genotype," + SampleOptional);
            Cat(Categoies.MeltReportSetting, KnownColumns.ReferenceConcentration);
            return s;
        }
    }

    public static class ColumnSettingExtension
    {
        public static IEnumerable<ColumnDef> GetAbsoluteReportSettingColumns(ColumnSetting setting)
        {
            return setting.GetColumns(ColumnHelper.Categoies.AbsoluteReportSetting);
        }

        // The SNP report has no concentrations: the absolute report's setting fields without the reference concentration.
        public static IEnumerable<ColumnDef> GetSnpReportSettingColumns(ColumnSetting setting)
        {
            // Materialised with ToList, so callers get a fixed list rather than a query that
            // re-reads the setting.
            return GetAbsoluteReportSettingColumns(setting).Where(c => c.Name != KnownColumns.ReferenceConcentration).ToList();
        }
    }

    // The remembered choices of the choice-list columns.
    public static class SelectableColumnHelper
    {
        /// <summary>
        /// Falls back to a single Sex column offering Male and Female when the file's Load gives
        /// null. The fallback is not saved here.
        /// </summary>
        public static IList<SelectableColumn> Load()
        {
            return AppHelper.ConfigFile.GetSelectableColumnFile().Load()
                ?? new List<SelectableColumn> { new SelectableColumn("Sex", "Sex") { SelectItems = { "Male", "Female" } } };
        }

        public static void Save(IEnumerable<SelectableColumn> columns)
        {
            AppHelper.ConfigFile.GetSelectableColumnFile().Save(columns.ToList());
        }
    }
}
