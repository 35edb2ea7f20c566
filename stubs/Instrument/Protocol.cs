// Stand-in for the PCR instrument (a serial-port device): the commands the program sends it and its replies.
using System.Collections.Generic;

namespace Instrument.Device
{
    public enum DeviceState { Idle, Running, Drying, Upgrading }

    /// <summary>Warnings (LidOpen, FanFault, LidHeaterFault) leave a run going; the others end it.</summary>
    public enum DeviceFault { None, LidOpen, FanFault, LidHeaterFault, BlockOverTemperature, OpticsFault, PowerLoss }

    public enum SettingId { BuzzerAlarm, SerialNo, ScanMethod, Pmt, Current, InnerStation, Proportion, Gain, Calibration }

    public enum StageKind { Hold, Cycle, Melt }

    public enum WellContent { Empty, Unknown, Standard, Ntc, Positive, Negative }

    public enum RunEnd { None, Completed, Stopped, Fault }

    public enum LoginStatus { Ok, Busy, DifferentPlateType }

    public class StepSpec
    {
        public double Temperature { get; set; }
        public double HoldSeconds { get; set; }
        public bool Read { get; set; }
        /// <summary>Spread across the block zones in °C (0 = uniform).</summary>
        public double Gradient { get; set; }
        /// <summary>Melt stages: read every Increment °C while ramping to Temperature.</summary>
        public double Increment { get; set; }
        /// <summary>Cycling stages: °C added to Temperature at each further cycle (touchdown).</summary>
        public double Ladder { get; set; }
    }

    public class StageSpec
    {
        public StageKind Kind { get; set; }
        public int Cycles { get; set; } = 1;
        public List<StepSpec> Steps { get; set; } = new List<StepSpec>();
    }

    public class WellSpec
    {
        public int Well { get; set; }
        /// <summary>0-based optical channel.</summary>
        public int Channel { get; set; }
        public WellContent Content { get; set; }
        /// <summary>Template copies; 0 = unknown amount.</summary>
        public double Quantity { get; set; }
    }

    public abstract class Command { }
    public sealed class Identify : Command { }
    public sealed class GetStatus : Command { }
    public sealed class GetInfo : Command { }
    public sealed class ReadSetting : Command { public SettingId Id { get; set; } }
    public sealed class WriteSetting : Command
    {
        public SettingId Id { get; set; }
        public int[] Values { get; set; }
        public string Text { get; set; }
    }
    public sealed class LoadRun : Command
    {
        public List<StageSpec> Stages { get; set; } = new List<StageSpec>();
        public double CoverTemperature { get; set; } = 105;
        public List<WellSpec> Wells { get; set; } = new List<WellSpec>();
        /// <summary>Per channel; 0 = the device's gain setting.</summary>
        public byte[] Gains { get; set; }
        /// <summary>Without Gains, per channel: the gain is set so that the first reading of AutoGainWells (-1 = the brightest well) is this.</summary>
        public double[] AutoGainTargets { get; set; }
        public int[] AutoGainWells { get; set; }
    }
    public sealed class StartRun : Command { }
    public sealed class StopRun : Command { }
    public sealed class PollRun : Command { }
    public sealed class StartDry : Command { }
    /// <summary>The optics of these 0-based channels find the well centres along the X axis (channel 0's is where the others are measured from).</summary>
    public sealed class AdjustXAxis : Command { public int[] Channels { get; set; } }
    public sealed class Login : Command { public int WellCount { get; set; } }
    public sealed class SendFile : Command
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
    public sealed class FirmwareBegin : Command { public int Size { get; set; } }
    public sealed class FirmwareBlock : Command
    {
        public int Offset { get; set; }
        public byte[] Data { get; set; }
    }
    public sealed class FirmwareEnd : Command
    {
        public uint Crc32 { get; set; }

        public static uint ComputeCrc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }
    }
    public sealed class FirmwareAbort : Command { }

    public class Reply
    {
        public bool Ok { get; set; } = true;
        public string Error { get; set; }
    }

    public sealed class IdentityReply : Reply { public string SerialNo { get; set; } }

    public sealed class StatusReply : Reply
    {
        public DeviceState State { get; set; }
        public DeviceFault Fault { get; set; }
        public bool NeedDry { get; set; }
    }

    public sealed class InfoReply : Reply
    {
        public string SerialNo { get; set; }
        public string FirmwareVersion { get; set; }
        /// <summary>Hardware generation; 3 and 4 have five and six temperature zones.</summary>
        public int FeatureVersion { get; set; }
        public double RunMinutes { get; set; }
    }

    public sealed class SettingReply : Reply
    {
        public int[] Values { get; set; }
        public string Text { get; set; }
    }

    public sealed class LoginReply : Reply { public LoginStatus Status { get; set; } }

    /// <summary>One report of the run: temperatures, and at a read step one value per channel and well.</summary>
    public sealed class RunRecord
    {
        public int Stage { get; set; }
        public int Step { get; set; }
        public int Cycle { get; set; }
        public double Seconds { get; set; }
        public double BlockTemperature { get; set; }
        public double CoverTemperature { get; set; }
        /// <summary>Six block zones, left to right.</summary>
        public double[] ZoneTemperatures { get; set; }
        /// <summary>[channel][well]; null when nothing was read. Channels and rows not scanned are 0.</summary>
        public double[][] Intensities { get; set; }
    }

    public sealed class RunReply : Reply
    {
        public DeviceState State { get; set; }
        public DeviceFault Fault { get; set; }
        public List<RunRecord> Records { get; set; } = new List<RunRecord>();
        public RunEnd End { get; set; }
    }
}
