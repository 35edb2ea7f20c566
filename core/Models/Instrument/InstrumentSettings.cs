using System.Collections.Generic;
using System.Linq;
using Instrument.Device;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Models
{
    /// <summary>Gain (magnification) and high voltage of one channel's photomultiplier.</summary>
    public class PMTInfo
    {
        public int Channel { get; set; }
        public int Gain { get; set; }
        public int HighVoltage { get; set; }
    }

    public class PMTInfoCollection : List<PMTInfo>, IInstrumentSetting
    {
        SettingId IInstrumentSetting.Id => SettingId.Pmt;

        void IInstrumentSetting.Load(SettingReply reply)
        {
            Clear();
            // The reply holds gain and high-voltage pairs, with channels numbered from 1 by pair.
            // An odd trailing value is ignored. Example: 10, 600, 12, 650 give channel 1 (10, 600)
            // and channel 2 (12, 650).
            for (int i = 0; i + 1 < reply.Values.Length; i += 2)
            {
                Add(new PMTInfo { Channel = i / 2 + 1, Gain = reply.Values[i], HighVoltage = reply.Values[i + 1] });
            }
        }

        /// <summary>
        /// Channel is not written, so list order alone carries the channel on write.
        /// </summary>
        WriteSetting IInstrumentSetting.ToCommand() => new WriteSetting { Id = SettingId.Pmt, Values = this.SelectMany(p => new[] { p.Gain, p.HighVoltage }).ToArray() };
    }

    /// <summary>A named instrument value (LED current, inner temperature station).</summary>
    public class NamedValue
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    public abstract class NamedValueCollection : List<NamedValue>, IInstrumentSetting
    {
        internal abstract SettingId Id { get; }
        internal abstract string Prefix { get; }
        SettingId IInstrumentSetting.Id => Id;

        void IInstrumentSetting.Load(SettingReply reply)
        {
            Clear();
            // Names come from position only, e.g. "F1" or "Zone3". Load replaces the whole list.
            AddRange(reply.Values.Select((v, i) => new NamedValue { Name = Prefix + (i + 1), Value = v }));
        }

        /// <summary>
        /// Only values are sent; the names are rebuilt on the next Load.
        /// </summary>
        WriteSetting IInstrumentSetting.ToCommand() => new WriteSetting { Id = Id, Values = this.Select(x => x.Value).ToArray() };
    }

    /// <summary>LED current per channel (F1, F2, …).</summary>
    public class CurrentCollection : NamedValueCollection
    {
        internal override SettingId Id => SettingId.Current;
        internal override string Prefix => "F";
    }

    /// <summary>Inner temperature control station values per block zone.</summary>
    public class InnerStationCollection : NamedValueCollection
    {
        internal override SettingId Id => SettingId.InnerStation;
        internal override string Prefix => "Zone";
    }

    /// <summary>One row of fluorescence proportions (percent) for channels F1–F4.</summary>
    public class ProportionSet
    {
        public ProportionSet() { }

        public ProportionSet(int f1, int f2, int f3, int f4)
        {
            F1 = f1;
            F2 = f2;
            F3 = f3;
            F4 = f4;
        }

        public int F1 { get; set; }
        public int F2 { get; set; }
        public int F3 { get; set; }
        public int F4 { get; set; }
    }

    public class ProportionCollection : List<ProportionSet>, IInstrumentSetting
    {
        SettingId IInstrumentSetting.Id => SettingId.Proportion;

        void IInstrumentSetting.Load(SettingReply reply)
        {
            Clear();
            // Values are read in groups of four. A remainder of fewer than four is dropped, so 10
            // values give 2 rows.
            for (int i = 0; i + 3 < reply.Values.Length; i += 4)
            {
                Add(new ProportionSet(reply.Values[i], reply.Values[i + 1], reply.Values[i + 2], reply.Values[i + 3]));
            }
        }

        /// <summary>
        /// F1..F4 are flattened per row, the inverse of Load.
        /// </summary>
        WriteSetting IInstrumentSetting.ToCommand() => new WriteSetting { Id = SettingId.Proportion, Values = this.SelectMany(p => new[] { p.F1, p.F2, p.F3, p.F4 }).ToArray() };
    }

    /// <summary>Linear correction of one well's signal onto the median of all wells.</summary>
    public class WellDiffAdjust
    {
        public double Slop { get; set; }
        public double Intercept { get; set; }
    }

    public class WellDiffAdjustCollection : List<WellDiffAdjust> { }

    /// <summary>One point of a temperature curve: seconds since the run started and °C.</summary>
    public class TempTimeModel
    {
        public double Time { get; set; }
        public double Value { get; set; }
    }
}
