using System;
using System.IO;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Tests
{
    // Points AppHelper.Config at a fresh data folder for each test and deletes the folder afterwards.
    public abstract class ConfigInTempFolder : IDisposable
    {
        protected readonly string _dir = Path.Combine(Path.GetTempPath(), "bridara-" + Guid.NewGuid().ToString("N"));

        protected ConfigInTempFolder()
        {
            var config = AppConfig.Load(Path.Combine(_dir, "AppConfig.xml"));
            config.Setting.DataDir = _dir;
            AppHelper.Config = config;
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }
    }
}
