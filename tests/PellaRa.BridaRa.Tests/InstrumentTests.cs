/*
 * Drives the PCR instrument layer against simulated serial ports. Each test connects the shared
 * PcrInstrument.Current to TESTCOM1, builds a small experiment and runs it through
 * RunExperimentController. It then checks the raw readings, run state, stop and fault handling,
 * settings, drying, enumeration and firmware upload. PcrInstrument.Current and SimulatedPorts are
 * process-wide, so the constructor resets the ports before every test, and the class shares the
 * AppHelper.Config collection so xUnit never runs it in parallel with tests that switch the data
 * folder. Most tests use a very large TimeScale so a 40-cycle run completes inside the test; the
 * stop and fault tests lower it to 2000 so they can act while the run is still going.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Instrument.Device;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Protocol;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    /// <summary>Connecting keeps the calibration parameters in the program's data folder, which other tests switch.</summary>
    [Collection("AppHelper.Config")]
    public class InstrumentTests
    {
        /// <summary>
        /// Every test connects here; TESTCOM2 exists only so enumeration sees more than one
        /// instrument.
        /// </summary>
        private const string Port = "TESTCOM1";

        /// <summary>
        /// xUnit builds a new instance per test, so this reset runs before each one.
        /// </summary>
        public InstrumentTests()
        {
            SimulatedPorts.Configure(new[] { Port, "TESTCOM2" });
            SimulatedPorts.TimeScale = 1e6;
            // Clears any fault a previous test injected, such as the BlockOverTemperature left by
            // WarningFaultKeepsRunGoingAndOtherFaultEndsIt, which would otherwise stop the next
            // run.
            SimulatedPorts.Find(Port).InjectFault(DeviceFault.None);
        }

        /// <summary>
        /// Returns the same shared object, so a test may use the result or PcrInstrument.Current
        /// interchangeably.
        /// </summary>
        private static PcrInstrument Connected()
        {
            PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress(Port));
            return PcrInstrument.Current;
        }

        /// <summary>FAM: standards of 1e6 and 1e3 copies (A1, A2), a well without sample (A3); VIC: a sample (A4).</summary>
        private static Experiment SmallExperiment(int cycles)
        {
            var exp = new Experiment();
            var fam = new Assay { Name = "FAM", ChannelIndex = 0 };
            var vic = new Assay { Name = "VIC", ChannelIndex = 1 };
            // Gives one well a sample id and a single task group with one assay task whose
            // ChannelIndex is copied from the assay, so that well's readings are found at
            // Intensities[channel][well].
            void Set(int well, Assay assay, AssayTaskType type, double quantity, string sample)
            {
                exp.Plate.Wells[well].SampleId = sample;
                exp.Plate.Wells[well].Tasks.Add(new WellTask
                {
                    DetectorName = "T",
                    AssayTasks = { new AssayTask { Assay = assay, TaskType = type, KnownConcentration = quantity, ChannelIndex = assay.ChannelIndex } },
                });
            }
            Set(0, fam, AssayTaskType.Standard, 1e6, "S1");
            Set(1, fam, AssayTaskType.Standard, 1e3, "S2");
            // A3 carries a task but no sample and quantity 0; the run test expects its curve never
            // to rise.
            Set(2, fam, AssayTaskType.Unknown, 0, null);
            Set(3, vic, AssayTaskType.Unknown, 0, "X");
            // The holding stage takes index 0, which makes the cycling stage StageIndex 1 on every
            // reading.
            exp.Run_Program.Stages.Add(new RunStage { StageType = RunStageType.Holding, Steps = { new RunStep { Temperature = 95, HoldTime = 120 } } });
            // Only the 60-degree step collects, so each cycle yields exactly one RawData entry and
            // the experiment ends with `cycles` readings.
            exp.Run_Program.Stages.Add(new RunStage
            {
                StageType = RunStageType.Cycling,
                CycleCount = cycles,
                Steps = { new RunStep { Temperature = 95, HoldTime = 10 }, new RunStep { Temperature = 60, HoldTime = 30, IsCollect = true } },
            });
            return exp;
        }

        /// <summary>
        /// Returns the zero-based cycle of the first reading that exceeds the first cycle's by more
        /// than rise, or -1 from FindIndex when none does; e.g. 500, 520, 900 with rise 300 gives
        /// 2, since 900 &gt; 800.
        /// </summary>
        private static int FirstCycleAbove(Experiment exp, int channel, int well, double rise)
        {
            var curve = exp.RawData.Select(r => r.Intensities[channel][well]).ToList();
            return curve.FindIndex(v => v > curve[0] + rise);
        }

        [Fact]
        public void RunFillsRawDataForEveryUsedWellAndCycle()
        {
            Connected();
            var exp = SmallExperiment(40);
            var controller = new RunExperimentController(exp);
            controller.Run();

            var context = controller.RunExperimentContext;
            Assert.Equal(ExperimentStopReason.Completed, context.StopReason);
            Assert.Equal(RunStatus.Completed, exp.RunState);
            Assert.False(context.IsRunning);
            // The instrument must drop its run context once the run completes.
            Assert.Null(PcrInstrument.Current.RunContext);
            // Cycle indexes must run 0..39 with no gap or repeat.
            Assert.Equal(Enumerable.Range(0, 40), exp.RawData.Select(r => r.CycleIndex));
            Assert.All(exp.RawData, r => Assert.True(r.StageIndex == 1 && new[] { r.Intensities[0][0], r.Intensities[0][1], r.Intensities[0][2], r.Intensities[1][3] }.All(v => v > 0)));
            // The 1e6 standard must cross 300 above its baseline between cycles 10 and 25, and the
            // 1e3 standard, with a thousandfold fewer copies, more than five cycles later.
            Assert.InRange(FirstCycleAbove(exp, 0, 0, 300), 10, 25);
            Assert.True(FirstCycleAbove(exp, 0, 1, 300) > FirstCycleAbove(exp, 0, 0, 300) + 5);
            Assert.Equal(-1, FirstCycleAbove(exp, 0, 2, 300));
            Assert.Equal(PcrInstrument.Current.SerialNo, exp.RunInfo.SerialNo);
            // The last step run was the 60-degree collecting step, so the runtime temperature ends
            // there.
            Assert.Equal(60, exp.RuntimeInfo.LeftTemp);
            Assert.Contains(context.BlockTemperatures, t => t.Value == 95);
        }

        // In a melt stage the run stands at the stage's step on its one cycle; the melt readings are no cycles.
        [Fact]
        public void MeltStageRunsItsStepsOnce()
        {
            Connected();
            var exp = SmallExperiment(3);
            exp.Run_Program.Stages.Add(new RunStage
            {
                StageType = RunStageType.Melting,
                Steps = { new RunStep { Temperature = 60, HoldTime = 15 }, new RunStep { Temperature = 95, HoldTime = 15, IsCollect = true } },
            });
            new RunExperimentController(exp).Run();

            // The melt stage is StageIndex 2 and must yield several readings from its single
            // collecting step, not one.
            Assert.True(exp.RawData.Count(r => r.StageIndex == 2) > 1);
            // Stage and step are zero-based here: stage 2 is the melt stage, and step 1 is its
            // collecting 95-degree step.
            Assert.Equal((2, 1, 1), (exp.RuntimeInfo.RunStage, exp.RuntimeInfo.RunStep, exp.RuntimeInfo.CycleCount));
        }

        [Fact]
        public void RunThenAutoAnalysisGivesResultsTheSavedFileKeeps()
        {
            Connected();
            var exp = AnalysisServiceTests.NewExperiment(ExperimentType.Absolute, "HBV:1");
            // Four standards a decade apart go in wells 0..3; well 10 is the only unknown.
            var quantities = new[] { 1e3, 1e4, 1e5, 1e6 };
            for (int i = 0; i < quantities.Length; i++)
                AnalysisServiceTests.SetWell(exp, i, "Std" + i, AssayTaskType.Standard, quantities[i]);
            AnalysisServiceTests.SetWell(exp, 10, "U1", AssayTaskType.Unknown, 0);
            Assert.True(Services.ExperimentEditHelpers.ExperimentEditor.PrepareRunAndValidate(exp, PcrInstrument.Current).CanRun);
            new RunExperimentController(exp).Run();
            ServiceHelper.GetAnalysisService().AutoAnalyze(exp);

            var result = exp.Analysis.Result;
            // A tenfold dilution series at about 100% efficiency gives a slope near -3.32 cycles
            // per decade, so this band checks the fitted standard curve.
            Assert.InRange(result.StandardResults.Single().Slop, -3.5, -3.1);
            // The stand-in gives an unknown in well 10 1e5 copies.
            Assert.InRange(result.GetWcResult(10, 0).Concentration, 6e4, 1.6e5);
            // The random name keeps parallel runs apart; finally deletes the file even when an
            // assertion fails.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ExperimentFileHelper.Save(path, exp);
                var loaded = ExperimentFileHelper.Load(path);
                // Reloading must give back every reading the run produced and the same analysed
                // Ct.
                Assert.Equal(40, loaded.RawData.Count);
                Assert.Equal(result.GetWcResult(0, 0).Ct, loaded.Analysis.Result.GetWcResult(0, 0).Ct);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Auto gain brings the chosen well's first reading to its target; custom gains are sent as stored; reference gains are the instrument's own (120 on F1).
        [Theory]
        [InlineData(GainType.Auto, 2000)]
        [InlineData(GainType.Custom, 468.5)]
        [InlineData(GainType.Reference, 1124.4)]
        public void GainOfTheExperimentSetsTheReadings(GainType type, double expected)
        {
            Connected();
            var exp = SmallExperiment(1);
            // Only Custom uses Gains[0]; only Auto uses the target of 2000 and the auto-gain well
            // 1 (A2), and that well's first channel-0 reading is checked.
            exp.Calibration.Gain.GainType = type;
            exp.Calibration.Gain.Gains[0] = 50;
            exp.AutoGainTargetIntensities[0] = 2000;
            exp.Calibration.Gain.AutoGainWellIndexes[0] = 1;
            new RunExperimentController(exp).Run();
            // Allows 2% either way; e.g. Auto accepts 1960..2040.
            Assert.InRange(exp.RawData[0].Intensities[0][1], expected * 0.98, expected * 1.02);
        }

        [Fact]
        public void ShippedSettingsOfferTheSimulatedInstrument()
        {
            // Walks up from the test binaries to the folder holding src/AppConfig.xml; if none
            // exists, dir becomes null and Path.Combine throws.
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "AppConfig.xml"))) dir = Path.GetDirectoryName(dir);
            var temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temp);
            // Kept so finally can restore the global config that other tests of the collection
            // read.
            var previous = AppHelper.Config;
            try
            {
                // Loads from a copy in a fresh temporary folder, which finally deletes along with
                // its contents.
                File.Copy(Path.Combine(dir, "src", "AppConfig.xml"), Path.Combine(temp, "AppConfig.xml"));
                AppHelper.Config = AppConfig.Load(Path.Combine(temp, "AppConfig.xml"));
                // The setting may separate ports by semicolon, comma or space; String.Split keeps
                // empty entries, such as the one between "a," and " b".
                var ports = AppHelper.Config.Setting.Properties.Get("SimulatedInstrumentPorts").Split(';', ',', ' ');
                var found = new List<string>();
                PcrInstrument.EnumInstrument((serial, port) => found.Add(port), new CancelEventArgs());
                Assert.NotEmpty(ports);
                // Every port that enumeration reports must appear in the shipped setting.
                Assert.Subset(found.ToHashSet(), ports.ToHashSet());
            }
            finally
            {
                AppHelper.Config = previous;
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public async Task StopDuringRunEndsIt()
        {
            Connected();
            // Slow enough that the 40-cycle run is still in progress when the stop arrives.
            SimulatedPorts.TimeScale = 2000;
            var exp = SmallExperiment(40);
            var controller = new RunExperimentController(exp);
            var run = Task.Run(controller.Run);
            // Waits up to 5 s for the first reading, so the stop lands mid-run.
            Assert.True(SpinWait.SpinUntil(() => exp.RawData.Count > 0, 5000));
            Assert.True(PcrInstrument.Current.IsBusy);
            // Stops through the controller that the instrument's run context holds, giving
            // PowerOffAbort as the reason.
            PcrInstrument.Current.RunContext.Controller.Stop(ExperimentStopReason.PowerOffAbort, true);
            // WaitAsync throws TimeoutException if the run has not returned within 5 s.
            await run.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(ExperimentStopReason.PowerOffAbort, controller.RunExperimentContext.StopReason);
            Assert.Equal(RunStatus.Stopped, exp.RunState);
            // At least the reading waited for, and fewer than all 40.
            Assert.InRange(exp.RawData.Count, 1, 39);
            PcrInstrument.Current.SetMustUpdateState();
            Assert.False(PcrInstrument.Current.IsBusy);
        }

        [Fact]
        public async Task WarningFaultKeepsRunGoingAndOtherFaultEndsIt()
        {
            Connected();
            SimulatedPorts.TimeScale = 2000;
            var exp = SmallExperiment(40);
            var controller = new RunExperimentController(exp);
            var run = Task.Run(controller.Run);
            Assert.True(SpinWait.SpinUntil(() => exp.RawData.Count > 0, 5000));
            var device = SimulatedPorts.Find(Port);
            // A lid-open fault is injected mid-run and must appear in the run context within 5 s;
            // RunContext is null-checked because it is cleared when a run ends.
            device.InjectFault(DeviceFault.LidOpen);
            Assert.True(SpinWait.SpinUntil(() => PcrInstrument.Current.RunContext?.Falt == InstrumentFaltType.LidOpen, 5000));
            Assert.True(InstrumentFaltHelper.IsWarning(PcrInstrument.Current.RunContext.Falt));
            // A warning fault leaves the run going.
            Assert.True(controller.RunExperimentContext.IsRunning);

            // Over-temperature is not a warning: the run must end with InstrumentFault before all
            // 40 readings are taken.
            device.InjectFault(DeviceFault.BlockOverTemperature);
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(InstrumentFaltType.BlockOverTemperature, controller.RunExperimentContext.Falt);
            Assert.False(InstrumentFaltHelper.IsWarning(controller.RunExperimentContext.Falt));
            Assert.Equal(ExperimentStopReason.InstrumentFault, controller.RunExperimentContext.StopReason);
            Assert.True(exp.RawData.Count < 40);
        }

        [Fact]
        public void ReadingsHoldOneValuePerWellOfThePlate()
        {
            Connected();
            var exp = SmallExperiment(2);
            // The new plate drops the four wells SmallExperiment set, yet the run must still give
            // two readings, each channel sized to 48 wells.
            exp.Plate = new Plate(PlateType.Pt48);
            new RunExperimentController(exp).Run();

            Assert.Equal(2, exp.RawData.Count);
            Assert.All(exp.RawData.SelectMany(r => r.Intensities), channel => Assert.Equal(48, channel.Length));
        }

        /// <summary>
        /// Notes that a callback was posted, then lets the base class queue it to the thread pool,
        /// so the test needs no message loop.
        /// </summary>
        private sealed class RecordingContext : SynchronizationContext
        {
            public readonly ManualResetEventSlim Posted = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback d, object state)
            {
                Posted.Set();
                base.Post(d, state);
            }
        }

        [Fact]
        public void DryingEndsOnTheCallersContext()
        {
            Connected();
            var previous = SynchronizationContext.Current;
            var ui = new RecordingContext();
            var finished = new ManualResetEventSlim();
            // The recording context is installed only around the SendDry call, so SendDry must
            // capture it at call time; restoring it in finally keeps it from leaking into other
            // tests.
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                new RunExperimentController(SmallExperiment(1)).SendDry(finished.Set);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
            // Proves the completion callback was posted through the captured context rather than
            // called directly.
            Assert.True(ui.Posted.IsSet);
            Assert.False(PcrInstrument.Current.IsBusy);
        }

        [Fact]
        public void EnumeratesPortsAndConnectsToOne()
        {
            var found = new List<KeyValuePair<string, string>>();
            // Collects port and serial pairs; a missing TESTCOM1 would leave the default pair with
            // a null Value.
            PcrInstrument.EnumInstrument((serial, port) => found.Add(new KeyValuePair<string, string>(port, serial)), new CancelEventArgs());
            var mine = found.Find(x => x.Key == Port);
            Assert.NotNull(mine.Value);
            Assert.Contains(found, x => x.Key == "TESTCOM2");

            var instrument = Connected();
            Assert.True(instrument.IsConnected);
            Assert.False(instrument.IsBusy);
            Assert.Equal(mine.Value, instrument.SerialNo);
            Assert.Equal(4, instrument.InstFeature.Version);

            // A failed connect throws IOException and leaves the instrument on its previous port.
            Assert.Throws<IOException>(() => instrument.Connect(InstrumentAddress.CreateSerialAddress("NOSUCHPORT")));
            Assert.Equal(Port, instrument.PortName);
        }

        [Fact]
        public void EnumerationStopsWhenCancelled()
        {
            // Already cancelled before the call, so the callback must never run.
            var cancel = new CancelEventArgs { Cancel = true };
            int count = 0;
            PcrInstrument.EnumInstrument((s, p) => count++, cancel);
            Assert.Equal(0, count);
        }

        [Fact]
        public void SettingWrittenReadsBack()
        {
            var instrument = Connected();
            // Writes two setting types, then reads each back; the second proportion set checks
            // that order and all four fields survive.
            instrument.WriteSetting(new BuzzerAlarmSetting { IsAlarmEnabled = false, AlarmSeconds = 33 });
            var proportions = new ProportionCollection { new ProportionSet(50, 25, 10, 5), new ProportionSet(40, 30, 20, 10) };
            instrument.WriteSetting(proportions);

            var alarm = instrument.ReadSetting<BuzzerAlarmSetting>();
            Assert.False(alarm.IsAlarmEnabled);
            Assert.Equal(33, alarm.AlarmSeconds);
            var read = instrument.ReadSetting<ProportionCollection>();
            Assert.Equal(2, read.Count);
            Assert.Equal(new[] { 40, 30, 20, 10 }, new[] { read[1].F1, read[1].F2, read[1].F3, read[1].F4 });
            // The gain setting is read from the instrument without being written and holds 8
            // gains.
            Assert.Equal(8, instrument.ReadSetting<InstrumentGainSetting>().Gains.Length);
            // A type with no matching setting is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => instrument.ReadSetting<object>());
        }

        // Adjusting the X axis of F2 puts its optics over the well centres: its wells read more than before.
        [Fact]
        public void AdjustedXAxisRaisesTheChannelsReadings()
        {
            var instrument = Connected();
            var before = SmallExperiment(1);
            new RunExperimentController(before).Run();
            instrument.AdjustXAxis(new byte[] { 0, 1 });
            var after = SmallExperiment(1);
            new RunExperimentController(after).Run();

            // Channel 1 at well 3 (A4, the VIC sample) must read over 10% more after adjustment.
            Assert.True(after.RawData[0].Intensities[1][3] > before.RawData[0].Intensities[1][3] * 1.1);
        }

        [Fact]
        public async Task FirmwareUploadSucceedsAndCanBeAborted()
        {
            var file = Path.GetTempFileName();
            try
            {
                // 5000 zero bytes serve as the image; at the constructor's time scale the
                // synchronous upgrade completes with Progress exactly 1.0.
                File.WriteAllBytes(file, new byte[5000]);
                var upgrade = new FirmwareUpgradeService(Port, file);
                upgrade.Upgrade();
                Assert.True(upgrade.IsFinished);
                Assert.Null(upgrade.Error);
                Assert.True(upgrade.IsUpgradeSuccess);
                Assert.Equal(1.0, upgrade.Progress);

                // A slower time scale and a 100 KB image keep the second upload running long
                // enough to abort it.
                SimulatedPorts.TimeScale = 20;
                File.WriteAllBytes(file, new byte[100 * 1024]);
                var aborted = new FirmwareUpgradeService(Port, file);
                var task = Task.Run(aborted.Upgrade);
                // The return value is ignored, so the abort is sent after at most 5 s whether or
                // not progress has started.
                SpinWait.SpinUntil(() => aborted.Progress > 0, 5000);
                aborted.AbortUpgrade();
                await task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.True(aborted.IsFinished);
                Assert.False(aborted.IsUpgradeSuccess);
                // An abort is not an error: there is no Error, no success, and Progress stays
                // below 1.
                Assert.Null(aborted.Error);
                Assert.True(aborted.Progress < 1);
                // After the aborted upload, reconnecting must find the instrument idle.
                Assert.False(Connected().IsBusy);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
