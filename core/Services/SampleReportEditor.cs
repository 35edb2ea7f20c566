/*
 * Builds the rows of an experiment's report and the value shown in each column. SampleReportEditor
 * picks the column layout from the experiment type. For the chosen report type it wraps each
 * stored report row in a SampleReport, first copying the sample's own values into typed-in columns
 * that are still empty. Each SampleReport gathers the sample's non-omitted wells for its target
 * and makes one AqReportAssayModel per distinct assay on them. Each assay model averages Ct and
 * concentration, collects melt peaks and judges the negative and melt results once, when it is
 * built.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The report rows of an experiment (prepared by ExperimentEditor.PrepareSample*Reports) with their values: the report
    /// columns of its type (SNP or absolute report layout), which of them are typed in and which are per assay.
    /// </summary>
    public class SampleReportEditor
    {
        /// <summary>
        /// Names of the melt-peak column and the melt-judgement column; IsResultColumn treats them,
        /// with Ct and concentration, as per-assay columns.
        /// </summary>
        public const string Tm = "Tm", MeltResult = "MeltResult";
        /// <summary>
        /// SampleReport.GetValue computes these columns from the experiment, so CanInput keeps them
        /// from being typed in.
        /// </summary>
        private static readonly string[] DerivedColumns =
        {
            KnownColumns.SampleId, KnownColumns.SampleName, ColumnHelper.Well, KnownColumns.TestItem, KnownColumns.Color, KnownColumns.Genotype,
        };

        private readonly Experiment _experiment;

        public SampleReportEditor(Experiment experiment)
        {
            _experiment = experiment;
            // SNP experiments use the SNP report layout; every other experiment type falls to the
            // absolute layout.
            var category = experiment.Experiment_Property.ExperimentType == ExperimentType.SNP ? ColumnHelper.Categoies.SnpReport : ColumnHelper.Categoies.AbsoluteReport;
            Columns = ColumnHelper.ColumnSetting.GetColumns(category).ToList();
        }

        public IEnumerable<ColumnDef> Columns { get; }

        public bool IsAassayColumn(string name) => AqReportAssayModel.IsResultColumn(name);

        /// <summary>Columns typed into the report (sample details, custom columns); the others come from the experiment.</summary>
        public bool CanInput(string name) => !IsAassayColumn(name) && !DerivedColumns.Contains(name);

        public static ReportPrintSetting GetSetting(Experiment experiment, ReportType type)
        {
            var report = experiment.Report;
            // The melt and custom report types each have their own print setting; any other type
            // uses the general one.
            return type == ReportType.MeltReport ? report.MeltSetting : type == ReportType.Custom12016_Report ? report.Custom1Setting : report.Setting;
        }

        /// <summary>The rows of the report; typed-in columns start from the sample's own values.</summary>
        public IEnumerable<SampleReport> GetReportSamples(ReportType type)
        {
            var report = _experiment.Report;
            var rows = type == ReportType.MeltReport ? report.MeltSampleReports
                : type == ReportType.Custom12016_Report ? report.Custom1SampleReports : report.SampleReports;
            // The input columns are worked out once per call rather than once per row.
            var inputs = Columns.Where(c => CanInput(c.Name)).ToList();
            var result = new List<SampleReport>();
            foreach (var row in rows)
            {
                var sample = new SampleReport(_experiment, row, GetSetting(_experiment, type));
                // Only columns with no stored value on the row are filled, so a value already
                // typed into the report is never replaced by the sample's.
                foreach (var col in inputs.Where(c => row.Properties.Get(c.Name) == null))
                {
                    var value = sample.Sample?.Get(col.Name);
                    if (value != null)
                    {
                        // This writes into the stored report row itself, so the copied value stays
                        // with the report and the column is skipped on later calls.
                        row.Properties.Set(col.Name, col.AsString(value));
                    }
                }
                result.Add(sample);
            }
            return result;
        }
    }

    /// <summary>One report row (sample and target) with the report values of its assays.</summary>
    public class SampleReport
    {
        private readonly Experiment _experiment;

        internal SampleReport(Experiment experiment, ExperReportItem report, ReportPrintSetting setting)
        {
            _experiment = experiment;
            Report = report;
            // Null when no sample has the row's SampleId; GetValue then goes through
            // null-conditional access.
            Sample = experiment.Sample_Collection.FirstOrDefault(s => s.SampleId == report.SampleId);
            // Omitted wells are left out, and a well counts only if one of its tasks names this
            // row's target.
            Wells = experiment.Plate.Wells.Where(w => !w.Omit && w.SampleId == report.SampleId && w.Tasks.Any(t => t.DetectorName == report.DetectorName)).ToList();
            var assays = new List<Assay>();
            foreach (var task in Wells.SelectMany(w => w.Tasks).Where(t => t.DetectorName == report.DetectorName).SelectMany(t => t.AssayTasks))
            {
                // Tasks without an assay or of Skip type add nothing, and an assay already listed
                // (by AreEqual) is not added twice, so the list keeps first-seen order.
                if (task.Assay != null && task.TaskType != AssayTaskType.Skip && !assays.Any(a => a.AreEqual(task.Assay)))
                {
                    assays.Add(task.Assay);
                }
            }
            // Built last because each assay model reads Wells from this owner in its constructor.
            AqTestItems = assays.Select(a => new AqReportAssayModel(this, experiment, a, setting)).ToArray();
        }

        public ExperReportItem Report { get; }
        public Sample Sample { get; }
        /// <summary>The sample's wells holding the target.</summary>
        public IList<Well> Wells { get; }
        public AqReportAssayModel[] AqTestItems { get; }

        public object GetValue(string columnName)
        {
            switch (columnName)
            {
                case KnownColumns.SampleId:
                    return Report.SampleId;
                case KnownColumns.SampleName:
                    return Sample?.SampleName;
                case KnownColumns.TestItem:
                    return Report.DetectorName;
                case KnownColumns.Color:
                    return Sample?.RenderSetting.BackColor;
                case ColumnHelper.Well:
                    // Well names are joined with commas in the order of Wells, e.g. "A1,B1".
                    return string.Join(",", Wells.Select(w => _experiment.Plate.GetWellName(w.WellIndex)));
                case KnownColumns.Genotype:
                    // The genotype call is matched on the row's own WellIndex and target; when no
                    // call matches, the cell is null.
                    var call = _experiment.Analysis.Result.SnpResult.WdResults.FirstOrDefault(r => r.WellIndex == Report.WellIndex && r.DetectorName == Report.DetectorName);
                    return call == null ? null : I18nHelper.GetEnumText(call.Genotype);
            }
            if (AqReportAssayModel.IsResultColumn(columnName))
            {
                // Result columns are read from the first assay only; a row without assays gives
                // null.
                return AqTestItems.FirstOrDefault()?.GetValue(columnName);
            }
            // A value stored on the report row wins over the sample's value for the same column.
            return Report.Properties.Get(columnName) ?? Sample?.Get(columnName);
        }
    }

    /// <summary>
    /// The results of one assay of a report row: mean Ct and concentration of the sample's wells, the negative judgement
    /// (the assay's own, else the experiment's default, else the program's), melt peaks with the positive judgement, and whether it is printed.
    /// </summary>
    public class AqReportAssayModel : INotifyPropertyChanged
    {
        private readonly string _printKey;

        internal AqReportAssayModel(SampleReport owner, Experiment experiment, Assay assay, ReportPrintSetting setting)
        {
            SampleReport = owner;
            Assay = assay;
            // Each assay's print choice is kept in the row's properties under a key made from the
            // assay name.
            _printKey = "IsPrinted." + assay.Name;
            var result = experiment.Analysis.Result;
            // Only wells that carry a task for this assay feed its results.
            var wells = owner.Wells.Where(w => w.FindAssayTask(assay) != null).Select(w => (int)w.WellIndex).ToList();
            // Results on other channels and Cts of zero or below are dropped, so they never pull
            // the mean down.
            var cts = result.WcResults.Where(r => wells.Contains(r.WellIndex) && r.ChannelIndex == assay.ChannelIndex && r.Ct > 0).ToList();
            // Example: Cts of 24.0 and 26.0 plus one of 0 give a mean of 25.0; with no positive
            // Ct, Ct stays null.
            Ct = cts.Count > 0 ? cts.Average(r => r.Ct) : (double?)null;
            var concentrations = cts.Where(r => r.Concentration > 0).ToList();
            // Concentration is averaged only over results that have a positive Ct and also a
            // positive concentration.
            Concentration = concentrations.Count > 0 ? concentrations.Average(r => r.Concentration) : (double?)null;
            // Melt results on the assay's channel count when they name no detector or name the
            // assay's detector; the peak temperatures of the assay's wells are kept in ascending
            // order.
            Tms = result.MeltResult.AssayResults.Where(r => r.ChannelIndex == assay.ChannelIndex && (r.DetectorName == null || r.DetectorName == assay.Detector?.Name))
                .SelectMany(r => r.WcResults).Where(r => wells.Contains(r.WellIndex)).SelectMany(r => r.Peaks).Select(p => p.Temp).OrderBy(t => t).ToArray();
            // The assay's own judgement is used when it sets a target; otherwise the experiment's
            // default setting is used, and failing that the one from NegativeJudgementHelper.
            Judge(assay.Judgement != NegativeJudgementTargets.None
                ? new NegativeJudgementSetting { Judgement = assay.Judgement, ReferenceConcentration = assay.ReferenceConcentration, ReferenceCt = assay.ReferenceCt, PrintReferenceValue = assay.PrintReferenceValue }
                : experiment.AnalysisSetting2.DefaultNegativeJudgementSetting ?? NegativeJudgementHelper.GetDefaultSetting(), setting);
            MeltJudgement = JudgeMelt(assay);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SampleReport SampleReport { get; }
        public Assay Assay { get; }
        public double? Ct { get; }
        public double? Concentration { get; }
        public double[] Tms { get; }
        public bool IsNegative { get; private set; }
        /// <summary>Text printed for a negative result.</summary>
        public string NegativeText { get; private set; }
        /// <summary>Aliases of the positive melt ranges met, the negative text, or "invalid" when the quality peak is missing; null without positive ranges.</summary>
        public string MeltJudgement { get; }

        /// <summary>The assay's own print choice, else the row's; null (partly printed) rows count as printed.</summary>
        public bool? IsPrinted
        {
            get
            {
                var text = SampleReport.Report.Properties.Get(_printKey);
                // A stored per-assay value takes precedence, then the row's IsPrinted with null
                // counted as printed; because the fallback ends in true, the getter never returns
                // null.
                return text != null ? bool.Parse(text) : SampleReport.Report.IsPrinted ?? true;
            }
            set
            {
                bool? old = IsPrinted;
                // Writing null stores "True", and only the per-assay key changes, never the row's
                // own IsPrinted.
                SampleReport.Report.Properties.Set(_printKey, (value ?? true).ToString());
                // The event fires only when the effective value changes, so writing true over a
                // row-level null raises nothing.
                if (old != IsPrinted)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPrinted)));
                }
            }
        }

        internal static bool IsResultColumn(string name) => name == ColumnHelper.Ct || name == ColumnHelper.Concentration || name == SampleReportEditor.Tm || name == SampleReportEditor.MeltResult;

        public object GetValue(string columnName)
        {
            switch (columnName)
            {
                case ColumnHelper.Ct:
                    return IsNegative ? NegativeText : (object)Ct;
                case ColumnHelper.Concentration:
                    return IsNegative ? NegativeText : (object)Concentration;
                case SampleReportEditor.Tm:
                    // Each peak is shown with one decimal in the current culture; for example,
                    // peaks 81.24 and 85 read "81.2, 85.0" in a dot-decimal culture.
                    return Tms.Length == 0 ? null : string.Join(", ", Tms.Select(t => t.ToString("0.0", CultureInfo.CurrentCulture)));
                case SampleReportEditor.MeltResult:
                    return MeltJudgement;
                default:
                    return SampleReport.GetValue(columnName);
            }
        }

        // By Ct: no Ct or a Ct above the reference. By concentration: none, or below the reference (the judgement's own,
        // else the report's print-setting value).
        private void Judge(NegativeJudgementSetting judgement, ReportPrintSetting setting)
        {
            // A missing setting, or one with no target, leaves IsNegative false and NegativeText
            // null.
            if (judgement == null || judgement.Judgement == NegativeJudgementTargets.None)
            {
                return;
            }
            // NegativeText is set whenever a judgement applies, even if the result turns out
            // positive; GetValue shows it only for negatives.
            NegativeText = string.IsNullOrEmpty(judgement.PrintReferenceValue) ? I18nHelper.GetMessage("Report.Ct.Negative") : judgement.PrintReferenceValue;
            if (judgement.Judgement == NegativeJudgementTargets.Ct)
            {
                // Example with ReferenceCt 35: Ct 36.2 is negative, Ct 34.0 is not, and no Ct at
                // all is negative even without a reference.
                IsNegative = Ct == null || (judgement.ReferenceCt.HasValue && Ct > judgement.ReferenceCt);
            }
            else
            {
                var reference = judgement.ReferenceConcentration;
                // The print setting's reference concentration is used only when the judgement has
                // none and the stored text parses as a double.
                if (reference == null && new ColumnDef { DataType = ColumnDataType.Double }.Parse(setting?.Properties.Get(KnownColumns.ReferenceConcentration)) is double r)
                {
                    reference = r;
                }
                // Without any reference, only a missing concentration counts as negative.
                IsNegative = Concentration == null || (reference.HasValue && Concentration < reference);
            }
        }

        // PositiveTemp "alias-lo,hi;alias-lo,hi", QualityTemp "lo,hi" (PositiveEdit_W).
        private string JudgeMelt(Assay assay)
        {
            // An assay without positive ranges has no melt judgement.
            if (string.IsNullOrEmpty(assay.PositiveTemp))
            {
                return null;
            }
            // When a quality range is given and parses, a lack of peaks inside it marks the melt
            // invalid before any positive range is checked; a quality range that does not parse
            // skips this check.
            if (TryRange(assay.QualityTemp, out var qlo, out var qhi) && !Tms.Any(t => t >= qlo && t <= qhi))
            {
                return I18nHelper.GetMessage("Report.Melt.Invalid");
            }
            var aliases = new List<string>();
            foreach (var item in assay.PositiveTemp.Split(';'))
            {
                // The last dash splits the alias from its range, so an alias may itself contain
                // dashes; items with no dash, or with the dash first, are skipped.
                int dash = item.LastIndexOf('-');
                if (dash > 0 && TryRange(item.Substring(dash + 1), out var lo, out var hi) && Tms.Any(t => t >= lo && t <= hi))
                {
                    aliases.Add(item.Substring(0, dash));
                }
            }
            // Example: "A-80,84;B-86,88" with a peak at 82.1 gives "A"; if no range is met, the
            // negative text is returned.
            return aliases.Count > 0 ? string.Join(", ", aliases) : I18nHelper.GetMessage("Report.Ct.Negative");
        }

        // The ends are written in the current culture, whose decimal separator may be the comma too ("80,5,84"): the text is
        // split at the comma that leaves two numbers, the low one first.
        private static bool TryRange(string text, out double lo, out double hi)
        {
            lo = hi = 0;
            // Null or empty text splits to a single part, so the loop never runs and the result is
            // false.
            var parts = (text ?? "").Split(',');
            for (int k = 1; k < parts.Length; k++)
            {
                // Each split point is tried from the left. In a comma-decimal culture, "80,5,84"
                // fails at k=1 (80 and 5.84, with the low end above the high end) and succeeds at
                // k=2 with 80.5 and 84.
                if (double.TryParse(string.Join(",", parts, 0, k), NumberStyles.Float, CultureInfo.CurrentCulture, out lo)
                    && double.TryParse(string.Join(",", parts, k, parts.Length - k), NumberStyles.Float, CultureInfo.CurrentCulture, out hi) && lo <= hi)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
