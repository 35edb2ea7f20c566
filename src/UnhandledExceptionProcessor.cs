/*
 * Handles dispatcher exceptions nobody caught. Ones that ExceptionHelper accepts as ignorable are
 * only marked handled. The rest are marked handled too, then logged and shown in an error box,
 * unless the same exception type and message came within the last 60 seconds. One static record of
 * the last distinct exception holds the key, times and count this check uses.
 */
using PellaRa.BridaRa.Services;
using Res = System.Windows.Application;
using MsgBoxHelper;
using System;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI
{
    public static class UnhandledExceptionProcessor
    {
        public static void ProcessException(DispatcherUnhandledExceptionEventArgs e)
        {
            if (ExceptionHelper.CanIgnore(e.Exception))
            {
                e.Handled = true;
            }
            else
            {
                var exception = e.Exception;
                var msg = exception.Message;
                // Inner exceptions are followed only while Message is null; the exception reached
                // there is also the one recorded.
                while (msg == null && exception.InnerException != null)
                {
                    exception = exception.InnerException;
                    msg = exception.Message;
                }
                bool needMsgBox = false;
                RecordLatestException(exception, out needMsgBox);
                e.Handled = true;
                if (needMsgBox)
                {
                    AppHelper.Logger.Error(e.Exception);
                    MsgBox.ShowError(I18nHelper.GetMessage("UnhandledExceptionA", msg));
                }
            }
        }
        static private LastestException _exception = new LastestException();

        static private void RecordLatestException(Exception ex, out bool needMsgBox)
        {
            needMsgBox = true;

            // The key joins the type's full name and the message, for example
            // "System.IO.IOException:Disk full".
            var key = ex.GetType().FullName + ":" + ex.Message;
            if (_exception.ExceptionKey == key)
            {
                // LastTime moves forward on every repeat, so a repeat every 30 seconds stays quiet
                // for as long as it lasts. A different key replaces the record and resets Count to
                // 1.
                if (Math.Abs((DateTime.Now - _exception.LastTime).TotalSeconds) < 60)
                {
                    AppHelper.Logger.Warn("ignore exception [" + key + "]");
                    needMsgBox = false;
                }
                _exception.LastTime = DateTime.Now;
                _exception.Count += 1;
            }
            else
            {
                _exception.ExceptionKey = key;
                _exception.Exception = ex;
                _exception.StartTime = DateTime.Now;
                _exception.LastTime = DateTime.Now;
                _exception.Count = 1;
            }

        }

        private class LastestException
        {
            public Exception Exception { get; set; }
            public string ExceptionKey { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime LastTime { get; set; }
            public int Count { get; set; }
        }


    }
}
