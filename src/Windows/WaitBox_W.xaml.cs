/*
 * Runs a piece of work on a BackgroundWorker while a modal window with an indeterminate progress
 * bar is shown, and returns to the caller only after the work ends. Process lets the initializer
 * set the title and text, wires up the worker, then blocks in ShowDialog. ThisLoaded starts the
 * worker once the window loads, and the completion handler clears the worker and closes the
 * window. Until then OnClosing refuses every close, recording a cancel request when CanCancel is
 * set. An exception from the work is logged, kept in Error and rethrown on the calling thread.
 */
using PellaRa.BridaRa.View.UI.Common;
using System;
using System.ComponentModel;
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class WaitBox_W : Window, IWaitBox, IWaitBoxInitializer, IWaitBoxProcessing
    {
        private BackgroundWorker _bkgWorker;
        private bool _isRunning = false;
        private bool _canCancel = false;

        public WaitBox_W()
        {
            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        public string WaitTitle
        {
            get { return this.Title; }
            set { this.Title = value; }
        }

        public string WaitText
        {
            get { return this.txtDescription.Text; }
            set { this.txtDescription.Text = value; }
        }

        public bool CanCancel
        {
            get { return this._canCancel; }
            set { this._canCancel = value; }
        }

        public bool Canceled { get; private set; }

        public Exception Error { get; private set; }

        public void Process(Action<IWaitBoxProcessing> processer, Action<IWaitBoxInitializer> initializer)
        {
            if (processer == null) throw new ArgumentNullException(nameof(processer));
            if (initializer == null) throw new ArgumentNullException(nameof(initializer));

            using (ProcessWaiting.Start(this, false))
            {
                initializer.Invoke(this);

                this._bkgWorker = new BackgroundWorker();
                this._bkgWorker.DoWork += (_, __) =>
                {
                    // DoWork runs off the UI thread, so the app's thread culture setup is repeated
                    // there before the work starts.
                    Services.AppStartupService.SetCurrentThreadCulture();

                    processer.Invoke(this);
                };
                this._bkgWorker.RunWorkerCompleted += (_, e) =>
                {
                    // The worker is cleared before Close so that OnClosing lets this close
                    // through.
                    this._bkgWorker = null;
                    if (e.Error != null)
                    {
                        Services.AppHelper.Logger.Error(e.Error);
                        this.Error = e.Error;
                    }
                    this.Close();
                };

                this.ShowDialog();

                // Rethrown after the dialog has ended, so the caller sees the failure of the work.
                if (this.Error != null) throw this.Error;
            }
            processer = null;
            initializer = null;
        }

        public void Process(Action<IWaitBoxProcessing> processer, string title)
        {
            if (string.IsNullOrEmpty(title)) throw new ArgumentNullException(nameof(title));

            this.Process(processer, x =>
            {
                x.WaitTitle = title;
                x.WaitText = TitleToTextConveter(title);
            });
        }

        /// <summary>
        /// Turns a title into the wait text; "Saving" gives "Saving, Please wait."
        /// </summary>
        public static Func<string, string> TitleToTextConveter = (title) => $"{title}, Please wait.";

        private void ThisLoaded(object sender, EventArgs e)
        {
            // The flag keeps a later Loaded event from starting the worker a second time.
            if (!this._isRunning)
            {
                this._isRunning = true;
                this.pgbProgressBar.IsIndeterminate = true;
                this._bkgWorker.RunWorkerAsync();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (e.Cancel) return;
            if (this._bkgWorker == null) return;

            // A close attempt while the work runs only sets Canceled, and only when CanCancel is
            // on. The window stays open either way, and the work is not stopped here.
            if (this.CanCancel) this.Canceled = true;
            e.Cancel = true;
        }
    }
}
