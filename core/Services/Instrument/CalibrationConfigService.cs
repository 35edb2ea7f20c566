/*
 * Keeps each instrument's calibration text as "<serial>.txt" under the data directory's
 * Calibration folder. It lists the kept serial numbers and parses a file into trimmed key/value
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PellaRa.BridaRa.Services
{
    public interface IInstrumentCalibrationConfigService
    {
        IEnumerable<string> GetSerialNos();

        /// <summary>The calibration parameters of an instrument; throws when its file cannot be read.</summary>
        IEnumerable<KeyValuePair<string, string>> GetConfigInfos(string serialNo);
    }

    /// <summary>Calibration parameters per instrument, one "key=value" file per serial number, kept when an instrument connects.</summary>
    internal class CalibrationConfigService : IInstrumentCalibrationConfigService
    {
        private static string Dir
        {
            get
            {
                var dir = Path.Combine(AppHelper.Config.GetDataDir(), "Calibration");
                // This runs on every access, so the folder exists before any read, write or
                // listing.
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static void Save(string serialNo, string text)
        {
            // Null text is written as an empty file, and an existing file for the serial number is
            // overwritten.
            File.WriteAllText(Path.Combine(Dir, serialNo + ".txt"), text ?? "");
        }

        public IEnumerable<string> GetSerialNos()
        {
            return Directory.GetFiles(Dir, "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(x => x).ToArray();
        }

        public IEnumerable<KeyValuePair<string, string>> GetConfigInfos(string serialNo)
        {
            var result = new List<KeyValuePair<string, string>>();
            // Blank lines are skipped. A missing file makes ReadAllLines throw.
            foreach (var line in File.ReadAllLines(Path.Combine(Dir, serialNo + ".txt")).Where(l => l.Trim().Length > 0))
            {
                int eq = line.IndexOf('=');
                // No '=' (-1) or an empty key (0) is rejected. The split is at the first '=', so
                // "a = b=c" gives key "a" and value "b=c".
                if (eq <= 0) throw new FormatException("Bad calibration line for " + serialNo + ": " + line);
                result.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
            return result;
        }
    }
}
