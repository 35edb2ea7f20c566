/*
 * BatchExecute uses the program's column setting as the column list and maps each column's data
 * type to a stored kind. It hands DataAccessor.Write a lazy sequence of rows, so rows are built
 * while the write transaction is open. Each cell is looked up by column name: result columns come
 * from the experiment's run info and analysis, and everything else comes from the well's sample.
 * Stored then converts each cell to match its column's kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.DataQuery
{
    // Writes the results of experiments with quantification results into a result data file: one row per well
    // and assay, with every column of the program's column setting (result columns and the well's sample columns).
    public class ExperToDbExporter
    {
        private readonly List<Experiment> _experiments;
        private readonly DataAccessor _accessor;

        public ExperToDbExporter(List<Experiment> experiments, DataAccessor accessor)
        {
            _experiments = experiments;
            _accessor = accessor;
        }

        public void BatchExecute()
        {
            var columns = ColumnHelper.AllColumns.ToList();
            // Only experiments with quantification results contribute rows, and nothing is built
            // until Write enumerates the sequence.
            var rows = _experiments.Where(e => e.HasQuanResult()).SelectMany(e => Rows(e, columns));
            _accessor.Write(columns.Select(c => (c.Name, Kind(c.DataType))).ToList(), rows);
        }

        private static IEnumerable<object[]> Rows(Experiment exper, List<ColumnDef> columns)
        {
            foreach (var well in exper.Plate.Wells)
            {
                // The first sample whose ID matches the well, or null for a well without one,
                // which leaves every sample column empty.
                var sample = exper.Sample_Collection.FirstOrDefault(s => s.SampleId == well.SampleId);
                foreach (var group in well.Tasks)
                {
                    foreach (var task in group.AssayTasks.Where(t => t.Assay != null))
                    {
                        // Results are looked up by well index and the assay's channel index, cast
                        // to byte.
                        var result = exper.Analysis.Result.GetWcResult(well.WellIndex, (byte)task.Assay.ChannelIndex);
                        // An assay without a detector takes its task group's detector name as the
                        // target, which also keys the genotype lookup.
                        var target = task.Assay.Detector?.Name ?? group.DetectorName;
                        var genotype = exper.Analysis.Result.SnpResult.WdResults.FirstOrDefault(r => r.WellIndex == well.WellIndex && r.DetectorName == target);
                        object Value(ColumnDef col)
                        {
                            switch (col.Name)
                            {
                                case ColumnHelper.ExperName: return exper.Experiment_Property.Name;
                                // An unset start time (DateTime.MinValue) is stored empty.
                                case ColumnHelper.RunTime: return exper.RunInfo.StartTime == DateTime.MinValue ? null : (object)exper.RunInfo.StartTime;
                                case ColumnHelper.SerialNo: return exper.RunInfo.SerialNo;
                                case ColumnHelper.Well: return exper.Plate.GetWellName(well.WellIndex);
                                case KnownColumns.TestItem: return target;
                                // TaskTypeName folds every task type except Standard and Skip into
                                // "Unknown".
                                case ColumnHelper.TaskType: return TaskTypeName(task.TaskType);
                                // Measured leaves a missing result, 0, NaN or infinity empty: a Ct
                                // of 0 is stored as NULL, and 23.4 as 23.4.
                                case ColumnHelper.Ct: return Measured(result?.Ct);
                                case ColumnHelper.Concentration: return Measured(result?.Concentration);
                                case KnownColumns.Genotype: return genotype == null ? null : GenotypeName(genotype.Genotype);
                                case KnownColumns.ReferenceConcentration: return task.Assay.ReferenceConcentration;
                                case KnownColumns.SampleId: return well.SampleId;
                                // Any other column, sample and custom columns included, is read
                                // from the sample by its name.
                                default: return sample?.Get(col.Name);
                            }
                        }
                        yield return columns.Select(c => Stored(c, Value(c))).ToArray();
                    }
                }
            }
        }

        // Numbers as double, dates as DateTime, anything else as text.
        private static object Stored(ColumnDef col, object value)
        {
            // Text from a sample for a number or date column is first passed through the column's
            // own Parse.
            if (value is string text && Kind(col.DataType) != DataAccessor.Text)
            {
                value = col.Parse(text);
            }
            switch (Kind(col.DataType))
            {
                // Ints, longs and parsed values all become double, matching the REAL table column.
                case DataAccessor.Number: return value == null ? null : (object)Convert.ToDouble(value);
                // Anything that is not a DateTime becomes null.
                case DataAccessor.Date: return value as DateTime?;
                // Non-string values such as enum members or colours are turned into text by the
                // column's AsString.
                default: return value is string || value == null ? value : col.AsString(value);
            }
        }

        /// <summary>
        /// Enum, Color and every other data type not listed is stored as text.
        /// </summary>
        private static string Kind(ColumnDataType type)
        {
            switch (type)
            {
                case ColumnDataType.Int:
                case ColumnDataType.Long:
                case ColumnDataType.Double: return DataAccessor.Number;
                case ColumnDataType.Date:
                case ColumnDataType.DateTime: return DataAccessor.Date;
                default: return DataAccessor.Text;
            }
        }

        // A missing Ct or concentration (0 or NaN) is left empty, as the Excel export does.
        private static double? Measured(double? v) => v > 0 && !double.IsInfinity(v.Value) ? v : null;

        // Enum members spelled several ways share a value: these are the names the data query shows.
        private static string TaskTypeName(AssayTaskType t) => t == AssayTaskType.Standard ? "Standard" : t == AssayTaskType.Skip ? "Skip" : "Unknown";

        /// <summary>
        /// Fixed English names, independent of the UI text; any value not listed, undetermined
        /// included, becomes "Undetermined".
        /// </summary>
        private static string GenotypeName(SnpGenotype g)
        {
            switch (g)
            {
                case SnpGenotype.Homozygote1: return "Homozygote1";
                case SnpGenotype.Homozygote2: return "Homozygote2";
                case SnpGenotype.Heterozygote: return "Heterozygote";
                case SnpGenotype.NTC: return "NTC";
                default: return "Undetermined";
            }
        }
    }
}
