namespace PellaRa.BridaRa.View.Services
{
    /// <summary>Forwards to PellaRa.BridaRa.Services.SampleHelper for code that writes Services.SampleHelper inside the View namespaces.</summary>
    public static class SampleHelper
    {
        public static string[] GenerateSampleId(string start, int count) => global::PellaRa.BridaRa.Services.SampleHelper.GenerateSampleId(start, count);
    }
}
