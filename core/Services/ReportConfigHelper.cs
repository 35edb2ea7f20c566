using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    // The melt report page names its report SnpReport and the melt print-setting window MeltReport: one report, one value.
    // Snapshot is the print report of SNP experiments.
    public enum ReportType
    {
        AbsoluteReport = 0,
        Snapshot = 1,
        MeltReport = 2,
        SnpReport = 2,
        Custom12016_Report = 3,
        Rotor_gene = 4,
    }

    /// <summary>A report template: what a printed report holds besides its table.</summary>
    public class ReportTemplate
    {
        public string Title { get; set; }
        public bool ShowExperimentInfo { get; set; } = true;
        public bool ShowCurves { get; set; }
    }

    /// <summary>
    /// Report templates and default print settings shipped with the program (Reports\Templates\&lt;type&gt;\&lt;name&gt;.xml,
    /// Reports\PrintSettings\&lt;type&gt;.xml); print settings saved by the user go to the data folder.
    /// </summary>
    public static class ReportConfigHelper
    {
        public static string ReportDir { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");

        private static string Name(ReportType type) => type == ReportType.MeltReport ? "MeltReport" : type.ToString();

        private static string TemplateDir(ReportType type) => Path.Combine(ReportDir, "Templates", Name(type));

        private static ModelFile<ReportPrintSetting> SavedSettingFile(ReportType type) =>
            new ModelFile<ReportPrintSetting>(Path.Combine(AppHelper.Config.GetDataDir(), "ReportPrintSettings", Name(type) + ".xml"));

        public static ReportType SnpOrAbsoluteReportType(ExperimentType type)
        {
            return type == ExperimentType.SNP ? ReportType.Snapshot : ReportType.AbsoluteReport;
        }

        /// <summary>The templates of the report; defaultName becomes the first of them when it is not one.</summary>
        public static IEnumerable<string> GetTemplateNames(ReportType type, ref string defaultName)
        {
            var dir = TemplateDir(type);
            var names = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList()
                : new List<string>();
            if (defaultName == null || !names.Contains(defaultName))
            {
                defaultName = names.FirstOrDefault();
            }
            return names;
        }

        public static ReportTemplate LoadTemplate(ReportType type, string name)
        {
            var path = Path.Combine(TemplateDir(type), name + ".xml");
            return new ModelFile<ReportTemplate>(path).Load() ?? throw new FileNotFoundException("No report template " + name, path);
        }

        /// <summary>The saved setting, else the one shipped with the program; when neither exists a new one if createIfMissing, else null.</summary>
        public static ReportPrintSetting LoadSetting(ReportType type, bool createIfMissing)
        {
            var setting = SavedSettingFile(type).Load() ?? new ModelFile<ReportPrintSetting>(Path.Combine(ReportDir, "PrintSettings", Name(type) + ".xml")).Load();
            return setting ?? (createIfMissing ? new ReportPrintSetting() : null);
        }

        public static void SaveSettting(ReportType type, ReportPrintSetting setting)
        {
            SavedSettingFile(type).Save(setting);
        }
    }
}
