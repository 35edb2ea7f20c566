using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Controllers.DataProvider
{
    /// <summary>The view's entry to the file and analysis services.</summary>
    public static class UIServiceDataProvider
    {
        public static void SaveExperiment(Experiment experiment, string path)
        {
            ExperimentDataProvider.SaveExperiment(experiment, path);
        }

        public static void SaveAndroidExperiment(Experiment experiment, string path)
        {
            ExperimentDataProvider.SaveAndroidExperiment(experiment, path);
        }

        public static string[] GetTemplateCategries()
        {
            return ExperimentDataProvider.GetTemplateCategries();
        }

        public static void SaveTemplate(string category, string path, Experiment experiment, ExperTemplateContents contents, bool forAndroid)
        {
            ExperimentDataProvider.SaveTemplate(category, path, experiment, contents, forAndroid);
        }

        /// <summary>
        /// A new target for the experiment (not yet added to it): the first free "object" name, with
        /// one assay in tube 1 on the lowest free dye channel. An experiment without dyes first gets
        /// the program's dyes.
        /// </summary>
        public static DetectorViewModel GetNewDetector(Experiment experiment)
        {
            if (experiment.Dye_Collection.Count == 0)
                experiment.Dye_Collection.AddRange(DyeHelper.UsedDyes.Select(d => new Dye { Name = d.Name, Channel = d.Channel }));
            string prefix = I18nHelper.GetMessage("SetupView.Target.Object");
            int n = 1;
            while (experiment.Detector_Collection.Any(d => d.Name == prefix + n)) n++;
            var detector = new Detector { Name = prefix + n, TubeArrangement = "Horizontal" };
            detector.Assays.Add(ExperimentEditor.CreateAssaybyTubeName(experiment, detector, I18nHelper.GetMessage("SetupView.Target.TubeName") + "1", false));
            return new DetectorViewModel(detector);
        }

        /// <summary>Runs the whole analysis and writes the results into the experiment.</summary>
        public static void Analyze(Experiment experiment)
        {
            ServiceHelper.GetAnalysisService().Analyze(experiment);
        }

        /// <summary>The Ct algorithms offered for the experiment.</summary>
        public static IEnumerable<CtAnalysisAlgInfo> GetAlgorithmInfos(Experiment experiment)
        {
            return ServiceHelper.GetAnalysisService().GetAlgorithmInfos(experiment);
        }
    }
}
