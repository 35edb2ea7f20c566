/*
 * Combines several experiments of a gene study into one result experiment for relative
 * quantification. Merge first gathers the distinct targets and samples into the study's merged
 * experiment. Analyze calls Merge, then, for each target and sample, pools the unknown wells of
 * every experiment through Values to fill replicate statistics and RQ rows. Values reads Cts from
 * each experiment's own results. Under the standard-curve algorithm it turns them into quantities
 * with that experiment's own curve, so experiments with different curves can still be pooled. The
 * study's merged lists are replaced on each call, and the returned experiment is a new object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Relative quantification over the experiments of a gene study: their unknown wells taken together per sample and target.</summary>
    public static class GeneStudyAnalyzer
    {
        /// <summary>Takes the targets (by name) and samples (by ID) of the experiments into the study, each once, first experiment first.</summary>
        public static void Merge(GeneStudyInfo study, IList<Experiment> experiments)
        {
            var merged = study.MergedExperiment;
            // Detectors without assays are dropped, so Analyze can read Assays[0] of any merged
            // detector. When two experiments share a name, the detector from the earlier
            // experiment is kept.
            merged.Detectors = experiments.SelectMany(e => e.Detector_Collection).Where(d => d.Assays.Count > 0)
                .GroupBy(d => d.Name).Select(g => g.First()).ToList();
            // Samples without an ID are dropped because wells are matched to samples by ID.
            // Duplicate IDs keep the first sample.
            merged.Samples = experiments.SelectMany(e => e.Sample_Collection).Where(s => !string.IsNullOrEmpty(s.SampleId))
                .GroupBy(s => s.SampleId).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// An experiment holding the study's targets, samples and RQ setting with the replicate statistics and RQ results
        /// over all experiments (for the RQ chart and table). Throws ApplicationException without reference sample or control.
        /// </summary>
        public static Experiment Analyze(GeneStudyInfo study, IList<Experiment> experiments)
        {
            Merge(study, experiments);
            var rq = study.RqSetting;
            var result = new Experiment();
            result.Detector_Collection.AddRange(study.MergedExperiment.Detectors);
            result.Sample_Collection.AddRange(study.MergedExperiment.Samples);
            result.Analysis.Setting.RqSetting = rq;
            // The reference sample must be set and must also be one of the merged samples.
            if (string.IsNullOrEmpty(rq.ReferenceSampleId) || !result.Sample_Collection.Any(s => s.SampleId == rq.ReferenceSampleId))
                throw new ApplicationException(I18nHelper.GetMessage("Analysis.NoReferenceSample"));
            // The first detector named as an endogenous control serves as the control for every
            // target.
            var control = result.Detector_Collection.FirstOrDefault(d => rq.IsEndogenousControl(d.Name));
            if (control == null)
                throw new ApplicationException(I18nHelper.GetMessage("Analysis.NoEndogenousControl"));
            bool byCurve = rq.Algorithm == RqAnalysisAlgorithm.StandardCurve;
            var scResults = result.Analysis.Result.ScResults;
            // Replicate statistics always use raw Cts, even under the standard-curve algorithm,
            // because Values is called with quantities false here.
            foreach (var detector in result.Detector_Collection)
            {
                foreach (var sample in result.Sample_Collection)
                {
                    var cts = Values(experiments, sample.SampleId, detector.Name, false);
                    // A pair with no usable well adds no replicate row.
                    if (cts.Count == 0) continue;
                    double mean = cts.Average();
                    // CtSD is the sample standard deviation (divisor n-1) and is null for a single
                    // well. For example, Cts 20 and 22 give mean 21 and SD √2 ≈ 1.41.
                    scResults.Add(new CtScResult
                    {
                        SampleId = sample.SampleId, DetectorName = detector.Name, ChannelIndex = detector.Assays[0].ChannelIndex,
                        TaskType = AssayTaskType.Unknown, CtMean = mean, WellCount = cts.Count,
                        CtSD = cts.Count > 1 ? Math.Sqrt(cts.Sum(c => (c - mean) * (c - mean)) / (cts.Count - 1)) : (double?)null
                    });
                }
            }
            // The control values of the reference sample are fetched once, since they are the same
            // for every target.
            var refC = Values(experiments, rq.ReferenceSampleId, control.Name, byCurve);
            // Every endogenous control is excluded as a target, not only the one chosen as
            // control.
            foreach (var target in result.Detector_Collection.Where(d => d != control && !rq.IsEndogenousControl(d.Name)))
            {
                var refT = Values(experiments, rq.ReferenceSampleId, target.Name, byCurve);
                // Without reference data for this target, NaN is passed as the reference, and only
                // the per-sample values are stored.
                bool hasRef = refT.Count > 0 && refC.Count > 0;
                foreach (var sample in result.Sample_Collection)
                {
                    var t = Values(experiments, sample.SampleId, target.Name, byCurve);
                    var c = Values(experiments, sample.SampleId, control.Name, byCurve);
                    var r = new RqSdResult { SampleId = sample.SampleId, DetectorName = target.Name };
                    // The row is added before the data check, so every target and sample pair gets
                    // a row; it stays empty when either the target or the control lacks wells.
                    result.Analysis.Result.RqResult.SdResults.Add(r);
                    if (t.Count == 0 || c.Count == 0) continue;
                    RqStats stats;
                    if (byCurve)
                    {
                        stats = RelativeQuantification.StandardCurveMethod(t, c, hasRef ? RelativeQuantification.NormalizedQuantity(refT, refC) : double.NaN, rq.ConfidenceLevel, rq.StandardDeviations);
                        r.NormalizedQuantityMean = stats.NormalizedQuantityMean;
                        r.NormalizedQuantityStdDev = stats.NormalizedQuantityStdDev;
                    }
                    else
                    {
                        stats = RelativeQuantification.DeltaDeltaCt(t, c, hasRef ? RelativeQuantification.DeltaCt(refT, refC) : double.NaN, rq.ConfidenceLevel, rq.StandardDeviations);
                        r.DeltaCtMean = stats.DeltaCtMean;
                        r.DeltaCtSD = stats.DeltaCtSD;
                        if (hasRef) r.DeltaDeltaCt = stats.DeltaDeltaCt;
                    }
                    // Avg, Min and Max are set only when a reference exists.
                    if (!hasRef) continue;
                    r.Avg = stats.Rq;
                    r.Min = stats.Min;
                    r.Max = stats.Max;
                }
            }
            return result;
        }

        /// <summary>Cts (or quantities by each experiment's standard curve) of the sample's unknown wells of the target in all experiments.</summary>
        private static List<double> Values(IList<Experiment> experiments, string sampleId, string detectorName, bool quantities)
        {
            var values = new List<double>();
            foreach (var exp in experiments)
            {
                // A detector is matched in each experiment by name, and its first assay is used.
                // Experiments without the target add nothing.
                var assay = exp.Detector_Collection.FirstOrDefault(d => d.Name == detectorName)?.Assays.FirstOrDefault();
                if (assay == null) continue;
                var result = exp.Analysis.Result;
                var curve = result.StandardResults.FirstOrDefault(s => s.DetectorName == detectorName && s.ChannelIndex == assay.ChannelIndex);
                // In quantity mode, an experiment with no standard curve for this target and
                // channel is skipped entirely, because its Cts cannot be converted.
                if (quantities && curve == null) continue;
                // Only wells that are not omitted, belong to the sample and run this assay as an
                // unknown are used.
                foreach (var well in exp.Plate.Wells.Where(w => !w.Omit && w.SampleId == sampleId && w.FindAssayTask(assay)?.TaskType == AssayTaskType.Unknown))
                {
                    // A missing result counts as 0 and is dropped, along with any Ct of zero or
                    // less.
                    double ct = result.GetWcResult(well.WellIndex, (byte)assay.ChannelIndex)?.Ct ?? 0;
                    if (ct > 0) values.Add(quantities ? StandardCurve.Quantity(ct, curve.Slop, curve.Intercept) : ct);
                }
            }
            return values;
        }
    }
}
