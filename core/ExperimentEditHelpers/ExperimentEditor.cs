using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.ExperimentEditHelpers
{
    /// <summary>
    /// Forwarder: view code that imports only PellaRa.BridaRa.Services writes ExperimentEditHelpers.ExperimentEditor, which
    /// binds here (a using does not import child namespaces).
    /// </summary>
    public static class ExperimentEditor
    {
        public static void PrepareSampleMeltReports(Experiment experiment)
        {
            Services.ExperimentEditHelpers.ExperimentEditor.PrepareSampleMeltReports(experiment);
        }

        public static void PrepareSampleCustom1Reports(Experiment experiment)
        {
            Services.ExperimentEditHelpers.ExperimentEditor.PrepareSampleCustom1Reports(experiment);
        }
    }
}
