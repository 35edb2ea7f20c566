using System;
using System.Diagnostics;
using System.IO;

namespace PellaRa.BridaRa.Services
{
    public static partial class FileHelper
    {
        // Removes the file; a file that is already gone is no error.
        public static void Delete(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }

    public static class PerformanceHelper
    {
        // Logs how long the scope took when it is disposed.
        public static IDisposable Start(object owner, string name)
        {
            return new Scope(owner?.GetType().Name + "." + name);
        }

        private sealed class Scope : IDisposable
        {
            private readonly string _name;
            private readonly Stopwatch _watch = Stopwatch.StartNew();

            public Scope(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                AppHelper.Logger.Debug($"{_name}: {_watch.ElapsedMilliseconds} ms");
            }
        }
    }
}
