using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Models
{
    public class AnalysisSetting
    {
        public CtAnalysisSetting CtSetting { get; set; } = new CtAnalysisSetting();
        public StandardCurveSetting StdCurveSetting { get; set; } = new StandardCurveSetting();
        public RqAnalysisSetting RqSetting { get; set; } = new RqAnalysisSetting();
        public SnpAnalysisSetting SnpSetting { get; set; } = new SnpAnalysisSetting();
        public MeltAnalysisSetting MeltSetting { get; set; } = new MeltAnalysisSetting();
        public HRMAnalysisSetting HRMSetting { get; set; } = new HRMAnalysisSetting();

        public AnalysisSetting DeepClone() => ModelCopy.Clone(this);
    }

    public class CtAnalysisSetting
    {
        public string AlgorithmName { get; set; }
        /// <summary>0-based indexes of the cycling stages analysed.</summary>
        public int[] UsedStages { get; set; } = new int[0];
        public bool IsSCurveFittingEnabled { get; set; }
        public CtAssayAnalysisSettingCollection AssaySettings { get; set; } = new CtAssayAnalysisSettingCollection();
    }

    public class CtAssayAnalysisSettingCollection : List<CtAssayAnalysisSetting>
    {
        /// <summary>The setting of the assay's target and channel; SNP thresholds may be kept per channel only.</summary>
        public CtAssayAnalysisSetting Find(Assay assay, ExperimentType experimentType)
        {
            var found = this.FirstOrDefault(s => s.DetectorName == assay.Detector?.Name && s.ChannelIndex == assay.ChannelIndex);
            if (found == null && experimentType == ExperimentType.SNP)
            {
                found = this.FirstOrDefault(s => string.IsNullOrEmpty(s.DetectorName) && s.ChannelIndex == assay.ChannelIndex);
            }
            return found;
        }
    }

    public class CtAssayAnalysisSetting
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public double Threshold { get; set; }
        public bool AutomaticThreshold { get; set; } = true;
        /// <summary>Baseline given to the assay's wells when their own settings are made.</summary>
        public bool AutomaticBaseline { get; set; } = true;
        public int BaselineStart { get; set; } = 3;
        public int BaselineEnd { get; set; } = 15;
        public List<WellBaselineSetting> WellSettings { get; set; } = new List<WellBaselineSetting>();
    }

    /// <summary>Baseline cycles (1-based, inclusive) of one well; AutoBaseline lets the analysis choose them.</summary>
    public class WellBaselineSetting
    {
        public int WellIndex { get; set; }
        public bool AutoBaseline { get; set; } = true;
        public int BaselineStart { get; set; } = 3;
        public int BaselineEnd { get; set; } = 15;
    }

    public class CtAnalysisAlgInfo
    {
        public string Name { get; set; }
        public bool CanEditThreshold { get; set; }
        public bool CanEditBaseline { get; set; }
    }

    public class StandardCurveSetting
    {
        public bool IsUsedImportedSetting { get; set; }
        public ImportedStdCurveSetting ImportedSetting { get; set; }

        public StandardCurveSetting DeepClone() => ModelCopy.Clone(this);
    }

    /// <summary>
    /// Standard curves taken from another experiment file. Imported standards are numbered in order of the used assays
    /// (skipping those with a negative ImportedAssayId) and of their curves; that number + the plate's well count is
    /// their well index in the results.
    /// </summary>
    public class ImportedStdCurveSetting
    {
        public string FileName { get; set; }
        public List<ImportedStdCurveAssay> Assays { get; set; } = new List<ImportedStdCurveAssay>();
        public List<ImportedStdCurveUsedAssay> UsedAssays { get; set; } = new List<ImportedStdCurveUsedAssay>();

        public ImportedStdCurveAssay GetImportedAssay(ImportedStdCurveUsedAssay usedAssay)
        {
            return Assays.FirstOrDefault(a => a.AssayId == usedAssay.ImportedAssayId);
        }

        private IEnumerable<KeyValuePair<ImportedStdCurveUsedAssay, ImportedStdCurveItem>> Numbered()
        {
            foreach (var used in UsedAssays.Where(u => u.ImportedAssayId >= 0))
            {
                var assay = GetImportedAssay(used);
                if (assay == null)
                {
                    continue;
                }
                foreach (var curve in assay.Curves)
                {
                    yield return new KeyValuePair<ImportedStdCurveUsedAssay, ImportedStdCurveItem>(used, curve);
                }
            }
        }

        /// <summary>Number of the standard (from 0), or -1.</summary>
        public int GetExWellIndex(ImportedStdCurveUsedAssay usedAssay, ImportedStdCurveItem curve)
        {
            int index = 0;
            foreach (var pair in Numbered())
            {
                if (pair.Key == usedAssay && pair.Value == curve)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public ImportedStdCurveItem GetImportedStdCurve(int stdIndex)
        {
            return Numbered().Skip(stdIndex).FirstOrDefault().Value;
        }

        public void GetImportedStdCurveAndUsedAssay(int stdIndex, ref ImportedStdCurveItem item, ref ImportedStdCurveUsedAssay usedAssay)
        {
            var pair = Numbered().Skip(stdIndex).FirstOrDefault();
            item = pair.Value;
            usedAssay = pair.Key;
        }
    }

    public class ImportedStdCurveAssay
    {
        public int AssayId { get; set; }
        public string DetectorName { get; set; }
        public string AssayName { get; set; }
        public int ChannelIndex { get; set; }
        public List<ImportedStdCurveItem> Curves { get; set; } = new List<ImportedStdCurveItem>();
    }

    /// <summary>One imported standard: its known concentration and amplification curve (one value per cycle).</summary>
    public class ImportedStdCurveItem
    {
        public double Concentration { get; set; }
        public double[] Intensities { get; set; }
    }

    /// <summary>Which imported assay stands for one assay of this experiment; a negative ImportedAssayId = none.</summary>
    public class ImportedStdCurveUsedAssay
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public int ImportedAssayId { get; set; } = -1;
    }

    public class RqAnalysisSetting
    {
        public RqAnalysisAlgorithm Algorithm { get; set; }
        public string ReferenceSampleId { get; set; }
        public string[] EndogenousControlDetectors { get; set; } = new string[0];
        /// <summary>95, 97, 99, 99.5, 99.7 or 99.9; 0 when StandardDeviations is used instead.</summary>
        public double ConfidenceLevel { get; set; } = 95;
        /// <summary>1, 2 or 3; 0 when ConfidenceLevel is used instead.</summary>
        public byte StandardDeviations { get; set; }

        public bool IsEndogenousControl(string detectorName)
        {
            return EndogenousControlDetectors != null && EndogenousControlDetectors.Contains(detectorName);
        }
    }

    public class MeltAnalysisSetting
    {
        /// <summary>0-based index of the melting stage analysed.</summary>
        public short UsedStageIndex { get; set; }
        public short DerivativeMethodKey { get; set; }
        public List<MeltAssayAnalysisSetting> AssaySettings { get; set; } = new List<MeltAssayAnalysisSetting>();
    }

    public class MeltAssayAnalysisSetting
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        /// <summary>Advanced fitting in use.</summary>
        public bool Used { get; set; }
    }

    public class HRMAnalysisSetting
    {
        /// <summary>0-based index of the melting stage analysed.</summary>
        public short UsedStageIndex { get; set; }
        public List<HRMAssayAnalysisSetting> HRMAssaySettings { get; set; } = new List<HRMAssayAnalysisSetting>();
    }

    /// <summary>Normalization regions (°C) before and after the melt; Used = regions chosen by the analysis.</summary>
    public class HRMAssayAnalysisSetting
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public bool Used { get; set; }
        public double PreMeltStart { get; set; }
        public double PreMeltStop { get; set; }
        public double PostMeltStart { get; set; }
        public double PostMeltStop { get; set; }
    }

    public class SnpAnalysisSetting
    {
        public List<SnpDetectorAnalysisSetting> DetectorSettings { get; set; } = new List<SnpDetectorAnalysisSetting>();
    }

    /// <summary>X/Y Ct thresholds 0/0 mean unset (the SNP page then writes its defaults).</summary>
    public class SnpDetectorAnalysisSetting
    {
        public string DetectorName { get; set; }
        public SnpAnalysisDataKind DataKind { get; set; }
        /// <summary>0-based cycle read for the fluorescence data kind.</summary>
        public int CycleIndex { get; set; }
        public double XCtThreshold { get; set; }
        public double YCtThreshold { get; set; }
        public bool IsKeepManualCalls { get; set; }
    }
}
