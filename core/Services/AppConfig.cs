/*
 * Loads the program's settings from an XML file and resolves the folders the program writes to.
 * Load falls back to default settings when the file is missing and keeps the path. GetDataDir uses
 * that path to anchor a relative data folder at the file's own folder. The other folder getters
 * sit under the data folder and create their folder on every call, so callers can write into the
 * returned path at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The program's settings, read from AppConfig.xml beside the program. Relative folders are taken from the data folder.
    /// </summary>
    [XmlRoot("AppConfig")]
    public class AppConfig
    {
        public AppSetting Setting { get; set; } = new AppSetting();

        /// <summary>
        /// Not stored in the XML; Load sets it. It is null on instances made any other way, and
        /// then a relative data folder stays relative to the working directory.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; private set; }

        public static AppConfig Load(string path)
        {
            AppConfig config;
            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    // Elements missing from the file keep the defaults given by the property
                    // initializers.
                    config = (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(stream);
                }
            }
            else
            {
                config = new AppConfig();
            }
            config.FilePath = path;
            return config;
        }

        public int GetValidChannelCount()
        {
            return Setting.Channel.ValidChannelCount;
        }

        public string GetDataDir()
        {
            // With no data folder set, a PellaRa.BridaRa folder under the user's local application
            // data is used.
            var dir = string.IsNullOrEmpty(Setting.DataDir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PellaRa.BridaRa")
                : Setting.DataDir;
            if (!Path.IsPathRooted(dir) && FilePath != null)
            {
                // For example, DataDir "Data" with the config at C:\App\AppConfig.xml gives
                // C:\App\Data.
                dir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), dir);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string GetExperimentDir() => GetDir(Setting.ExperimentDir, "Experiments");

        public string GetTemplateDir() => GetDir(Setting.TemplateDir, "Templates");

        public string GetTempDir() => GetDir(null, "Temp");

        public string GetWellDiffAdjustFilePath(string serialNo)
        {
            // Gives one XML file per serial number, named after it, in the WellDiffAdjust folder.
            return Path.Combine(GetDir(null, "WellDiffAdjust"), serialNo + ".xml");
        }

        private string GetDir(string setting, string defaultName)
        {
            // A rooted setting replaces the data folder entirely, because Path.Combine drops the
            // parts before a rooted one.
            var dir = Path.Combine(GetDataDir(), string.IsNullOrEmpty(setting) ? defaultName : setting);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public class AppSetting
    {
        public string AppTitle { get; set; } = "";
        public string DataDir { get; set; }
        public string ExperimentDir { get; set; }
        public string TemplateDir { get; set; }
        public PropertyCollection Properties { get; set; } = new PropertyCollection();
        public ChannelSetting Channel { get; set; } = new ChannelSetting();
    }

    public class ChannelSetting
    {
        public int ValidChannelCount { get; set; }
        public List<ChannelItemSetting> Channels { get; set; } = new List<ChannelItemSetting>();
    }

    public class PropertyCollection : List<PropertyItem>
    {
        public string Get(string key)
        {
            // Returns the value of the first item with the key, or null when none matches.
            return this.FirstOrDefault(p => p.Key == key)?.Value;
        }
    }

    public class PropertyItem
    {
        /// <summary>
        /// Key and Value are written as XML attributes of each item.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }
}
