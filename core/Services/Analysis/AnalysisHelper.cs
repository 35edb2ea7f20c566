/*
 * Brings an experiment's analysis setting into line with its plate and run program, picks the
 * cycling stages that can be analysed, and builds imported standard curves from another
 * experiment. The three preparation entry points all call Prepare. They differ only in which
 * setting object is filled and whether stages are judged from acquired raw data or from the run
 * program alone. Prepare fills missing defaults, drops per-assay entries whose detector and
 * channel no longer appear on the plate, and adds entries for new ones, leaving existing choices
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Analysis settings kept in step with the plate and run program, the analysable stages and standard-curve import.</summary>
    public static class AnalysisHelper
    {
        /// <summary>Lowest drag limit of the threshold; also the threshold of an assay none of whose wells amplifies.</summary>
        public const double MaxThresholdWhenNoIntensity = 1000;

        public static AnalysisSetting CreateDefaultAnalysisSetting(Experiment experiment)
        {
            // The new setting is filled from the experiment but not attached to it, so the
            // experiment's own setting is untouched.
            var setting = new AnalysisSetting();
            Prepare(experiment, setting, experiment.HasResult());
            return setting;
        }

        public static void PrepareAnalysisSetting(Experiment experiment)
        {
            // Creates and attaches a setting when none exists, then updates that setting in place.
            Prepare(experiment, experiment.Analysis.Setting ?? (experiment.Analysis.Setting = new AnalysisSetting()), experiment.HasResult());
        }

        /// <summary>As PrepareAnalysisSetting, choosing stages from the run program only.</summary>
        public static void PrepareAnalysisSettingForNoResult(Experiment experiment)
        {
            Prepare(experiment, experiment.Analysis.Setting ?? (experiment.Analysis.Setting = new AnalysisSetting()), false);
        }

        /// <summary>
        /// Cycling stages that can be analysed: each one with data (with no data yet, each one that reads fluorescence)
        /// and, when there are several, all of them together. maxStage is the one with the most cycles (-1 when none).
        /// </summary>
        public static IList<int[]> GetCtAnalyzableStages(Experiment experiment, out int maxStage)
        {
            return GetCtAnalyzableStages(experiment, experiment.HasResult(), out maxStage);
        }

        private static IList<int[]> GetCtAnalyzableStages(Experiment experiment, bool withData, out int maxStage)
        {
            var stages = experiment.Run_Program.Stages;
            // A cycling stage qualifies if it has at least one raw read, when data exist. Without
            // data, it qualifies if any of its steps collects fluorescence.
            var found = Enumerable.Range(0, stages.Count).Where(i => stages[i].StageType == RunStageType.Cycling
                && (withData ? experiment.RawData.Any(r => r.StageIndex == i) : stages[i].Steps.Any(s => s.IsCollect))).ToList();
            // With data, a stage's cycle count is the number of distinct cycle indexes read.
            // Without data, it is the programmed CycleCount. So a run that stopped early ranks
            // stages by what was acquired.
            Func<int, int> cycles = i => withData ? experiment.RawData.Where(r => r.StageIndex == i).Select(r => r.CycleIndex).Distinct().Count() : stages[i].CycleCount;
            // Ties go to the lower stage index: stages 1 and 3 with 40 cycles each give maxStage
            // 1.
            maxStage = found.Count == 0 ? -1 : found.OrderByDescending(cycles).ThenBy(i => i).First();
            var result = found.Select(i => new[] { i }).ToList();
            // With stages 1 and 3 found, the result is [1], [3] and [1,3]. A single stage gets no
            // combined entry.
            if (found.Count > 1)
                result.Add(found.ToArray());
            return result;
        }

        /// <summary>
        /// Takes the standards of another experiment file (wells with task Standard and a known concentration) as the
        /// imported standard curves of the target's setting; each target assay uses the imported assay of the same
        /// target and channel. Throws ApplicationException when the file holds no such standard.
        /// </summary>
        public static void ImportStdCurve(Experiment target, Experiment source, string filePath)
        {
            // Only the file name is kept, not the directory.
            var imported = new ImportedStdCurveSetting { FileName = Path.GetFileName(filePath) };
            // The source's reads follow its own chosen Ct stages, or its default stage when it has
            // none.
            var reads = AnalysisService.AmplificationReads(source, source.Analysis.Setting?.CtSetting?.UsedStages);
            foreach (var assay in source.Plate.GetUsedAssays())
            {
                // For each used source assay, takes the non-omitted wells whose task is Standard
                // with a positive known concentration and reads each one's raw curve on the
                // assay's channel. A curve with no positive value is dropped, for example when the
                // channel is missing from the reads.
                var curves = source.Plate.Wells.Where(w => !w.Omit)
                    .Select(w => new { Well = w, Task = w.FindAssayTask(assay) })
                    .Where(x => x.Task != null && x.Task.TaskType == AssayTaskType.Standard && x.Task.KnownConcentration > 0)
                    .Select(x => new ImportedStdCurveItem { Concentration = x.Task.KnownConcentration, Intensities = AnalysisService.RawCurve(reads, assay.ChannelIndex, x.Well.WellIndex) })
                    .Where(c => c.Intensities.Any(v => v > 0)).ToList();
                if (curves.Count > 0)
                {
                    // AssayId is the position in imported.Assays, so ids run 0, 1, 2 without gaps
                    // even when some source assays contribute nothing.
                    imported.Assays.Add(new ImportedStdCurveAssay
                    {
                        AssayId = imported.Assays.Count, DetectorName = assay.Detector?.Name, AssayName = assay.Name, ChannelIndex = assay.ChannelIndex, Curves = curves,
                    });
                }
            }
            // Thrown before the target is touched, so a failed import leaves the target's
            // standard-curve setting as it was.
            if (imported.Assays.Count == 0)
                throw new ApplicationException(I18nHelper.GetMessage("AnalysisSettingWindow.Std.NoStandardInFile"));
            foreach (var assay in target.Plate.GetUsedAssays())
            {
                // Matches by detector name and channel, not by assay name. A target assay with no
                // match gets ImportedAssayId -1.
                var match = imported.Assays.FirstOrDefault(a => a.DetectorName == assay.Detector?.Name && a.ChannelIndex == assay.ChannelIndex);
                imported.UsedAssays.Add(new ImportedStdCurveUsedAssay { DetectorName = assay.Detector?.Name, ChannelIndex = assay.ChannelIndex, ImportedAssayId = match?.AssayId ?? -1 });
            }
            // Replaces the target's whole standard-curve setting. target.Analysis.Setting must
            // already exist here.
            target.Analysis.Setting.StdCurveSetting = new StandardCurveSetting { IsUsedImportedSetting = true, ImportedSetting = imported };
        }

        private static void Prepare(Experiment experiment, AnalysisSetting setting, bool withData)
        {
            var type = experiment.Experiment_Property.ExperimentType;
            var assays = experiment.Plate.GetUsedAssays().ToList();
            // A per-assay entry survives only if a used assay has the same detector name and
            // channel.
            Func<string, int, bool> used = (name, channel) => assays.Any(a => a.Detector?.Name == name && a.ChannelIndex == channel);

            var ct = setting.CtSetting;
            if (string.IsNullOrEmpty(ct.AlgorithmName))
                ct.AlgorithmName = AnalysisService.DefaultAlgorithm;
            var stages = GetCtAnalyzableStages(experiment, withData, out int maxStage);
            // The current stage choice is kept only if it equals, element by element and in order,
            // one of the offered sets. Otherwise it falls back to the stage with most cycles. With
            // no analysable stage, the old choice stays.
            if (stages.Count > 0 && (ct.UsedStages == null || !stages.Any(s => s.SequenceEqual(ct.UsedStages))))
                ct.UsedStages = new[] { maxStage };
            ct.AssaySettings.RemoveAll(s => !used(s.DetectorName, s.ChannelIndex));
            foreach (var assay in assays)
            {
                var s = ct.AssaySettings.FirstOrDefault(x => x.DetectorName == assay.Detector?.Name && x.ChannelIndex == assay.ChannelIndex);
                if (s == null)
                    ct.AssaySettings.Add(s = new CtAssayAnalysisSetting { DetectorName = assay.Detector?.Name, ChannelIndex = assay.ChannelIndex });
                // Every well with a task for the assay counts here, Skip and omitted wells
                // included.
                var wells = experiment.Plate.Wells.Where(w => w.FindAssayTask(assay) != null).Select(w => (int)w.WellIndex).ToList();
                s.WellSettings.RemoveAll(w => !wells.Contains(w.WellIndex));
                foreach (var w in wells.Where(w => !s.WellSettings.Any(x => x.WellIndex == w)))
                    s.WellSettings.Add(new WellBaselineSetting { WellIndex = w, AutoBaseline = s.AutomaticBaseline, BaselineStart = s.BaselineStart, BaselineEnd = s.BaselineEnd });
                // Keeps the well entries in well-index order whatever order they were added in.
                s.WellSettings.Sort((a, b) => a.WellIndex.CompareTo(b.WellIndex));
            }

            // withData chooses between the data-based and the program-based melt stage lookups.
            var meltStages = withData ? experiment.GetCanAnalyzedMeltStageIndexes() : experiment.GetCanAnalyzedMeltStageIndexesBefore();
            var melt = setting.MeltSetting;
            if (meltStages.Length > 0 && !meltStages.Contains(melt.UsedStageIndex))
                melt.UsedStageIndex = meltStages[0];
            // AnalyzeMelt negates the derivative for -1 and treats any other key as 1. A key other
            // than 1 or -1, 0 included, is reset to 1.
            if (melt.DerivativeMethodKey != 1 && melt.DerivativeMethodKey != -1)
                melt.DerivativeMethodKey = 1;
            melt.AssaySettings.RemoveAll(s => !used(s.DetectorName, s.ChannelIndex));
            var hrm = setting.HRMSetting;
            if (meltStages.Length > 0 && !meltStages.Contains(hrm.UsedStageIndex))
                hrm.UsedStageIndex = meltStages[0];
            hrm.HRMAssaySettings.RemoveAll(s => !used(s.DetectorName, s.ChannelIndex));
            foreach (var assay in assays)
            {
                string name = assay.Detector?.Name;
                int channel = assay.ChannelIndex;
                if (!melt.AssaySettings.Any(s => s.DetectorName == name && s.ChannelIndex == channel))
                    melt.AssaySettings.Add(new MeltAssayAnalysisSetting { DetectorName = name, ChannelIndex = channel, Used = melt.AssaySettings.FirstOrDefault()?.Used ?? false });
                if (!hrm.HRMAssaySettings.Any(s => s.DetectorName == name && s.ChannelIndex == channel))
                    hrm.HRMAssaySettings.Add(new HRMAssayAnalysisSetting { DetectorName = name, ChannelIndex = channel, Used = true });
            }

            if (type == ExperimentType.SNP)
            {
                var snp = setting.SnpSetting.DetectorSettings;
                // SNP settings are kept per distinct detector name, not per channel.
                var names = assays.Select(a => a.Detector?.Name).Distinct().ToList();
                snp.RemoveAll(s => !names.Contains(s.DetectorName));
                foreach (var name in names.Where(n => !snp.Any(s => s.DetectorName == n)))
                    snp.Add(new SnpDetectorAnalysisSetting { DetectorName = name, DataKind = snp.FirstOrDefault()?.DataKind ?? SnpAnalysisDataKind.Relative });
                // Ensures the SNP detector settings list ends with at least one entry even when no
                // assay is used.
                if (snp.Count == 0)
                    snp.Add(new SnpDetectorAnalysisSetting());
            }

            var rq = setting.RqSetting;
            // Endogenous controls are filled from the detectors flagged as such only when none are
            // chosen. A non-empty choice is kept.
            if (rq.EndogenousControlDetectors == null || rq.EndogenousControlDetectors.Length == 0)
                rq.EndogenousControlDetectors = experiment.Detector_Collection.Where(d => d.IsEndogenousControl).Select(d => d.Name).ToArray();
        }
    }

    public static class ExperimentHelper
    {
        /// <summary>The Ct algorithm of the setting lets the threshold be set (an unnamed algorithm is the default one).</summary>
        public static bool CanEditThreshold(CtAnalysisSetting setting)
        {
            // A null setting or empty name means the default algorithm. An unknown name gives
            // false.
            var name = string.IsNullOrEmpty(setting?.AlgorithmName) ? AnalysisService.DefaultAlgorithm : setting.AlgorithmName;
            return AnalysisService.Algorithms.FirstOrDefault(a => a.Name == name)?.CanEditThreshold ?? false;
        }
    }

    public static class CalculateConfig
    {
        /// <summary>S-curve fitting is offered (program setting "IsUseSfittingCurve" = true).</summary>
        public static bool IsUseSfittingCurve => AppHelper.Config.Setting.Properties.Get("IsUseSfittingCurve") == "true";
    }
}
