using System.Collections.Generic;

namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class GradTempHelper
    {
        // Gradient rows of a 96-well block (A to H).
        private const int GradientRows = 8;

        /// <summary>The temperature of each gradient row, spread evenly from the first row's to the last row's.</summary>
        public static IEnumerable<double> Calculate(double first, double last)
        {
            for (int i = 0; i < GradientRows; i++)
            {
                yield return first + (last - first) * i / (GradientRows - 1);
            }
        }
    }
}
