using System;
using System.Diagnostics;
using System.IO;

namespace PellaRa.BridaRa.Services
{
    /// <summary>A command of the tablet launcher: "SEE" shows the running experiment.</summary>
    public class MetroCommand
    {
        public string Command { get; set; }
        public string ExperimentName { get; set; }
    }

    public static class MetroCommandHelper
    {
        public const string FileExtension = ".metro";

        /// <summary>
        /// The launcher hands over a command file (extension .metro): the command on its first line, the experiment name
        /// on the second. Any other file is no command (null).
        /// </summary>
        public static MetroCommand ParseMetroCommand(string filePath)
        {
            if (!FileExtension.Equals(Path.GetExtension(filePath), StringComparison.OrdinalIgnoreCase) || !File.Exists(filePath))
            {
                return null;
            }
            var lines = File.ReadAllLines(filePath);
            if (lines.Length == 0 || string.IsNullOrWhiteSpace(lines[0]))
            {
                return null;
            }
            return new MetroCommand { Command = lines[0].Trim().ToUpperInvariant(), ExperimentName = lines.Length > 1 ? lines[1].Trim() : null };
        }
    }

    /// <summary>The instance that runs an experiment records its process id and the experiment name for the launcher.</summary>
    public static class CommunicateWithMetroUIHelper
    {
        private static string InfoPath => Path.Combine(AppHelper.Config.GetTempDir(), "running_exper.txt");

        /// <summary>Records this process as running <paramref name="experimentName"/>; null clears the record.</summary>
        public static void SetRunningExperInfo(string experimentName)
        {
            if (experimentName == null)
            {
                File.Delete(InfoPath);
            }
            else
            {
                File.WriteAllText(InfoPath, Process.GetCurrentProcess().Id + "," + experimentName);
            }
        }

        /// <summary>{process id, experiment name} of the running experiment, or null when none runs.</summary>
        public static string[] GetRunningExperInfo()
        {
            return File.Exists(InfoPath) ? File.ReadAllText(InfoPath).Split(new[] { ',' }, 2) : null;
        }
    }
}
