using System;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    public static class ReferenceGainHelper
    {
        /// <summary>
        /// The connected instrument's own gains for the channels the experiment reads (index = channel - 1, 0 = none);
        /// notUsedChannels are the instrument's other 1-based channels. Throws when that instrument is not connected.
        /// </summary>
        public static byte[] GetReferenceGains(Experiment experiment, string serialNo, out int[] notUsedChannels)
        {
            var instrument = PcrInstrument.Current;
            if (!instrument.IsConnected || instrument.SerialNo != serialNo)
            {
                throw new InvalidOperationException("The instrument " + serialNo + " is not connected.");
            }
            var own = instrument.ReadSetting<InstrumentGainSetting>().Gains;
            var used = experiment.GetSamplingChannels().ToList();
            notUsedChannels = Enumerable.Range(1, own.Length).Where(c => !used.Contains(c)).ToArray();
            return Enumerable.Range(1, own.Length).Select(c => used.Contains(c) ? (byte)Math.Min(own[c - 1], (ushort)255) : (byte)0).ToArray();
        }
    }
}
