using System;
using System.Collections.Generic;

namespace PellaRa.BridaRa.Models
{
    public class RunProgram
    {
        public List<RunStage> Stages { get; set; } = new List<RunStage>();
    }

    public class RunStage
    {
        public RunStageType StageType { get; set; }
        /// <summary>How often the steps are run (1 for holding and melting stages).</summary>
        public int CycleCount { get; set; } = 1;
        public List<RunStep> Steps { get; set; } = new List<RunStep>();
    }

    public class RunStep
    {
        /// <summary>Target temperature in °C.</summary>
        public double Temperature { get; set; }
        /// <summary>Hold time in seconds.</summary>
        public int HoldTime { get; set; }
        /// <summary>Fluorescence is read at the end of this step (for a melting stage: at each increment).</summary>
        public bool IsCollect { get; set; }
        /// <summary>Temperature span of a gradient step (°C), null or 0 = none.</summary>
        public double? GradTemp { get; set; }
        /// <summary>Temperature change per cycle, or the read increment of a melting step (°C); null or 0 = none.</summary>
        public double? LadderSet { get; set; }
    }

    public class RunInfo
    {
        public string SerialNo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int InstrumentVersion { get; set; }
        /// <summary>The run program; also reached as Experiment.Run_Program.</summary>
        public RunProgram Program { get; set; } = new RunProgram();
    }

    /// <summary>Live state of a run: position in the program and the zone temperatures (0 = none yet).</summary>
    public class RuntimeInfo
    {
        public int RunStage { get; set; }
        public int RunStep { get; set; }
        public int CycleCount { get; set; }
        public double LeftTemp { get; set; }
        public double MiddleTemp { get; set; }
        public double RightTemp { get; set; }
        public double Temp4 { get; set; }
        public double Temp5 { get; set; }
        public double Temp6 { get; set; }
    }

    public class TemplateSetting
    {
        public bool IsUseTemplateGain { get; set; }
        public string TemplateCategory { get; set; }
        public string TemplateName { get; set; }
    }

    public class Calibration
    {
        public CaliGain Gain { get; set; } = new CaliGain();
        /// <summary>The passive reference dye in use (null = none).</summary>
        public string PassiveReferenceDyeName { get; set; }
        public bool CrosstalkEnabled { get; set; }
        public bool FlrProportionEnabled { get; set; }
    }

    /// <summary>Gain per channel (index = channel - 1).</summary>
    public class CaliGain
    {
        public GainType GainType { get; set; }
        public byte[] Gains { get; set; } = new byte[Experiment.ChannelCapacity];
        /// <summary>Well used for the automatic gain of each channel; -1 = chosen by the instrument.</summary>
        public short[] AutoGainWellIndexes { get; set; } = Experiment.NewAutoGainWells();
    }

    public class GainSetting
    {
        public int MaxGainNum { get; set; } = 255;
    }
}
