using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>File names chosen in the system's open and save dialogs; null (or none) when the user cancels.</summary>
    public static class FileNameGetter
    {
        public class Options
        {
            /// <summary>Suggested file, a name or a full path (its folder is opened).</summary>
            public string DefaultFileName { get; set; }
        }

        public static string GetOpenFileName(string filter)
        {
            return FileDlgHelper.Open(filter).GetFilename();
        }

        public static IEnumerable<string> GetOpenFileNames(string filter)
        {
            var dialog = new OpenFileDialog { Filter = filter, Multiselect = true };
            return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
        }

        public static string GetSaveFileName(string filter, Action<Options> configure = null)
        {
            var options = new Options();
            configure?.Invoke(options);
            return FileDlgHelper.Save(filter, o => o.DefaultFileName = options.DefaultFileName).GetFilename();
        }
    }
}
