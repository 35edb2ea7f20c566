/*
 * Decides whether an exception may be ignored: only an ArgumentNullException whose text mentions
 * "FixedPage" or an InvalidOperationException whose text mentions "Automation Peer API" qualifies.
 * Each match is logged as a warning before true is returned.
 */
using PellaRa.BridaRa.Services;
using System;
using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public static class ExceptionHelper
    {
        public static bool CanIgnore(Exception ex)
        {
            // ToString includes the message and the stack trace, so the text can match in either.
            if (ex is ArgumentNullException && ex.ToString().Contains("FixedPage"))
            {
                AppHelper.Logger.Warn("ignore exception [ArgumentNullException with FixedPage]");
                return true;
            }
            else if (ex is InvalidOperationException && ex.ToString().Contains("Automation Peer API"))
            {
                AppHelper.Logger.Warn("ignore exception [InvalidOperationException Automation Peer API]");
                return true;
            }

            return false;
        }
    }
}
