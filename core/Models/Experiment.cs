using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// The experiment document: setup (plate, targets, dyes, samples, run program, gain), the run's raw data and the
    /// analysis. Written whole by the framework's XmlSerializer (see ExperimentFileHelper). Channels: Dye.Channel and
    /// GetPlateUsedChannels/GetSamplingChannels are 1-based, every ChannelIndex is 0-based.
    /// </summary>
    public partial class Experiment
    {
        internal const int ChannelCapacity = 8;
        internal const double DefaultTargetIntensity = 3000;

        public ExperimentProperty Experiment_Property { get; set; } = new ExperimentProperty();
        public Plate Plate { get; set; } = new Plate(PlateType.Pt96);
        /// <summary>Plate and flag the target editor keeps while it edits (not written to files).</summary>
        [XmlIgnore]
        public Plate plateBackupTwo { get; set; }
        [XmlIgnore]
        public bool plateEditFlg { get; set; }
        public DetectorCollection Detector_Collection { get; set; } = new DetectorCollection();
        public DyeCollection Dye_Collection { get; set; } = new DyeCollection();
        public SampleCollection Sample_Collection { get; set; } = new SampleCollection();
        public ColumnSetting ColumnSetting { get; set; } = new ColumnSetting();
        public RunInfo RunInfo { get; set; } = new RunInfo();

        [XmlIgnore]
        public RunProgram Run_Program
        {
            get => RunInfo.Program;
            set => RunInfo.Program = value;
        }

        public RuntimeInfo RuntimeInfo { get; set; } = new RuntimeInfo();
        public List<RawFlrData> RawData { get; set; } = new List<RawFlrData>();
        public bool IsUseRawData { get; set; }
        public Calibration Calibration { get; set; } = new Calibration();
        public GainSetting GainSetting { get; set; } = new GainSetting();
        /// <summary>Per channel (index = channel - 1).</summary>
        public double[] AutoGainTargetIntensities { get; set; } = Enumerable.Repeat(DefaultTargetIntensity, ChannelCapacity).ToArray();
        public double[] AutoGainDefaultTargetIntensities { get; set; } = Enumerable.Repeat(DefaultTargetIntensity, ChannelCapacity).ToArray();
        /// <summary>Per channel (index = channel - 1); -1 = chosen by the instrument.</summary>
        public short[] AutoGainWellIndexes { get; set; } = NewAutoGainWells();
        public TemplateSetting TemplateSetting { get; set; } = new TemplateSetting();
        public ExperimentAnalysis Analysis { get; set; } = new ExperimentAnalysis();
        public AnalysisSetting2 AnalysisSetting2 { get; set; } = new AnalysisSetting2();
        public ExperimentReport Report { get; set; } = new ExperimentReport();
        public ExperimentViewState ViewState { get; set; } = new ExperimentViewState();

        /// <summary>The file it was loaded from or last saved to.</summary>
        [XmlIgnore]
        public string FileName { get; set; }

        internal static short[] NewAutoGainWells() => Enumerable.Repeat((short)-1, ChannelCapacity).ToArray();

        /// <summary>The run has produced data.</summary>
        public bool HasResult() => RawData.Count > 0;

        /// <summary>There is data of a cycling stage (amplification).</summary>
        public bool HasQuanResult() => RawData.Any(r => GetStageType(r.StageIndex) == RunStageType.Cycling);

        /// <summary>There is data of a melting stage.</summary>
        public bool HasMeltResult() => RawData.Any(r => GetStageType(r.StageIndex) == RunStageType.Melting);

        private RunStageType GetStageType(int stageIndex)
        {
            var stages = Run_Program?.Stages;
            return stages != null && stageIndex < stages.Count ? stages[stageIndex].StageType : RunStageType.None;
        }

        public int GetWellCount() => Plate.PlateType.WellCount;

        /// <summary>The assay on a well and 0-based channel, or null.</summary>
        public Assay GetAssay(int wellIndex, int channelIndex)
        {
            if (wellIndex < 0 || wellIndex >= Plate.Wells.Count)
            {
                return null;
            }
            return Plate.Wells[wellIndex].FindAssayTasks(t => t.Assay != null && t.Assay.ChannelIndex == channelIndex).FirstOrDefault()?.Assay;
        }

        /// <summary>Ct results of the wells holding the assay, then those of the imported standards of its target and channel.</summary>
        public IEnumerable<CtWcResult> GetCtWcResults(Assay assay)
        {
            var result = Analysis.Result;
            var own = result.WcResults.Where(r => r.ChannelIndex == assay.ChannelIndex && r.WellIndex < Plate.Wells.Count
                && Plate.Wells[r.WellIndex].FindAssayTask(assay) != null);
            var imported = Analysis.Setting.StdCurveSetting.ImportedSetting;
            var ex = result.ExWcResults.Where(r =>
            {
                if (r.ChannelIndex != assay.ChannelIndex || imported == null)
                {
                    return false;
                }
                ImportedStdCurveItem item = null;
                ImportedStdCurveUsedAssay used = null;
                imported.GetImportedStdCurveAndUsedAssay(r.WellIndex - GetWellCount(), ref item, ref used);
                return used != null && used.DetectorName == assay.Detector?.Name && used.ChannelIndex == assay.ChannelIndex;
            });
            return own.Concat(ex).ToList();
        }

        /// <summary>1-based channels of the assays set on the plate, ascending.</summary>
        public byte[] GetPlateUsedChannels()
        {
            return Plate.GetUsedAssays().Select(a => (byte)(a.ChannelIndex + 1)).Distinct().OrderBy(c => c).ToArray();
        }

        /// <summary>1-based channels read during the run: those of the targets' dyes, of the plate and of the passive reference dye.</summary>
        public IEnumerable<int> GetSamplingChannels()
        {
            var channels = Detector_Collection.SelectMany(d => d.Assays).Select(a => a.Dye != null ? (int)a.Dye.Channel : a.ChannelIndex + 1)
                .Concat(GetPlateUsedChannels().Select(c => (int)c)).ToList();
            var reference = Dye_Collection.FirstOrDefault(d => d.Name == Calibration.PassiveReferenceDyeName);
            if (reference != null)
            {
                channels.Add(reference.Channel);
            }
            return channels.Distinct().OrderBy(c => c).ToList();
        }

        public string GetReferenceSampleId() => Analysis.Setting.RqSetting.ReferenceSampleId;

        public void SetReferenceSampleId(string sampleId)
        {
            Analysis.Setting.RqSetting.ReferenceSampleId = sampleId;
        }

        /// <summary>0-based indexes of the program's melting stages.</summary>
        public short[] GetCanAnalyzedMeltStageIndexesBefore()
        {
            return Enumerable.Range(0, Run_Program.Stages.Count).Where(i => GetStageType(i) == RunStageType.Melting).Select(i => (short)i).ToArray();
        }

        /// <summary>0-based indexes of the melting stages that hold data.</summary>
        public short[] GetCanAnalyzedMeltStageIndexes()
        {
            return GetCanAnalyzedMeltStageIndexesBefore().Where(i => RawData.Any(r => r.StageIndex == i)).ToArray();
        }

        public bool IsNormalExperiment() => ExperimentPurpose.IsNormalExperiment(this);

        /// <summary>The file lies in the user's archive folder (closed without asking to save).</summary>
        public bool IsArchivedExperiment()
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return false;
            }
            var dir = AppHelper.UserConfig.ExperimentArchivedDirectory;
            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }
            var folder = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(FileName).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        public Experiment DeepClone()
        {
            var copy = ModelCopy.Clone(this);
            copy.FileName = FileName;
            copy.Relink();
            return copy;
        }

        /// <summary>Puts back the references a file does not hold: assay → target, well tasks → the targets' assays.</summary>
        internal void Relink()
        {
            foreach (var detector in Detector_Collection)
            {
                foreach (var assay in detector.Assays)
                {
                    assay.Detector = detector;
                }
            }
            foreach (var group in Plate.Wells.SelectMany(w => w.Tasks))
            {
                var detector = Detector_Collection.FirstOrDefault(d => d.Name == group.DetectorName);
                foreach (var task in group.AssayTasks.Where(t => t.Assay != null))
                {
                    var assay = detector?.Assays.FirstOrDefault(a => a.Name == task.Assay.Name && a.ChannelIndex == task.Assay.ChannelIndex);
                    if (assay != null)
                    {
                        task.Assay = assay;
                    }
                    else if (detector != null)
                    {
                        task.Assay.Detector = detector;
                    }
                }
            }
        }
    }

    public class ExperimentProperty
    {
        public string Name { get; set; }
        public ExperimentType ExperimentType { get; set; }
        /// <summary>See ExperimentPurpose; "Normal" for ordinary experiments.</summary>
        public string Purpose { get; set; } = ExperimentPurpose.Normal;
        public string ExperID { get; set; }
        public string UserName { get; set; }
        public string ConcentrationUnit { get; set; }
        public string StandardGradient { get; set; }
        /// <summary>The passive reference dye offered; Calibration.PassiveReferenceDyeName holds the one in use.</summary>
        public string PassiveReferenceDyeName { get; set; }
        public PropertyBag Properties { get; set; } = new PropertyBag();
    }

    /// <summary>Plot settings kept with the experiment (e.g. minimum intensities of the plots), by key.</summary>
    public class ExperimentViewState
    {
        public PropertyBag Properties { get; set; } = new PropertyBag();
    }

    /// <summary>Why an experiment is run: ordinary experiments, or measurements of instrument parameters.</summary>
    public static class ExperimentPurpose
    {
        public const string Normal = "Normal";
        public const string CrosstalkCorrectionParameterMeasurement = "CrosstalkCorrectionParameterMeasurement";

        public static bool IsNormalExperiment(Experiment experiment)
        {
            var purpose = experiment.Experiment_Property.Purpose;
            return string.IsNullOrEmpty(purpose) || purpose == Normal;
        }

        public static bool IsCrosstalkCorrectionParameterMeasurement(Experiment experiment)
        {
            return experiment.Experiment_Property.Purpose == CrosstalkCorrectionParameterMeasurement;
        }
    }
}
