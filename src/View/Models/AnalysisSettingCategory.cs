using System;

namespace PellaRa.BridaRa.View.Models
{
    /// <summary>Analysis-setting pages; the dialog ORs the categories of every changed page.</summary>
    [Flags]
    public enum AnalysisSettingCategory
    {
        None = 0,
        Ct = 1,
        Adv = 2,
        Std = 4,
        Rq = 8,
        Snp = 16,
        Melt = 32,
        HRMAnalysis = 64,
        AlleleDiscriminationPlot = 128
    }

    /// <summary>Relative-quantification plot grouping; values are the plot-type combo indexes.</summary>
    public enum RqPlotType
    {
        ByDetectors = 0,
        StandardCurve = ByDetectors,
        standard = ByDetectors,
        WellByWell = 1,
        GeneralCurve = WellByWell
    }

    /// <summary>Relative-quantification value scale; values are the graph-type combo indexes.</summary>
    public enum RqGraphType
    {
        Relative = 0,
        ScatterDiagram = Relative,
        cycle = Relative,
        Log10 = 1,
        BarChart = Log10
    }

    public enum AmpGraphType
    {
        LinearGraph = 0,
        cycle = LinearGraph,
        LogarithmicDifferenceGraph = 1
    }

    public static class MaxLengthConsts
    {
        public const int Sample = 100;
        public const int SampleId = 50;
    }
}
