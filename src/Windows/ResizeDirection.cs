/*
 * Resize edges and corners numbered 1 to 8; no member has the value 0.
 */
namespace PellaRa.BridaRa.View.UI.Windows
{
    public enum ResizeDirection { Left = 1, Right = 2, Top = 3, TopLeft = 4, TopRight = 5, Bottom = 6, BottomLeft = 7, BottomRight = 8 };
}
