using System;
using Instrument.Device;

namespace PellaRa.BridaRa.Models.Protocol
{
    /// <summary>A fault the instrument reports ("Falt" as the program spells it).</summary>
    public enum InstrumentFaltType
    {
        Normal,
        LidOpen,
        FanFault,
        LidHeaterFault,
        BlockOverTemperature,
        OpticsFault,
        PowerLoss,
    }

    public static class InstrumentFaltHelper
    {
        /// <summary>A fault the run goes on with, so the user is asked whether to abort it; the others end the run on the instrument.</summary>
        public static bool IsWarning(InstrumentFaltType falt)
        {
            return falt == InstrumentFaltType.LidOpen || falt == InstrumentFaltType.FanFault || falt == InstrumentFaltType.LidHeaterFault;
        }

        internal static InstrumentFaltType FromDevice(DeviceFault fault)
        {
            return fault == DeviceFault.None ? InstrumentFaltType.Normal : (InstrumentFaltType)Enum.Parse(typeof(InstrumentFaltType), fault.ToString());
        }
    }
}
