using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.ExperimentEditHelpers
{
    public class RunPrepareResult
    {
        public bool CanRun { get; set; }
        /// <summary>On failure the first message says why; otherwise warnings to show before the run.</summary>
        public string[] Messages { get; set; }
    }

    /// <summary>Edits of an experiment that keep its parts consistent: new assays and samples, run checks, report rows.</summary>
    public static class ExperimentEditor
    {
        /// <summary>
        /// Checks the experiment can be run (no data yet, a program whose stages have valid steps) and resets the live run
        /// state. The instrument is the run context's instrument object; it is not needed by the checks.
        /// </summary>
        public static RunPrepareResult PrepareRunAndValidate(Experiment experiment, object instrument)
        {
            var errors = new List<string>();
            var warnings = new List<string>();
            var stages = experiment.Run_Program?.Stages ?? new List<RunStage>();
            if (experiment.HasResult())
            {
                errors.Add("The experiment already holds run data.");
            }
            if (stages.Count == 0)
            {
                errors.Add("The run program has no stage.");
            }
            for (int i = 0; i < stages.Count; i++)
            {
                var stage = stages[i];
                if (stage.Steps.Count == 0)
                {
                    errors.Add($"Stage {i + 1} has no step.");
                }
                if (stage.CycleCount < 1)
                {
                    errors.Add($"Stage {i + 1}: the cycle count must be at least 1.");
                }
                if (stage.StageType == RunStageType.Melting && stage.Steps.Count < 2)
                {
                    errors.Add($"Stage {i + 1}: a melting stage needs a start and an end step.");
                }
                for (int j = 0; j < stage.Steps.Count; j++)
                {
                    var step = stage.Steps[j];
                    if (step.Temperature < 0 || step.Temperature > 105 || step.HoldTime < 0)
                    {
                        errors.Add($"Stage {i + 1}, step {j + 1}: temperature must be 0-105 °C and the time not negative.");
                    }
                }
            }
            if (!stages.SelectMany(s => s.Steps).Any(s => s.IsCollect))
            {
                warnings.Add("No step reads fluorescence.");
            }
            if (!experiment.Plate.GetUsedAssays().Any())
            {
                warnings.Add("No well has a target.");
            }
            if (errors.Count == 0)
            {
                experiment.RuntimeInfo = new RuntimeInfo();
                experiment.RunInfo.StartTime = DateTime.MinValue;
                experiment.RunInfo.EndTime = DateTime.MinValue;
            }
            var messages = errors.Concat(warnings).ToArray();
            return new RunPrepareResult { CanRun = errors.Count == 0, Messages = messages.Length == 0 ? null : messages };
        }

        public static AssayTaskType[] GetAvailableTaskTypes(Experiment experiment)
        {
            switch (experiment.Experiment_Property.ExperimentType)
            {
                case ExperimentType.Absolute:
                case ExperimentType.Relative:
                case ExperimentType.QuanOnly:
                case ExperimentType.DNAQuantitation:
                case ExperimentType.OutTimesRun:
                case ExperimentType.MutationDect:
                    return new[] { AssayTaskType.Unknown, AssayTaskType.Standard, AssayTaskType.Skip };
                default:
                    return new[] { AssayTaskType.Unknown, AssayTaskType.Skip };
            }
        }

        /// <summary>A new assay of the target in the tube, on the lowest dye channel the target does not use in that tube (not yet added to the target).</summary>
        public static Assay CreateAssaybyTubeName(Experiment experiment, Detector detector, string tubeName, bool isSnp)
        {
            return CreateAssay(experiment, detector, tubeName, isSnp, -1);
        }

        /// <summary>As CreateAssaybyTubeName, preferring the 0-based channel index when it is free.</summary>
        public static Assay CreateAssayWithTube(Experiment experiment, Detector detector, string tubeName, bool isSnp, int i)
        {
            return CreateAssay(experiment, detector, tubeName, isSnp, i);
        }

        private static Assay CreateAssay(Experiment experiment, Detector detector, string tubeName, bool isSnp, int preferredChannelIndex)
        {
            var used = detector.Assays.Where(a => a.TubeName == tubeName).Select(a => a.ChannelIndex).ToList();
            var free = experiment.Dye_Collection.Where(d => d.Channel > 0 && !used.Contains(d.Channel - 1)).OrderBy(d => d.Channel).ToList();
            var dye = free.FirstOrDefault(d => d.Channel - 1 == preferredChannelIndex) ?? free.FirstOrDefault();
            if (dye == null)
            {
                throw new ApplicationException($"Every dye channel of {tubeName} is already used by {detector.Name}.");
            }
            int number = detector.Assays.Count + 1;
            string name = (isSnp ? "Allele" : "Target") + number;
            while (detector.Assays.Any(a => a.Name == name))
            {
                name = (isSnp ? "Allele" : "Target") + ++number;
            }
            return new Assay
            {
                Name = name,
                Detector = detector,
                TubeName = tubeName,
                Dye = new Dye { Name = dye.Name, Channel = dye.Channel },
                DyeName = dye.Name,
                ChannelIndex = dye.Channel - 1,
                RenderSetting = new RenderSetting { BackColor = ColorTables.DetectorColors[(dye.Channel - 1) % ColorTables.DetectorColors.Length] },
            };
        }

        /// <summary>Adds a sample with the name, a unique id (the name, numbered if taken) and the next sample colour.</summary>
        public static Sample CreateSample(Experiment experiment, string name)
        {
            var samples = experiment.Sample_Collection;
            string id = name;
            for (int n = 2; samples.Any(s => s.SampleId == id); n++)
            {
                id = name + "_" + n;
            }
            var sample = new Sample(id) { SampleName = name };
            sample.RenderSetting.BackColor = ColorTables.GetWellColor(samples.Count);
            samples.Add(sample);
            return sample;
        }

        public static void PrepareSampleReports(Experiment experiment)
        {
            SyncReportRows(experiment, experiment.Report.SampleReports);
        }

        public static void PrepareSampleMeltReports(Experiment experiment)
        {
            SyncReportRows(experiment, experiment.Report.MeltSampleReports);
        }

        public static void PrepareSampleCustom1Reports(Experiment experiment)
        {
            SyncReportRows(experiment, experiment.Report.Custom1SampleReports, true);
        }

        /// <summary>
        /// One row per sample and target set on the plate (skipped tasks and omitted wells aside), in plate order; rows
        /// already there keep what was typed and the print flag, rows of pairs no longer on the plate go. The custom report has one
        /// row per sample (its first target).
        /// </summary>
        private static void SyncReportRows(Experiment experiment, List<ExperReportItem> rows, bool perSample = false)
        {
            var wanted = new List<ExperReportItem>();
            foreach (var well in experiment.Plate.Wells.Where(w => !w.Omit && !string.IsNullOrEmpty(w.SampleId)))
            {
                foreach (var group in well.Tasks.Where(g => g.AssayTasks.Any(t => t.TaskType != AssayTaskType.Skip)))
                {
                    if (wanted.Any(r => r.SampleId == well.SampleId && (perSample || r.DetectorName == group.DetectorName)))
                    {
                        continue;
                    }
                    var row = rows.FirstOrDefault(r => r.SampleId == well.SampleId && (perSample || r.DetectorName == group.DetectorName))
                        ?? new ExperReportItem { SampleId = well.SampleId, DetectorName = group.DetectorName };
                    row.WellIndex = well.WellIndex;
                    row.DetectorName = group.DetectorName;
                    wanted.Add(row);
                }
            }
            rows.Clear();
            rows.AddRange(wanted);
        }
    }
}
