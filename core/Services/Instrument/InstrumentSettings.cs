using System;
using System.Linq;
using Instrument.Device;

namespace PellaRa.BridaRa.Services
{
    /// <summary>A setting kept on the instrument, read and written through <see cref="PcrInstrument"/>.</summary>
    internal interface IInstrumentSetting
    {
        SettingId Id { get; }
        void Load(SettingReply reply);
        WriteSetting ToCommand();
    }

    public class BuzzerAlarmSetting : IInstrumentSetting
    {
        public bool IsAlarmEnabled { get; set; }
        public int AlarmSeconds { get; set; }

        SettingId IInstrumentSetting.Id => SettingId.BuzzerAlarm;

        void IInstrumentSetting.Load(SettingReply reply)
        {
            IsAlarmEnabled = reply.Values[0] != 0;
            AlarmSeconds = reply.Values[1];
        }

        WriteSetting IInstrumentSetting.ToCommand() => new WriteSetting { Id = SettingId.BuzzerAlarm, Values = new[] { IsAlarmEnabled ? 1 : 0, AlarmSeconds } };
    }

    /// <summary>Which plate rows the optics scan: all, or the rows set with SetScanLine.</summary>
    public class ScanMethodSetting : IInstrumentSetting
    {
        private int lines;

        public bool IsScanAll { get; set; } = true;

        public bool IsScanLine(int row) => (lines & (1 << row)) != 0;

        public void SetScanLine(int row, bool selected)
        {
            lines = selected ? lines | (1 << row) : lines & ~(1 << row);
        }

        SettingId IInstrumentSetting.Id => SettingId.ScanMethod;

        void IInstrumentSetting.Load(SettingReply reply)
        {
            IsScanAll = reply.Values[0] != 0;
            lines = reply.Values[1];
        }

        WriteSetting IInstrumentSetting.ToCommand() => new WriteSetting { Id = SettingId.ScanMethod, Values = new[] { IsScanAll ? 1 : 0, lines } };
    }

    /// <summary>
    /// The instrument's own (reference) gain per channel slot of an experiment (as the default PMT gain window edits all
    /// eight); slots past the instrument's channels read as the default gain.
    /// </summary>
    public class InstrumentGainSetting : IInstrumentSetting
    {
        public ushort[] Gains { get; set; } = new ushort[0];

        SettingId IInstrumentSetting.Id => SettingId.Gain;

        void IInstrumentSetting.Load(SettingReply reply)
        {
            var own = reply.Values.Select(v => (ushort)v);
            Gains = own.Concat(Enumerable.Repeat((ushort)AppConsts.DefaultGain, Math.Max(0, Models.Experiment.ChannelCapacity - reply.Values.Length))).ToArray();
        }

        WriteSetting IInstrumentSetting.ToCommand() => new WriteSetting { Id = SettingId.Gain, Values = Gains.Select(g => (int)g).ToArray() };
    }
}
