using System.Collections.Generic;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// Report settings and report rows of an experiment: SampleReports (inspection report), MeltSampleReports and
    /// Custom1SampleReports, each one row per sample and target (see ExperimentEditor.PrepareSample*Reports).
    /// </summary>
    public class ExperimentReport
    {
        public ReportPrintSetting Setting { get; set; }
        public ReportPrintSetting MeltSetting { get; set; }
        public ReportPrintSetting Custom1Setting { get; set; }
        public List<ExperReportItem> SampleReports { get; set; } = new List<ExperReportItem>();
        public List<ExperReportItem> MeltSampleReports { get; set; } = new List<ExperReportItem>();
        public List<ExperReportItem> Custom1SampleReports { get; set; } = new List<ExperReportItem>();
    }

    public class ReportPrintSetting
    {
        public string DefaultTemplateName { get; set; }
        public string PaperName { get; set; }
        public string PrinterName { get; set; }
        public bool IsDefaultPrinterUsed { get; set; } = true;
        /// <summary>"Style" or "Color": how curves are told apart in print.</summary>
        public string PcrCurveDiscrimination { get; set; } = "Color";
        public bool IsPrintOneAssayPerReport { get; set; }
        public PropertyBag Properties { get; set; } = new PropertyBag();
    }

    /// <summary>Report row of one sample and target: print flag (null = partly) and the values typed in, by column name.</summary>
    public class ExperReportItem
    {
        public string SampleId { get; set; }
        public string DetectorName { get; set; }
        /// <summary>First well of the sample holding the target.</summary>
        public short WellIndex { get; set; }
        public bool? IsPrinted { get; set; } = true;
        public PropertyBag Properties { get; set; } = new PropertyBag();
    }
}
