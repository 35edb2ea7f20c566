using PellaRa.BridaRa.Commons.Log;

namespace PellaRa.BridaRa.View.Services
{
    /// <summary>Forwards to PellaRa.BridaRa.Services.AppHelper for code that writes Services.AppHelper inside the View namespaces.</summary>
    public static class AppHelper
    {
        public static ILogger Logger => global::PellaRa.BridaRa.Services.AppHelper.Logger;

        public static global::PellaRa.BridaRa.Services.UserConfig UserConfig => global::PellaRa.BridaRa.Services.AppHelper.UserConfig;

        public static bool IsDiagnosisVersion => global::PellaRa.BridaRa.Services.AppHelper.IsDiagnosisVersion;
    }
}
