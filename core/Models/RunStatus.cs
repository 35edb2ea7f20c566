namespace PellaRa.BridaRa.Models
{
    /// <summary>Where an experiment is in its life: being set up, running on the instrument, or run.</summary>
    public enum RunStatus
    {
        Settings,
        Running,
        Completed,
        Stopped,
        Failed,
    }
}
