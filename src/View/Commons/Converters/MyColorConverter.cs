namespace PellaRa.BridaRa.View.Commons.Converters
{
    /// <summary>A colour as a brush and back; the theme's converter under the name the code uses.</summary>
    public class MyColorConverter : global::View.Themes.ColorToBrushConverter
    {
    }
}
