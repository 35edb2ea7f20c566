using System;

namespace PellaRa.BridaRa.Models
{
    // Names spelled several ways for one experiment kind share one value. The switches in DocumentCreator
    // ({Relative, Absolute, SNP, HighResolution}) and PcrDocumentHelper ({Qpcr, Qpcr_Academic, Snp, Melting})
    // therefore both see every kind the program creates.
    public enum ExperimentType
    {
        Absolute = 0,
        AbsoluteQuantification = 0,
        AbsoluteQuantitation = 0,
        Quantitative = 0,
        Qpcr = 0,
        Relative = 1,
        RelativeQuantification = 1,
        RelativeQuantitation = 1,
        RelativeStandards = 1,
        Qpcr_Academic = 1,
        SNP = 2,
        Snp = 2,
        SnpGenotyping = 2,
        SnpDect = 2,
        StandardSnp = 2,
        MultipleAllelicDiscrimination = 2,
        HighResolution = 3,
        HRM = 3,
        GeneScanning = 3,
        Melting = 3,
        MeltingCurve = 4,
        MeltingCurveExtended = 5,
        QuanOnly = 6,
        DNAQuantitation = 7,
        SNPsAnalysis = 8,
        OutTimesRun = 9,
        MutationDect = 10,
    }

    public enum AssayTaskType
    {
        Unknown = 0,
        NormalTask = 0,
        Standard = 1,
        StandCurve = 1,
        AlternativeStandard = 1,
        Skip = 2,
    }

    public enum RunStageType
    {
        None = 0,
        Holding = 1,
        Cycling = 2,
        Cycle = 2,
        Step = 2,
        Melting = 3,
        MeltCurve = 3,
        Infinite = 4,
        Infinity = 4,
    }

    public enum GainType
    {
        Auto = 0,
        AutoCalculate = 0,
        Reference = 1,
        Custom = 2,
    }

    public enum SnpGenotype
    {
        Undetermined = 0,
        Homozygote1 = 1,
        Homo1 = 1,
        Homozygote2 = 2,
        Homo2 = 2,
        Heterozygote = 3,
        Hetero = 3,
        NTC = 4,
        NoTemplateControl = 4,
    }

    public enum SnpAnalysisDataKind
    {
        Relative = 0,
        Bind = 1,
        Fluorescence = 2,
    }

    public enum RqAnalysisAlgorithm
    {
        DeltaDeltaCt = 0,
        StandardCurve = 1,
        StandardCurveMethod = 1,
    }

    // Stored as int (ColumnDef.DataType) and kept in int lists by the column windows: values must stay as they are.
    public enum ColumnDataType
    {
        String = 0,
        StringReadOnly = 0,
        StringBuilder = 1,
        Int = 2,
        Int32 = 2,
        Integer = 2,
        Long = 3,
        Double = 4,
        Boolean = 5,
        Date = 6,
        DateTime = 7,
        Color = 8,
        Enum = 9,
    }

    // 0 is the blank entry of the judgement windows.
    public enum NegativeJudgementTargets
    {
        None = 0,
        Concentration = 1,
        Ct = 2,
    }

    [Flags]
    public enum ExperTemplateContents
    {
        TemplateFlag = 1,
        Sample = 2,
        PlateSetting = 4,
        Runmethod = 8,
        GainParam = 16,
        ThresholdAndBaseline = 32,
        YinAndYangParam = 64,
    }
}
