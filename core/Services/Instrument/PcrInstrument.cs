/*
 * Holds the single connected PCR instrument as Current, and sends every command through Send,
 * which checks the reply. A failed port connection disconnects it. Status answers are cached for
 * 200 ms, while information such as the serial number is asked for anew on each read. Connect
 * replaces any earlier port under a lock and then stores the instrument's calibration text.
 * EnumInstrument probes ports on short-lived connections of its own.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Instrument.Device;
using PellaRa.BridaRa.Models.Plugin;

namespace PellaRa.BridaRa.Services
{
    public class InstrumentFeature
    {
        /// <summary>Hardware generation; 3 and 4 have five and six temperature zones.</summary>
        public int Version { get; internal set; }
    }

    /// <summary>The PCR instrument the program is connected to: connection, state, information and settings.</summary>
    public sealed class PcrInstrument
    {
        private readonly object sync = new object();
        private DevicePort port;
        private StatusReply status;
        private DateTime statusTime;

        public static PcrInstrument Current { get; } = new PcrInstrument();

        public string PortName => port?.Name;

        public bool IsConnected => port != null;

        /// <summary>Running, drying or taking a firmware image.</summary>
        public bool IsBusy
        {
            get
            {
                var s = GetStatus();
                // No status, because the instrument is not connected or the port failed, counts as
                // not busy.
                return s != null && s.State != DeviceState.Idle;
            }
        }

        public bool IsNeedDry => GetStatus()?.NeedDry == true;

        public string SerialNo => GetInfo()?.SerialNo;

        public string FirmwareVersion => GetInfo()?.FirmwareVersion;

        public double RunMinutes => GetInfo()?.RunMinutes ?? 0;

        public InstrumentFeature InstFeature { get; } = new InstrumentFeature();

        /// <summary>The run going on, null when none.</summary>
        public IExperimentRunContext RunContext { get; internal set; }

        /// <summary>Reports (serial number, port name) for each port that answers as an instrument; stops when cancel.Cancel is set.</summary>
        public static void EnumInstrument(Action<string, string> found, CancelEventArgs cancel)
        {
            foreach (var name in InstrumentAddress.GetPortNames())
            {
                // Cancellation is checked before each port, not while a port is being probed.
                if (cancel != null && cancel.Cancel) return;
                try
                {
                    using (var p = InstrumentAddress.CreateSerialAddress(name).Open())
                    {
                        found(((IdentityReply)Check(p.Send(new Identify()))).SerialNo, name);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
                {
                    // A port that fails or gives a refused reply is logged and skipped, so probing
                    // goes on with the next port.
                    AppHelper.Logger.Info("No instrument on " + name + ": " + ex.Message);
                }
            }
        }

        /// <summary>Connects to the instrument at the address; throws when nothing answers there.</summary>
        public void Connect(InstrumentAddress address)
        {
            var newPort = address.Open();
            InfoReply info;
            try
            {
                Check(newPort.Send(new Identify()));
                info = (InfoReply)Check(newPort.Send(new GetInfo()));
            }
            catch
            {
                // The new port is closed on any failure, and an existing connection is left
                // untouched.
                newPort.Dispose();
                throw;
            }
            lock (sync)
            {
                // The old port is swapped and disposed under the lock. Clearing status makes the
                // next query ask the new instrument.
                port?.Dispose();
                port = newPort;
                status = null;
                InstFeature.Version = info.FeatureVersion;
            }
            // Calibration is read only after the swap, so Send already goes to the new port. Only
            // IOException and UnauthorizedAccessException are logged here. A refused reply still
            // makes Connect throw.
            try
            {
                var calibration = (SettingReply)Send(new ReadSetting { Id = SettingId.Calibration });
                CalibrationConfigService.Save(info.SerialNo, calibration.Text);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                AppHelper.Logger.Error("Could not keep the calibration parameters of {0}: {1}", info.SerialNo, ex.Message);
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                port?.Dispose();
                port = null;
                status = null;
            }
        }

        /// <summary>The next state query asks the instrument instead of using the last answer.</summary>
        public void SetMustUpdateState()
        {
            // With MinValue, the 200 ms age check in GetStatus fails, so the next query asks the
            // instrument.
            statusTime = DateTime.MinValue;
        }

        public T ReadSetting<T>() where T : new()
        {
            var value = new T();
            // The setting types implement the interface explicitly, so the cast is how their Id,
            // Load and ToCommand are reached.
            var setting = value as IInstrumentSetting ?? throw new ArgumentException(typeof(T).Name + " is not an instrument setting.");
            setting.Load((SettingReply)Send(new ReadSetting { Id = setting.Id }));
            return value;
        }

        public void WriteSetting(object setting)
        {
            var s = setting as IInstrumentSetting ?? throw new ArgumentException(setting?.GetType().Name + " is not an instrument setting.");
            Send(s.ToCommand());
        }

        public void WriteSerialNo(string serialNo)
        {
            Send(new WriteSetting { Id = SettingId.SerialNo, Text = serialNo });
        }

        /// <summary>The instrument finds the well centres along the X axis for the 0-based channels.</summary>
        public void AdjustXAxis(byte[] channels)
        {
            Send(new AdjustXAxis { Channels = channels.Select(c => (int)c).ToArray() });
        }

        internal Reply Send(Command command)
        {
            var p = port ?? throw new InvalidOperationException("The instrument is not connected.");
            try
            {
                return Check(p.Send(command));
            }
            catch (IOException)
            {
                // A port failure disconnects only if no other Connect has replaced the port
                // meanwhile. The exception is rethrown either way.
                if (port == p) Disconnect();
                throw;
            }
        }

        internal static Reply Check(Reply reply)
        {
            // A refused reply becomes an InvalidOperationException with the instrument's error
            // text.
            if (!reply.Ok) throw new InvalidOperationException(reply.Error);
            return reply;
        }

        private StatusReply GetStatus()
        {
            if (port == null) return null;
            // An answer less than 200 ms old is reused, which saves a round trip when IsBusy and
            // IsNeedDry are read together.
            if (status != null && (DateTime.UtcNow - statusTime).TotalMilliseconds < 200) return status;
            try
            {
                status = (StatusReply)Send(new GetStatus());
                statusTime = DateTime.UtcNow;
                return status;
            }
            catch (IOException)
            {
                // An IOException has already disconnected the instrument through Send. Other
                // errors, such as a refused reply, propagate.
                return null;
            }
        }

        private InfoReply GetInfo()
        {
            if (port == null) return null;
            try
            {
                // No caching here, so SerialNo, FirmwareVersion and RunMinutes each cost one
                // GetInfo round trip.
                return (InfoReply)Send(new GetInfo());
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
