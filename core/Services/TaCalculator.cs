/*
 * Computes primer melting temperatures and an annealing temperature from two DNA sequences.
 * Calculate runs Tm on each primer, takes the lower of the available Tms and subtracts 5 °C. Tm
 * uses the Wallace count for short primers; otherwise it sums end and dinucleotide-step enthalpy
 * and entropy, then applies a sodium and primer-concentration correction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Melting temperatures of two primers (°C) and the annealing temperature; NaN where a primer is missing.</summary>
    public class TaCalculatedTemperature
    {
        public double Forward { get; set; }
        public double Reverse { get; set; }
        public double Average { get; set; }
        public double Anneling { get; set; }
    }

    /// <summary>
    /// Tm by the nearest-neighbour method (SantaLucia 1998 unified parameters, 50 mM Na+, 250 nM primer);
    /// primers under 14 bases by the Wallace rule 2(A+T) + 4(G+C). Ta is 5 °C below the lower Tm.
    /// </summary>
    public static class TaCalculator
    {
        private const double SodiumMolar = 0.05;
        private const double PrimerMolar = 250e-9;

        // ΔH (kcal/mol), ΔS (cal/mol·K) of each dinucleotide step read 5'→3' on one strand.
        private static readonly Dictionary<string, double[]> Steps = new Dictionary<string, double[]>
        {
            ["AA"] = new[] { -7.9, -22.2 }, ["TT"] = new[] { -7.9, -22.2 }, ["AT"] = new[] { -7.2, -20.4 },
            ["TA"] = new[] { -7.2, -21.3 }, ["CA"] = new[] { -8.5, -22.7 }, ["TG"] = new[] { -8.5, -22.7 },
            ["GT"] = new[] { -8.4, -22.4 }, ["AC"] = new[] { -8.4, -22.4 }, ["CT"] = new[] { -7.8, -21.0 },
            ["AG"] = new[] { -7.8, -21.0 }, ["GA"] = new[] { -8.2, -22.2 }, ["TC"] = new[] { -8.2, -22.2 },
            ["CG"] = new[] { -10.6, -27.2 }, ["GC"] = new[] { -9.8, -24.4 }, ["GG"] = new[] { -8.0, -19.9 },
            ["CC"] = new[] { -8.0, -19.9 },
        };

        public static TaCalculatedTemperature Calculate(string forwardPrimer, string reversePrimer)
        {
            var forward = Tm(forwardPrimer);
            var reverse = Tm(reversePrimer);
            // A single empty primer is allowed; the call throws only when both are empty.
            if (double.IsNaN(forward) && double.IsNaN(reverse))
                throw new ApplicationException(I18nHelper.GetMessage("TaCalculator.NoPrimer"));
            // Example: Tms of 58.2 and 60.1 give Anneling 53.2; when one primer is empty, the
            // other's Tm is used alone.
            var lower = double.IsNaN(forward) ? reverse : double.IsNaN(reverse) ? forward : Math.Min(forward, reverse);
            // Average is NaN whenever either primer is empty, because NaN carries through the sum.
            return new TaCalculatedTemperature
            {
                Forward = forward,
                Reverse = reverse,
                Average = (forward + reverse) / 2,
                Anneling = lower - 5,
            };
        }

        private static double Tm(string primer)
        {
            var seq = (primer ?? "").Trim().ToUpperInvariant();
            if (seq.Length == 0)
                return double.NaN;
            // Only A, C, G and T are accepted after upper-casing, which also means every step
            // looked up below is in Steps.
            if (seq.Any(c => "ACGT".IndexOf(c) < 0))
                throw new ApplicationException(I18nHelper.GetMessage("TaCalculator.InvalidPrimer"));
            if (seq.Length < 2)
                throw new ApplicationException(I18nHelper.GetMessage("TaCalculator.PrimerTooShort"));
            int gc = seq.Count(c => c == 'G' || c == 'C');
            // Example: "ACGTACGT" has 4 G/C among 8 bases, giving 2·4 + 4·4 = 24 °C.
            if (seq.Length < 14)
                return 2 * (seq.Length - gc) + 4 * gc;
            double dh = 0, ds = 0;
            // Each terminal base adds an initiation term, which differs for G/C and A/T ends.
            foreach (var end in new[] { seq[0], seq[seq.Length - 1] })
            {
                var isGc = end == 'G' || end == 'C';
                dh += isGc ? 0.1 : 2.3;
                ds += isGc ? -2.8 : 4.1;
            }
            for (int i = 0; i < seq.Length - 1; i++)
            {
                var p = Steps[seq.Substring(i, 2)];
                dh += p[0];
                ds += p[1];
            }
            // Salt correction on entropy, scaled by the number of steps (length − 1) and the log
            // of the sodium molarity.
            ds += 0.368 * (seq.Length - 1) * Math.Log(SodiumMolar);
            // ΔH goes from kcal to cal and is divided by ΔS plus R·ln(C/4), with R = 1.987
            // cal/mol·K; subtracting 273.15 turns kelvin into °C.
            return dh * 1000 / (ds + 1.987 * Math.Log(PrimerMolar / 4)) - 273.15;
        }
    }
}
