using System;
using System.Globalization;

namespace PellaRa.BridaRa.Models
{
    public static class ConcentrationHelper
    {
        /// <summary>Concentration for display: plain up to 4 significant places in 0.01..9999, otherwise as 1.23E+5; NaN and infinity give "".</summary>
        public static string Format(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return string.Empty;
            }
            double abs = Math.Abs(value);
            if (abs != 0 && (abs >= 1e4 || abs < 1e-2))
            {
                return value.ToString("0.00E+0", CultureInfo.CurrentCulture);
            }
            return value.ToString("0.####", CultureInfo.CurrentCulture);
        }
    }
}
