using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Models
{
    /// <summary>One reading of the plate: Intensities[channel index][well index].</summary>
    public class RawFlrData
    {
        public double[][] Intensities { get; set; }
        /// <summary>0-based index into the run program's stages.</summary>
        public byte StageIndex { get; set; }
        /// <summary>0-based cycle (or melt read) within the stage.</summary>
        public int CycleIndex { get; set; }
    }

    public class ExperimentAnalysis
    {
        public AnalysisSetting Setting { get; set; } = new AnalysisSetting();
        public AnalysisResult Result { get; set; } = new AnalysisResult();
        public CtData CtData { get; set; } = new CtData();
        /// <summary>Written as "settings changed since the last analysis".</summary>
        public bool IsNeedAnalyzeAgain { get; set; }
    }

    /// <summary>Amplification data analysed: Intensities[cycle][channel index][well index]; wells past the plate are imported standards.</summary>
    public class CtData
    {
        public List<double[][]> Intensities { get; set; } = new List<double[][]>();

        public int GetCycleCount() => Intensities.Count;

        /// <summary>A fresh array with the curve of one well on one channel (one value per cycle), or null when there is none.</summary>
        public double[] GetIntensities(int channelIndex, int wellIndex)
        {
            if (Intensities.Count == 0)
            {
                return null;
            }
            var result = new double[Intensities.Count];
            for (int i = 0; i < result.Length; i++)
            {
                var cycle = Intensities[i];
                if (cycle == null || channelIndex >= cycle.Length || cycle[channelIndex] == null || wellIndex >= cycle[channelIndex].Length)
                {
                    return null;
                }
                result[i] = cycle[channelIndex][wellIndex];
            }
            return result;
        }
    }

    public class AnalysisResult
    {
        public List<CtWcResult> WcResults { get; set; } = new List<CtWcResult>();
        /// <summary>Results of imported standards (well index = plate well count + number of the standard).</summary>
        public List<CtWcResult> ExWcResults { get; set; } = new List<CtWcResult>();
        public List<StandardCurveResult> StandardResults { get; set; } = new List<StandardCurveResult>();
        public CtScResultCollection ScResults { get; set; } = new CtScResultCollection();
        public RqResult RqResult { get; set; } = new RqResult();
        public SnpResult SnpResult { get; set; } = new SnpResult();
        public MeltResult MeltResult { get; set; } = new MeltResult();
        public List<HRMWcResult> HRMResults { get; set; } = new List<HRMWcResult>();

        public CtWcResult GetWcResult(short wellIndex, byte channelIndex)
        {
            return WcResults.Concat(ExWcResults).FirstOrDefault(r => r.WellIndex == wellIndex && r.ChannelIndex == channelIndex);
        }
    }

    /// <summary>Ct result of one well on one channel.</summary>
    public class CtWcResult
    {
        public short WellIndex { get; set; }
        public byte ChannelIndex { get; set; }
        public double Ct { get; set; }
        public double Concentration { get; set; }
    }

    /// <summary>Ct statistics of the wells of one sample, assay and task.</summary>
    public class CtScResult
    {
        public string SampleId { get; set; }
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public AssayTaskType TaskType { get; set; }
        public double CtMean { get; set; }
        public double? CtSD { get; set; }
        public int WellCount { get; set; }
    }

    public class CtScResultCollection : List<CtScResult>
    {
        public CtScResult Find(string sampleId, Assay assay, AssayTaskType taskType)
        {
            return this.FirstOrDefault(r => r.SampleId == sampleId && r.DetectorName == assay.Detector?.Name
                && r.ChannelIndex == assay.ChannelIndex && r.TaskType == taskType);
        }
    }

    public class RqResult
    {
        public List<RqSdResult> SdResults { get; set; } = new List<RqSdResult>();
    }

    /// <summary>Relative quantity of one sample and target. Avg is NaN when no RQ could be computed.</summary>
    public class RqSdResult
    {
        public string SampleId { get; set; }
        public string DetectorName { get; set; }
        public double Avg { get; set; } = double.NaN;
        public double Min { get; set; } = double.NaN;
        public double Max { get; set; } = double.NaN;
        public double? DeltaCtMean { get; set; }
        public double? DeltaCtSD { get; set; }
        public double? DeltaDeltaCt { get; set; }
        public double? NormalizedQuantityMean { get; set; }
        public double? NormalizedQuantityStdDev { get; set; }

        public bool HasRqResult() => !double.IsNaN(Avg) && !double.IsInfinity(Avg);
    }

    /// <summary>Fitted line Ct = Slop * log10(concentration) + Intercept of one assay.</summary>
    public class StandardCurveResult
    {
        public string DetectorName { get; set; }
        public string AssayName { get; set; }
        public int ChannelIndex { get; set; }
        public double Slop { get; set; }
        public double Intercept { get; set; }
        public int NumberOfValidStandard { get; set; }
    }

    /// <summary>What the report shows of a standard curve.</summary>
    public class StandardCurveResultModel
    {
        public StandardCurveResultModel(StandardCurveResult result, Assay assay)
        {
            Result = result;
            Assay = assay;
        }

        public StandardCurveResult Result { get; }
        public Assay Assay { get; }
        public string AssayName => Assay?.GetDisplayString() ?? Result.AssayName;
        public double Slop => Result.Slop;
        public double Intercept => Result.Intercept;
        /// <summary>Amplification efficiency in percent, 10^(-1/Slop) - 1.</summary>
        public double Efficiency => Result.Slop == 0 ? double.NaN : (Math.Pow(10, -1 / Result.Slop) - 1) * 100;
    }

    public class SnpResult
    {
        public List<SnpWdResult> WdResults { get; set; } = new List<SnpWdResult>();
    }

    /// <summary>Genotype call of one well and target; Data[0], Data[1] are the x and y of its scatter point.</summary>
    public class SnpWdResult
    {
        public int WellIndex { get; set; }
        public string DetectorName { get; set; }
        public SnpGenotype Genotype { get; set; }
        public double[] Data { get; set; }
        public bool IsManual { get; set; }
    }

    public class MeltResult
    {
        public List<MeltAssayResult> AssayResults { get; set; } = new List<MeltAssayResult>();
    }

    public class MeltAssayResult
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public List<MeltWcResult> WcResults { get; set; } = new List<MeltWcResult>();
    }

    /// <summary>Melt curve of one well: points evenly spaced from StartTemp to EndTemp.</summary>
    public class MeltWcResult
    {
        public short WellIndex { get; set; }
        public byte ChannelIndex { get; set; }
        public double StartTemp { get; set; }
        public double EndTemp { get; set; }
        public double[] Intensities { get; set; }
        public double[] Derivatives { get; set; }
        public List<MeltPeakInfo> Peaks { get; set; } = new List<MeltPeakInfo>();
    }

    public class MeltPeakInfo
    {
        public double Temp { get; set; }
        public double Derivative { get; set; }
    }

    /// <summary>High-resolution melt result of one well: normalized curve, difference to the reference and its group.</summary>
    public class HRMWcResult
    {
        public int WellIndex { get; set; }
        public int ChannelIndex { get; set; }
        public double StartTemp { get; set; }
        public double EndTemp { get; set; }
        public double[] Normalized { get; set; }
        public double[] Differences { get; set; }
        public int GroupIndex { get; set; }
    }

    /// <summary>Tooltip contents of the plots; values are already formatted.</summary>
    public class GraphTooltipModel
    {
        public string SampleName { get; set; }
        public bool IsShowSampleName { get; set; } = true;
        public string SampleId { get; set; }
        public bool IsShowSampleId { get; set; } = true;
        public string CustomString { get; set; }
        public string XValue { get; set; }
        public string YValue { get; set; }
        public string WellName { get; set; }
        public string CtValue { get; set; }
        public string Concentration { get; set; }
    }
}
