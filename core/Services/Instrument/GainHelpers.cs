using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PellaRa.BridaRa.Services
{
    public static class AppConsts
    {
        public const byte DefaultGain = 100;

        public static int ChannelCount => Math.Max(1, AppHelper.Config.GetValidChannelCount());

        /// <summary>Tablet mode: the experiment is logged in and sent to the instrument as a file before it runs.</summary>
        public static bool IsUseAndroid => string.Equals(AppHelper.Config.Setting.Properties.Get("IsUseAndroid"), "true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Gain limits and defaults from the program settings (MaxGainNum, DefaultGain).</summary>
    public static class GainSettingConfig
    {
        private static int? maxGainNum;
        private static byte? defaultGain;

        public static int MaxGainNum => maxGainNum ?? Load().Item1;

        public static byte DefaultGain => defaultGain ?? Load().Item2;

        /// <summary>Reads the limits and default gain from the settings again.</summary>
        public static void SetDefaultGain()
        {
            Load();
        }

        private static Tuple<int, byte> Load()
        {
            var props = AppHelper.Config.Setting.Properties;
            int max = int.TryParse(props.Get("MaxGainNum"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var m) && m > 0 ? Math.Min(m, 255) : 255;
            byte def = byte.TryParse(props.Get("DefaultGain"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var d) && d > 0 ? d : AppConsts.DefaultGain;
            maxGainNum = max;
            defaultGain = (byte)Math.Min(def, max);
            return Tuple.Create(max, defaultGain.Value);
        }
    }

    public static class GainHelper
    {
        /// <summary>The starting gains of a custom gain setting, one per channel slot of an experiment's gains (CaliGain.Gains).</summary>
        public static byte[] GetDefaultCustomGains()
        {
            return Enumerable.Repeat(GainSettingConfig.DefaultGain, Math.Max(AppConsts.ChannelCount, Models.Experiment.ChannelCapacity)).ToArray();
        }
    }

    /// <summary>Gains kept with a template per instrument: &lt;template dir&gt;\&lt;category&gt;\&lt;name&gt;.gains.xml, one Instrument element per serial number.</summary>
    public static class TemplateReferenceGainHelper
    {
        public static byte[] GetGain(string serialNo, string templateCategory, string templateName)
        {
            if (string.IsNullOrEmpty(serialNo) || string.IsNullOrEmpty(templateName)) return null;
            var path = Path.Combine(AppHelper.Config.GetTemplateDir(), templateCategory ?? "", templateName + ".gains.xml");
            if (!File.Exists(path)) return null;
            var item = XElement.Load(path).Elements("Instrument").FirstOrDefault(e => (string)e.Attribute("SerialNo") == serialNo);
            return item?.Value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => byte.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
