/*
 * Supplies the numeric helpers used by the curve code: a least-squares line, the sample standard
 * deviation and a two-sided Student t quantile. The t quantile is found by bisection on t, where
 * each trial evaluates the regularized incomplete beta function through a continued fraction and a
 * log-gamma series. Fit throws on fewer than two points, on x and y of different lengths, or when
 * all x are equal, so callers need at least two distinct x values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms
{
    /// <summary>
    /// A default instance has slope 0 and intercept 0, so setting only Intercept gives a constant
    /// line.
    /// </summary>
    public struct LinearFit
    {
        public double Slope;
        public double Intercept;
        /// <summary>
        /// Squared correlation of x and y; it is set to 1 when all y values are equal.
        /// </summary>
        public double R2;

        public double ValueAt(double x) => Slope * x + Intercept;
    }

    public static class Statistics
    {
        public static double Mean(IEnumerable<double> values) => values.Average();

        /// <summary>Sample standard deviation (n - 1); NaN for fewer than two values.</summary>
        public static double StdDev(IList<double> values)
        {
            // Returns NaN rather than 0, so callers must test with double.IsNaN before using the
            // result.
            if (values.Count < 2)
                return double.NaN;
            var mean = values.Average();
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
        }

        /// <summary>Least squares line y = Slope * x + Intercept; needs two distinct x values.</summary>
        public static LinearFit Fit(IList<double> x, IList<double> y)
        {
            int n = x.Count;
            if (n < 2 || y.Count != n)
                throw new ArgumentException("At least two points are needed for a line.");
            double mx = x.Average(), my = y.Average(), sxx = 0, sxy = 0, syy = 0;
            for (int i = 0; i < n; i++)
            {
                sxx += (x[i] - mx) * (x[i] - mx);
                sxy += (x[i] - mx) * (y[i] - my);
                syy += (y[i] - my) * (y[i] - my);
            }
            // When all x are equal, sxx is 0 and the slope would be infinite or NaN.
            if (sxx == 0)
                throw new ArgumentException("The x values of a line must differ.");
            var slope = sxy / sxx;
            // Example: for (1,1), (2,2), (3,3), sxx = 2, sxy = 2 and syy = 2, giving slope 1,
            // intercept 0 and R2 1.
            return new LinearFit { Slope = slope, Intercept = my - slope * mx, R2 = syy == 0 ? 1 : sxy * sxy / (sxx * syy) };
        }

        /// <summary>Two-sided Student t quantile: P(|T| &lt;= t) = level for df degrees of freedom (level in 0..1).</summary>
        public static double StudentTQuantile(double level, double df)
        {
            if (df <= 0 || level <= 0 || level >= 1)
                throw new ArgumentOutOfRangeException(nameof(level));
            // The bracket [0, 1e6] is halved 200 times, which shrinks it far below double
            // precision.
            double lo = 0, hi = 1e6;
            for (int i = 0; i < 200; i++)
            {
                var t = (lo + hi) / 2;
                // This tail equals P(|T| > t) and falls as t grows, so a tail still above 1 -
                // level means the quantile lies above t.
                var tail = IncompleteBeta(df / 2, 0.5, df / (df + t * t));
                if (tail > 1 - level) lo = t; else hi = t;
            }
            return (lo + hi) / 2;
        }

        /// <summary>
        /// Regularized incomplete beta I_x(a, b), clamped to 0 and 1 outside the open interval.
        /// </summary>
        private static double IncompleteBeta(double a, double b, double x)
        {
            if (x <= 0) return 0;
            if (x >= 1) return 1;
            var front = Math.Exp(LogGamma(a + b) - LogGamma(a) - LogGamma(b) + a * Math.Log(x) + b * Math.Log(1 - x));
            // Beyond (a + 1) / (a + b + 2), the symmetry I_x(a, b) = 1 - I_(1-x)(b, a) is used,
            // because the continued fraction converges quickly only below that point.
            if (x < (a + 1) / (a + b + 2))
                return front * BetaFraction(a, b, x) / a;
            return 1 - front * BetaFraction(b, a, 1 - x) / b;
        }

        /// <summary>
        /// Lentz-style evaluation of the continued fraction, where tiny keeps every divisor away
        /// from zero. Each round m applies an even term and then an odd term. It stops after an odd
        /// term once the update factor is within 1e-14 of 1, and otherwise returns after 300
        /// rounds.
        /// </summary>
        private static double BetaFraction(double a, double b, double x)
        {
            const double tiny = 1e-300;
            double c = 1, d = 1 - (a + b) * x / (a + 1);
            d = 1 / (Math.Abs(d) < tiny ? tiny : d);
            double h = d;
            for (int m = 1; m <= 300; m++)
            {
                for (int k = 0; k < 2; k++)
                {
                    double num = k == 0
                        ? m * (b - m) * x / ((a + 2 * m - 1) * (a + 2 * m))
                        : -(a + m) * (a + b + m) * x / ((a + 2 * m) * (a + 2 * m + 1));
                    d = 1 + num * d;
                    d = 1 / (Math.Abs(d) < tiny ? tiny : d);
                    c = 1 + num / c;
                    if (Math.Abs(c) < tiny) c = tiny;
                    h *= d * c;
                    if (k == 1 && Math.Abs(d * c - 1) < 1e-14) return h;
                }
            }
            return h;
        }

        /// <summary>
        /// Series approximation of ln Gamma(x) for positive x.
        /// </summary>
        private static double LogGamma(double x)
        {
            double[] g = { 76.18009172947146, -86.50532032941677, 24.01409824083091, -1.231739572450155, 0.1208650973866179e-2, -0.5395239384953e-5 };
            double y = x, tmp = x + 5.5;
            tmp -= (x + 0.5) * Math.Log(tmp);
            double ser = 1.000000000190015;
            foreach (var c in g)
                ser += c / ++y;
            return -tmp + Math.Log(2.5066282746310005 * ser / x);
        }
    }
}
