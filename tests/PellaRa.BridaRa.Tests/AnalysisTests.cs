/*
 * Checks the qPCR analysis on synthetic data at two levels. First, the static algorithms (Ct by
 * crossing and by fit, automatic baseline and threshold, standard curve, Student t, ΔΔCt and
 * standard-curve RQ, melt peaks, HRM, primer Tm) run on curves from closed formulas. Second, whole
 * AnalysisService runs work on experiments assembled in code. Sigmoid, MeltCurve, AddAmplification
 * and AddMelt build curves with a known midpoint or Tm, so each expected value is solved from the
 * formula. An experiment comes from NewExperiment, gets wells from SetWell and reads from
 * AddAmplification or AddMelt. A test then calls AutoAnalyze alone, or calls
 * PrepareAnalysisSetting, changes settings and calls Analyze.
 */
using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Height and steepness are shared by every generated amplification curve here and by the
        /// expected-Ct formulas, so each expectation is solved for the same curve that is analysed.
        /// </summary>
        internal const double Amplitude = 5000, Slope = 1.5;

        /// <summary>Background 1000 with a slight drift, a sigmoid of midpoint c0 and small fixed noise.</summary>
        internal static double[] Sigmoid(double c0, int cycles = 40, int seed = 1, double amplitude = Amplitude)
        {
            // The fixed seed makes the noise, and so each expected Ct, the same on every run.
            var rnd = new Random(seed);
            // Cycles run from 1 to cycles. The value is 1000 + 2c of drifting background, plus the
            // sigmoid amplitude/(1 + exp(-(c - c0)/1.5)), plus noise within ±2. At c = c0 the
            // sigmoid term gives half the amplitude, 2500.
            return Enumerable.Range(1, cycles)
                .Select(c => 1000 + 2.0 * c + amplitude / (1 + Math.Exp(-(c - c0) / Slope)) + (rnd.NextDouble() - 0.5) * 4)
                .ToArray();
        }

        /// <summary>
        /// Picks the baseline window with AutoBaselineRange and subtracts over it. The Ct tests
        /// expect the remainder to cross a threshold where the bare sigmoid term would.
        /// </summary>
        private static double[] Baselined(double[] raw)
        {
            Amplification.AutoBaselineRange(raw, out var s, out var e);
            return Amplification.SubtractBaseline(raw, s, e);
        }

        [Theory]
        [InlineData(20.0)]
        [InlineData(26.5)]
        [InlineData(33.0)]
        public void Ct_IsTheCycleWhereTheBaselinedCurveCrossesTheThreshold(double c0)
        {
            const double threshold = 500;
            // Solving amplitude/(1 + exp(-(c - c0)/Slope)) = threshold gives c = c0 -
            // Slope·ln(amplitude/threshold - 1). For c0 = 20 and threshold 500, ln 9 ≈ 2.197, so
            // the Ct is about 20 - 3.30 = 16.70 and must be met within 0.1.
            var expected = c0 - Slope * Math.Log(Amplitude / threshold - 1);
            var ct = Amplification.Ct(Baselined(Sigmoid(c0)), threshold);
            Assert.NotNull(ct);
            Assert.InRange(ct.Value, expected - 0.1, expected + 0.1);
        }

        [Fact]
        public void FittedCt_SolvesTheFittedSigmoidAtTheThreshold()
        {
            var curve = Baselined(Sigmoid(22));
            // With threshold 800, ln(5000/800 - 1) = ln 5.25 ≈ 1.658, so the fitted Ct should be
            // 22 - 2.49 ≈ 19.51. It must hold within 0.05, tighter than the crossing test allows.
            var expected = 22 - Slope * Math.Log(Amplitude / 800 - 1);
            Assert.InRange(Amplification.FittedCt(curve, 800).Value, expected - 0.05, expected + 0.05);
            // The sigmoid never reaches a threshold of twice its amplitude, so the fit has no
            // solution and gives null.
            Assert.Null(Amplification.FittedCt(curve, 2 * Amplitude));
        }

        [Fact]
        public void Ct_FlatWellHasNone()
        {
            // Zero amplitude leaves only drift and noise, so after baseline subtraction nothing
            // reaches 500 and there is no Ct.
            var flat = Baselined(Sigmoid(25, amplitude: 0));
            Assert.Null(Amplification.Ct(flat, 500));
        }

        [Fact]
        public void AutoThreshold_KeepsTheCtSpacingOfTheCurvesAndSkipsFlatWells()
        {
            var raws = new[] { Sigmoid(20, seed: 2), Sigmoid(27, seed: 3), Sigmoid(32, seed: 4), Sigmoid(25, seed: 5, amplitude: 0) };
            // Each curve's automatic baseline window is kept as a two-element array {start, end},
            // the form AutoThreshold takes alongside the curves.
            var ranges = raws.Select(r => { Amplification.AutoBaselineRange(r, out var s, out var e); return new[] { s, e }; }).ToList();
            // Without a rise, the flat well's window runs to the last cycle, 40.
            Assert.Equal(40, ranges[3][1]);
            var curves = raws.Select((r, i) => Amplification.SubtractBaseline(r, ranges[i][0], ranges[i][1])).ToList();
            var threshold = Amplification.AutoThreshold(curves, ranges);
            Assert.NotNull(threshold);
            // All three rising curves share amplitude and slope, so any single threshold shifts
            // their Cts alike. The Ct differences must therefore equal the midpoint gaps: 27 - 20
            // = 7 and 32 - 27 = 5.
            var cts = curves.Select(c => Amplification.Ct(c, threshold.Value)).ToArray();
            Assert.InRange(cts[1].Value - cts[0].Value, 6.9, 7.1);
            Assert.InRange(cts[2].Value - cts[1].Value, 4.9, 5.1);
            Assert.Null(cts[3]);
            // Given only the flat curve there is nothing to place a threshold on, so the result is
            // null.
            Assert.Null(Amplification.AutoThreshold(new[] { curves[3] }, new[] { ranges[3] }));
        }

        [Fact]
        public void StandardCurve_FitGivesTheBuiltSlopeEfficiencyAndQuantities()
        {
            var quantities = new[] { 1e2, 1e3, 1e4, 1e5, 1e6 };
            // The Cts lie exactly on Ct = -3.32·log10(q) + 38, for example 31.36 at 100 copies and
            // 18.08 at a million. The fit must therefore return that slope and intercept with R² =
            // 1.
            var cts = quantities.Select(q => -3.32 * Math.Log10(q) + 38).ToArray();
            var fit = StandardCurve.Fit(quantities, cts);
            Assert.Equal(-3.32, fit.Slope, 6);
            Assert.Equal(38, fit.Intercept, 6);
            Assert.Equal(1, fit.R2, 6);
            // Efficiency is 10^(-1/slope) - 1; for slope -3.32 that is about 1.001, close to
            // doubling each cycle.
            Assert.Equal(Math.Pow(10, 1 / 3.32) - 1, StandardCurve.Efficiency(fit.Slope), 6);
            // Quantity inverts the line as 10^((Ct - intercept)/slope), so the Ct of 5000 copies
            // must come back as 5000.
            Assert.Equal(5e3, StandardCurve.Quantity(-3.32 * Math.Log10(5e3) + 38, fit.Slope, fit.Intercept), 3);
            // One point cannot define a line, and Fit rejects it with ArgumentException.
            Assert.Throws<ArgumentException>(() => StandardCurve.Fit(new[] { 1e3 }, new[] { 28.0 }));
        }

        /// <summary>
        /// The level is two-sided: 0.95 with 4 degrees of freedom gives 2.7764, the 0.975 quantile,
        /// and df 1 gives 12.706.
        /// </summary>
        [Theory]
        [InlineData(0.95, 4, 2.7764)]
        [InlineData(0.99, 10, 3.1693)]
        [InlineData(0.95, 1, 12.706)]
        public void StudentTQuantile_MatchesTables(double level, int df, double expected)
        {
            Assert.Equal(expected, Statistics.StudentTQuantile(level, df), 3);
        }

        [Fact]
        public void DeltaDeltaCt_GivesTheKnownRqAndErrorRanges()
        {
            // ΔCt of the reference is the mean target Ct minus the mean control Ct: 23 - 15 = 8.
            var reference = RelativeQuantification.DeltaCt(new[] { 23.0, 23.1, 22.9 }, new[] { 15.0, 15.1, 14.9 });
            Assert.Equal(8, reference, 9);
            var target = new[] { 20.0, 20.2, 19.8 };
            var control = new[] { 15.0, 15.1, 14.9 };

            // Passing 0 and 1 gives a range of ±1 SD of ΔCt, as the asserts below show. The target
            // mean 20 minus the control mean 15 gives a ΔCt of 5, so ΔΔCt is 5 - 8 = -3 and Rq is
            // 2^3 = 8. The sample variances 0.04 and 0.01 add to an SD of √0.05 ≈ 0.224, so Min =
            // 2^(3 - 0.224) ≈ 6.85.
            var bySd = RelativeQuantification.DeltaDeltaCt(target, control, reference, 0, 1);
            Assert.Equal(-3, bySd.DeltaDeltaCt, 9);
            Assert.Equal(8, bySd.Rq, 9);
            var sd = Math.Sqrt(0.04 + 0.01);
            Assert.Equal(sd, bySd.DeltaCtSD, 9);
            Assert.Equal(Math.Pow(2, 3 - sd), bySd.Min, 9);
            Assert.Equal(Math.Pow(2, 3 + sd), bySd.Max, 9);

            var byConfidence = RelativeQuantification.DeltaDeltaCt(target, control, reference, 95, 0);
            // With 95 and 0 the range is a confidence interval. 2.7764 is the 4-degree t quantile,
            // matching 3 + 3 - 2, and it multiplies the standard error √(0.04/3 + 0.01/3) ≈ 0.129
            // for a margin of about 0.358.
            var margin = 2.7764 * Math.Sqrt(0.04 / 3 + 0.01 / 3);
            Assert.Equal(Math.Pow(2, 3 - margin), byConfidence.Min, 3);

            // A single replicate on each side has no spread, so the range collapses onto Rq.
            var single = RelativeQuantification.DeltaDeltaCt(new[] { 20.0 }, new[] { 15.0 }, reference, 95, 0);
            Assert.Equal(single.Rq, single.Min);
        }

        [Fact]
        public void StandardCurveMethod_GivesNormalizedQuantityRelativeToTheReference()
        {
            // The reference's normalized quantity is target over control: 100/1000 = 0.1.
            var referenceNq = RelativeQuantification.NormalizedQuantity(new[] { 100.0 }, new[] { 1000.0 });
            // The sample's quantities 400 and 600 over 1000 give 0.4 and 0.6, with mean 0.5, so Rq
            // is 0.5/0.1 = 5. With 0 and 2 the range is Rq ± 2 SD.
            var r = RelativeQuantification.StandardCurveMethod(new[] { 400.0, 600.0 }, new[] { 1000.0, 1000.0 }, referenceNq, 0, 2);
            Assert.Equal(0.5, r.NormalizedQuantityMean, 9);
            Assert.Equal(5, r.Rq, 9);
            // Only the target varies (sample SD √2·100 ≈ 141.4 around 500), so the CV is 0.283.
            // The normalized SD is 0.5 × 0.283 ≈ 0.141, and Max = 5 + 2 × 5 × 0.283 ≈ 7.83.
            var cv = Math.Sqrt(2) * 100 / 500;
            Assert.Equal(0.5 * cv, r.NormalizedQuantityStdDev, 9);
            Assert.Equal(5 + 2 * 5 * cv, r.Max, 9);
        }

        /// <summary>
        /// Fluorescence falls 10 per degree, and each Tm adds a 2000 step that melts away around it
        /// with width 0.8. So -dF/dT peaks at each Tm above a flat 10.
        /// </summary>
        internal static double[] MeltCurve(double[] temps, params double[] tms) =>
            temps.Select(t => 3000 - 10 * t + tms.Sum(tm => 2000 / (1 + Math.Exp((t - tm) / 0.8)))).ToArray();

        [Fact]
        public void Melt_NegativeDerivativePeaksAtTheKnownTm()
        {
            var temps = Melt.Temperatures(65, 95, 151);
            // Factor 1 gives the negative derivative, whose maximum is taken as the Tm.
            var derivative = Melt.Derivative(temps, MeltCurve(temps, 82.3), 1);
            Assert.InRange(Melt.Tm(temps, derivative), 82.2, 82.4);
            // With factor -1 the melt shows as a dip, so Peaks finds none.
            Assert.Empty(Melt.Peaks(temps, Melt.Derivative(temps, MeltCurve(temps, 82.3), -1)));

            // Products at 76 and 86 give two separate peaks. They are compared after rounding to
            // whole degrees and sorting, so the order Peaks returns does not matter.
            var twoPeaks = Melt.Peaks(temps, Melt.Derivative(temps, MeltCurve(temps, 76, 86), 1));
            Assert.Equal(2, twoPeaks.Length);
            Assert.Equal(new[] { 76.0, 86.0 }, twoPeaks.Select(p => Math.Round(p.Temp)).OrderBy(t => t));
        }

        [Fact]
        public void Hrm_NormalizesBetweenPreAndPostMeltLinesAndDiffersFromReference()
        {
            var temps = Melt.Temperatures(70, 90, 201);
            var curve = MeltCurve(temps, 80);
            // The windows 70–72 and 88–90 are the pre- and post-melt lines. The curve is scaled to
            // 100 on the first and 0 on the second, so the Tm 80, at index 100 in the middle of
            // the 201 points, sits at 50.
            var n = Hrm.Normalize(temps, curve, 70, 72, 88, 90);
            Assert.Equal(100, n[0], 1);
            Assert.Equal(0, n[200], 1);
            Assert.Equal(50, n[100], 1);
            // Moving the Tm to 80.5 keeps the shifted curve higher at 80: about 65 against 50 by
            // the logistic term alone. The difference there therefore exceeds 5, while both curves
            // are 100 at the start.
            var shifted = Hrm.Normalize(temps, MeltCurve(temps, 80.5), 70, 72, 88, 90);
            var diff = Hrm.Difference(shifted, n);
            Assert.True(diff[100] > 5);
            Assert.Equal(0, diff[0], 1);
        }

        [Theory]
        [InlineData("AGCGGATAACAATTTCACACAGGA", "TGACCTGAAGGCAGAGCTGG", 56.7, 58.2)]
        [InlineData("ACGTACGTAC", "GGGCCCGG", 30, 32)]
        public void TaCalculator_GivesPrimerTmAndAnnealingTemperature(string forward, string reverse, double tmF, double tmR)
        {
            // Ta is the lower primer Tm minus 5, so 56.7 and 58.2 give 51.7, and 30 and 32 give
            // 25. Average is the mean of the two Tms.
            var t = TaCalculator.Calculate(forward, reverse);
            Assert.Equal(tmF, t.Forward, 1);
            Assert.Equal(tmR, t.Reverse, 1);
            Assert.Equal((tmF + tmR) / 2, t.Average, 1);
            Assert.Equal(Math.Min(tmF, tmR) - 5, t.Anneling, 1);
        }

        [Fact]
        public void TaCalculator_OnePrimerOrBadInput()
        {
            // With the forward primer empty, its Tm and the average are NaN, and Ta comes from the
            // reverse primer alone: 30 - 5 = 25.
            var t = TaCalculator.Calculate("", "ACGTACGTAC");
            Assert.True(double.IsNaN(t.Forward) && double.IsNaN(t.Average));
            Assert.Equal(25, t.Anneling, 6);
            // Letters other than A, C, G and T, or no primer at all, raise ApplicationException.
            Assert.Throws<ApplicationException>(() => TaCalculator.Calculate("ACGUX", ""));
            Assert.Throws<ApplicationException>(() => TaCalculator.Calculate("", ""));
        }
    }

    /// <summary>Whole analyses of made experiments: one cycling stage of 40 reads (stage 0), optionally a melt 65 → 95 °C by 0.5 (stage 1).</summary>
    public class AnalysisServiceTests
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so each test gets its own service instance.
        /// </summary>
        private readonly AnalysisService service = ServiceHelper.GetAnalysisService();

        /// <summary>Targets as "Name:channel[,channel]" (1-based channels, one assay per channel).</summary>
        internal static Experiment NewExperiment(ExperimentType type, params string[] targets)
        {
            // Each spec makes one detector, so "rs1:1,2" gives assays rs1-1 and rs1-2 on channel
            // indexes 0 and 1. A dye is added only once per channel, even when detectors share it.
            var exp = new Experiment();
            exp.Experiment_Property.ExperimentType = type;
            foreach (var spec in targets)
            {
                var det = new Detector { Name = spec.Split(':')[0] };
                foreach (var ch in spec.Split(':')[1].Split(',').Select(int.Parse))
                {
                    if (!exp.Dye_Collection.Any(d => d.Channel == ch))
                        exp.Dye_Collection.Add(new Dye { Name = "Dye" + ch, Channel = (byte)ch });
                    det.Assays.Add(new Assay { Name = det.Name + "-" + ch, ChannelIndex = ch - 1, Detector = det });
                }
                exp.Detector_Collection.Add(det);
            }
            // Every experiment starts with one 40-cycle stage collecting at 60 °C; later tests
            // insert or append stages around it.
            exp.Run_Program.Stages.Add(new RunStage { StageType = RunStageType.Cycling, CycleCount = 40, Steps = { new RunStep { Temperature = 60, IsCollect = true } } });
            return exp;
        }

        internal static void SetWell(Experiment exp, int well, string sampleId, AssayTaskType task, double concentration, params string[] targets)
        {
            // Wells are indexed 0–95. The sample is registered once per id, so replicates share
            // it.
            var w = exp.Plate.Wells[well];
            w.SampleId = sampleId;
            if (!exp.Sample_Collection.Any(s => s.SampleId == sampleId))
                exp.Sample_Collection.Add(new Sample(sampleId));
            // Without target names every detector gets a task group; with names, only those listed
            // do. Each group holds one task per assay of its detector, all with the same task type
            // and concentration.
            foreach (var det in exp.Detector_Collection.Where(d => targets.Length == 0 || targets.Contains(d.Name)))
            {
                var group = new WellTask { DetectorName = det.Name };
                group.AssayTasks.AddRange(det.Assays.Select(a => new AssayTask { Assay = a, ChannelIndex = a.ChannelIndex, TaskType = task, KnownConcentration = concentration }));
                w.Tasks.Add(group);
            }
        }

        /// <summary>Amplification reads; midpoint(channel index, well) gives the sigmoid's midpoint cycle, null for a flat curve.</summary>
        internal static void AddAmplification(Experiment exp, Func<int, int, double?> midpoint, int channels = 2)
        {
            // Reads fill all 96 wells of every channel for cycle indexes 0–39. The sigmoid uses c
            // + 1, so a midpoint is a 1-based cycle as in Sigmoid, and the sine term adds ±3 of
            // fixed noise.
            for (int c = 0; c < 40; c++)
            {
                var read = new double[channels][];
                for (int ch = 0; ch < channels; ch++)
                {
                    read[ch] = new double[96];
                    for (int w = 0; w < 96; w++)
                    {
                        var m = midpoint(ch, w);
                        read[ch][w] = 1000 + 3 * Math.Sin(7 * c + w + ch) + (m == null ? 0 : AnalysisTests.Amplitude / (1 + Math.Exp(-(c + 1 - m.Value) / AnalysisTests.Slope)));
                    }
                }
                exp.RawData.Add(new RawFlrData { StageIndex = 0, CycleIndex = c, Intensities = read });
            }
        }

        /// <summary>Midpoint of a quantity on the curve Ct = 40 - 3.32 log10(quantity) (shifted into the plateau-free range).</summary>
        private static double Midpoint(double quantity) => 44 - 3.32 * Math.Log10(quantity);

        private static Experiment AbsoluteWithStandards()
        {
            var exp = NewExperiment(ExperimentType.Absolute, "HBV:1");
            var quantities = new[] { 1e2, 1e3, 1e4, 1e5, 1e6 };
            for (int i = 0; i < quantities.Length; i++)
                SetWell(exp, i, "Std" + i, AssayTaskType.Standard, quantities[i]);
            SetWell(exp, 10, "U1", AssayTaskType.Unknown, 0);
            SetWell(exp, 11, "U1", AssayTaskType.Unknown, 0);
            SetWell(exp, 12, "NTC", AssayTaskType.Unknown, 0);
            // HBV uses channel 1 only, so channel index 1 stays flat throughout. Standards of 100
            // to a million copies sit in wells 0–4, the U1 pair at 30000 copies in wells 10 and
            // 11, and a flat NTC in well 12. The midpoints run from 37.36 for 100 copies to 24.08
            // for a million, with 29.14 for 30000.
            AddAmplification(exp, (ch, w) => ch != 0 ? (double?)null : w < 5 ? Midpoint(quantities[w]) : w == 10 || w == 11 ? Midpoint(3e4) : (double?)null);
            return exp;
        }

        [Fact]
        public void AutoAnalyze_FillsCtStandardCurveAndQuantities()
        {
            var exp = AbsoluteWithStandards();
            service.AutoAnalyze(exp);

            var result = exp.Analysis.Result;
            // There are eight results, one per assay in wells 0–4, 10, 11 and 12, so wells without
            // tasks give none. A flat well reports Ct 0.
            Assert.Equal(40, exp.Analysis.CtData.GetCycleCount());
            Assert.True(exp.Analysis.Setting.CtSetting.AssaySettings.Single().Threshold > 0);
            Assert.Equal(8, result.WcResults.Count);
            Assert.Equal(0, result.GetWcResult(12, 0).Ct);
            var curve = result.StandardResults.Single();
            Assert.Equal(5, curve.NumberOfValidStandard);
            // The standards follow Ct ≈ -3.32·log10(q) + constant, so the fitted slope lands near
            // -3.32.
            Assert.InRange(curve.Slop, -3.37, -3.27);
            // Well 10 holds 30000 copies and must be quantified within about ±7%, while the NTC
            // without a Ct gets 0.
            Assert.InRange(result.GetWcResult(10, 0).Concentration, 2.8e4, 3.2e4);
            Assert.Equal(0, result.GetWcResult(12, 0).Concentration);
            var replicate = result.ScResults.Single(r => r.SampleId == "U1");
            Assert.Equal(2, replicate.WellCount);
            // The U1 group averages wells 10 and 11, whose curves differ only by noise, so its
            // mean is close to well 10's Ct.
            Assert.Equal(result.GetWcResult(10, 0).Ct, replicate.CtMean, 1);
        }

        [Fact]
        public void Analyze_FollowsTheManualThresholdAndWellBaselineOfTheSettings()
        {
            var exp = AbsoluteWithStandards();
            service.AutoAnalyze(exp);
            var s = exp.Analysis.Setting.CtSetting.AssaySettings.Single();
            double autoCt = exp.Analysis.Result.GetWcResult(11, 0).Ct;
            // Turning the threshold to manual and raising it fourfold moves each crossing later,
            // since Ct = m - 1.5·ln(5000/T - 1). For example, moving T from 250 to 1000 takes ln
            // 19 ≈ 2.94 to ln 4 ≈ 1.39, about 2.3 cycles.
            s.AutomaticThreshold = false;
            s.Threshold *= 4;
            // Well 10's manual baseline ends at cycle 35, past its midpoint of 29.14, so the rise
            // enters its baseline and its Ct departs from its replicate's.
            s.WellSettings.Single(w => w.WellIndex == 10).AutoBaseline = false;
            s.WellSettings.Single(w => w.WellIndex == 10).BaselineEnd = 35;

            // PrepareAnalysisSetting runs before Analyze and must leave the manual threshold
            // untouched, which the assert after Analyze checks.
            AnalysisHelper.PrepareAnalysisSetting(exp);
            double threshold = s.Threshold;
            service.Analyze(exp);

            Assert.Equal(threshold, s.Threshold);
            Assert.True(exp.Analysis.Result.GetWcResult(11, 0).Ct > autoCt + 0.5);
            Assert.True(Math.Abs(exp.Analysis.Result.GetWcResult(10, 0).Ct - exp.Analysis.Result.GetWcResult(11, 0).Ct) > 0.5);
        }

        [Fact]
        public void PrepareAnalysisSetting_FollowsThePlateAndTheStagesWithData()
        {
            var exp = NewExperiment(ExperimentType.Absolute, "HBV:1", "IC:2");
            // Inserting a 5-cycle stage ahead turns the 40-cycle stage into stage 1.
            exp.Run_Program.Stages.Insert(0, new RunStage { StageType = RunStageType.Cycling, CycleCount = 5, Steps = { new RunStep { Temperature = 60, IsCollect = true } } });
            SetWell(exp, 3, "P1", AssayTaskType.Unknown, 0);
            SetWell(exp, 4, "P1", AssayTaskType.Unknown, 0, "HBV");

            // Both cycling stages can be analysed alone or together, and max reports the highest
            // index, 1.
            var stages = AnalysisHelper.GetCtAnalyzableStages(exp, out int max);
            Assert.Equal(new[] { "0", "1", "0,1" }, stages.Select(x => string.Join(",", x)));
            Assert.Equal(1, max);
            AnalysisHelper.PrepareAnalysisSetting(exp);
            var ct = exp.Analysis.Setting.CtSetting;
            // Without any reads the settings use stage 1. HBV's wells are 3 and 4, because both
            // carry its task.
            Assert.Equal(new[] { 1 }, ct.UsedStages);
            Assert.Equal(new[] { 3, 4 }, ct.AssaySettings.Find(exp.Detector_Collection[0].Assays[0], ExperimentType.Absolute).WellSettings.Select(w => w.WellIndex));

            // Clearing well 3 and adding a read only for stage 0 makes stage 0 the used one. It
            // also leaves HBV with well 4 only and drops IC's assay setting, as no well uses IC
            // any more.
            exp.Plate.Wells[3].Tasks.Clear();
            exp.RawData.Add(new RawFlrData { StageIndex = 0, CycleIndex = 0, Intensities = new[] { new double[96] } });
            AnalysisHelper.PrepareAnalysisSetting(exp);
            Assert.Equal(new[] { 0 }, ct.UsedStages);
            Assert.Equal(new[] { 4 }, ct.AssaySettings.Single().WellSettings.Select(w => w.WellIndex));
        }

        [Fact]
        public void ImportedStandardCurve_QuantifiesWellsOfAnotherExperiment()
        {
            var source = AbsoluteWithStandards();
            var target = NewExperiment(ExperimentType.Absolute, "HBV:1");
            SetWell(target, 0, "U1", AssayTaskType.Unknown, 0);
            AddAmplification(target, (ch, w) => ch == 0 && w == 0 ? Midpoint(3e4) : (double?)null);
            AnalysisHelper.PrepareAnalysisSetting(target);

            // The standards of source join target's analysis, and only the file name of the path
            // is recorded.
            AnalysisHelper.ImportStdCurve(target, source, "/data/std.xml");
            service.Analyze(target);

            Assert.Equal("std.xml", target.Analysis.Setting.StdCurveSetting.ImportedSetting.FileName);
            // Five imported standard wells get Cts, and their intensities follow target's 96
            // wells, 101 columns in all.
            Assert.Equal(5, target.Analysis.Result.ExWcResults.Count(r => r.Ct > 0));
            Assert.Equal(96 + 5, target.Analysis.CtData.Intensities[0][0].Length);
            Assert.InRange(target.Analysis.Result.GetWcResult(0, 0).Concentration, 2.8e4, 3.2e4);
            // Importing from target, which has no standard wells, raises ApplicationException.
            Assert.Throws<ApplicationException>(() => AnalysisHelper.ImportStdCurve(source, target, "none.xml"));
        }

        private static Experiment RelativeExperiment()
        {
            var exp = NewExperiment(ExperimentType.Relative, "TGT:1", "GAPDH:2");
            for (int i = 0; i < 3; i++)
            {
                SetWell(exp, i, "Ref", AssayTaskType.Unknown, 0);
                SetWell(exp, 12 + i, "S1", AssayTaskType.Unknown, 0);
            }
            // GAPDH rises at cycle 20 in every well. TGT rises at 25, 25.05 and 25.1 in the Ref
            // wells 0–2, and at 22, 22.05 and 22.1 in the S1 wells 12–14. So ΔCt is about 5.05 for
            // Ref and 2.05 for S1, giving ΔΔCt -3 and Rq 8.
            AddAmplification(exp, (ch, w) => ch == 1 ? 20 : w < 12 ? 25 + 0.05 * w : 22 + 0.05 * (w - 12));
            AnalysisHelper.PrepareAnalysisSetting(exp);
            exp.Analysis.Setting.RqSetting.ReferenceSampleId = "Ref";
            exp.Analysis.Setting.RqSetting.EndogenousControlDetectors = new[] { "GAPDH" };
            return exp;
        }

        [Fact]
        public void DeltaDeltaCt_GivesRqAgainstTheReferenceSample()
        {
            var exp = RelativeExperiment();
            service.Analyze(exp);

            var results = exp.Analysis.Result.RqResult.SdResults;
            // There are two results, one per sample, since the control GAPDH gives no row of its
            // own.
            Assert.Equal(2, results.Count);
            var s1 = results.Single(r => r.SampleId == "S1");
            Assert.Equal("TGT", s1.DetectorName);
            Assert.InRange(s1.Avg, 7.7, 8.3);
            Assert.InRange(s1.DeltaDeltaCt.Value, -3.05, -2.95);
            Assert.True(s1.Min < s1.Avg && s1.Avg < s1.Max);
            // The reference sample is compared with itself, so its Rq is 1.
            Assert.Equal(1, results.Single(r => r.SampleId == "Ref").Avg, 6);
        }

        [Theory]
        [InlineData("Analysis.NoReferenceSample")]
        [InlineData("Analysis.NoEndogenousControl")]
        [InlineData("Analysis.NoStandardCurveA")]
        public void RelativeQuantification_UnusableSettingFailsAnalyzeButNotAutoAnalyze(string message)
        {
            var exp = RelativeExperiment();
            var rq = exp.Analysis.Setting.RqSetting;
            // Each case breaks one setting: no reference sample, no control detector, or the
            // standard-curve algorithm in an experiment without standard wells.
            if (message == "Analysis.NoReferenceSample")
                rq.ReferenceSampleId = null;
            else if (message == "Analysis.NoEndogenousControl")
                rq.EndogenousControlDetectors = new string[0];
            else
                rq.Algorithm = RqAnalysisAlgorithm.StandardCurve;

            // Analyze stops with the localized message naming the target TGT and writes no well
            // results.
            var ex = Assert.Throws<ApplicationException>(() => service.Analyze(exp));
            Assert.Equal(I18nHelper.GetMessage(message, "TGT"), ex.Message);
            Assert.Empty(exp.Analysis.Result.WcResults);

            // AutoAnalyze goes on with the same setting: every well gets a Ct and the RQ results
            // stay empty.
            service.AutoAnalyze(exp);
            Assert.Empty(exp.Analysis.Result.RqResult.SdResults);
            Assert.All(exp.Analysis.Result.WcResults, r => Assert.True(r.Ct > 0));
        }

        [Theory]
        [InlineData(30, 34, SnpGenotype.Homo1)]
        [InlineData(34, 30, SnpGenotype.Homo2)]
        [InlineData(30, 30, SnpGenotype.Hetero)]
        [InlineData(32, 32, SnpGenotype.Hetero)]
        [InlineData(34, 34, SnpGenotype.NTC)]
        [InlineData(0, 0, SnpGenotype.NTC)]
        [InlineData(0, 25, SnpGenotype.Homo2)]
        [InlineData(33, 32, SnpGenotype.Undetermined)]
        public void SnpCtCalls_FollowTheQuadrants(double x, double y, SnpGenotype expected)
        {
            // The first two arguments are the allele Cts, followed by 32 and 32, which these cases
            // split on, and then 41 and 41. A Ct of 0 acts like one beyond the threshold, and a Ct
            // equal to the threshold counts as within it, so 32, 32 gives Hetero. The case 33, 32
            // is expected to be Undetermined although only y is within.
            Assert.Equal(expected, SnpCalls.ByCt(x, y, 32, 32, 41, 41));
        }

        [Fact]
        public void Snp_CallsEachWellFromItsAllelesAndKeepsManualCalls()
        {
            var exp = NewExperiment(ExperimentType.SNP, "rs1:1,2");
            for (int w = 0; w < 4; w++)
                SetWell(exp, w, "P" + w, AssayTaskType.Unknown, 0);
            // Well 0 allele 1 only, well 1 allele 2 only, well 2 both, well 3 neither.
            AddAmplification(exp, (ch, w) => w == 2 || w == ch ? 24 : (double?)null);
            service.AutoAnalyze(exp);

            var calls = exp.Analysis.Result.SnpResult.WdResults.OrderBy(r => r.WellIndex).Select(r => r.Genotype).ToArray();
            Assert.Equal(new[] { SnpGenotype.Homo1, SnpGenotype.Homo2, SnpGenotype.Hetero, SnpGenotype.NTC }, calls);
            Assert.Equal(37, exp.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold);

            var setting = exp.Analysis.Setting.SnpSetting.DetectorSettings[0];
            var manual = exp.Analysis.Result.SnpResult.WdResults.First(r => r.WellIndex == 3);
            manual.Genotype = SnpGenotype.Homo1;
            manual.IsManual = true;
            setting.IsKeepManualCalls = true;
            // With IsKeepManualCalls set, re-running the calls after a setting change keeps the
            // manual Homo1 for well 3, which the data alone would call NTC.
            service.ExcuteForSnpSettingChanged(exp);
            Assert.Equal(SnpGenotype.Homo1, exp.Analysis.Result.SnpResult.WdResults.First(r => r.WellIndex == 3).Genotype);

            setting.IsKeepManualCalls = false;
            setting.DataKind = SnpAnalysisDataKind.Fluorescence;
            // Switching to fluorescence calls at cycle index 39, the last read, stores that cycle.
            // With manual calls no longer kept, well 3 returns to NTC among the same calls as the
            // Ct-based ones.
            service.ExcuteForSnpCycleChanged(exp, 39);
            Assert.Equal(39, setting.CycleIndex);
            calls = exp.Analysis.Result.SnpResult.WdResults.OrderBy(r => r.WellIndex).Select(r => r.Genotype).ToArray();
            Assert.Equal(new[] { SnpGenotype.Homo1, SnpGenotype.Homo2, SnpGenotype.Hetero, SnpGenotype.NTC }, calls);
        }

        /// <summary>Melt reads (stage 1); tm(well) gives the product's Tm, null for a flat curve with small noise.</summary>
        private static void AddMelt(Experiment exp, Func<int, double?> tm)
        {
            // A melting stage from 65 to 95 collecting every 0.5 becomes stage 1. Its 60 reads sit
            // at 65.5, 66, … 95, so the first read is one step above the start.
            exp.Run_Program.Stages.Add(new RunStage
            {
                StageType = RunStageType.Melting,
                Steps = { new RunStep { Temperature = 65 }, new RunStep { Temperature = 95, IsCollect = true, LadderSet = 0.5 } },
            });
            for (int i = 0; i < 60; i++)
            {
                var t = 65.5 + 0.5 * i;
                // A product gives 1000 + 8000/(1 + exp((t - m)/0.7)), dropping 8000 around its Tm,
                // while a flat well keeps 1000 with ±3 of sine noise. Only one channel is read.
                var read = new[] { Enumerable.Range(0, 96).Select(w => tm(w) is double m ? 1000 + 8000 / (1 + Math.Exp((t - m) / 0.7)) : 1000 + 3 * Math.Sin(7 * i + w)).ToArray() };
                exp.RawData.Add(new RawFlrData { StageIndex = 1, CycleIndex = i, Intensities = read });
            }
        }

        [Fact]
        public void Melt_FindsEachWellsTmAndHrmGroupsTheCurves()
        {
            var exp = NewExperiment(ExperimentType.HRM, "Gene:1");
            for (int w = 0; w < 4; w++)
                SetWell(exp, w, "P" + w, AssayTaskType.Unknown, 0);
            // Wells 0–1 melt at 80 and wells 2–3 at 84, so the analysis should form two groups.
            AddMelt(exp, w => w < 2 ? 80 : 84);
            service.AutoAnalyze(exp);

            var wells = exp.Analysis.Result.MeltResult.AssayResults.Single().WcResults;
            Assert.Equal(4, wells.Count);
            // Start and end are the first and last reads, 65.5 and 95.
            Assert.Equal(65.5, wells[0].StartTemp, 6);
            Assert.Equal(95, wells[0].EndTemp, 6);
            Assert.InRange(wells[0].Peaks.Single().Temp, 79.8, 80.2);
            Assert.InRange(wells[3].Peaks.Single().Temp, 83.8, 84.2);

            var hrm = exp.Analysis.Result.HRMResults;
            Assert.Equal(new[] { 0, 0, 1, 1 }, hrm.Select(r => r.GroupIndex));
            Assert.Equal(100, hrm[0].Normalized[0], 0);
            // Index 35 is 65.5 + 17.5 = 83. There the Tm 80 wells have mostly melted and the Tm 84
            // wells have not, so their differences have opposite signs beyond ±5.
            Assert.True(hrm[0].Differences[35] < -5 && hrm[3].Differences[35] > 5);
            // The pre-melt window is expected to end at 66.5, the third read.
            Assert.Equal(66.5, exp.Analysis.Setting.HRMSetting.HRMAssaySettings[0].PreMeltStop, 6);
        }

        [Fact]
        public void Melt_FlatWellBesideAProductGetsNoPeak()
        {
            var exp = NewExperiment(ExperimentType.Melting, "Gene:1");
            SetWell(exp, 0, "P0", AssayTaskType.Unknown, 0);
            SetWell(exp, 1, "NTC", AssayTaskType.Unknown, 0);
            AddMelt(exp, w => w == 0 ? 80 : (double?)null);
            service.AutoAnalyze(exp);

            var wells = exp.Analysis.Result.MeltResult.AssayResults.Single().WcResults;
            Assert.InRange(wells[0].Peaks.Single().Temp, 79.8, 80.2);
            // The flat NTC beside a product must yield no peak, so its ±3 noise is not taken for a
            // melt.
            Assert.Empty(wells[1].Peaks);
        }
    }
}
