/*
 * Compares the current theme name, lowercased, against a fixed name for each of three themes. Each
 * call casts ThemeManager.Provider to IThemeNamable, so a provider without that interface throws
 * InvalidCastException.
 */
using PellaRa.BridaRa.Services;
using System;

namespace PellaRa.BridaRa.View.UI
{
    [Obsolete("Wait To Delete...", false)]
    public static class ThemeHelper
    {
        public static bool IsCalvetix()
        {
            return ((IThemeNamable)ThemeManager.Provider).GetThemeName().ToLower() == "calvetix";
        }

        public static bool IsTelmerex()
        {
            return ((IThemeNamable) ThemeManager.Provider).GetThemeName().ToLower() == "telmerex";
        }

        public static bool IsHuman()
        {
            return ((IThemeNamable)ThemeManager.Provider).GetThemeName().ToLower() == "human";
        }
    }
}
