/*
 * Follows the run manager and, whenever its owner document is this document, keeps the
 * DataReceived handler on that run's current context and calls the callback. Each data event is
 * queued to the page's dispatcher at Background priority, so the callback always runs on the UI
 * thread.
 */
using System;
using System.Windows.Threading;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Tells a run page, on the UI thread, when the run of its document starts, has new readings or ends.
    /// </summary>
    internal sealed class RunDataWatcher
    {
        private readonly PcrDocument document;
        private readonly Dispatcher dispatcher;
        private readonly Action onData;
        private ExperimentRunContext context;

        public RunDataWatcher(PcrDocument document, Dispatcher dispatcher, Action onData)
        {
            this.document = document;
            this.dispatcher = dispatcher;
            this.onData = onData;
            RunExperimentManager.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(RunExperimentManager.IsRunning)) Attach();
            };
            Attach();
        }

        /// <summary>The run of this document (running or ended), or null.</summary>
        public ExperimentRunContext Context => context;

        private void Attach()
        {
            var manager = RunExperimentManager.Instance;
            // Runs of other documents are ignored, and the last context stays attached, so Context
            // still gives this document's ended run.
            if (manager.OwnerDocument != document) return;
            var current = manager.RunExperimentController?.RunExperimentContext;
            if (current != context)
            {
                // Unsubscribing before switching keeps one handler per context, so readings are
                // not reported twice.
                if (context != null) context.DataReceived -= Received;
                context = current;
                if (context != null) context.DataReceived += Received;
            }
            // Called even when the context is unchanged, for instance when IsRunning turns false
            // at the end of a run.
            onData();
        }

        private void Received(object sender, EventArgs e)
        {
            dispatcher.BeginInvoke(onData, DispatcherPriority.Background);
        }
    }
}
