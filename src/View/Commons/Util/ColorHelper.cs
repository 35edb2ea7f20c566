/*
 * Converts a System.Drawing colour to a WPF colour by copying its alpha, red, green and blue
 * bytes.
 */
namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class ColorHelper
    {
        public static System.Windows.Media.Color DrawingColor2MediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
