using System;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Algorithms
{
    /// <summary>Genotype of a well from the values of its two alleles (x = allele 1, y = allele 2).</summary>
    public static class SnpCalls
    {
        /// <summary>
        /// From Ct values, the quadrant rule of the allele-discrimination plot: a missing Ct (0) counts as the axis
        /// maximum; above both thresholds NTC, at or below both Hetero, below X only Homo1, below Y only Homo2 (on one line and
        /// above the other: Undetermined).
        /// </summary>
        public static SnpGenotype ByCt(double x, double y, double xThreshold, double yThreshold, double xMax, double yMax)
        {
            if (x == 0) x = xMax;
            if (y == 0) y = yMax;
            if (x > xThreshold && y > yThreshold)
                return SnpGenotype.NTC;
            if (x <= xThreshold && y <= yThreshold)
                return SnpGenotype.Hetero;
            if (x < xThreshold && y >= yThreshold)
                return SnpGenotype.Homo1;
            if (x >= xThreshold && y < yThreshold)
                return SnpGenotype.Homo2;
            return SnpGenotype.Undetermined;
        }

        /// <summary>
        /// From end-point fluorescence scaled by the largest value of each allele: both under a quarter is NTC,
        /// otherwise the angle of the point decides (under 30° Homo1, over 60° Homo2, between Hetero).
        /// </summary>
        public static SnpGenotype ByFluorescence(double x, double y, double xMax, double yMax)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || xMax <= 0 || yMax <= 0)
                return SnpGenotype.Undetermined;
            double xn = Math.Max(0, x / xMax), yn = Math.Max(0, y / yMax);
            if (xn < 0.25 && yn < 0.25)
                return SnpGenotype.NTC;
            var angle = Math.Atan2(yn, xn) * 180 / Math.PI;
            return angle < 30 ? SnpGenotype.Homo1 : angle > 60 ? SnpGenotype.Homo2 : SnpGenotype.Hetero;
        }
    }
}
