using System;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    public static class NumericsMethods
    {
        /// <summary>
        /// Smooths an amplification curve for print: a 3-point moving average (ends kept). With monotone, the curve is
        /// also made non-decreasing from its lowest point on, so noise in the plateau does not show as dips.
        /// </summary>
        public static double[] QuanBeautify(double[] data, bool monotone)
        {
            if (data == null || data.Length < 3)
            {
                return data == null ? null : (double[])data.Clone();
            }
            var result = new double[data.Length];
            result[0] = data[0];
            result[data.Length - 1] = data[data.Length - 1];
            for (int i = 1; i < data.Length - 1; i++)
            {
                result[i] = (data[i - 1] + data[i] + data[i + 1]) / 3;
            }
            if (monotone)
            {
                int min = Array.IndexOf(result, result.Min());
                for (int i = min + 1; i < result.Length; i++)
                {
                    result[i] = Math.Max(result[i], result[i - 1]);
                }
            }
            return result;
        }
    }
}
