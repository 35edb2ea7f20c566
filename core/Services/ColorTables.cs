using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Colour palettes of wells, detectors and SNP genotypes.</summary>
    public static class ColorTables
    {
        private static readonly Color[] wellColors = Enumerable.Range(0, 96).Select(i => FromHsv(i % 12 * 30 + i / 12 * 3.75, 1 - i / 12 % 4 * 0.18, i / 48 == 0 ? 0.95 : 0.7)).ToArray();

        public static IEnumerable<Color> WellColors => wellColors;

        public static IEnumerable<Color> DetectorColors { get; } = new[]
        {
            Color.Blue, Color.Green, Color.Orange, Color.Red, Color.Purple, Color.DeepSkyBlue, Color.Olive, Color.Magenta,
            Color.Teal, Color.Brown, Color.DarkBlue, Color.LimeGreen, Color.Goldenrod, Color.Crimson, Color.SlateGray, Color.Black,
        };

        /// <summary>Colour of a well by index; indexes past the palette (e.g. imported standards) wrap around.</summary>
        public static Color GetWellColor(int wellIndex) => wellColors[((wellIndex % wellColors.Length) + wellColors.Length) % wellColors.Length];

        public static class Genotype
        {
            public static Color Undetermined = Color.Gray;
            public static Color Homozygote1 = Color.Red;
            public static Color Homozygote2 = Color.Blue;
            public static Color Heterozygote = Color.Green;
            public static Color NTC = Color.Black;
        }

        private static Color FromHsv(double hue, double saturation, double value)
        {
            hue %= 360;
            var c = value * saturation;
            var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var m = value - c;
            double r = 0, g = 0, b = 0;
            switch ((int)(hue / 60))
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            return Color.FromArgb((int)((r + m) * 255), (int)((g + m) * 255), (int)((b + m) * 255));
        }
    }
}
