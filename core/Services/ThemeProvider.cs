namespace PellaRa.BridaRa.Services
{
    /// <summary>Marks the theme class that ThemeManager finds by reflection in the assembly "View.Themes".</summary>
    public interface ThemeProvider
    {
    }

    public interface IThemeNamable
    {
        string GetThemeName();
    }
}
