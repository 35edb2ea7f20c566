// Stand-in for the PCR instrument: one simulated device that answers commands and runs a program on a scaled clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Instrument.Device
{
    public sealed class SimulatedDevice
    {
        public const int WellCount = 96;
        public const int ChannelCount = 4;
        private const int RowLength = 12;
        private const double RampRate = 4.0, MeltRate = 0.1, NeedDryAfterSeconds = 8 * 3600;

        private readonly object sync = new object();
        private readonly Dictionary<SettingId, SettingReply> settings = new Dictionary<SettingId, SettingReply>();
        private DeviceState state;
        private DeviceFault fault;
        private LoadRun program;
        private List<RunRecord> records = new List<RunRecord>();
        private RunEnd end;
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private double runSeconds, secondsSinceDry, pendingMs;
        private byte[] image;
        private int imageReceived;
        /// <summary>Per channel, 0.1 mm between its optics and the well centres along the X axis, until that channel's X axis is adjusted.</summary>
        private readonly int[] xOffsets = { 0, 4, -3, 2 };

        public SimulatedDevice(string portName)
        {
            var id = new string(portName.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
            Set(SettingId.SerialNo, null, "QS" + id.PadLeft(10, '0').Substring(Math.Max(0, id.Length - 10)));
            Set(SettingId.BuzzerAlarm, new[] { 1, 10 });
            Set(SettingId.ScanMethod, new[] { 1, 0xFF });
            Set(SettingId.Pmt, new[] { 100, 650, 100, 650, 100, 650, 100, 650 });
            Set(SettingId.Current, new[] { 300, 300, 300, 300 });
            Set(SettingId.InnerStation, new[] { 125, 125, 125, 125, 125, 125 });
            Set(SettingId.Proportion, new int[0]);
            Set(SettingId.Gain, new[] { 120, 110, 100, 90 });
            Set(SettingId.Calibration, null, "Model=QS-96\nWellCount=96\nChannelCount=4\nBlockOffset=0.0\nCoverTarget=105");
        }

        public string FirmwareVersion { get; private set; } = "2.3.1";

        /// <summary>For tests: a fault as the device's sensors would report it. Faults other than warnings end a run.</summary>
        public void InjectFault(DeviceFault value)
        {
            lock (sync)
            {
                fault = value;
                if (value >= DeviceFault.BlockOverTemperature && state == DeviceState.Running)
                {
                    end = RunEnd.Fault;
                    stopEvent.Set();
                }
            }
        }

        public Reply Execute(Command command)
        {
            lock (sync)
            {
                switch (command)
                {
                    case Identify _:
                        return new IdentityReply { SerialNo = settings[SettingId.SerialNo].Text };
                    case GetStatus _:
                        return new StatusReply { State = state, Fault = fault, NeedDry = secondsSinceDry > NeedDryAfterSeconds };
                    case GetInfo _:
                        return new InfoReply
                        {
                            SerialNo = settings[SettingId.SerialNo].Text, FirmwareVersion = FirmwareVersion, FeatureVersion = 4, RunMinutes = runSeconds / 60
                        };
                    case ReadSetting r:
                        var s = settings[r.Id];
                        return new SettingReply { Values = (int[])s.Values?.Clone(), Text = s.Text };
                    case WriteSetting w:
                        if (state != DeviceState.Idle) return Busy();
                        bool text = w.Id == SettingId.SerialNo || w.Id == SettingId.Calibration;
                        if (text ? string.IsNullOrEmpty(w.Text) : w.Values == null) return Fail("No value for " + w.Id + ".");
                        Set(w.Id, (int[])w.Values?.Clone(), w.Text);
                        return new Reply();
                    case LoadRun l:
                        if (state != DeviceState.Idle) return Busy();
                        program = l;
                        return new Reply();
                    case StartRun _:
                        if (state != DeviceState.Idle) return Busy();
                        if (program == null) return Fail("No run program loaded.");
                        if (fault >= DeviceFault.BlockOverTemperature) return Fail("Device fault: " + fault);
                        Start(DeviceState.Running, program);
                        return new Reply();
                    case StartDry _:
                        if (state != DeviceState.Idle) return Busy();
                        var dry = new LoadRun();
                        dry.Stages.Add(new StageSpec { Steps = { new StepSpec { Temperature = 95, HoldSeconds = 600 } } });
                        Start(DeviceState.Drying, dry);
                        return new Reply();
                    case AdjustXAxis x:
                        if (state != DeviceState.Idle) return Busy();
                        foreach (var ch in x.Channels) xOffsets[ch] = 0;
                        return new Reply();
                    case StopRun _:
                        if (state == DeviceState.Running || state == DeviceState.Drying)
                        {
                            end = RunEnd.Stopped;
                            stopEvent.Set();
                        }
                        return new Reply();
                    case PollRun _:
                        var reply = new RunReply { State = state, Fault = fault, Records = records, End = state == DeviceState.Idle ? end : RunEnd.None };
                        records = new List<RunRecord>();
                        return reply;
                    case Login g:
                        return new LoginReply
                        {
                            Status = state != DeviceState.Idle ? LoginStatus.Busy : g.WellCount != WellCount ? LoginStatus.DifferentPlateType : LoginStatus.Ok
                        };
                    case SendFile f:
                        if (state != DeviceState.Idle) return Busy();
                        if (f.Data == null || f.Data.Length == 0) return Fail("Empty file " + f.Name + ".");
                        return new Reply();
                    case FirmwareBegin b:
                        if (state != DeviceState.Idle) return Busy();
                        if (b.Size <= 0) return Fail("Empty firmware image.");
                        image = new byte[b.Size];
                        imageReceived = 0;
                        state = DeviceState.Upgrading;
                        return new Reply();
                    case FirmwareBlock k:
                        if (state != DeviceState.Upgrading) return Fail("No upgrade in progress.");
                        if (k.Offset != imageReceived || k.Offset + k.Data.Length > image.Length) return Fail("Block out of order.");
                        Buffer.BlockCopy(k.Data, 0, image, k.Offset, k.Data.Length);
                        imageReceived += k.Data.Length;
                        Monitor.Exit(sync);
                        try { Wait(k.Data.Length / 11520.0, null); }
                        finally { Monitor.Enter(sync); }
                        return new Reply();
                    case FirmwareEnd e:
                        if (state != DeviceState.Upgrading) return Fail("No upgrade in progress.");
                        state = DeviceState.Idle;
                        if (imageReceived != image.Length || FirmwareEnd.ComputeCrc32(image) != e.Crc32) return Fail("Firmware image check failed.");
                        FirmwareVersion = "2.3." + (FirmwareEnd.ComputeCrc32(image) % 1000);
                        return new Reply();
                    case FirmwareAbort _:
                        if (state == DeviceState.Upgrading) state = DeviceState.Idle;
                        image = null;
                        return new Reply();
                }
                return Fail("Unknown command.");
            }
        }

        private static Reply Fail(string error) => new Reply { Ok = false, Error = error };

        private Reply Busy() => Fail("Device busy: " + state);

        private void Set(SettingId id, int[] values, string text = null)
        {
            settings[id] = new SettingReply { Values = values, Text = text };
        }

        private void Start(DeviceState kind, LoadRun run)
        {
            state = kind;
            end = RunEnd.None;
            records = new List<RunRecord>();
            stopEvent = new ManualResetEvent(false);
            var stop = stopEvent;
            new Thread(() => RunLoop(kind, run, stop)) { IsBackground = true, Name = "Simulated PCR run" }.Start();
        }

        private void RunLoop(DeviceState kind, LoadRun run, ManualResetEvent stop)
        {
            double seconds = 0, temp = 25;
            int[] scan, own;
            lock (sync)
            {
                scan = settings[SettingId.ScanMethod].Values;
                own = settings[SettingId.Gain].Values;
            }
            var gains = Enumerable.Range(0, ChannelCount).Select(ch => run.Gains != null && ch < run.Gains.Length && run.Gains[ch] > 0 ? run.Gains[ch]
                : run.Gains == null && ch < (run.AutoGainTargets?.Length ?? 0) && run.AutoGainTargets[ch] > 0 ? AutoGain(run, ch)
                : ch < own.Length && own[ch] > 0 ? own[ch] : 100).ToArray();
            void Emit(int stage, int step, int cycle, double t, StepSpec spec, bool melt)
            {
                var record = new RunRecord
                {
                    Stage = stage, Step = step, Cycle = cycle, Seconds = seconds, BlockTemperature = t, CoverTemperature = run.CoverTemperature,
                    ZoneTemperatures = Enumerable.Range(0, 6).Select(z => Math.Round(t + spec.Gradient * (z / 5.0 - 0.5), 2)).ToArray(),
                };
                if (spec.Read && kind == DeviceState.Running)
                {
                    record.Intensities = Read(run, gains, scan, melt, cycle, t);
                }
                lock (sync) records.Add(record);
            }
            try
            {
                for (int s = 0; s < run.Stages.Count; s++)
                {
                    var stage = run.Stages[s];
                    bool melt = stage.Kind == StageKind.Melt;
                    int cycles = stage.Kind == StageKind.Cycle ? Math.Max(1, stage.Cycles) : 1;
                    for (int c = 0; c < cycles; c++)
                    {
                        for (int k = 0; k < stage.Steps.Count; k++)
                        {
                            var step = stage.Steps[k];
                            if (melt && step.Read && step.Increment > 0)
                            {
                                double from = temp;
                                int n = Math.Max(1, (int)Math.Round(Math.Abs(step.Temperature - from) / step.Increment));
                                for (int i = 1; i <= n; i++)
                                {
                                    temp = from + (step.Temperature - from) * i / n;
                                    if (!Wait(step.Increment / MeltRate, stop)) return;
                                    seconds += step.Increment / MeltRate;
                                    Emit(s, k, i - 1, temp, step, true);
                                }
                                continue;
                            }
                            double target = step.Temperature + step.Ladder * c;
                            double ramp = Math.Abs(target - temp) / RampRate;
                            if (!Wait(ramp, stop)) return;
                            seconds += ramp;
                            temp = target;
                            Emit(s, k, c, temp, new StepSpec { Gradient = step.Gradient }, melt);
                            if (!Wait(step.HoldSeconds, stop)) return;
                            seconds += step.HoldSeconds;
                            Emit(s, k, c, temp, step, melt);
                        }
                    }
                }
                lock (sync) end = RunEnd.Completed;
            }
            finally
            {
                lock (sync)
                {
                    if (kind == DeviceState.Running) runSeconds += seconds;
                    secondsSinceDry = kind == DeviceState.Drying ? 0 : secondsSinceDry + seconds;
                    state = DeviceState.Idle;
                }
            }
        }

        /// <summary>Waits for simulated seconds on the scaled clock; false when the run was stopped.</summary>
        private bool Wait(double simSeconds, ManualResetEvent stop)
        {
            pendingMs += simSeconds * 1000 / Math.Max(1e-9, SimulatedPorts.TimeScale);
            int ms = (int)pendingMs;
            pendingMs -= ms;
            if (stop == null)
            {
                if (ms > 0) Thread.Sleep(ms);
                return true;
            }
            return !stop.WaitOne(ms);
        }

        private double[][] Read(LoadRun run, int[] gains, int[] scan, bool melt, int index, double temp)
        {
            var result = new double[ChannelCount][];
            for (int ch = 0; ch < ChannelCount; ch++)
            {
                result[ch] = new double[WellCount];
                if (!run.Wells.Any(w => w.Channel == ch)) continue;
                double scale = gains[ch] / 100.0 * Alignment(ch);
                for (int well = 0; well < WellCount; well++)
                {
                    if (scan.Length > 1 && scan[0] == 0 && (scan[1] & (1 << (well / RowLength))) == 0) continue;
                    var spec = run.Wells.FirstOrDefault(w => w.Well == well && w.Channel == ch);
                    double background = Background(well, ch);
                    double noise = 1 + ((Hash(well, ch, index) % 1000) - 500) / 100000.0;
                    double signal = 0;
                    var content = spec?.Content ?? WellContent.Empty;
                    if (content == WellContent.Unknown || content == WellContent.Standard || content == WellContent.Positive)
                    {
                        if (melt)
                        {
                            double tm = 80 + 1.5 * ch + (well % 4) * 0.4;
                            signal = 8000 / (1 + Math.Exp((temp - tm) / 0.7));
                        }
                        else
                        {
                            double quantity = spec.Quantity > 0 ? spec.Quantity
                                : content == WellContent.Positive ? 1e5 : Math.Pow(10, 3 + (well * 7) % 4);
                            double ct = 40 - 3.32 * Math.Log10(quantity);
                            signal = 8000 / (1 + Math.Exp(-(index + 1 - ct - 4.4) / 1.5));
                        }
                    }
                    result[ch][well] = Math.Round((background + signal) * scale * noise, 1);
                }
            }
            return result;
        }

        private static double Background(int well, int ch) => 900 + 35 * ch + (well * 37) % 97;

        /// <summary>The share of a well's light the channel's optics take in, off its centre by the channel's X offset.</summary>
        private double Alignment(int ch) => Math.Exp(-Math.Pow(xOffsets[ch] / 10.0, 2));

        private int AutoGain(LoadRun run, int ch)
        {
            int well = ch < (run.AutoGainWells?.Length ?? 0) ? run.AutoGainWells[ch] : -1;
            if (well < 0 || well >= WellCount)
            {
                well = run.Wells.Where(w => w.Channel == ch).Select(w => w.Well).DefaultIfEmpty(0).OrderByDescending(w => Background(w, ch)).First();
            }
            return (int)Math.Max(1, Math.Min(255, Math.Round(100 * run.AutoGainTargets[ch] / (Background(well, ch) * Alignment(ch)))));
        }

        private static int Hash(int a, int b, int c)
        {
            unchecked
            {
                int h = a * 73856093 ^ b * 19349663 ^ c * 83492791;
                h ^= h >> 13;
                h *= 0x5bd1e995;
                return (h ^ (h >> 15)) & 0x7FFFFFFF;
            }
        }
    }
}
