/*
 * Static helpers for running an experiment from a file: they navigate a document's main page to
 * its run view, read the single-document setting, and write marker files beside the experiment
 * file. LogError and LogBreak create or overwrite "<path>.error" and "<path>.break" in UTF-8.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    [Obsolete("Wait To Delete", false)]
    public static class RunFromXmlFileHelper
    {
        /// <summary>
        /// Casts MainPage to ISubMainWindowPage, so a page that does not implement it throws
        /// InvalidCastException.
        /// </summary>
        public static void ShowRunPage(PcrDocument pd)
        {
            ((ISubMainWindowPage)pd.MainPage).NavigateToRun(pd);
        }

        public static bool IsSingleFile
        {
            get
            {
                // True only when the setting is exactly "true".
                return AppHelper.Config.Setting.Properties.Get("IsSingleDocument") == "true";
            }
        }


        public static void LogError(string experFilePath,string errorMessage)
        {
            File.WriteAllText(experFilePath + ".error", errorMessage, Encoding.UTF8);
        }

        static void RunErrorProc()
        {
            Application.Current.Shutdown();
        }

        public static void LogBreak(string experFilePath)
        {
            // The break file has no content; only its presence is written.
            File.WriteAllText(experFilePath+".break", string.Empty, Encoding.UTF8);
        }
    }
}
