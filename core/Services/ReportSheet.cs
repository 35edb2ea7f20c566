/*
 * Turns an experiment's report rows into printable ReportSheet objects. Build picks the print
 * setting, the columns for the report type and the lines to print. A line is one printed assay of
 * a row; SNP and custom reports and rows without assays give one line per row. The lines may be
 * split into one sheet per assay. Each sheet gets the template title, header fields from
 * AddFields, text cells from Cell and, when the template shows curves, amplification or melt
 * curves from AddCurves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.CustomReport201604;

namespace PellaRa.BridaRa.Services
{
    /// <summary>One printed report: title, header fields, the table (text cells) and the curves of its rows.</summary>
    public class ReportSheet
    {
        public string Title { get; set; }
        public List<KeyValuePair<string, string>> Fields { get; } = new List<KeyValuePair<string, string>>();
        public List<string> Headers { get; } = new List<string>();
        public List<string[]> Rows { get; } = new List<string[]>();
        public List<ReportCurve> Curves { get; } = new List<ReportCurve>();
    }

    /// <summary>A curve of a report: by colour, or black with a dash pattern (DashStyle 0-3) when curves are told apart by style.</summary>
    public class ReportCurve
    {
        public string Label { get; set; }
        public double[] X { get; set; }
        public double[] Y { get; set; }
        public Color Color { get; set; }
        public int DashStyle { get; set; }
    }

    /// <summary>
    /// Builds the printed form of a report from the experiment's report rows, its print setting and a template: the rows
    /// marked for print, one line per printed assay (per row in the SNP report); one sheet per assay when the setting asks for it.
    /// </summary>
    public static class ReportSheetBuilder
    {
        /// <summary>
        /// Name of the kit results column that only the custom report adds.
        /// </summary>
        private const string Kits = "Kits";

        public static List<ReportSheet> Build(Experiment experiment, ReportType type, ReportTemplate template)
        {
            // LoadSetting with true never returns null, so a setting is always present here.
            var setting = SampleReportEditor.GetSetting(experiment, type) ?? ReportConfigHelper.LoadSetting(type, true);
            var editor = new SampleReportEditor(experiment);
            bool melt = type == ReportType.MeltReport, custom = type == ReportType.Custom12016_Report;
            // Melt and custom reports drop the assay columns, and the custom report also drops the
            // test item column. Each kept column carries its definition for formatting.
            var columns = editor.Columns.Where(c => !((melt || custom) && editor.IsAassayColumn(c.Name)) && !(custom && c.Name == KnownColumns.TestItem))
                .Select(c => (c.Name, Header: c.GetLocalizedName(), Def: c)).ToList();
            if (melt)
            {
                // The added melt columns have no definition, so Cell turns their values into text
                // with Convert.ToString.
                columns.Add((SampleReportEditor.Tm, I18nHelper.GetMessage("Report.Column.Tm"), null));
                columns.Add((SampleReportEditor.MeltResult, I18nHelper.GetMessage("Report.Column.MeltResult"), null));
            }
            if (custom)
            {
                columns.Add((Kits, I18nHelper.GetMessage("Report.Column.Kits"), null));
            }

            var lines = new List<(SampleReport Row, AqReportAssayModel Assay)>();
            // Rows whose IsPrinted is null are printed too; only false excludes a row.
            foreach (var row in editor.GetReportSamples(type).Where(r => r.Report.IsPrinted != false))
            {
                // The custom and Snapshot reports, and rows without assays, give one line per row
                // with no assay. The custom report keeps only the first row of each sample id, so
                // two rows of one sample print once.
                if (custom || type == ReportType.Snapshot || row.AqTestItems.Length == 0)
                {
                    if (!custom || !lines.Any(l => l.Row.Report.SampleId == row.Report.SampleId))
                    {
                        lines.Add((row, null));
                    }
                    continue;
                }
                // Other rows give one line per assay whose IsPrinted is true, so here a null means
                // the assay is not printed.
                lines.AddRange(row.AqTestItems.Where(a => a.IsPrinted == true).Select(a => (row, a)));
            }

            // With one assay per report, lines are grouped by the assay's display string. Lines
            // without an assay form a group with a null key and keep the plain title. Otherwise
            // all lines form one sheet.
            var groups = setting.IsPrintOneAssayPerReport && !custom && type != ReportType.Snapshot
                ? lines.GroupBy(l => l.Assay?.Assay.GetDisplayString()).Select(g => (Suffix: g.Key, Lines: g.ToList())).ToList()
                : new List<(string Suffix, List<(SampleReport Row, AqReportAssayModel Assay)> Lines)> { (null, lines) };
            var sheets = new List<ReportSheet>();
            foreach (var group in groups)
            {
                // A title "T" with assay "A" becomes "T - A".
                var sheet = new ReportSheet { Title = group.Suffix == null ? template.Title : template.Title + " - " + group.Suffix };
                // Each sheet repeats the same header fields.
                AddFields(sheet, experiment, type, template, setting);
                sheet.Headers.AddRange(columns.Select(c => c.Header));
                foreach (var line in group.Lines)
                {
                    sheet.Rows.Add(columns.Select(c => Cell(experiment, line.Row, line.Assay, c.Name, c.Def)).ToArray());
                }
                if (template.ShowCurves)
                {
                    // Only lines with an assay get curves. The setting's "Style" discrimination
                    // draws them in black with dash patterns.
                    AddCurves(sheet, experiment, group.Lines.Where(l => l.Assay != null), melt, setting.PcrCurveDiscrimination == "Style");
                }
                sheets.Add(sheet);
            }
            return sheets;
        }

        /// <summary>
        /// The kit column lists each cached kit result as "name: gene type", with FALSE when a kit
        /// has no result. The test item of an assay line is the assay's display string. Other
        /// values come from the assay when there is one, else from the row.
        /// </summary>
        private static string Cell(Experiment experiment, SampleReport row, AqReportAssayModel assay, string column, ColumnDef def)
        {
            object value;
            if (column == Kits)
            {
                value = string.Join("; ", Custom1ReportKitResultHelper.GetCachedSampleKitResults(experiment, row.Report.SampleId)
                    .Select(k => k.KitName + ": " + (k.Result?.GeneType ?? "FALSE")));
            }
            else if (column == KnownColumns.TestItem && assay != null)
            {
                value = assay.Assay.GetDisplayString();
            }
            else
            {
                value = assay != null ? assay.GetValue(column) : row.GetValue(column);
            }
            // Columns with a definition are formatted by it; added columns use Convert.ToString,
            // which turns null into an empty string.
            return def != null ? def.Format(value) : Convert.ToString(value);
        }

        private static void AddFields(ReportSheet sheet, Experiment experiment, ReportType type, ReportTemplate template, ReportPrintSetting setting)
        {
            // The local Add skips empty values, so a run that never started (StartTime at
            // MinValue) shows no run time.
            if (template.ShowExperimentInfo)
            {
                void Add(string key, string value)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        sheet.Fields.Add(new KeyValuePair<string, string>(I18nHelper.GetMessage(key), value));
                    }
                }
                Add("Report.ExperimentLabel", experiment.Experiment_Property.Name);
                Add("ConsolidatedReport.RunTimeLabel", experiment.RunInfo.StartTime > DateTime.MinValue ? experiment.RunInfo.StartTime.ToString("yyyy-MM-dd HH:mm") : null);
                Add("Report.InstrumentLabel", experiment.RunInfo.SerialNo);
                Add("ConsolidatedReport.UserNameLabel", experiment.Experiment_Property.UserName);
            }
            // Each print-setting property listed for the report type is then added under its
            // localized column name, unless it is empty.
            var columns = type == ReportType.MeltReport ? ColumnHelper.ColumnSetting.GetMeltReportSettingColumns()
                : type == ReportType.Snapshot ? ColumnSettingExtension.GetSnpReportSettingColumns(ColumnHelper.ColumnSetting)
                : ColumnSettingExtension.GetAbsoluteReportSettingColumns(ColumnHelper.ColumnSetting);
            foreach (var col in columns)
            {
                var value = setting.Properties.Get(col.Name);
                if (!string.IsNullOrEmpty(value))
                {
                    sheet.Fields.Add(new KeyValuePair<string, string>(col.GetLocalizedName(), col.Format(value)));
                }
            }
        }

        // Amplification curves (Ct data per cycle) or melt derivatives over temperature of the printed assays' wells.
        private static void AddCurves(ReportSheet sheet, Experiment experiment, IEnumerable<(SampleReport Row, AqReportAssayModel Assay)> lines, bool melt, bool byStyle)
        {
            foreach (var line in lines)
            {
                // Curves come from each well of the row that has a task for this assay, read on
                // the assay's channel.
                var channel = line.Assay.Assay.ChannelIndex;
                foreach (var well in line.Row.Wells.Where(w => w.FindAssayTask(line.Assay.Assay) != null))
                {
                    double[] x = null, y = null;
                    if (melt)
                    {
                        // Uses the first well result on the channel with at least two derivative
                        // points.
                        var wc = experiment.Analysis.Result.MeltResult.AssayResults.Where(r => r.ChannelIndex == channel)
                            .SelectMany(r => r.WcResults).FirstOrDefault(r => r.WellIndex == well.WellIndex && r.Derivatives?.Length > 1);
                        if (wc != null)
                        {
                            y = wc.Derivatives;
                            // Temperatures are spread evenly from start to end: 5 derivatives from
                            // 60 to 80 give 60, 65, 70, 75, 80. With at least two points, the
                            // divisor is never zero.
                            x = Enumerable.Range(0, y.Length).Select(i => wc.StartTemp + (wc.EndTemp - wc.StartTemp) * i / (y.Length - 1)).ToArray();
                        }
                    }
                    else
                    {
                        y = experiment.Analysis.CtData.GetIntensities(channel, well.WellIndex);
                        // Amplification curves use cycle numbers from 1 as x.
                        x = y == null ? null : Enumerable.Range(1, y.Length).Select(i => (double)i).ToArray();
                    }
                    // Wells without data get no curve.
                    if (y == null)
                    {
                        continue;
                    }
                    // Counts the curves already on the sheet, so the table colours and the dash
                    // patterns (n % 4, cycling 0 to 3) follow curve order across all lines.
                    int n = sheet.Curves.Count;
                    // The sample's back colour is used when set; an empty colour falls back to the
                    // table colour.
                    var color = line.Row.Sample?.RenderSetting.BackColor ?? Color.Empty;
                    sheet.Curves.Add(new ReportCurve
                    {
                        Label = experiment.Plate.GetWellName(well.WellIndex) + " " + line.Assay.Assay.GetDisplayString(),
                        X = x,
                        Y = y,
                        Color = byStyle ? Color.Black : color.IsEmpty ? ColorTables.GetWellColor(n) : color,
                        DashStyle = byStyle ? n % 4 : 0,
                    });
                }
            }
        }
    }
}
