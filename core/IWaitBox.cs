using System;

namespace PellaRa.BridaRa
{
    /// <summary>Runs work while a modal wait box is shown; rethrows the work's exception on the caller.</summary>
    public interface IWaitBox
    {
        void Process(Action<IWaitBoxProcessing> processer, Action<IWaitBoxInitializer> initializer);
        void Process(Action<IWaitBoxProcessing> processer, string title);
    }

    public interface IWaitBoxInitializer
    {
        string WaitTitle { get; set; }
        string WaitText { get; set; }
        bool CanCancel { get; set; }
    }

    /// <summary>Handed to the work run inside a wait box.</summary>
    public interface IWaitBoxProcessing
    {
    }
}
