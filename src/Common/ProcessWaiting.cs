/*
 * Shows a wait cursor, and optionally a shared progress indicator, for the lifetime of a
 * disposable returned by Start. Initialize must register the static show/hide and progress
 * actions; without them only the cursors change. The static _showHideCount lets nested waits
 * overlap: the indicator is hidden only when the last of them is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.MsgBoxHelper;



namespace PellaRa.BridaRa.View.UI.Common
{
    public class ProcessWaiting : IDisposable
    {
        private static Action<bool> _showHideAction;
        private static Action<double> _processForwordAction;
        private readonly Control _control;
        private Cursor _oldMainWindowCursor;
        private Cursor _oldCurrentControlCursor;
        private bool _isShowProgressBar;
        private static int _showHideCount = 0;

        /// <summary>
        /// Forwards the percentage to the registered action, and does nothing if Initialize has not
        /// been called.
        /// </summary>
        public static void ProcessForword(double percent)
        {
            if (_processForwordAction != null) _processForwordAction(percent);
        }

        public static void Initialize(Action<bool> showHide, Action<double> processForword)
        {
            _showHideAction = showHide;
            _processForwordAction = processForword;
        }

        public static IDisposable Start(Control control, bool isShowProgressBar = true)
        {

            return new ProcessWaiting(control, isShowProgressBar);
        }

        private ProcessWaiting(Control control, bool isShowProgressBar)
        {
            _control = control;
            _isShowProgressBar = isShowProgressBar;

            _oldCurrentControlCursor = control.Cursor;
            control.Cursor = Cursors.Wait;

            // The main window cursor is saved separately only when the control is not the main
            // window; otherwise Dispose would overwrite the restored control cursor.
            if (Application.Current.MainWindow != control)
            {
                _oldMainWindowCursor = Application.Current.MainWindow.Cursor;
                Application.Current.MainWindow.Cursor = Cursors.Wait;
            }

            if (isShowProgressBar) Show();
        }

        public void Dispose()
        {
            _control.Cursor = _oldCurrentControlCursor;

            if (Application.Current.MainWindow != _control)
                Application.Current.MainWindow.Cursor = _oldMainWindowCursor;
            if (_isShowProgressBar)  Hide();
        }

        private void Show()
        {
            if (_showHideAction != null)
            {
                // For example, an outer wait takes the count to 1 and an inner one to 2; disposing
                // the inner wait brings it back to 1 and leaves the indicator shown.
                _showHideCount++;
                if (_showHideCount > 0)
                    _showHideAction(true);

                // Pumps the dispatcher so the indicator is drawn before the caller's blocking work
                // starts.
                UI.DispatcherHelper.DoEvents();
            }
        }

        public void Hide()
        {
            if (_showHideAction != null)
            {
                _showHideCount--;
                if (_showHideCount <= 0)
                    _showHideAction(false);
            }
        }
    }
}
