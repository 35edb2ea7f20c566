namespace PellaRa.BridaRa.View.Services
{
    /// <summary>Forwards to PellaRa.BridaRa.Services.AppStartupService for code that writes Services.AppStartupService inside the View namespaces.</summary>
    public static class AppStartupService
    {
        public static void SetCurrentThreadCulture() => global::PellaRa.BridaRa.Services.AppStartupService.SetCurrentThreadCulture();
    }
}
