using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    public class AnalysisTests
    {
        internal const double Amplitude = 5000, Slope = 1.5;

        /// <summary>Background 1000 with a slight drift, a sigmoid of midpoint c0 and small fixed noise.</summary>
        internal static double[] Sigmoid(double c0, int cycles = 40, int seed = 1, double amplitude = Amplitude)
        {
            var rnd = new Random(seed);
            return Enumerable.Range(1, cycles)
                .Select(c => 1000 + 2.0 * c + amplitude / (1 + Math.Exp(-(c - c0) / Slope)) + (rnd.NextDouble() - 0.5) * 4)
                .ToArray();
        }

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
            var expected = c0 - Slope * Math.Log(Amplitude / threshold - 1);
            var ct = Amplification.Ct(Baselined(Sigmoid(c0)), threshold);
            Assert.NotNull(ct);
            Assert.InRange(ct.Value, expected - 0.1, expected + 0.1);
        }

        [Fact]
        public void Ct_FlatWellHasNone()
        {
            var flat = Baselined(Sigmoid(25, amplitude: 0));
            Assert.Null(Amplification.Ct(flat, 500));
        }

        [Fact]
        public void AutoThreshold_KeepsTheCtSpacingOfTheCurvesAndSkipsFlatWells()
        {
            var raws = new[] { Sigmoid(20, seed: 2), Sigmoid(27, seed: 3), Sigmoid(32, seed: 4), Sigmoid(25, seed: 5, amplitude: 0) };
            var ranges = raws.Select(r => { Amplification.AutoBaselineRange(r, out var s, out var e); return new[] { s, e }; }).ToList();
            Assert.Equal(40, ranges[3][1]);
            var curves = raws.Select((r, i) => Amplification.SubtractBaseline(r, ranges[i][0], ranges[i][1])).ToList();
            var threshold = Amplification.AutoThreshold(curves, ranges);
            Assert.NotNull(threshold);
            var cts = curves.Select(c => Amplification.Ct(c, threshold.Value)).ToArray();
            Assert.InRange(cts[1].Value - cts[0].Value, 6.9, 7.1);
            Assert.InRange(cts[2].Value - cts[1].Value, 4.9, 5.1);
            Assert.Null(cts[3]);
            Assert.Null(Amplification.AutoThreshold(new[] { curves[3] }, new[] { ranges[3] }));
        }

        [Fact]
        public void StandardCurve_FitGivesTheBuiltSlopeEfficiencyAndQuantities()
        {
            var quantities = new[] { 1e2, 1e3, 1e4, 1e5, 1e6 };
            var cts = quantities.Select(q => -3.32 * Math.Log10(q) + 38).ToArray();
            var fit = StandardCurve.Fit(quantities, cts);
            Assert.Equal(-3.32, fit.Slope, 6);
            Assert.Equal(38, fit.Intercept, 6);
            Assert.Equal(1, fit.R2, 6);
            Assert.Equal(Math.Pow(10, 1 / 3.32) - 1, StandardCurve.Efficiency(fit.Slope), 6);
            Assert.Equal(5e3, StandardCurve.Quantity(-3.32 * Math.Log10(5e3) + 38, fit.Slope, fit.Intercept), 3);
            Assert.Throws<ArgumentException>(() => StandardCurve.Fit(new[] { 1e3 }, new[] { 28.0 }));
        }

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
            var reference = RelativeQuantification.DeltaCt(new[] { 23.0, 23.1, 22.9 }, new[] { 15.0, 15.1, 14.9 });
            Assert.Equal(8, reference, 9);
            var target = new[] { 20.0, 20.2, 19.8 };
            var control = new[] { 15.0, 15.1, 14.9 };

            var bySd = RelativeQuantification.DeltaDeltaCt(target, control, reference, 0, 1);
            Assert.Equal(-3, bySd.DeltaDeltaCt, 9);
            Assert.Equal(8, bySd.Rq, 9);
            var sd = Math.Sqrt(0.04 + 0.01);
            Assert.Equal(sd, bySd.DeltaCtSD, 9);
            Assert.Equal(Math.Pow(2, 3 - sd), bySd.Min, 9);
            Assert.Equal(Math.Pow(2, 3 + sd), bySd.Max, 9);

            var byConfidence = RelativeQuantification.DeltaDeltaCt(target, control, reference, 95, 0);
            var margin = 2.7764 * Math.Sqrt(0.04 / 3 + 0.01 / 3);
            Assert.Equal(Math.Pow(2, 3 - margin), byConfidence.Min, 3);

            var single = RelativeQuantification.DeltaDeltaCt(new[] { 20.0 }, new[] { 15.0 }, reference, 95, 0);
            Assert.Equal(single.Rq, single.Min);
        }

        [Fact]
        public void StandardCurveMethod_GivesNormalizedQuantityRelativeToTheReference()
        {
            var referenceNq = RelativeQuantification.NormalizedQuantity(new[] { 100.0 }, new[] { 1000.0 });
            var r = RelativeQuantification.StandardCurveMethod(new[] { 400.0, 600.0 }, new[] { 1000.0, 1000.0 }, referenceNq, 0, 2);
            Assert.Equal(0.5, r.NormalizedQuantityMean, 9);
            Assert.Equal(5, r.Rq, 9);
            var cv = Math.Sqrt(2) * 100 / 500;
            Assert.Equal(0.5 * cv, r.NormalizedQuantityStdDev, 9);
            Assert.Equal(5 + 2 * 5 * cv, r.Max, 9);
        }

        internal static double[] MeltCurve(double[] temps, params double[] tms) =>
            temps.Select(t => 3000 - 10 * t + tms.Sum(tm => 2000 / (1 + Math.Exp((t - tm) / 0.8)))).ToArray();

        [Fact]
        public void Melt_NegativeDerivativePeaksAtTheKnownTm()
        {
            var temps = Melt.Temperatures(65, 95, 151);
            var derivative = Melt.Derivative(temps, MeltCurve(temps, 82.3), 1);
            Assert.InRange(Melt.Tm(temps, derivative), 82.2, 82.4);
            Assert.Empty(Melt.Peaks(temps, Melt.Derivative(temps, MeltCurve(temps, 82.3), -1)));

            var twoPeaks = Melt.Peaks(temps, Melt.Derivative(temps, MeltCurve(temps, 76, 86), 1));
            Assert.Equal(2, twoPeaks.Length);
            Assert.Equal(new[] { 76.0, 86.0 }, twoPeaks.Select(p => Math.Round(p.Temp)).OrderBy(t => t));
        }

        [Fact]
        public void Hrm_NormalizesBetweenPreAndPostMeltLinesAndDiffersFromReference()
        {
            var temps = Melt.Temperatures(70, 90, 201);
            var curve = MeltCurve(temps, 80);
            var n = Hrm.Normalize(temps, curve, 70, 72, 88, 90);
            Assert.Equal(100, n[0], 1);
            Assert.Equal(0, n[200], 1);
            Assert.Equal(50, n[100], 1);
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
            var t = TaCalculator.Calculate(forward, reverse);
            Assert.Equal(tmF, t.Forward, 1);
            Assert.Equal(tmR, t.Reverse, 1);
            Assert.Equal((tmF + tmR) / 2, t.Average, 1);
            Assert.Equal(Math.Min(tmF, tmR) - 5, t.Anneling, 1);
        }

        [Fact]
        public void TaCalculator_OnePrimerOrBadInput()
        {
            var t = TaCalculator.Calculate("", "ACGTACGTAC");
            Assert.True(double.IsNaN(t.Forward) && double.IsNaN(t.Average));
            Assert.Equal(25, t.Anneling, 6);
            Assert.Throws<ApplicationException>(() => TaCalculator.Calculate("ACGUX", ""));
            Assert.Throws<ApplicationException>(() => TaCalculator.Calculate("", ""));
        }
    }
}
