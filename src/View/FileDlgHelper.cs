/*
 * Builds an open or save dialog and wraps it in Dialog, which shows it only when GetFilename is
 * called. Save lets the caller set Options through a callback before the dialog is built.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace PellaRa.BridaRa.View
{
    // The system's open and save dialogs: GetFilename shows the dialog and gives null when the user cancels.
    public static class FileDlgHelper
    {
        public class Options
        {
            // A name or a full path (its folder is opened).
            public string DefaultFileName { get; set; }
            /// <summary>
            /// True by default, so choosing an existing file asks for confirmation unless the
            /// callback clears it.
            /// </summary>
            public bool OverwritePrompt { get; set; } = true;
        }

        public class Dialog
        {
            private readonly FileDialog _dialog;

            internal Dialog(FileDialog dialog)
            {
                _dialog = dialog;
            }

            public string GetFilename()
            {
                // ShowDialog returns bool?; only true counts, so false or null both give null.
                return _dialog.ShowDialog() == true ? _dialog.FileName : null;
            }
        }

        public static Dialog Open(string filter)
        {
            return new Dialog(new OpenFileDialog { Filter = filter });
        }

        public static Dialog Save(string filter, Action<Options> configure = null)
        {
            var options = new Options();
            configure?.Invoke(options);
            var dialog = new SaveFileDialog { Filter = filter, OverwritePrompt = options.OverwritePrompt };
            if (!string.IsNullOrEmpty(options.DefaultFileName))
            {
                // For example, "C:\data\a.pdf" opens C:\data and suggests "a.pdf". A bare name has
                // no folder, so the starting directory is left to the dialog.
                var folder = Path.GetDirectoryName(options.DefaultFileName);
                // A folder that does not exist is not used as the starting directory.
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) dialog.InitialDirectory = folder;
                dialog.FileName = Path.GetFileName(options.DefaultFileName);
            }
            return new Dialog(dialog);
        }
    }
}
