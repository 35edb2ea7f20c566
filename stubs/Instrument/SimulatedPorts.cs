// Stand-in for the PCR instrument: the serial ports that have a simulated device on them, and an open port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Instrument.Device
{
    public static class SimulatedPorts
    {
        private static readonly Dictionary<string, SimulatedDevice> devices = new Dictionary<string, SimulatedDevice>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Simulated seconds per real second for every device.</summary>
        public static double TimeScale { get; set; } = 60;

        /// <summary>Puts a device on each named port (devices already there stay as they are).</summary>
        public static void Configure(IEnumerable<string> portNames)
        {
            lock (devices)
            {
                foreach (var name in portNames.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()))
                {
                    if (!devices.ContainsKey(name))
                    {
                        devices[name] = new SimulatedDevice(name);
                    }
                }
            }
        }

        public static string[] PortNames
        {
            get { lock (devices) { return devices.Keys.OrderBy(x => x).ToArray(); } }
        }

        public static SimulatedDevice Find(string portName)
        {
            lock (devices)
            {
                return portName != null && devices.TryGetValue(portName, out var d) ? d : null;
            }
        }

        public static DevicePort Open(string portName)
        {
            var device = Find(portName) ?? throw new IOException("The port '" + portName + "' does not exist.");
            return new DevicePort(portName, device);
        }
    }

    public sealed class DevicePort : IDisposable
    {
        private SimulatedDevice device;

        internal DevicePort(string name, SimulatedDevice device)
        {
            Name = name;
            this.device = device;
        }

        public string Name { get; }

        public Reply Send(Command command)
        {
            var d = device ?? throw new IOException("The port '" + Name + "' is closed.");
            return d.Execute(command);
        }

        public void Dispose()
        {
            device = null;
        }
    }
}
