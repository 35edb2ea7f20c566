using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms
{
    public static class Melt
    {
        /// <summary>
        /// Smoothed derivative by temperature. sign 1 gives -dF/dT (peaks where the signal falls), -1 gives dF/dT.
        /// </summary>
        public static double[] Derivative(double[] temps, double[] intensities, int sign)
        {
            int n = intensities.Length;
            var result = new double[n];
            if (n < 2)
                return result;
            var s = Amplification.Smooth(intensities, 2);
            for (int i = 0; i < n; i++)
            {
                int a = Math.Max(0, i - 1), b = Math.Min(n - 1, i + 1);
                var dt = temps[b] - temps[a];
                result[i] = dt == 0 ? 0 : -sign * (s[b] - s[a]) / dt;
            }
            return Amplification.Smooth(result, 1);
        }

        /// <summary>
        /// Local maxima of a derivative curve that reach at least minFraction of its highest point, highest first;
        /// temperature and height are refined by a parabola through the three points around each maximum.
        /// </summary>
        public static (double Temp, double Derivative)[] Peaks(double[] temps, double[] derivative, double minFraction = 0.1)
        {
            var peaks = new List<(double, double)>();
            if (derivative.Length < 3)
                return peaks.ToArray();
            var limit = derivative.Max() * minFraction;
            for (int i = 1; i < derivative.Length - 1; i++)
            {
                double y0 = derivative[i - 1], y1 = derivative[i], y2 = derivative[i + 1];
                if (y1 <= 0 || y1 < limit || y1 <= y0 || y1 < y2)
                    continue;
                var denom = y0 - 2 * y1 + y2;
                var offset = denom == 0 ? 0 : 0.5 * (y0 - y2) / denom;
                var step = (temps[i + 1] - temps[i - 1]) / 2;
                peaks.Add((temps[i] + offset * step, y1 - 0.25 * (y0 - y2) * offset));
            }
            return peaks.OrderByDescending(p => p.Item2).ToArray();
        }

        /// <summary>Melting temperature: the highest peak, NaN when there is none.</summary>
        public static double Tm(double[] temps, double[] derivative)
        {
            var peaks = Peaks(temps, derivative);
            return peaks.Length == 0 ? double.NaN : peaks[0].Temp;
        }

        /// <summary>Evenly spaced temperatures from start to end for count points.</summary>
        public static double[] Temperatures(double start, double end, int count) =>
            Enumerable.Range(0, count).Select(i => count < 2 ? start : start + (end - start) * i / (count - 1)).ToArray();
    }

    /// <summary>High-resolution melt: normalisation between the pre-melt (100 %) and post-melt (0 %) lines, and difference curves.</summary>
    public static class Hrm
    {
        public static double[] Normalize(double[] temps, double[] intensities, double preStart, double preStop, double postStart, double postStop)
        {
            var upper = RegionLine(temps, intensities, preStart, preStop);
            var lower = RegionLine(temps, intensities, postStart, postStop);
            var result = new double[intensities.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var span = upper.ValueAt(temps[i]) - lower.ValueAt(temps[i]);
                result[i] = span == 0 ? 0 : 100 * (intensities[i] - lower.ValueAt(temps[i])) / span;
            }
            return result;
        }

        /// <summary>Regions one degree (at most a tenth of the range) wide at both ends of the melt.</summary>
        public static void AutoRegions(double[] temps, out double preStart, out double preStop, out double postStart, out double postStop)
        {
            preStart = temps.First();
            postStop = temps.Last();
            var width = Math.Min(1.0, (postStop - preStart) / 10);
            preStop = preStart + width;
            postStart = postStop - width;
        }

        /// <summary>Each curve minus the reference curve, point by point.</summary>
        public static double[] Difference(double[] curve, double[] reference) =>
            curve.Select((v, i) => v - reference[i]).ToArray();

        public static double[] MeanCurve(IList<double[]> curves) =>
            Enumerable.Range(0, curves[0].Length).Select(i => curves.Average(c => c[i])).ToArray();

        private static LinearFit RegionLine(double[] temps, double[] intensities, double from, double to)
        {
            var xs = new List<double>();
            var ys = new List<double>();
            for (int i = 0; i < temps.Length; i++)
            {
                if (temps[i] >= from && temps[i] <= to)
                {
                    xs.Add(temps[i]);
                    ys.Add(intensities[i]);
                }
            }
            if (xs.Count == 0)
            {
                int nearest = Enumerable.Range(0, temps.Length).OrderBy(i => Math.Abs(temps[i] - (from + to) / 2)).First();
                return new LinearFit { Intercept = intensities[nearest] };
            }
            return xs.Count == 1 || xs.Distinct().Count() == 1 ? new LinearFit { Intercept = ys.Average() } : Statistics.Fit(xs, ys);
        }
    }
}
