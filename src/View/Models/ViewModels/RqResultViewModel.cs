/*
 * Wraps an experiment for the relative-quantification result view, and keeps a gene study's saved
 * state so edits can be detected. RqResultViewModel copies the experiment's samples and targets
 * once into observable lists. Setting, Result and ScResults are read through Experiment.Analysis
 * on every access, so they follow a replaced analysis while the two lists do not.
 * GeneStudyInfoViewModel compares a fresh ModelSnapshot of the study with the one taken at
 * construction or at the last AcceptChange.
 */
using System.Collections.ObjectModel;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>The relative-quantification results of an experiment with their samples, targets and setting.</summary>
    public class RqResultViewModel : ViewModelBase
    {
        public RqResultViewModel(Experiment experiment)
        {
            Experiment = experiment;
            // The collection constructor copies the items, so items added to Samples later do not
            // reach Sample_Collection, and items added there later do not appear here.
            Samples = new ObservableCollection<Sample>(experiment.Sample_Collection);
            Detectors = new ObservableCollection<Detector>(experiment.Detector_Collection);
        }

        public Experiment Experiment { get; }
        public ObservableCollection<Sample> Samples { get; }
        public ObservableCollection<Detector> Detectors { get; }
        public RqAnalysisSetting Setting => Experiment.Analysis.Setting.RqSetting;
        public RqResult Result => Experiment.Analysis.Result.RqResult;
        public CtScResultCollection ScResults => Experiment.Analysis.Result.ScResults;
    }

    /// <summary>A gene study (several experiments analysed together) with change tracking.</summary>
    public class GeneStudyInfoViewModel : ViewModelBase
    {
        private string acceptedState;

        public GeneStudyInfoViewModel(GeneStudyInfo studyInfo)
        {
            StudyInfo = studyInfo;
            AcceptChange();
        }

        public GeneStudyInfo StudyInfo { get; }

        public string StudyName
        {
            get { return StudyInfo.StudyName; }
            set
            {
                if (StudyInfo.StudyName == value) return;
                StudyInfo.StudyName = value;
                OnPropertyChanged();
            }
        }

        public bool IsChanged()
        {
            // Setting StudyName back to its accepted value gives an equal snapshot again, so that
            // counts as unchanged.
            return ModelSnapshot.Of(StudyInfo) != acceptedState;
        }

        public void AcceptChange()
        {
            acceptedState = ModelSnapshot.Of(StudyInfo);
        }
    }
}
