/*
 * Loads the theme assembly by name the first time Provider is read. It picks the first type there
 * that has an interface named ThemeProvider, creates an instance and caches it in a static field,
 * so later reads reuse that instance.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI
{
    public static class ThemeManager
    {
        static private ThemeProvider _provider = null;
        static public ThemeProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    Assembly themeAssembly = Assembly.Load("View.Themes");
                    Type themeProvierType = themeAssembly.GetTypes().FirstOrDefault(x => x.GetInterface("ThemeProvider") != null);
                    _provider = (ThemeProvider)themeAssembly.CreateInstance(themeProvierType.FullName);
                }
                return _provider;
            }
        }
    }
}
