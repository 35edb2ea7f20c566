namespace PellaRa.BridaRa.Services
{
    public enum ExperimentStopReason
    {
        None,
        Completed,
        PowerOffAbort,
        InstrumentFault,
        Exception,
    }

    public enum StartRunCheckResult
    {
        CanRun,
        HasResult,
        InstrumentIsBusy,
        IsRunRequired,
        NoEffective,
    }

    /// <summary>Answer of the instrument to the tablet-mode login before an experiment file is sent.</summary>
    public enum UpperLoginResult
    {
        ASuccess,
        BBusy,
        CNetworkDamaged,
        DDifferentPlateType,
    }
}
