using System.Globalization;
using System.Threading;

namespace PellaRa.BridaRa.Services
{
    public static class AppStartupService
    {
        // The culture the process started with, i.e. the OS (user) culture.
        private static readonly CultureInfo OsCulture = CultureInfo.CurrentCulture;
        private static readonly CultureInfo OsUICulture = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Sets the current thread's culture to the "Culture" program setting (e.g. "en-US"), or to the OS culture when it is empty.
        /// </summary>
        public static void SetCurrentThreadCulture()
        {
            var name = AppHelper.Config.Setting.Properties.Get("Culture");
            var culture = string.IsNullOrEmpty(name) ? OsCulture : CultureInfo.GetCultureInfo(name);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = string.IsNullOrEmpty(name) ? OsUICulture : culture;
        }
    }
}
