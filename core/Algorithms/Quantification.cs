using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms
{
    public static class StandardCurve
    {
        /// <summary>Ct = Slope * log10(quantity) + Intercept.</summary>
        public static LinearFit Fit(IList<double> quantities, IList<double> cts) =>
            Statistics.Fit(quantities.Select(Math.Log10).ToList(), cts);

        /// <summary>Amplification efficiency as a fraction (1 = doubling each cycle).</summary>
        public static double Efficiency(double slope) => Math.Pow(10, -1 / slope) - 1;

        public static double Quantity(double ct, double slope, double intercept) => Math.Pow(10, (ct - intercept) / slope);
    }

    /// <summary>Replicate statistics of one sample and target against its endogenous control.</summary>
    public sealed class RqStats
    {
        public double DeltaCtMean { get; set; }
        public double DeltaCtSD { get; set; }
        public double DeltaDeltaCt { get; set; }
        public double NormalizedQuantityMean { get; set; }
        public double NormalizedQuantityStdDev { get; set; }
        public double Rq { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
    }

    /// <summary>
    /// Relative quantification. The error range is either a confidence level in percent (t distribution on the
    /// standard error) or a number of standard deviations; with neither (or a single replicate) Min = Max = RQ.
    /// </summary>
    public static class RelativeQuantification
    {
        /// <summary>ΔCt = mean Ct(target) - mean Ct(control) of one sample; the reference sample's ΔCt is passed on.</summary>
        public static RqStats DeltaDeltaCt(IList<double> targetCts, IList<double> controlCts, double referenceDeltaCt,
            double confidenceLevel, int standardDeviations)
        {
            var dct = targetCts.Average() - controlCts.Average();
            var sdT = Sd0(targetCts);
            var sdC = Sd0(controlCts);
            var sd = Math.Sqrt(sdT * sdT + sdC * sdC);
            var se = Math.Sqrt(sdT * sdT / targetCts.Count + sdC * sdC / controlCts.Count);
            var ddct = dct - referenceDeltaCt;
            var margin = Margin(sd, se, targetCts.Count + controlCts.Count - 2, confidenceLevel, standardDeviations);
            return new RqStats
            {
                DeltaCtMean = dct,
                DeltaCtSD = sd,
                DeltaDeltaCt = ddct,
                Rq = Math.Pow(2, -ddct),
                Min = Math.Pow(2, -(ddct + margin)),
                Max = Math.Pow(2, -(ddct - margin)),
            };
        }

        public static double DeltaCt(IList<double> targetCts, IList<double> controlCts) => targetCts.Average() - controlCts.Average();

        /// <summary>Standard-curve method: normalized quantity = mean quantity(target) / mean quantity(control), RQ relative to the reference's.</summary>
        public static RqStats StandardCurveMethod(IList<double> targetQuantities, IList<double> controlQuantities,
            double referenceNormalizedQuantity, double confidenceLevel, int standardDeviations)
        {
            double mT = targetQuantities.Average(), mC = controlQuantities.Average();
            double cvT = Sd0(targetQuantities) / mT, cvC = Sd0(controlQuantities) / mC;
            var nq = mT / mC;
            var cv = Math.Sqrt(cvT * cvT + cvC * cvC);
            var cvSe = Math.Sqrt(cvT * cvT / targetQuantities.Count + cvC * cvC / controlQuantities.Count);
            var rq = nq / referenceNormalizedQuantity;
            var margin = rq * Margin(cv, cvSe, targetQuantities.Count + controlQuantities.Count - 2, confidenceLevel, standardDeviations);
            return new RqStats
            {
                NormalizedQuantityMean = nq,
                NormalizedQuantityStdDev = nq * cv,
                Rq = rq,
                Min = Math.Max(0, rq - margin),
                Max = rq + margin,
            };
        }

        public static double NormalizedQuantity(IList<double> targetQuantities, IList<double> controlQuantities) =>
            targetQuantities.Average() / controlQuantities.Average();

        private static double Margin(double sd, double se, int df, double confidenceLevel, int standardDeviations)
        {
            if (confidenceLevel > 0)
                return df > 0 && se > 0 ? Statistics.StudentTQuantile(confidenceLevel / 100, df) * se : 0;
            return standardDeviations > 0 ? standardDeviations * sd : 0;
        }

        private static double Sd0(IList<double> values) => values.Count < 2 ? 0 : Statistics.StdDev(values);
    }
}
