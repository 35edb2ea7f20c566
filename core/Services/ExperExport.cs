/*
 * Turns an experiment into export tables, one per selectable item, and writes them as
 * tab-separated text or as an .xlsx workbook. BuildTable serves both writers: it picks and orders
 * the wells, then builds a header row and data rows of strings, numbers or nulls. The text export
 * always uses plate-index order and keeps every well. The Excel export passes on the caller's well
 * order and empty-well choice. GetAvailableExportTextItems reports which items the experiment has
 * data for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PellaRa.BridaRa.Components;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// Bit flags, each a distinct power of two, so a selection of items fits in one value and
    /// HasFlag can test single items.
    /// </summary>
    [Flags]
    public enum ExperExportItems
    {
        SampleSetup = 1,
        RunMethod = 2,
        RawData = 4,
        AmplificationData = 8,
        Results = 16,
        StandardCurveResults = 32,
        RqResults = 64,
        MeltCurveRawData = 128,
        MeltCurveResults = 256,
        SnpResults = 512,
        HrmResults = 1024,
    }

    /// <summary>Order of the wells in the exported tables: row by row (A1, A2, …) or column by column (A1, B1, …).</summary>
    public enum ExperExportWellArrangeMethod
    {
        Horizontal,
        Vertical,
    }

    public static class ExperExportHelper
    {
        /// <summary>
        /// Every member in ascending value order, which is also the sheet order of the Excel
        /// export.
        /// </summary>
        public static ExperExportItems[] GetAllExportItems() => (ExperExportItems[])Enum.GetValues(typeof(ExperExportItems));

        /// <summary>The items the experiment has data for.</summary>
        public static ExperExportItems GetAvailableExportTextItems(Experiment experiment)
        {
            var result = experiment.Analysis.Result;
            // Sample setup and run method are always offered; every other item is offered only
            // when its data is non-empty.
            var items = ExperExportItems.SampleSetup | ExperExportItems.RunMethod;
            void AddIf(bool condition, ExperExportItems item)
            {
                if (condition)
                {
                    items |= item;
                }
            }
            AddIf(experiment.HasResult(), ExperExportItems.RawData);
            AddIf(experiment.Analysis.CtData.GetCycleCount() > 0, ExperExportItems.AmplificationData);
            AddIf(result.WcResults.Count > 0, ExperExportItems.Results);
            AddIf(result.StandardResults.Count > 0, ExperExportItems.StandardCurveResults);
            AddIf(result.RqResult.SdResults.Count > 0, ExperExportItems.RqResults);
            // Both melt items depend on one test: at least one melt assay has at least one well
            // curve.
            AddIf(result.MeltResult.AssayResults.Any(a => a.WcResults.Count > 0), ExperExportItems.MeltCurveRawData | ExperExportItems.MeltCurveResults);
            AddIf(result.SnpResult.WdResults.Count > 0, ExperExportItems.SnpResults);
            AddIf(result.HRMResults.Count > 0, ExperExportItems.HrmResults);
            return items;
        }

        /// <summary>The table of one item, header row first; cells are text or numbers.</summary>
        internal static List<object[]> BuildTable(Experiment experiment, ExperExportItems item, ExperExportWellArrangeMethod arrange, bool skipEmptyWells)
        {
            var plate = experiment.Plate;
            // With skipEmptyWells, a well stays only if it has a sample ID or any task. Vertical
            // sorts by the X of the well's location, then by well index; Horizontal sorts by index
            // alone, because its first key is constant.
            var wells = plate.Wells.Where(w => !skipEmptyWells || !string.IsNullOrEmpty(w.SampleId) || w.Tasks.Count > 0)
                .OrderBy(w => arrange == ExperExportWellArrangeMethod.Vertical ? plate.PlateType.GetWellLocation(w.WellIndex).X : 0)
                .ThenBy(w => w.WellIndex).ToList();
            var result = experiment.Analysis.Result;
            var rows = new List<object[]>();
            string Name(int well) => plate.GetWellName(well);
            string SampleName(Well w) => experiment.Sample_Collection.FirstOrDefault(s => s.SampleId == w.SampleId)?.SampleName;
            IEnumerable<AssayTask> Tasks(Well w) => w.Tasks.SelectMany(t => t.AssayTasks).Where(t => t.Assay != null);
            // Boxes a double for a cell; the Excel writer turns boxed numbers into numeric cells.
            object Num(double value) => value;
            switch (item)
            {
                case ExperExportItems.SampleSetup:
                    rows.Add(new object[] { "Well", "Sample ID", "Sample Name", "Target", "Assay", "Dye", "Task", "Quantity" });
                    foreach (var w in wells)
                    {
                        var tasks = Tasks(w).ToList();
                        // A well without assay tasks still gets a row with its name, sample ID and
                        // sample name, shorter than the header.
                        if (tasks.Count == 0)
                        {
                            rows.Add(new object[] { Name(w.WellIndex), w.SampleId, SampleName(w) });
                        }
                        // One row per assay task; Quantity is filled only for standards.
                        rows.AddRange(tasks.Select(t => new object[] { Name(w.WellIndex), w.SampleId, SampleName(w), t.Assay.Detector?.Name, t.Assay.Name, t.Assay.DyeName,
                            I18nHelper.GetEnumText(t.TaskType), t.TaskType == AssayTaskType.Standard ? Num(t.KnownConcentration) : null }));
                    }
                    break;
                case ExperExportItems.RunMethod:
                    rows.Add(new object[] { "Stage", "Type", "Cycles", "Step", "Temperature", "Hold time (s)", "Collect" });
                    var stages = experiment.Run_Program.Stages;
                    for (int s = 0; s < stages.Count; s++)
                    {
                        for (int i = 0; i < stages[s].Steps.Count; i++)
                        {
                            var step = stages[s].Steps[i];
                            // Stage and step numbers are 1-based; Collect shows Yes or stays
                            // empty.
                            rows.Add(new object[] { s + 1, I18nHelper.GetEnumText(stages[s].StageType), stages[s].CycleCount, i + 1, Num(step.Temperature), step.HoldTime, step.IsCollect ? "Yes" : "" });
                        }
                    }
                    break;
                case ExperExportItems.RawData:
                    // Reads are grouped per stage, with stages in ascending index.
                    var byStage = experiment.RawData.GroupBy(r => r.StageIndex).OrderBy(g => g.Key).ToList();
                    // One header column per cycle, as many as the stage with the most reads has:
                    // stages of 5 and 40 reads give cycle columns 1 to 40. With no raw data,
                    // DefaultIfEmpty makes Max 0, and only the four fixed headers remain.
                    rows.Add(new object[] { "Well", "Sample ID", "Channel", "Stage" }.Concat(Enumerable.Range(1, byStage.Select(g => g.Count()).DefaultIfEmpty().Max()).Cast<object>()).ToArray());
                    foreach (var w in wells)
                    {
                        foreach (var stage in byStage)
                        {
                            var reads = stage.OrderBy(r => r.CycleIndex).ToList();
                            // Channels are chosen from each stage's first read: a channel is
                            // listed when its intensity array exists and holds a nonzero value.
                            for (int ch = 0; ch < reads[0].Intensities.Length; ch++)
                            {
                                if (reads[0].Intensities[ch] != null && reads[0].Intensities[ch].Any(v => v != 0))
                                {
                                    // One value per read in cycle order, each taken at the well's
                                    // index in that channel's array.
                                    rows.Add(new object[] { Name(w.WellIndex), w.SampleId, ch + 1, stage.Key + 1 }.Concat(reads.Select(r => Num(r.Intensities[ch][w.WellIndex]))).ToArray());
                                }
                            }
                        }
                    }
                    break;
                case ExperExportItems.AmplificationData:
                    // Cycle columns come from the analysed curve data, not from the raw reads.
                    rows.Add(new object[] { "Well", "Sample ID", "Target", "Channel" }.Concat(Enumerable.Range(1, experiment.Analysis.CtData.GetCycleCount()).Cast<object>()).ToArray());
                    foreach (var w in wells)
                    {
                        foreach (var t in Tasks(w))
                        {
                            var curve = experiment.Analysis.CtData.GetIntensities(t.Assay.ChannelIndex, w.WellIndex);
                            // A well whose channel has no analysed curve gets no row.
                            if (curve != null)
                            {
                                rows.Add(new object[] { Name(w.WellIndex), w.SampleId, t.Assay.GetDisplayString(), t.Assay.ChannelIndex + 1 }.Concat(curve.Select(Num)).ToArray());
                            }
                        }
                    }
                    break;
                case ExperExportItems.Results:
                    rows.Add(new object[] { "Well", "Sample ID", "Sample Name", "Target", "Task", "Ct", "Concentration" });
                    foreach (var w in wells)
                    {
                        foreach (var t in Tasks(w))
                        {
                            var r = result.GetWcResult(w.WellIndex, (byte)t.Assay.ChannelIndex);
                            // Ct and concentration are written only when above 0, so zero, NaN and
                            // missing results leave the cells empty.
                            rows.Add(new object[] { Name(w.WellIndex), w.SampleId, SampleName(w), t.Assay.GetDisplayString(), I18nHelper.GetEnumText(t.TaskType),
                                r != null && r.Ct > 0 ? Num(r.Ct) : null, r != null && r.Concentration > 0 ? Num(r.Concentration) : null });
                        }
                    }
                    break;
                case ExperExportItems.StandardCurveResults:
                    rows.Add(new object[] { "Target", "Assay", "Slope", "Intercept", "Efficiency (%)", "Standards" });
                    // Efficiency is computed by StandardCurveResultModel instead of being read
                    // from the stored result.
                    rows.AddRange(result.StandardResults.Select(s => new object[] { s.DetectorName, s.AssayName, Num(s.Slop), Num(s.Intercept),
                        Num(new StandardCurveResultModel(s, null).Efficiency), s.NumberOfValidStandard }));
                    break;
                case ExperExportItems.RqResults:
                    rows.Add(new object[] { "Sample ID", "Target", "RQ", "RQ Min", "RQ Max", "Delta Ct", "Delta Delta Ct" });
                    // RQ, RQ Min and RQ Max stay empty when the result has no RQ; the two delta Ct
                    // values are written as given.
                    rows.AddRange(result.RqResult.SdResults.Select(r => new object[] { r.SampleId, r.DetectorName,
                        r.HasRqResult() ? Num(r.Avg) : null, r.HasRqResult() ? Num(r.Min) : null, r.HasRqResult() ? Num(r.Max) : null, r.DeltaCtMean, r.DeltaDeltaCt }));
                    break;
                case ExperExportItems.MeltCurveRawData:
                case ExperExportItems.MeltCurveResults:
                    // Every well curve of every melt assay, paired with its assay's target, is
                    // flattened once and shared by both melt items.
                    var melts = result.MeltResult.AssayResults.SelectMany(a => a.WcResults.Select(r => (Target: a.DetectorName, Curve: r))).ToList();
                    bool raw = item == ExperExportItems.MeltCurveRawData;
                    // The raw header is labelled with temperatures taken from the first curve with
                    // more than one point, spread linearly from start to end and rounded to 2
                    // decimals. From 60 to 95 with 351 points, point 1 is 60 + 35 × 1 / 350 =
                    // 60.1. With no such curve, only the four fixed headers remain.
                    var first = melts.Select(m => m.Curve).FirstOrDefault(c => c.Intensities?.Length > 1);
                    rows.Add(raw
                        ? new object[] { "Well", "Sample ID", "Target", "Channel" }.Concat(first == null ? new object[0]
                            : Enumerable.Range(0, first.Intensities.Length).Select(i => Num(Math.Round(first.StartTemp + (first.EndTemp - first.StartTemp) * i / (first.Intensities.Length - 1), 2)))).ToArray()
                        : new object[] { "Well", "Sample ID", "Target", "Channel", "Tm", "Peak height" });
                    foreach (var w in wells)
                    {
                        foreach (var m in melts.Where(m => m.Curve.WellIndex == w.WellIndex))
                        {
                            var head = new object[] { Name(w.WellIndex), w.SampleId, m.Target, m.Curve.ChannelIndex + 1 };
                            // Raw rows list the curve's intensities, or none when the array is
                            // null. Result rows join all peak temperatures (2 decimals) and all
                            // peak heights (up to 4 decimals) with ", ", so a curve with two peaks
                            // puts two values in each cell.
                            rows.Add(raw ? head.Concat((m.Curve.Intensities ?? new double[0]).Select(Num)).ToArray()
                                : head.Concat(new object[] { string.Join(", ", m.Curve.Peaks.Select(p => p.Temp.ToString("0.00", CultureInfo.InvariantCulture))),
                                    string.Join(", ", m.Curve.Peaks.Select(p => p.Derivative.ToString("0.####", CultureInfo.InvariantCulture))) }).ToArray());
                        }
                    }
                    break;
                case ExperExportItems.SnpResults:
                    rows.Add(new object[] { "Well", "Sample ID", "Target", "Genotype", "X", "Y", "Manual" });
                    foreach (var w in wells)
                    {
                        // X and Y come from the first two data values and stay empty when the data
                        // is shorter; Manual shows Yes for manual calls.
                        rows.AddRange(result.SnpResult.WdResults.Where(r => r.WellIndex == w.WellIndex).Select(r => new object[] { Name(w.WellIndex), w.SampleId, r.DetectorName,
                            I18nHelper.GetEnumText(r.Genotype), r.Data?.Length > 0 ? Num(r.Data[0]) : null, r.Data?.Length > 1 ? Num(r.Data[1]) : null, r.IsManual ? "Yes" : "" }));
                    }
                    break;
                case ExperExportItems.HrmResults:
                    rows.Add(new object[] { "Well", "Sample ID", "Channel", "Group" });
                    foreach (var w in wells)
                    {
                        // Channel and group are written 1-based.
                        rows.AddRange(result.HRMResults.Where(r => r.WellIndex == w.WellIndex).Select(r => new object[] { Name(w.WellIndex), w.SampleId, r.ChannelIndex + 1, r.GroupIndex + 1 }));
                    }
                    break;
            }
            return rows;
        }
    }

    /// <summary>Export of an experiment's items as tab-separated text: one file per item, or all items in one file.</summary>
    public static class ExperExportToTextService
    {
        /// <summary>The item's name, as put into file names and section titles.</summary>
        public static string SR(ExperExportItems item) => I18nHelper.GetMessage("ExperExportItems." + item);

        /// <summary>A folder path writes each item to its FileName (.txt) in it; any other path is the one file for all items.</summary>
        public static void Export(Experiment experiment, IEnumerable<ExperExportSelectItem> items, string path)
        {
            // An existing folder selects one file per item; any other path, existing file or not,
            // is written as one combined file.
            bool perItem = Directory.Exists(path);
            var all = new StringBuilder();
            foreach (var item in items)
            {
                // Text export always uses plate-index order and keeps empty wells.
                var text = ToText(ExperExportHelper.BuildTable(experiment, item.Item, ExperExportWellArrangeMethod.Horizontal, false));
                if (perItem)
                {
                    // The item's FileName is trimmed and gets .txt appended unless it already ends
                    // with it in any letter case; an existing file is overwritten.
                    var name = item.FileName.Trim();
                    File.WriteAllText(Path.Combine(path, name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ? name : name + ".txt"), text, Encoding.UTF8);
                }
                else
                {
                    // Each item becomes a section: its name in square brackets, then its table,
                    // then a blank line.
                    all.Append('[').Append(SR(item.Item)).AppendLine("]").Append(text).AppendLine();
                }
            }
            if (!perItem)
            {
                File.WriteAllText(path, all.ToString(), Encoding.UTF8);
            }
        }

        private static string ToText(IEnumerable<object[]> rows)
        {
            var text = new StringBuilder();
            foreach (var row in rows)
            {
                // Cells are tab-separated and formatted with the invariant culture, so decimals
                // use a point; null cells become empty strings.
                text.AppendLine(string.Join("\t", row.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
            return text.ToString();
        }
    }

    /// <summary>Export of an experiment's items to an Excel workbook (.xlsx, NPOI), one sheet per item.</summary>
    public static class ExperExportToExcelService
    {
        public static void Export(Experiment experiment, ExperExportItems items, ExperExportWellArrangeMethod arrange, bool skipEmptyWells, string path)
        {
            var workbook = new XSSFWorkbook();
            // Items follow ascending flag value, not the order in which they were selected.
            foreach (var item in ExperExportHelper.GetAllExportItems().Where(i => items.HasFlag(i)))
            {
                // Removes the characters Excel forbids in sheet names and cuts the name to Excel's
                // 31-character limit.
                var name = new string(ExperExportToTextService.SR(item).Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray());
                var sheet = workbook.CreateSheet(name.Length > 31 ? name.Substring(0, 31) : name);
                var rows = ExperExportHelper.BuildTable(experiment, item, arrange, skipEmptyWells);
                for (int r = 0; r < rows.Count; r++)
                {
                    var row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        switch (rows[r][c])
                        {
                            // Null cells and non-finite doubles leave the cell uncreated, so it
                            // stays blank.
                            case null:
                                break;
                            case string s:
                                row.CreateCell(c).SetCellValue(s);
                                break;
                            case double d when double.IsNaN(d) || double.IsInfinity(d):
                                break;
                            default:
                                // Any other value, such as an int channel or stage number, becomes
                                // a numeric cell.
                                row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c], CultureInfo.InvariantCulture));
                                break;
                        }
                    }
                }
            }
            // Creates the target folder when needed; File.Create then overwrites any existing
            // workbook.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
            {
                workbook.Write(stream);
            }
        }
    }
}
