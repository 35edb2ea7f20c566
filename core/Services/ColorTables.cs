/*
 * Fixed colour palettes for plots: a repeating palette for wells, samples and curves, a shorter
 * one for targets, and one fixed colour per genotype call.
 */
using System.Drawing;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Default colours: wells and samples, targets, genotype calls.</summary>
    public static class ColorTables
    {
        public static readonly Color[] WellColors =
        {
            Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14), Color.FromArgb(44, 160, 44), Color.FromArgb(214, 39, 40),
            Color.FromArgb(148, 103, 189), Color.FromArgb(140, 86, 75), Color.FromArgb(227, 119, 194), Color.FromArgb(127, 127, 127),
            Color.FromArgb(188, 189, 34), Color.FromArgb(23, 190, 207), Color.FromArgb(0, 0, 128), Color.FromArgb(128, 0, 0),
        };

        public static readonly Color[] DetectorColors =
        {
            Color.Blue, Color.Green, Color.Orange, Color.Red, Color.Purple, Color.Brown, Color.DeepPink, Color.Teal,
        };

        /// <summary>Colour of the n-th well, sample or curve (the palette repeats).</summary>
        public static Color GetWellColor(int index)
        {
            // The double modulo maps any index, negative ones included, into the palette. With 12
            // colours, index 13 gives 1 ((13 % 12 + 12) % 12), and index -1 gives 11 ((-1 + 12) %
            // 12).
            return WellColors[((index % WellColors.Length) + WellColors.Length) % WellColors.Length];
        }

        /// <summary>
        /// One colour per SNP genotype call: grey for undetermined, black for NTC, and red, blue
        /// and green for the two homozygotes and the heterozygote.
        /// </summary>
        public static class Genotype
        {
            public static readonly Color Undetermined = Color.Gray;
            public static readonly Color Homozygote1 = Color.Red;
            public static readonly Color Homozygote2 = Color.Blue;
            public static readonly Color Heterozygote = Color.Green;
            public static readonly Color NTC = Color.Black;
        }
    }
}
