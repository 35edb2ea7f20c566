using PellaRa.BridaRa.Services;

namespace View.Themes
{
    /// <summary>The theme ThemeManager loads from this assembly; its name is the "Theme" program setting.</summary>
    public class DefaultThemeProvider : ThemeProvider, IThemeNamable
    {
        public string GetThemeName()
        {
            return AppHelper.Config.Setting.Properties.Get("Theme") ?? "";
        }
    }
}
