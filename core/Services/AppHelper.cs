/*
 * Holds the process-wide program settings, per-user settings and shared logger. Config loads
 * lazily from AppConfig.xml in the executable's folder, and it does so through its own setter, so
 * the first load also sets the log path. UserConfig is built on first read from the data folder of
 * whatever Config is current.
 */
using System;
using System.IO;
using PellaRa.BridaRa.Commons.Log;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The program's settings, per-user settings and log. <see cref="Config"/> may be replaced (e.g. by tests) before first use.
    /// </summary>
    public static partial class AppHelper
    {
        private static AppConfig _config;
        private static UserConfig _userConfig;

        public static ILogger Logger { get; } = LogManager.GetLogger("App");

        public static AppConfig Config
        {
            get
            {
                if (_config == null)
                {
                    Config = AppConfig.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppConfig.xml"));
                }
                return _config;
            }
            set
            {
                _config = value;
                // Dropping the cached per-user settings makes UserConfig reload from the new data
                // folder on its next read.
                _userConfig = null;
                LogManager.LogFile = Path.Combine(value.GetDataDir(), "Logs", "app.log");
            }
        }

        public static UserConfig UserConfig => _userConfig ?? (_userConfig = new UserConfig(Path.Combine(Config.GetDataDir(), "UserConfig.xml")));

        public static bool IsDiagnosisVersion => Config.Setting.Properties.Get("IsDiagnosisVersion") == "true";

        public static bool IsMeltReport { get; set; }
    }
}
