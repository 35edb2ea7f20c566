using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Instrument.Device;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    public class InstrumentTests
    {
        private const string Port = "TESTCOM1";

        public InstrumentTests()
        {
            SimulatedPorts.Configure(new[] { Port, "TESTCOM2" });
            SimulatedPorts.TimeScale = 1e6;
            SimulatedPorts.Find(Port).InjectFault(DeviceFault.None);
        }

        private static PcrInstrument Connected()
        {
            PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress(Port));
            return PcrInstrument.Current;
        }

        [Fact]
        public void EnumeratesPortsAndConnectsToOne()
        {
            var found = new List<KeyValuePair<string, string>>();
            PcrInstrument.EnumInstrument((serial, port) => found.Add(new KeyValuePair<string, string>(port, serial)), new CancelEventArgs());
            var mine = found.Find(x => x.Key == Port);
            Assert.NotNull(mine.Value);
            Assert.Contains(found, x => x.Key == "TESTCOM2");

            var instrument = Connected();
            Assert.True(instrument.IsConnected);
            Assert.False(instrument.IsBusy);
            Assert.Equal(mine.Value, instrument.SerialNo);
            Assert.Equal(4, instrument.InstFeature.Version);

            Assert.Throws<IOException>(() => instrument.Connect(InstrumentAddress.CreateSerialAddress("NOSUCHPORT")));
            Assert.Equal(Port, instrument.PortName);
        }

        [Fact]
        public void EnumerationStopsWhenCancelled()
        {
            var cancel = new CancelEventArgs { Cancel = true };
            int count = 0;
            PcrInstrument.EnumInstrument((s, p) => count++, cancel);
            Assert.Equal(0, count);
        }

        [Fact]
        public void SettingWrittenReadsBack()
        {
            var instrument = Connected();
            instrument.WriteSetting(new BuzzerAlarmSetting { IsAlarmEnabled = false, AlarmSeconds = 33 });
            var proportions = new ProportionCollection { new ProportionSet(50, 25, 10, 5), new ProportionSet(40, 30, 20, 10) };
            instrument.WriteSetting(proportions);

            var alarm = instrument.ReadSetting<BuzzerAlarmSetting>();
            Assert.False(alarm.IsAlarmEnabled);
            Assert.Equal(33, alarm.AlarmSeconds);
            var read = instrument.ReadSetting<ProportionCollection>();
            Assert.Equal(2, read.Count);
            Assert.Equal(new[] { 40, 30, 20, 10 }, new[] { read[1].F1, read[1].F2, read[1].F3, read[1].F4 });
            Assert.Throws<ArgumentException>(() => instrument.ReadSetting<object>());
        }

        [Fact]
        public async Task FirmwareUploadSucceedsAndCanBeAborted()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, new byte[5000]);
                var upgrade = new FirmwareUpgradeService(Port, file);
                upgrade.Upgrade();
                Assert.True(upgrade.IsFinished);
                Assert.Null(upgrade.Error);
                Assert.True(upgrade.IsUpgradeSuccess);
                Assert.Equal(1.0, upgrade.Progress);

                SimulatedPorts.TimeScale = 20;
                File.WriteAllBytes(file, new byte[100 * 1024]);
                var aborted = new FirmwareUpgradeService(Port, file);
                var task = Task.Run(aborted.Upgrade);
                SpinWait.SpinUntil(() => aborted.Progress > 0, 5000);
                aborted.AbortUpgrade();
                await task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.True(aborted.IsFinished);
                Assert.False(aborted.IsUpgradeSuccess);
                Assert.Null(aborted.Error);
                Assert.True(aborted.Progress < 1);
                Assert.False(Connected().IsBusy);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
