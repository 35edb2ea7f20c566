using System;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Parts of a file taken into a new experiment; All (the plate setting) brings targets and samples with it.</summary>
    [Flags]
    public enum ImportFileSetupOptions
    {
        Target = 1,
        Sample = 2,
        Runmethod = 4,
        All = 8 | Target | Sample
    }
}
