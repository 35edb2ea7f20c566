using System.Collections.Generic;

namespace PellaRa.BridaRa.Models
{
    /// <summary>A relative-quantification study over several experiments.</summary>
    public class GeneStudyInfo
    {
        public string StudyName { get; set; }
        /// <summary>The experiment files analysed together.</summary>
        public List<string> ExperimentFiles { get; set; } = new List<string>();
        public RqAnalysisSetting RqSetting { get; set; } = new RqAnalysisSetting();
        public MergedExperiment MergedExperiment { get; set; } = new MergedExperiment();
    }

    /// <summary>Targets and samples of the study's experiments taken together.</summary>
    public class MergedExperiment
    {
        public List<Detector> Detectors { get; set; } = new List<Detector>();
        public List<Sample> Samples { get; set; } = new List<Sample>();
    }
}
