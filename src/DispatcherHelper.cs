/*
 * Lets pending dispatcher work run by pumping a nested message loop on the current thread.
 * DoEvents posts ExitFrames at Background priority, so the loop ends once queued work of higher
 * priority has been processed and that callback is reached.
 */
using System;
using System.Security.Permissions;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI
{
    public static class DispatcherHelper
    {
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();

            Dispatcher.CurrentDispatcher.BeginInvoke
                (DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);

            // PushFrame blocks until Continue becomes false; an InvalidOperationException from it
            // is swallowed, so the call simply returns.
            try { Dispatcher.PushFrame(frame); }
            catch (InvalidOperationException) { }
        }

        private static object ExitFrames(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;

            return null;
        }
    }
}
