using System.Collections.Generic;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Controllers.DataProvider
{
    // Forwards to the analysis services; kept out of the build until they are in (see View.UI.csproj).
    public static partial class UIServiceDataProvider
    {
        /// <summary>Runs the whole analysis and writes the results into the experiment.</summary>
        public static void Analyze(Experiment experiment)
        {
            ServiceHelper.GetAnalysisService().Analyze(experiment);
        }

        /// <summary>The Ct algorithms offered for the experiment.</summary>
        public static IEnumerable<CtAnalysisAlgInfo> GetAlgorithmInfos(Experiment experiment)
        {
            return AnalysisHelper.GetAlgorithmInfos(experiment);
        }
    }
}
