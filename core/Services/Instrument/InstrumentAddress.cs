using System;
using System.IO;
using Instrument.Device;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Where an instrument is reached. Ports named in the setting SimulatedInstrumentPorts open the simulated device.</summary>
    public class InstrumentAddress
    {
        private static AppConfig configuredFor;

        private InstrumentAddress(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; }

        public static InstrumentAddress CreateSerialAddress(string portName)
        {
            if (string.IsNullOrWhiteSpace(portName)) throw new ArgumentException("No port name given.", nameof(portName));
            return new InstrumentAddress(portName.Trim());
        }

        /// <summary>The port names the program can reach an instrument on.</summary>
        public static string[] GetPortNames()
        {
            Configure();
            return SimulatedPorts.PortNames;
        }

        internal DevicePort Open()
        {
            Configure();
            if (SimulatedPorts.Find(PortName) == null) throw new IOException("No instrument port '" + PortName + "'.");
            return SimulatedPorts.Open(PortName);
        }

        private static void Configure()
        {
            // Again when the program's settings were replaced (ports already set up stay).
            if (configuredFor == AppHelper.Config) return;
            configuredFor = AppHelper.Config;
            var props = configuredFor.Setting.Properties;
            var ports = props.Get("SimulatedInstrumentPorts");
            if (!string.IsNullOrEmpty(ports)) SimulatedPorts.Configure(ports.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (double.TryParse(props.Get("SimulatedInstrumentTimeScale"), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var scale) && scale > 0)
            {
                SimulatedPorts.TimeScale = scale;
            }
        }
    }
}
