/*
 * Turns an experiment's raw fluorescence into analysis results. Run builds a new AnalysisResult
 * and CtData and assigns them only at the end, so an exception partway through leaves the previous
 * results in place. For quantification data the order matters. AnalyzeCt fills each well's Ct and
 * the baselined curves. AnalyzeStandardCurves fits lines to those Cts and sets concentrations.
 * Replicate statistics, genotype calls and relative quantification then read these results. Melt
 * analysis runs on its own stage, and HRM grouping is built on the melt curves. Imported standards
 * take well slots numbered from the plate's well count upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    public static partial class ServiceHelper
    {
        /// <summary>
        /// The service keeps no instance state, so one shared instance serves every caller.
        /// </summary>
        private static readonly AnalysisService analysisService = new AnalysisService();

        public static AnalysisService GetAnalysisService() => analysisService;
    }

    /// <summary>
    /// Analyses an experiment's raw data with its analysis settings and writes Experiment.Analysis.CtData and .Result:
    /// Ct per well and channel, standard curves and quantities, replicate statistics, relative quantities, melt curves,
    /// high-resolution melt and SNP calls. The view's UIServiceDataProvider forwards Analyze and GetAlgorithmInfos here.
    /// </summary>
    public class AnalysisService
    {
        public const string DefaultAlgorithm = "Default";

        /// <summary>
        /// Only the default algorithm is offered, and it allows editing both threshold and
        /// baseline.
        /// </summary>
        internal static readonly CtAnalysisAlgInfo[] Algorithms =
        {
            new CtAnalysisAlgInfo { Name = DefaultAlgorithm, CanEditThreshold = true, CanEditBaseline = true },
        };

        public IEnumerable<CtAnalysisAlgInfo> GetAlgorithmInfos(Experiment experiment) => Algorithms;

        /// <summary>
        /// Full analysis with the current settings (prepared by the caller). A relative-quantification setting that
        /// cannot be used throws ApplicationException and leaves the previous results in place.
        /// </summary>
        public void Analyze(Experiment experiment)
        {
            Run(experiment, true);
        }

        /// <summary>Analysis after a run: settings are prepared first, and an unusable RQ setting only leaves the RQ result empty.</summary>
        public void AutoAnalyze(Experiment experiment)
        {
            // Settings are brought in line with the plate first, so stale assay or stage choices
            // do not reach the analysis.
            AnalysisHelper.PrepareAnalysisSetting(experiment);
            Run(experiment, false);
        }

        /// <summary>Calls the genotypes again from the stored results (thresholds or data kind changed).</summary>
        public void ExcuteForSnpSettingChanged(Experiment experiment)
        {
            // Rewrites only the SNP calls of the stored result, using the stored Cts or curves.
            // Manual calls are kept when the setting asks for it.
            CallGenotypes(experiment, experiment.Analysis.Result, experiment.Analysis.CtData);
        }

        /// <summary>Reads the fluorescence SNP data at another 0-based cycle and calls the genotypes again.</summary>
        public void ExcuteForSnpCycleChanged(Experiment experiment, int cycleIndex)
        {
            // Every detector setting gets the same cycle.
            foreach (var s in experiment.Analysis.Setting.SnpSetting.DetectorSettings)
                s.CycleIndex = cycleIndex;
            CallGenotypes(experiment, experiment.Analysis.Result, experiment.Analysis.CtData);
        }

        private void Run(Experiment experiment, bool strict)
        {
            var result = new AnalysisResult();
            var ctData = new CtData();
            var type = experiment.Experiment_Property.ExperimentType;
            // The quantification steps share one result object, and each one reads what the
            // earlier steps wrote.
            if (experiment.HasQuanResult())
            {
                AnalyzeCt(experiment, result, ctData);
                AnalyzeStandardCurves(experiment, result);
                AddReplicateStatistics(experiment, result);
                if (type == ExperimentType.SNP)
                    CallGenotypes(experiment, result, ctData);
                if (type == ExperimentType.Relative)
                {
                    // Every throw in AnalyzeRq comes before any RQ row is added. In strict mode
                    // the exception leaves Run before anything is assigned. Otherwise it is
                    // logged, and the RQ result stays empty.
                    try
                    {
                        AnalyzeRq(experiment, result);
                    }
                    catch (ApplicationException ex) when (!strict)
                    {
                        AppHelper.Logger.Error(ex);
                    }
                }
            }
            if (experiment.HasMeltResult())
                AnalyzeMelt(experiment, result);
            experiment.Analysis.CtData = ctData;
            experiment.Analysis.Result = result;
            // Set only after both results are in place.
            experiment.Analysis.IsNeedAnalyzeAgain = false;
        }

        #region Raw data

        /// <summary>One reading per cycle of the given cycling stages (the analysable default when none), in stage and cycle order.</summary>
        internal static List<RawFlrData> AmplificationReads(Experiment experiment, int[] stages)
        {
            // With no stages chosen, only the stage with most cycles is read. With no analysable
            // stage, no reads are returned.
            if (stages == null || stages.Length == 0)
            {
                AnalysisHelper.GetCtAnalyzableStages(experiment, out int max);
                stages = max < 0 ? new int[0] : new[] { max };
            }
            // Reads without intensities are skipped. When a stage and cycle were read more than
            // once, the last read in RawData order wins. Groups follow the order of the stages
            // array, then the cycle: with stages [3,1], stage 3's cycles come first.
            return experiment.RawData.Where(r => stages.Contains(r.StageIndex) && r.Intensities != null)
                .GroupBy(r => new { r.StageIndex, r.CycleIndex })
                .OrderBy(g => Array.IndexOf(stages, (int)g.Key.StageIndex)).ThenBy(g => g.Key.CycleIndex)
                .Select(g => g.Last()).ToList();
        }

        /// <summary>
        /// A missing channel, channel array or well gives 0 for that read, so the curve has one
        /// value per read.
        /// </summary>
        internal static double[] RawCurve(List<RawFlrData> reads, int channel, int well) =>
            reads.Select(r => channel < r.Intensities.Length && r.Intensities[channel] != null && well < r.Intensities[channel].Length ? r.Intensities[channel][well] : 0).ToArray();

        /// <summary>
        /// The largest channel count over all reads, so a read with fewer channels does not limit
        /// the others.
        /// </summary>
        private static int ChannelCount(List<RawFlrData> reads) => reads.Count == 0 ? 0 : reads.Max(r => r.Intensities.Length);

        /// <summary>Divides by the passive reference dye's signal of the same well and cycle when one is in use.</summary>
        private static double[] Normalize(Experiment experiment, List<RawFlrData> reads, double[] curve, int well)
        {
            var dye = experiment.Dye_Collection.FirstOrDefault(d => d.Name == experiment.Calibration.PassiveReferenceDyeName);
            // Dye channels are 1-based. With no matching dye, or a channel below 1, the curve is
            // returned unchanged.
            if (dye == null || dye.Channel < 1)
                return curve;
            var reference = RawCurve(reads, dye.Channel - 1, well);
            // A single zero or negative reference value leaves the whole curve unnormalized. For
            // example, reference values 2000, 0, … return the raw curve.
            return reference.All(v => v > 0) ? curve.Select((v, i) => v / reference[i]).ToArray() : curve;
        }

        #endregion

        #region Ct, standard curves, replicates

        private static bool IsAnalysed(AssayTask task) => task != null && task.TaskType != AssayTaskType.Skip;

        private static void AnalyzeCt(Experiment experiment, AnalysisResult result, CtData ctData)
        {
            var setting = experiment.Analysis.Setting;
            var reads = AmplificationReads(experiment, setting.CtSetting.UsedStages);
            if (reads.Count == 0)
                return;
            // One cycle per read, across all chosen stages together.
            int wellCount = experiment.GetWellCount(), channels = ChannelCount(reads), cycles = reads.Count;
            var imported = ImportedStandards(experiment);
            // Imported standards follow the plate's wells: on a 96-well plate, two imported
            // standards use slots 96 and 97.
            int total = wellCount + imported.Count;
            var curves = new double[channels][][];
            for (int ch = 0; ch < channels; ch++)
            {
                curves[ch] = new double[total][];
                // Every well and channel first gets an auto-baselined curve, so CtData holds
                // curves for wells with no assay too. Analysed wells are overwritten below with
                // their own baseline.
                for (int w = 0; w < wellCount; w++)
                    curves[ch][w] = Baselined(Normalize(experiment, reads, RawCurve(reads, ch, w), w), null);
                for (int k = 0; k < imported.Count; k++)
                    curves[ch][wellCount + k] = ch == imported[k].Channel ? Baselined(Fit(imported[k].Item.Intensities, cycles), null) : new double[cycles];
            }
            // S-curve fitting needs both the analysis setting and the program setting.
            var sFit = setting.CtSetting.IsSCurveFittingEnabled && CalculateConfig.IsUseSfittingCurve;
            var type = experiment.Experiment_Property.ExperimentType;
            // Assays on channels missing from the reads are skipped and get no Ct.
            foreach (var assay in experiment.Plate.GetUsedAssays().Where(a => a.ChannelIndex < channels))
            {
                var s = setting.CtSetting.AssaySettings.Find(assay, type);
                int ch = assay.ChannelIndex;
                var wells = experiment.Plate.Wells.Where(w => IsAnalysed(w.FindAssayTask(assay))).ToList();
                var ranges = new Dictionary<int, int[]>();
                foreach (var well in wells)
                {
                    var ws = s?.WellSettings.FirstOrDefault(x => x.WellIndex == well.WellIndex);
                    // The well's setting wins over the assay's. With neither, the baseline is
                    // automatic.
                    bool auto = ws?.AutoBaseline ?? s?.AutomaticBaseline ?? true;
                    // Each end of a manual range comes from the well setting, or else from the
                    // assay's. s cannot be null here when ws is null, because auto would then be
                    // true.
                    var range = auto ? null : new[] { ws?.BaselineStart ?? s.BaselineStart, ws?.BaselineEnd ?? s.BaselineEnd };
                    var raw = Normalize(experiment, reads, RawCurve(reads, ch, well.WellIndex), well.WellIndex);
                    // Ranges are kept for the automatic threshold below.
                    ranges[well.WellIndex] = range ?? AutoRange(raw);
                    curves[ch][well.WellIndex] = Baselined(raw, ranges[well.WellIndex]);
                }
                var exWells = Enumerable.Range(0, imported.Count).Where(k => imported[k].Used.DetectorName == assay.Detector?.Name && imported[k].Channel == ch).Select(k => wellCount + k).ToList();
                foreach (var w in exWells)
                    ranges[w] = AutoRange(Fit(imported[w - wellCount].Item.Intensities, cycles));
                // Omitted wells do not shape the threshold but still get a Ct below. Imported
                // standards of the assay take part.
                var all = wells.Where(w => !w.Omit).Select(w => (int)w.WellIndex).Concat(exWells).ToList();
                double threshold = s?.Threshold ?? 0;
                // A threshold is computed when there is no setting, automatic mode is on, or the
                // stored value is not positive. The result is written back into the setting.
                if (s == null || s.AutomaticThreshold || threshold <= 0)
                {
                    threshold = Amplification.AutoThreshold(all.Select(w => curves[ch][w]).ToList(), all.Select(w => ranges[w]).ToList())
                        ?? Math.Max(MaxAbs(all.Select(w => curves[ch][w])) * 1.1, AnalysisHelper.MaxThresholdWhenNoIntensity);
                    if (s != null)
                        s.Threshold = threshold;
                }
                foreach (var w in wells.Select(x => (int)x.WellIndex).Concat(exWells))
                {
                    var curve = curves[ch][w];
                    var ct = Amplification.Ct(curve, threshold);
                    // The fitted Ct replaces the plain one only when the fit finds one.
                    if (ct != null && sFit)
                        ct = Amplification.FittedCt(curve, threshold) ?? ct;
                    // A curve that never crosses is stored as Ct 0, and the later steps keep only
                    // Ct above 0. Plate wells go to WcResults and imported slots to ExWcResults.
                    var wc = new CtWcResult { WellIndex = (short)w, ChannelIndex = (byte)ch, Ct = ct ?? 0 };
                    (w < wellCount ? result.WcResults : result.ExWcResults).Add(wc);
                }
            }
            // CtData.Intensities is indexed by cycle, then channel, then slot, imported slots
            // included.
            for (int c = 0; c < cycles; c++)
                ctData.Intensities.Add(Enumerable.Range(0, channels).Select(ch => curves[ch].Select(curve => curve[c]).ToArray()).ToArray());
        }

        /// <summary>
        /// With no values at all this gives 0, so the fallback threshold becomes 1000.
        /// </summary>
        private static double MaxAbs(IEnumerable<double[]> curves) => curves.SelectMany(c => c).Select(Math.Abs).DefaultIfEmpty(0).Max();

        private static int[] AutoRange(double[] raw)
        {
            Amplification.AutoBaselineRange(raw, out int start, out int end);
            return new[] { start, end };
        }

        private static double[] Baselined(double[] raw, int[] range)
        {
            range = range ?? AutoRange(raw);
            // With no range given, the automatic range of this same curve is used.
            return Amplification.SubtractBaseline(raw, range[0], range[1]);
        }

        /// <summary>An imported curve cut or extended (last value repeated) to the cycles of this run.</summary>
        private static double[] Fit(double[] curve, int cycles) =>
            Enumerable.Range(0, cycles).Select(i => curve == null || curve.Length == 0 ? 0 : curve[Math.Min(i, curve.Length - 1)]).ToArray();

        private class ImportedStandard
        {
            public ImportedStdCurveUsedAssay Used;
            public ImportedStdCurveItem Item;
            public int Channel => Used.ChannelIndex;
        }

        /// <summary>The imported standards in their numbering (see ImportedStdCurveSetting), when the imported curves are in use.</summary>
        private static List<ImportedStandard> ImportedStandards(Experiment experiment)
        {
            var std = experiment.Analysis.Setting.StdCurveSetting;
            var list = new List<ImportedStandard>();
            if (!std.IsUsedImportedSetting || std.ImportedSetting == null)
                return list;
            // Asks the setting for standard k until no item comes back. Position k in this list
            // becomes slot wellCount + k in AnalyzeCt and AnalyzeStandardCurves.
            for (int k = 0; ; k++)
            {
                ImportedStdCurveItem item = null;
                ImportedStdCurveUsedAssay used = null;
                std.ImportedSetting.GetImportedStdCurveAndUsedAssay(k, ref item, ref used);
                if (item == null)
                    return list;
                list.Add(new ImportedStandard { Used = used, Item = item });
            }
        }

        private static void AnalyzeStandardCurves(Experiment experiment, AnalysisResult result)
        {
            var imported = ImportedStandards(experiment);
            int wellCount = experiment.GetWellCount();
            foreach (var assay in experiment.Plate.GetUsedAssays())
            {
                // The plate's own results are the wells on the assay's channel that carry a task
                // for this assay.
                var own = result.WcResults.Where(r => r.ChannelIndex == assay.ChannelIndex && r.WellIndex < experiment.Plate.Wells.Count
                    && experiment.Plate.Wells[r.WellIndex].FindAssayTask(assay) != null).ToList();
                // Imported results belong to the assay when their standard's detector name and
                // channel match it.
                var ex = result.ExWcResults.Where(r => r.ChannelIndex == assay.ChannelIndex && imported[r.WellIndex - wellCount].Used.DetectorName == assay.Detector?.Name).ToList();
                // When any imported standard matches, it replaces the plate's standards for the
                // assay. Otherwise the non-omitted plate wells with task Standard and a positive
                // known concentration are used. Points without a Ct are left out either way.
                var points = ex.Count > 0
                    ? ex.Where(r => r.Ct > 0).Select(r => new { r.Ct, Quantity = imported[r.WellIndex - wellCount].Item.Concentration }).Where(p => p.Quantity > 0).ToList()
                    : own.Where(r => r.Ct > 0).Select(r => new { Well = experiment.Plate.Wells[r.WellIndex], r.Ct }).Where(x => !x.Well.Omit)
                        .Select(x => new { x.Ct, Task = x.Well.FindAssayTask(assay) }).Where(x => x.Task.TaskType == AssayTaskType.Standard && x.Task.KnownConcentration > 0)
                        .Select(x => new { x.Ct, Quantity = x.Task.KnownConcentration }).ToList();
                // A line needs at least two distinct concentrations. Three replicates all at 100
                // copies give no curve and no quantities.
                if (points.Select(p => p.Quantity).Distinct().Count() < 2)
                    continue;
                var fit = StandardCurve.Fit(points.Select(p => p.Quantity).ToList(), points.Select(p => p.Ct).ToList());
                result.StandardResults.Add(new StandardCurveResult
                {
                    DetectorName = assay.Detector?.Name, AssayName = assay.Name, ChannelIndex = assay.ChannelIndex,
                    Slop = fit.Slope, Intercept = fit.Intercept, NumberOfValidStandard = points.Count,
                });
                // Every result with a Ct on this assay gets a quantity from the line, unknowns and
                // imported standards included.
                foreach (var r in own.Concat(ex).Where(r => r.Ct > 0))
                    r.Concentration = StandardCurve.Quantity(r.Ct, fit.Slope, fit.Intercept);
            }
        }

        private static void AddReplicateStatistics(Experiment experiment, AnalysisResult result)
        {
            foreach (var assay in experiment.Plate.GetUsedAssays())
            {
                // Replicates are the non-omitted, non-skipped wells that share both sample and
                // task type. Wells with no sample are left out.
                var groups = experiment.Plate.Wells.Where(w => !w.Omit && !string.IsNullOrEmpty(w.SampleId))
                    .Select(w => new { Well = w, Task = w.FindAssayTask(assay) }).Where(x => IsAnalysed(x.Task))
                    .GroupBy(x => new { x.Well.SampleId, x.Task.TaskType });
                foreach (var g in groups)
                {
                    // Undetermined wells (Ct 0) are dropped, and a group with none left gets no
                    // row.
                    var cts = g.Select(x => result.GetWcResult(x.Well.WellIndex, (byte)assay.ChannelIndex)?.Ct ?? 0).Where(ct => ct > 0).ToList();
                    if (cts.Count == 0)
                        continue;
                    result.ScResults.Add(new CtScResult
                    {
                        SampleId = g.Key.SampleId, DetectorName = assay.Detector?.Name, ChannelIndex = assay.ChannelIndex, TaskType = g.Key.TaskType,
                        CtMean = cts.Average(), CtSD = cts.Count > 1 ? Statistics.StdDev(cts) : (double?)null, WellCount = cts.Count,
                    });
                }
            }
        }

        #endregion

        #region Relative quantification

        private static void AnalyzeRq(Experiment experiment, AnalysisResult result)
        {
            var rq = experiment.Analysis.Setting.RqSetting;
            // The reference sample must be set and must exist in the sample collection.
            if (string.IsNullOrEmpty(rq.ReferenceSampleId) || !experiment.Sample_Collection.Any(s => s.SampleId == rq.ReferenceSampleId))
                throw new ApplicationException(I18nHelper.GetMessage("Analysis.NoReferenceSample"));
            var used = experiment.Plate.GetUsedAssays().ToList();
            // The control is the first endogenous-control detector whose first assay is used on
            // the plate. Only each detector's first assay takes part in RQ.
            var control = experiment.Detector_Collection.FirstOrDefault(d => rq.IsEndogenousControl(d.Name) && d.Assays.Count > 0 && used.Any(a => a.AreEqual(d.Assays[0])));
            if (control == null)
                throw new ApplicationException(I18nHelper.GetMessage("Analysis.NoEndogenousControl"));
            bool byCurve = rq.Algorithm == RqAnalysisAlgorithm.StandardCurve;
            // Targets are the other used detectors that are not endogenous controls.
            var targets = experiment.Detector_Collection.Where(d => d != control && !rq.IsEndogenousControl(d.Name) && d.Assays.Count > 0 && used.Any(a => a.AreEqual(d.Assays[0]))).ToList();
            // Under the standard-curve method, every target and the control need a fitted curve.
            // This is checked before any row is added.
            foreach (var detector in byCurve ? targets.Concat(new[] { control }) : Enumerable.Empty<Detector>())
            {
                if (!result.StandardResults.Any(s => s.DetectorName == detector.Name && s.ChannelIndex == detector.Assays[0].ChannelIndex))
                    throw new ApplicationException(I18nHelper.GetMessage("Analysis.NoStandardCurveA", detector.Name));
            }
            // Samples come from the plate wells, so only samples placed on the plate get rows.
            var samples = experiment.Plate.Wells.Where(w => !string.IsNullOrEmpty(w.SampleId)).Select(w => w.SampleId).Distinct().ToList();
            foreach (var target in targets)
            {
                // For a sample and assay: the Cts of non-omitted Unknown wells with Ct above 0,
                // turned into quantities under the standard-curve method.
                Func<string, Assay, List<double>> values = (sample, assay) => UnknownCts(experiment, result, sample, assay)
                    .Select(ct => byCurve ? Quantity(result, assay, ct) : ct).ToList();
                var refT = values(rq.ReferenceSampleId, target.Assays[0]);
                var refC = values(rq.ReferenceSampleId, control.Assays[0]);
                // The reference sample needs data for both target and control, or no relative
                // quantity is reported.
                bool hasRef = refT.Count > 0 && refC.Count > 0;
                foreach (var sample in samples)
                {
                    var t = values(sample, target.Assays[0]);
                    var c = values(sample, control.Assays[0]);
                    var r = new RqSdResult { SampleId = sample, DetectorName = target.Name };
                    // A row is added for every sample even when it lacks data, so each sample
                    // appears in the result.
                    result.RqResult.SdResults.Add(r);
                    if (t.Count == 0 || c.Count == 0)
                        continue;
                    if (byCurve)
                    {
                        // Without reference data, NaN is passed as the calibrator, and SetRq
                        // leaves Avg, Min and Max unset.
                        var stats = RelativeQuantification.StandardCurveMethod(t, c, hasRef ? RelativeQuantification.NormalizedQuantity(refT, refC) : double.NaN, rq.ConfidenceLevel, rq.StandardDeviations);
                        r.NormalizedQuantityMean = stats.NormalizedQuantityMean;
                        r.NormalizedQuantityStdDev = stats.NormalizedQuantityStdDev;
                        SetRq(r, stats, hasRef);
                    }
                    else
                    {
                        var stats = RelativeQuantification.DeltaDeltaCt(t, c, hasRef ? RelativeQuantification.DeltaCt(refT, refC) : double.NaN, rq.ConfidenceLevel, rq.StandardDeviations);
                        r.DeltaCtMean = stats.DeltaCtMean;
                        r.DeltaCtSD = stats.DeltaCtSD;
                        // ΔΔCt is stored only when a reference ΔCt exists.
                        if (hasRef)
                            r.DeltaDeltaCt = stats.DeltaDeltaCt;
                        SetRq(r, stats, hasRef);
                    }
                }
            }
        }

        private static void SetRq(RqSdResult r, RqStats stats, bool hasReference)
        {
            if (!hasReference)
                return;
            r.Avg = stats.Rq;
            r.Min = stats.Min;
            r.Max = stats.Max;
        }

        /// <summary>
        /// Only Unknown wells count, so standards and controls never enter the RQ values.
        /// </summary>
        private static IEnumerable<double> UnknownCts(Experiment experiment, AnalysisResult result, string sampleId, Assay assay) =>
            experiment.Plate.Wells.Where(w => !w.Omit && w.SampleId == sampleId && w.FindAssayTask(assay)?.TaskType == AssayTaskType.Unknown)
                .Select(w => result.GetWcResult(w.WellIndex, (byte)assay.ChannelIndex)?.Ct ?? 0).Where(ct => ct > 0);

        private static double Quantity(AnalysisResult result, Assay assay, double ct)
        {
            // AnalyzeRq has already checked that such a curve exists for every target and the
            // control, so First finds one.
            var curve = result.StandardResults.First(s => s.DetectorName == assay.Detector?.Name && s.ChannelIndex == assay.ChannelIndex);
            return StandardCurve.Quantity(ct, curve.Slop, curve.Intercept);
        }

        #endregion

        #region SNP

        private static void CallGenotypes(Experiment experiment, AnalysisResult result, CtData ctData)
        {
            var settings = experiment.Analysis.Setting.SnpSetting.DetectorSettings;
            var old = result.SnpResult.WdResults;
            var calls = new List<SnpWdResult>();
            var kinds = new Dictionary<SnpWdResult, SnpDetectorAnalysisSetting>();
            // Only detectors with at least two assays are called. Their first two assays are the X
            // and Y alleles.
            foreach (var detector in experiment.Detector_Collection.Where(d => d.Assays.Count >= 2))
            {
                // The detector's own setting is used, or else the first setting, or else a default
                // one.
                var s = settings.FirstOrDefault(x => x.DetectorName == detector.Name) ?? settings.FirstOrDefault() ?? new SnpDetectorAnalysisSetting();
                var alleles = detector.Assays.Take(2).ToArray();
                // Both allele tasks must be analysed in a non-omitted well for the well to be
                // called.
                foreach (var well in experiment.Plate.Wells.Where(w => !w.Omit && alleles.All(a => IsAnalysed(w.FindAssayTask(a)))))
                {
                    // Fluorescence mode reads the baselined curve at the chosen cycle. Otherwise
                    // the allele's Ct is used, with 0 when undetermined.
                    var data = alleles.Select(a => s.DataKind == SnpAnalysisDataKind.Fluorescence
                        ? ValueAt(ctData, a.ChannelIndex, well.WellIndex, s.CycleIndex)
                        : result.GetWcResult(well.WellIndex, (byte)a.ChannelIndex)?.Ct ?? 0).ToArray();
                    var call = new SnpWdResult { WellIndex = well.WellIndex, DetectorName = detector.Name, Data = data };
                    var previous = old.FirstOrDefault(o => o.WellIndex == call.WellIndex && o.DetectorName == call.DetectorName);
                    // A manual call is kept only when the setting asks for it. Otherwise the well
                    // is called again.
                    if (s.IsKeepManualCalls && previous != null && previous.IsManual)
                    {
                        call.Genotype = previous.Genotype;
                        call.IsManual = true;
                    }
                    calls.Add(call);
                    kinds[call] = s;
                }
            }
            // Axis ends for a missing Ct, as the allele-discrimination plot draws them.
            int steps = experiment.Run_Program.Stages.Where(st => st.StageType == RunStageType.Cycling).Select(st => st.CycleCount).DefaultIfEmpty(0).Max();
            // The highest Y value among all calls sets the plot's Y axis.
            double yTop = calls.Select(c => c.Data[1]).DefaultIfEmpty(0).Max();
            // With 40 cycles, xMax is 41, and yMax is 41 too unless some Y value is above 40. With
            // 30 cycles, xMax is 33.
            double xMax = steps <= 32 ? 33 : steps + 1, yMax = yTop <= Math.Max(32, steps) ? xMax : yTop + 1;
            foreach (var call in calls.Where(c => !c.IsManual))
            {
                var s = kinds[call];
                if (s.DataKind == SnpAnalysisDataKind.Fluorescence)
                {
                    // Fluorescence calls weigh each well against the highest X and Y values of the
                    // same detector.
                    var group = calls.Where(c => c.DetectorName == call.DetectorName).ToList();
                    call.Genotype = SnpCalls.ByFluorescence(call.Data[0], call.Data[1], group.Max(c => c.Data[0]), group.Max(c => c.Data[1]));
                    continue;
                }
                // Both thresholds at 0 means unset. They become 32 for runs of up to 35 cycles, or
                // else the cycle count minus 3 (45 cycles give 42), and are written into the
                // setting.
                if (s.XCtThreshold == 0 && s.YCtThreshold == 0)
                    s.XCtThreshold = s.YCtThreshold = steps <= 35 ? 32 : steps - 3;
                call.Genotype = SnpCalls.ByCt(call.Data[0], call.Data[1], s.XCtThreshold, s.YCtThreshold, xMax, yMax);
            }
            // Replaces the whole list, so calls for wells that no longer qualify disappear.
            result.SnpResult.WdResults = calls;
        }

        private static double ValueAt(CtData ctData, int channel, int well, int cycle)
        {
            var curve = ctData.GetIntensities(channel, well);
            // A missing curve gives NaN. The cycle is clamped into the curve, so a cycle past the
            // end reads the last value.
            return curve == null || curve.Length == 0 ? double.NaN : curve[Math.Max(0, Math.Min(cycle, curve.Length - 1))];
        }

        #endregion

        #region Melt and high-resolution melt

        private static void AnalyzeMelt(Experiment experiment, AnalysisResult result)
        {
            var setting = experiment.Analysis.Setting;
            bool hrm = experiment.Experiment_Property.ExperimentType == ExperimentType.HRM;
            // An HRM experiment reads the stage chosen in the HRM setting; other types read the
            // melt setting's stage.
            int stageIndex = hrm ? setting.HRMSetting.UsedStageIndex : setting.MeltSetting.UsedStageIndex;
            // One read per cycle index, the last in RawData order, sorted by cycle.
            var reads = experiment.RawData.Where(r => r.StageIndex == stageIndex && r.Intensities != null).GroupBy(r => r.CycleIndex)
                .OrderBy(g => g.Key).Select(g => g.Last()).ToList();
            // At least three reads are needed, and the stage must exist and be a melting stage.
            // Otherwise no melt result is added.
            if (reads.Count < 3 || stageIndex >= experiment.Run_Program.Stages.Count || experiment.Run_Program.Stages[stageIndex].StageType != RunStageType.Melting)
                return;
            MeltRange(experiment.Run_Program.Stages[stageIndex], reads.Count, out double start, out double end);
            var temps = Melt.Temperatures(start, end, reads.Count);
            // -1 negates the derivative; any other key keeps its sign.
            int sign = setting.MeltSetting.DerivativeMethodKey == -1 ? -1 : 1;
            foreach (var assay in experiment.Plate.GetUsedAssays())
            {
                var ms = setting.MeltSetting.AssaySettings.FirstOrDefault(s => s.DetectorName == assay.Detector?.Name && s.ChannelIndex == assay.ChannelIndex);
                var assayResult = new MeltAssayResult { DetectorName = assay.Detector?.Name, ChannelIndex = assay.ChannelIndex };
                foreach (var well in experiment.Plate.Wells.Where(w => IsAnalysed(w.FindAssayTask(assay))))
                {
                    var curve = RawCurve(reads, assay.ChannelIndex, well.WellIndex);
                    // Wells with no positive reading get no melt result.
                    if (!curve.Any(v => v > 0))
                        continue;
                    var derivative = Melt.Derivative(temps, curve, sign);
                    if (ms != null && ms.Used)
                    {
                        // Advanced fitting: the derivative's background (the line between its ends) is taken away.
                        double first = derivative[0], last = derivative[derivative.Length - 1];
                        // A linear derivative 2, 3, 4, 5, 6 loses exactly that line and becomes
                        // all zeros, so only the rise above the line between the ends remains.
                        derivative = derivative.Select((v, i) => v - (first + (last - first) * i / (derivative.Length - 1))).ToArray();
                    }
                    assayResult.WcResults.Add(new MeltWcResult
                    {
                        WellIndex = well.WellIndex, ChannelIndex = (byte)assay.ChannelIndex, StartTemp = start, EndTemp = end, Intensities = curve, Derivatives = derivative,
                        Peaks = Melt.Peaks(temps, derivative).Select(p => new MeltPeakInfo { Temp = p.Temp, Derivative = p.Derivative }).ToList(),
                    });
                }
                // A peak is weighed against the product peaks of the assay, so a well without product (flat) gets none.
                double top = assayResult.WcResults.Select(w => w.Derivatives.Max()).DefaultIfEmpty(0).Max();
                // With an assay top of 800, peaks below 80 are dropped in every well.
                assayResult.WcResults.ForEach(w => w.Peaks.RemoveAll(p => p.Derivative < 0.1 * top));
                result.MeltResult.AssayResults.Add(assayResult);
                // HRM needs at least one well with melt data.
                if (hrm && assayResult.WcResults.Count > 0)
                    AnalyzeHrm(setting.HRMSetting, assayResult, temps, result);
            }
        }

        /// <summary>Temperatures of the first and last melt reads: from the step before the reading step up to that step.</summary>
        private static void MeltRange(RunStage stage, int reads, out double start, out double end)
        {
            // The first collecting step is the reading step. With none, the last step is used.
            int k = stage.Steps.FindIndex(s => s.IsCollect);
            if (k < 0)
                k = stage.Steps.Count - 1;
            end = stage.Steps.Count > 0 ? stage.Steps[k].Temperature : reads;
            // When the reading step comes first, the start is taken as that many increments below
            // it (LadderSet, or 0.5 °C when unset). With 60 °C and 95 °C steps and 70 reads, start
            // is 60 + 35 / 70 = 60.5.
            var from = k > 0 ? stage.Steps[k - 1].Temperature : end - reads * (stage.Steps.Count > 0 ? stage.Steps[k].LadderSet ?? 0.5 : 1);
            start = from + (end - from) / reads;
        }

        private static void AnalyzeHrm(HRMAnalysisSetting setting, MeltAssayResult melt, double[] temps, AnalysisResult result)
        {
            var s = setting.HRMAssaySettings.FirstOrDefault(x => x.DetectorName == melt.DetectorName && x.ChannelIndex == melt.ChannelIndex);
            // A missing entry is added with Used true, so its regions are placed automatically
            // below.
            if (s == null)
                setting.HRMAssaySettings.Add(s = new HRMAssayAnalysisSetting { DetectorName = melt.DetectorName, ChannelIndex = melt.ChannelIndex, Used = true });
            // Regions are placed automatically when Used is on or the four stored bounds are not
            // strictly increasing. Otherwise the stored bounds are kept.
            if (s.Used || !(s.PreMeltStart < s.PreMeltStop && s.PreMeltStop < s.PostMeltStart && s.PostMeltStart < s.PostMeltStop))
            {
                Hrm.AutoRegions(temps, out double a, out double b, out double c, out double d);
                s.PreMeltStart = a;
                s.PreMeltStop = b;
                s.PostMeltStart = c;
                s.PostMeltStop = d;
            }
            var normalized = melt.WcResults.Select(w => Hrm.Normalize(temps, w.Intensities, s.PreMeltStart, s.PreMeltStop, s.PostMeltStart, s.PostMeltStop)).ToList();
            // The reference is the mean of all normalized curves of the assay, and each well's
            // difference curve is taken against it.
            var reference = Hrm.MeanCurve(normalized);
            var groups = new List<double[]>();
            for (int i = 0; i < normalized.Count; i++)
            {
                // A well joins the first group whose first curve it stays within 5 % of; otherwise it starts a group.
                int group = groups.FindIndex(g => g.Select((v, j) => Math.Abs(v - normalized[i][j])).Max() < 5);
                if (group < 0)
                {
                    // The well that opens a group stays its fixed representative, and later
                    // members do not move it.
                    groups.Add(normalized[i]);
                    group = groups.Count - 1;
                }
                var w = melt.WcResults[i];
                result.HRMResults.Add(new HRMWcResult
                {
                    WellIndex = w.WellIndex, ChannelIndex = w.ChannelIndex, StartTemp = w.StartTemp, EndTemp = w.EndTemp,
                    Normalized = normalized[i], Differences = Hrm.Difference(normalized[i], reference), GroupIndex = group,
                });
            }
        }

        #endregion
    }
}
