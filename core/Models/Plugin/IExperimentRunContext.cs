using PellaRa.BridaRa.Models.Protocol;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Models.Plugin
{
    public interface IExperimentRunController
    {
        /// <summary>Stops the run; wait = true returns once the instrument has stopped.</summary>
        void Stop(ExperimentStopReason reason, bool wait);
    }

    public interface IExperimentRunContext
    {
        bool IsRunning { get; }
        InstrumentFaltType Falt { get; }
        IExperimentRunController Controller { get; }
        PcrInstrument Instrument { get; }
        ExperimentStopReason StopReason { get; }
    }
}
