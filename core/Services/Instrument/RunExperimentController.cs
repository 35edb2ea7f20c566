/*
 * Drives one experiment's run on the shared PcrInstrument.Current. The controller connects to the
 * instrument, trying the last port that worked first, then logs in and sends the experiment file.
 * Run then loads the program built by CreateLoadRun, starts the run and polls the instrument every
 * 50 ms until the instrument reports an end. Each poll's records go through Apply into the
 * experiment's RuntimeInfo and RawData and into the context's temperature lists, under SyncRoot,
 * and then DataReceived is raised on the run thread. Stop may be called from another thread: it
 * sets the reason and a volatile flag that Run reads once the instrument ends the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Instrument.Device;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Plugin;
using PellaRa.BridaRa.Models.Protocol;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The state of one experiment's run, as the run loop keeps it.</summary>
    public class ExperimentRunContext : IExperimentRunContext
    {
        /// <summary>
        /// Internal: the controller creates its own context in its constructor, and every Run of
        /// that controller reuses it.
        /// </summary>
        internal ExperimentRunContext(RunExperimentController controller)
        {
            Controller = controller;
        }

        /// <summary>
        /// True from the start of polling until Run's finally block; Stop with wait spins on it.
        /// </summary>
        public bool IsRunning { get; internal set; }
        /// <summary>
        /// Overwritten by each poll reply, so it holds the fault state of the latest report.
        /// </summary>
        public InstrumentFaltType Falt { get; internal set; }
        public IExperimentRunController Controller { get; }
        /// <summary>
        /// Not stored: it reads the current instrument on each access.
        /// </summary>
        public PcrInstrument Instrument => PcrInstrument.Current;
        /// <summary>
        /// Run resets it to None at its start and sets it at its end; Stop sets it before asking
        /// the instrument to stop.
        /// </summary>
        public ExperimentStopReason StopReason { get; internal set; }

        /// <summary>Seconds since the start and °C, one point per report of the instrument.</summary>
        public List<TempTimeModel> TargetTemperatures { get; } = new List<TempTimeModel>();
        public List<TempTimeModel> BlockTemperatures { get; } = new List<TempTimeModel>();
        public List<TempTimeModel> CoverTemperatures { get; } = new List<TempTimeModel>();

        /// <summary>Held by the run thread while it adds readings to the experiment's RawData and to these lists; readers on other threads take it too.</summary>
        public object SyncRoot { get; } = new object();

        /// <summary>Raised on the run thread after reports of the instrument were put into the experiment.</summary>
        public event EventHandler DataReceived;

        /// <summary>
        /// Apply raises this after leaving SyncRoot, so handlers run without the lock held and must
        /// take it themselves to read the lists.
        /// </summary>
        internal void RaiseDataReceived() => DataReceived?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Runs an experiment on the connected instrument and puts its readings into the experiment.</summary>
    public class RunExperimentController : IExperimentRunController
    {
        /// <summary>
        /// Interval between polls of a run and of drying; Stop waits in fifths of it (50 / 5 = 10
        /// ms).
        /// </summary>
        private const int PollMilliseconds = 50;
        /// <summary>
        /// Static: shared by every controller, so the next Connect tries the port that last
        /// succeeded before the others.
        /// </summary>
        private static string lastPortName;
        private readonly Experiment experiment;
        /// <summary>
        /// Volatile because Stop sets it on another thread while Run reads it after the poll loop
        /// ends.
        /// </summary>
        private volatile bool stopRequested;

        public RunExperimentController(Experiment experiment)
        {
            this.experiment = experiment ?? throw new ArgumentNullException(nameof(experiment));
            RunExperimentContext = new ExperimentRunContext(this);
        }

        public ExperimentRunContext RunExperimentContext { get; }

        public IExperimentRunController ExpService => this;

        /// <summary>
        /// These read the current instrument on each access; nothing is cached.
        /// </summary>
        public bool IsConnected => PcrInstrument.Current.IsConnected;

        public bool IsBusy => PcrInstrument.Current.IsBusy;

        public bool IsNeedDry => PcrInstrument.Current.IsNeedDry;

        /// <summary>Connects to the instrument last used, else to the first port that answers.</summary>
        public bool Connect()
        {
            var instrument = PcrInstrument.Current;
            var ports = InstrumentAddress.GetPortNames().ToList();
            // Moves the last port to the front: ports COM1, COM3, COM4 with COM4 last used become
            // COM4, COM1, COM3. When that port is no longer listed, Remove returns false and the
            // order stays.
            if (lastPortName != null && ports.Remove(lastPortName)) ports.Insert(0, lastPortName);
            foreach (var port in ports)
            {
                try
                {
                    // A port that throws IOException or InvalidOperationException is logged and
                    // skipped; any other exception leaves Connect.
                    instrument.Connect(InstrumentAddress.CreateSerialAddress(port));
                    lastPortName = port;
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
                {
                    AppHelper.Logger.Info("No instrument on " + port + ": " + ex.Message);
                }
            }
            // Reached when no port connected, or when no port is listed; it then returns whatever
            // state the instrument already has.
            return instrument.IsConnected;
        }

        /// <summary>Starts drying the instrument; onDryFinished is posted to the caller's synchronization context (the UI thread) when it ends.</summary>
        public void SendDry(Action onDryFinished)
        {
            // Sent on the calling thread, so a send failure reaches the caller before any thread
            // starts.
            PcrInstrument.Current.Send(new StartDry());
            // Captured here because the new thread does not run under the caller's context. When
            // it is null, the callback runs on the background thread.
            var caller = SynchronizationContext.Current;
            new Thread(() =>
            {
                // The loop ends when the instrument is no longer busy or no longer connected; the
                // callback runs in both cases.
                while (PcrInstrument.Current.IsConnected)
                {
                    Thread.Sleep(PollMilliseconds);
                    PcrInstrument.Current.SetMustUpdateState();
                    if (!PcrInstrument.Current.IsBusy) break;
                }
                if (caller != null) caller.Post(_ => onDryFinished?.Invoke(), null);
                else onDryFinished?.Invoke();
            }) { IsBackground = true }.Start();
        }

        public UpperLoginResult LoginUser()
        {
            try
            {
                // The login tells the instrument the plate's well count. Any status other than
                // Busy and DifferentPlateType counts as success.
                var reply = (LoginReply)PcrInstrument.Current.Send(new Login { WellCount = experiment.GetWellCount() });
                return reply.Status == LoginStatus.Busy ? UpperLoginResult.BBusy
                    : reply.Status == LoginStatus.DifferentPlateType ? UpperLoginResult.DDifferentPlateType : UpperLoginResult.ASuccess;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                AppHelper.Logger.Error("Instrument login failed: " + ex.Message);
                // Communication failures are returned as a damaged network instead of thrown.
                return UpperLoginResult.CNetworkDamaged;
            }
        }

        public void SendExperiment(string filePath)
        {
            // The whole file is read into memory and sent under its file name without the folder.
            PcrInstrument.Current.Send(new SendFile { Name = Path.GetFileName(filePath), Data = File.ReadAllBytes(filePath) });
        }

        /// <summary>Runs the experiment to its end (blocking); the outcome is in RunExperimentContext.StopReason.</summary>
        public void Run()
        {
            var context = RunExperimentContext;
            var instrument = PcrInstrument.Current;
            // Reset so a Stop from an earlier run does not mark this run as stopped on request.
            stopRequested = false;
            context.StopReason = ExperimentStopReason.None;
            try
            {
                // The program, wells and gains are loaded before StartRun. Building them can throw
                // InvalidOperationException when reference gains are needed and another instrument
                // is connected. That failure ends in the catch below as an Exception stop, and
                // RunState is left as it was.
                instrument.Send(CreateLoadRun());
                instrument.Send(new StartRun());
                // Run info is recorded only after the instrument accepted StartRun.
                experiment.RunInfo.SerialNo = instrument.SerialNo;
                experiment.RunInfo.InstrumentVersion = instrument.InstFeature.Version;
                experiment.RunInfo.StartTime = DateTime.Now;
                experiment.RunState = RunStatus.Running;
                context.IsRunning = true;
                // Registers the context with the instrument; the finally block clears it only
                // while it is still this context.
                instrument.RunContext = context;
                RunEnd end;
                do
                {
                    // Each pass sleeps first, then polls. Each reply carries the fault state, the
                    // new records and the end state, which is RunEnd.None while the run goes on.
                    // The records of the final reply are applied too.
                    Thread.Sleep(PollMilliseconds);
                    var reply = (RunReply)instrument.Send(new PollRun());
                    context.Falt = InstrumentFaltHelper.FromDevice(reply.Fault);
                    Apply(reply.Records);
                    end = reply.End;
                }
                while (end == RunEnd.None);
                experiment.RunInfo.EndTime = DateTime.Now;
                // Any end other than Completed counts as stopped. When Stop was called, its reason
                // stays; otherwise the instrument ended the run itself and the reason is
                // InstrumentFault.
                if (end == RunEnd.Completed)
                {
                    context.StopReason = ExperimentStopReason.Completed;
                    experiment.RunState = RunStatus.Completed;
                }
                else
                {
                    if (!stopRequested) context.StopReason = ExperimentStopReason.InstrumentFault;
                    experiment.RunState = RunStatus.Stopped;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                AppHelper.Logger.Error("The run failed: " + ex.Message);
                // Only IO and invalid-operation failures are caught here; the reason becomes
                // Exception even when Stop had set another one. RunState becomes Failed only when
                // the run had already started.
                context.StopReason = ExperimentStopReason.Exception;
                if (experiment.RunState == RunStatus.Running) experiment.RunState = RunStatus.Failed;
            }
            finally
            {
                // Runs on every exit, including exceptions not caught above, so a Stop waiting on
                // IsRunning returns.
                context.IsRunning = false;
                if (instrument.RunContext == context) instrument.RunContext = null;
                instrument.SetMustUpdateState();
            }
        }

        public void Stop(ExperimentStopReason reason, bool wait)
        {
            // The reason and the flag are set before StopRun is sent, so Run finds both when the
            // instrument ends the run. With wait, the call blocks in 10 ms steps until IsRunning
            // is false; when no run is active it returns at once.
            RunExperimentContext.StopReason = reason;
            stopRequested = true;
            PcrInstrument.Current.Send(new StopRun());
            while (wait && RunExperimentContext.IsRunning) Thread.Sleep(PollMilliseconds / 5);
        }

        private void Apply(List<RunRecord> records)
        {
            // Empty poll replies change nothing and raise no event.
            if (records.Count == 0) return;
            var context = RunExperimentContext;
            // One poll's whole batch is added under one lock, so a reader holding SyncRoot sees
            // all or none of it.
            lock (context.SyncRoot)
            {
                foreach (var r in records) Apply(r);
            }
            context.RaiseDataReceived();
        }

        /// <summary>
        /// Updates the live run state and appends one point to each temperature list. Expects at
        /// least six zone temperatures, and stage and step indexes that exist in the experiment's
        /// program.
        /// </summary>
        private void Apply(RunRecord r)
        {
            var context = RunExperimentContext;
            var info = experiment.RuntimeInfo;
            info.RunStage = r.Stage;
            info.RunStep = r.Step;
            var z = r.ZoneTemperatures;
            info.LeftTemp = z[0];
            info.MiddleTemp = z[1];
            info.RightTemp = z[2];
            info.Temp4 = z[3];
            info.Temp5 = z[4];
            info.Temp6 = z[5];
            var stage = experiment.Run_Program.Stages[r.Stage];
            // A melt stage's readings are no cycles: it runs its steps once.
            info.CycleCount = stage.StageType == RunStageType.Melting ? 1 : r.Cycle + 1;
            var step = stage.Steps[r.Step];
            bool cycling = stage.StageType == RunStageType.Cycling;
            // A cycling step's target rises by its ladder each cycle: 60 °C with a ladder of 0.5
            // at cycle 4 targets 60 + 0.5 × 4 = 62 °C. Other stages use the step temperature
            // unchanged.
            context.TargetTemperatures.Add(new TempTimeModel { Time = r.Seconds, Value = step.Temperature + (cycling ? (step.LadderSet ?? 0) * r.Cycle : 0) });
            context.BlockTemperatures.Add(new TempTimeModel { Time = r.Seconds, Value = r.BlockTemperature });
            context.CoverTemperatures.Add(new TempTimeModel { Time = r.Seconds, Value = r.CoverTemperature });
            if (r.Intensities != null)
            {
                // One value per well of the experiment's plate; an instrument block with more wells reads them too.
                int wells = experiment.GetWellCount();
                // Each channel's array is cut to the plate's well count, so 96 values become 48
                // for a 48-well experiment; shorter arrays are kept as they are.
                var intensities = r.Intensities.Select(c => c.Length > wells ? c.Take(wells).ToArray() : c).ToArray();
                experiment.RawData.Add(new RawFlrData { Intensities = intensities, StageIndex = (byte)r.Stage, CycleIndex = r.Cycle });
            }
        }

        /// <summary>The program, the plate's contents and the gains as the instrument takes them.</summary>
        private LoadRun CreateLoadRun()
        {
            var load = new LoadRun();
            foreach (var stage in experiment.Run_Program.Stages)
            {
                bool melt = stage.StageType == RunStageType.Melting, cycling = stage.StageType == RunStageType.Cycling;
                // Only cycling stages keep their cycle count; the others run once. Melt steps send
                // their ladder as the temperature increment, or 0.5 when it is missing or not
                // positive. Cycling steps send it as the per-cycle change.
                load.Stages.Add(new StageSpec
                {
                    Kind = melt ? StageKind.Melt : cycling ? StageKind.Cycle : StageKind.Hold,
                    Cycles = cycling ? stage.CycleCount : 1,
                    Steps = stage.Steps.Select(s => new StepSpec
                    {
                        Temperature = s.Temperature, HoldSeconds = s.HoldTime, Read = s.IsCollect, Gradient = s.GradTemp ?? 0,
                        Increment = melt ? (s.LadderSet > 0 ? s.LadderSet.Value : 0.5) : 0,
                        Ladder = cycling ? s.LadderSet ?? 0 : 0,
                    }).ToList(),
                });
            }
            // The passive reference dye is found by the calibration's dye name. Its Channel is
            // compared with the assays' ChannelIndex after subtracting one.
            var reference = experiment.Dye_Collection.FirstOrDefault(d => d.Name == experiment.Calibration.PassiveReferenceDyeName);
            // Omitted wells are not sent. Each task that is not Skip adds one entry on its assay's
            // channel: Standard, else Ntc when the well has no sample id, else Unknown.
            foreach (var well in experiment.Plate.Wells.Where(w => !w.Omit))
            {
                var tasks = well.FindAssayTasks(t => t.Assay != null && t.TaskType != AssayTaskType.Skip).ToList();
                foreach (var task in tasks)
                {
                    load.Wells.Add(new WellSpec
                    {
                        Well = well.WellIndex, Channel = task.Assay.ChannelIndex, Quantity = task.KnownConcentration,
                        Content = task.TaskType == AssayTaskType.Standard ? WellContent.Standard
                            : string.IsNullOrEmpty(well.SampleId) ? WellContent.Ntc : WellContent.Unknown,
                    });
                }
                // A well with tasks but none on the reference channel also gets a Negative entry
                // there. For example, tasks on indexes 0 and 1 with the reference dye on channel 3
                // add an entry for index 2.
                if (reference != null && tasks.Count > 0 && !tasks.Any(t => t.Assay.ChannelIndex == reference.Channel - 1))
                {
                    load.Wells.Add(new WellSpec { Well = well.WellIndex, Channel = reference.Channel - 1, Content = WellContent.Negative });
                }
            }
            // Reference gains come from the template or the instrument. Other fixed gains are
            // cloned so the load does not share the calibration's array. Auto gain sends target
            // intensities and the wells to measure instead of gains.
            var gain = experiment.Calibration.Gain;
            if (gain.GainType == GainType.Reference) load.Gains = ReferenceGains();
            else if (gain.GainType != GainType.Auto) load.Gains = (byte[])gain.Gains.Clone();
            else
            {
                load.AutoGainTargets = (double[])experiment.AutoGainTargetIntensities.Clone();
                load.AutoGainWells = gain.AutoGainWellIndexes.Select(w => (int)w).ToArray();
            }
            return load;
        }

        /// <summary>As the run confirmation picks them: the template's gains when it asks for them, else the instrument's reference gains; 0 = the default gain.</summary>
        private byte[] ReferenceGains()
        {
            // Template gains are used when the template asks for them and GetGain returns an
            // array. A null falls back to the instrument's gains, which throws when another
            // instrument is connected. Each 0 becomes the default gain, and each value is capped
            // at the maximum gain.
            var serialNo = PcrInstrument.Current.SerialNo;
            var template = experiment.TemplateSetting;
            var gains = (template != null && template.IsUseTemplateGain ? TemplateReferenceGainHelper.GetGain(serialNo, template.TemplateCategory, template.TemplateName) : null)
                ?? ReferenceGainHelper.GetReferenceGains(experiment, serialNo, out _);
            return gains.Select(g => (byte)Math.Min(g == 0 ? AppConsts.DefaultGain : g, GainSettingConfig.MaxGainNum)).ToArray();
        }
    }
}
