using System;

namespace PellaRa.BridaRa.WaitBoxHelper
{
    public static class WaitBox
    {
        /// <summary>Makes the wait box for one call (a window can be shown only once; set by the App at start).</summary>
        public static Func<IWaitBox> Creator { get; set; }

        /// <summary>Runs the work while a modal wait box titled <paramref name="title"/> is shown; the work's exception is rethrown here.</summary>
        public static void Process(Action<IWaitBoxProcessing> processer, string title)
        {
            if (Creator == null) throw new InvalidOperationException("No wait box has been set.");
            Creator().Process(processer, title);
        }
    }
}
