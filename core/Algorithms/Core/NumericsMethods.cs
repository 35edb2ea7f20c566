using System;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    public static class NumericsMethods
    {
        /// <summary>
        /// Smooths an amplification curve for print: a 3-point moving average (ends kept), then ten points per cycle (point i
        /// lies at cycle i / 10) by linear interpolation. With monotone, the curve is also made non-decreasing from its lowest
        /// point on, so noise in the plateau does not show as dips.
        /// </summary>
        public static double[] QuanBeautify(double[] data, bool monotone)
        {
            if (data == null || data.Length < 2)
            {
                return data == null ? null : (double[])data.Clone();
            }
            var smooth = (double[])data.Clone();
            for (int i = 1; i < data.Length - 1; i++)
            {
                smooth[i] = (data[i - 1] + data[i] + data[i + 1]) / 3;
            }
            if (monotone)
            {
                int min = Array.IndexOf(smooth, smooth.Min());
                for (int i = min + 1; i < smooth.Length; i++)
                {
                    smooth[i] = Math.Max(smooth[i], smooth[i - 1]);
                }
            }
            var result = new double[(data.Length - 1) * 10 + 1];
            for (int i = 0; i < result.Length; i++)
            {
                int cycle = Math.Min(i / 10, data.Length - 2);
                result[i] = smooth[cycle] + (smooth[cycle + 1] - smooth[cycle]) * (i / 10.0 - cycle);
            }
            return result;
        }
    }
}
