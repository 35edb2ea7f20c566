/*
 * Converts the service layer's System.Drawing genotype colors into WPF media colors, plus a fixed
 * blue for selection.
 */
using System.Windows.Media;
using PellaRa.BridaRa.View.Commons.Util;
using DrawColor = System.Drawing.Color;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// The struct's own field initializers set the colors even if this outer constructor has not
    /// run; the constructor assigns the same conversions again.
    /// </summary>
    public static class UIColorTables
    {
        static UIColorTables()
        {
            Genotype.Undetermined = PellaRa.BridaRa.Services.ColorTables.Genotype.Undetermined.DrawingColor2MediaColor();
            Genotype.Homozygote1 = PellaRa.BridaRa.Services.ColorTables.Genotype.Homozygote1.DrawingColor2MediaColor();
            Genotype.Homozygote2 = PellaRa.BridaRa.Services.ColorTables.Genotype.Homozygote2.DrawingColor2MediaColor();
            Genotype.Heterozygote = PellaRa.BridaRa.Services.ColorTables.Genotype.Heterozygote.DrawingColor2MediaColor();
            Genotype.NTC = PellaRa.BridaRa.Services.ColorTables.Genotype.NTC.DrawingColor2MediaColor();
        }

        public struct Genotype
        {
            public static Color Undetermined = PellaRa.BridaRa.Services.ColorTables.Genotype.Undetermined.DrawingColor2MediaColor();
            public static Color Homozygote1 = PellaRa.BridaRa.Services.ColorTables.Genotype.Homozygote1.DrawingColor2MediaColor();
            public static Color Homozygote2 = PellaRa.BridaRa.Services.ColorTables.Genotype.Homozygote2.DrawingColor2MediaColor();
            public static Color Heterozygote = PellaRa.BridaRa.Services.ColorTables.Genotype.Heterozygote.DrawingColor2MediaColor();
            public static Color NTC = PellaRa.BridaRa.Services.ColorTables.Genotype.NTC.DrawingColor2MediaColor();
            /// <summary>
            /// Unlike the other fields, Selected is readonly and does not come from the service
            /// color table.
            /// </summary>
            public static readonly Color Selected = Colors.Blue;
        }
    }
}
