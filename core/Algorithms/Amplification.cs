using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms
{
    /// <summary>
    /// Amplification curves indexed by cycle (index 0 = cycle 1). Baseline cycles and Ct are 1-based cycle numbers.
    /// </summary>
    public static class Amplification
    {
        public const int DefaultBaselineStart = 3;
        public const int DefaultBaselineEnd = 15;

        /// <summary>
        /// Baseline cycles for a curve: from cycle 3 up to a few cycles before the steepest bend of an amplifying
        /// curve; a curve that does not stand clearly out of its noise around a straight line takes every cycle from the start.
        /// </summary>
        public static void AutoBaselineRange(double[] curve, out int start, out int end)
        {
            int n = curve.Length;
            start = Math.Min(DefaultBaselineStart, Math.Max(1, n - 2));
            end = n;
            if (n < 8)
                return;
            var s = Smooth(curve, 1);
            // Noise SD from second differences, which drift and slow trends do not reach (var = 6 sigma^2).
            var d2s = new double[n - 2];
            for (int i = 1; i < n - 1; i++)
                d2s[i - 1] = Math.Abs(curve[i + 1] - 2 * curve[i] + curve[i - 1]);
            var noise = 1.4826 * Median(d2s) / Math.Sqrt(6);
            var cycles = Enumerable.Range(1, n).Select(c => (double)c).ToList();
            var trend = Statistics.Fit(cycles, s);
            if (s.Select((v, i) => Math.Abs(v - trend.ValueAt(i + 1))).Max() <= 10 * noise)
                return;
            int bend = -1;
            double best = 0;
            for (int i = start; i < n - 1; i++)
            {
                var d2 = s[i + 1] - 2 * s[i] + s[i - 1];
                if (d2 > best)
                {
                    best = d2;
                    bend = i;
                }
            }
            if (bend < 0)
                return;
            end = Math.Max(start + 2, Math.Min(n, bend + 1 - 5));
            // The early rise is trimmed off: while the last baseline cycle stands 3 noise SDs above the line, drop it.
            while (end > start + 2)
            {
                var line = Statistics.Fit(cycles.Skip(start - 1).Take(end - start + 1).ToList(), curve.Skip(start - 1).Take(end - start + 1).ToList());
                if (curve[end - 1] - line.ValueAt(end) <= 3 * noise)
                    break;
                end--;
            }
        }

        /// <summary>The curve minus the straight line fitted through its baseline cycles [start, end].</summary>
        public static double[] SubtractBaseline(double[] curve, int start, int end)
        {
            int n = curve.Length;
            if (n == 0)
                return new double[0];
            start = Math.Max(1, Math.Min(start, n));
            end = Math.Max(start, Math.Min(end, n));
            var result = new double[n];
            if (end - start < 1)
            {
                for (int i = 0; i < n; i++)
                    result[i] = curve[i] - curve[start - 1];
                return result;
            }
            var xs = new List<double>();
            var ys = new List<double>();
            for (int c = start; c <= end; c++)
            {
                xs.Add(c);
                ys.Add(curve[c - 1]);
            }
            var line = Statistics.Fit(xs, ys);
            for (int i = 0; i < n; i++)
                result[i] = curve[i] - line.ValueAt(i + 1);
            return result;
        }

        /// <summary>
        /// Threshold for baseline-subtracted curves: ten standard deviations of the baseline noise, kept within
        /// the exponential phase (at least 5 % and at most 20 % of the lowest clear plateau); null when no curve amplifies.
        /// </summary>
        public static double? AutoThreshold(IList<double[]> curves, IList<int[]> baselineRanges)
        {
            var noise = new List<double>();
            var plateaus = new List<double>();
            for (int k = 0; k < curves.Count; k++)
            {
                var c = curves[k];
                if (c.Length == 0)
                    continue;
                int s = baselineRanges[k][0], e = baselineRanges[k][1];
                for (int i = s; i <= e && i <= c.Length; i++)
                    noise.Add(c[i - 1]);
                var plateau = c.Skip(Math.Max(0, c.Length - 3)).Average();
                var sd = Statistics.StdDev(c.Skip(s - 1).Take(e - s + 1).ToList());
                if (plateau > 20 * (double.IsNaN(sd) ? 0 : sd) && plateau > 0 && e < c.Length)
                    plateaus.Add(plateau);
            }
            if (plateaus.Count == 0)
                return null;
            var noiseSd = noise.Count > 1 ? Statistics.StdDev(noise) : 0;
            var low = plateaus.Min();
            return Math.Min(Math.Max(10 * noiseSd, 0.05 * low), 0.2 * low);
        }

        /// <summary>
        /// Cycle where the curve last rises through the threshold, interpolated linearly between the two cycles
        /// around the crossing; null when it never crosses or ends below the threshold.
        /// </summary>
        public static double? Ct(double[] curve, double threshold)
        {
            int n = curve.Length;
            if (n < 2 || curve[n - 1] < threshold)
                return null;
            for (int i = n - 2; i >= 0; i--)
            {
                if (curve[i] < threshold && curve[i + 1] >= threshold)
                    return i + 1 + (threshold - curve[i]) / (curve[i + 1] - curve[i]);
            }
            return null;
        }

        /// <summary>
        /// Ct on the four-parameter logistic a + b / (1 + exp(-(cycle - c) / d)) fitted to the curve by Levenberg-Marquardt;
        /// null when the fitted curve does not reach the threshold.
        /// </summary>
        public static double? FittedCt(double[] curve, double threshold)
        {
            int n = curve.Length;
            if (n < 6)
                return null;
            double min = curve.Min(), max = curve.Max();
            var p = new[] { min, max - min, Array.FindIndex(curve, v => v >= (min + max) / 2) + 1.0, 1.5 };
            double lambda = 1e-3, sse = Sse(curve, p);
            for (int iter = 0; iter < 300 && lambda < 1e12; iter++)
            {
                var jtj = new double[4, 4];
                var jtr = new double[4];
                for (int i = 0; i < n; i++)
                {
                    double x = i + 1, e = 1 / (1 + Math.Exp(-(x - p[2]) / p[3])), ds = p[1] * e * (1 - e) / p[3];
                    var g = new[] { 1, e, -ds, -ds * (x - p[2]) / p[3] };
                    var r = curve[i] - p[0] - p[1] * e;
                    for (int a = 0; a < 4; a++)
                    {
                        jtr[a] += g[a] * r;
                        for (int b = 0; b < 4; b++)
                            jtj[a, b] += g[a] * g[b];
                    }
                }
                for (int a = 0; a < 4; a++)
                    jtj[a, a] *= 1 + lambda;
                var step = Solve(jtj, jtr);
                var q = step == null ? null : p.Select((v, k) => v + step[k]).ToArray();
                var qs = q == null || q[3] <= 0.05 ? double.PositiveInfinity : Sse(curve, q);
                if (qs >= sse)
                {
                    lambda *= 10;
                    continue;
                }
                var settled = sse - qs <= 1e-12 * sse;
                p = q;
                sse = qs;
                lambda /= 10;
                if (settled)
                    break;
            }
            if (p[1] <= 0 || threshold <= p[0] || threshold >= p[0] + p[1])
                return null;
            return p[2] - p[3] * Math.Log(p[1] / (threshold - p[0]) - 1);
        }

        private static double Sse(double[] curve, double[] p)
        {
            double sum = 0;
            for (int i = 0; i < curve.Length; i++)
            {
                var r = curve[i] - p[0] - p[1] / (1 + Math.Exp(-(i + 1 - p[2]) / p[3]));
                sum += r * r;
            }
            return sum;
        }

        private static double[] Solve(double[,] m, double[] v)
        {
            int n = v.Length;
            var a = (double[,])m.Clone();
            var b = (double[])v.Clone();
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
                if (Math.Abs(a[pivot, col]) < 1e-300)
                    return null;
                for (int k = 0; k < n; k++)
                {
                    var t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                }
                var tb = b[col]; b[col] = b[pivot]; b[pivot] = tb;
                for (int r = col + 1; r < n; r++)
                {
                    var f = a[r, col] / a[col, col];
                    for (int k = col; k < n; k++)
                        a[r, k] -= f * a[col, k];
                    b[r] -= f * b[col];
                }
            }
            var x = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                var sum = b[r];
                for (int k = r + 1; k < n; k++)
                    sum -= a[r, k] * x[k];
                x[r] = sum / a[r, r];
            }
            return x;
        }

        /// <summary>Centred moving average over 2 * half + 1 points (shrinking at the ends).</summary>
        public static double[] Smooth(double[] data, int half)
        {
            var result = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                int a = Math.Max(0, i - half), b = Math.Min(data.Length - 1, i + half);
                double sum = 0;
                for (int j = a; j <= b; j++)
                    sum += data[j];
                result[i] = sum / (b - a + 1);
            }
            return result;
        }

        private static double Median(double[] values)
        {
            if (values.Length == 0)
                return 0;
            var sorted = values.OrderBy(v => v).ToArray();
            int m = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[m] : (sorted[m - 1] + sorted[m]) / 2;
        }
    }
}
