using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PellaRa.BridaRa
{
    /// <summary>
    /// Texts shown to the user, looked up by key in the message table (Messages.txt, embedded). A missing key returns the key itself.
    /// </summary>
    public static class I18nHelper
    {
        private static readonly Dictionary<string, string> Messages = Load();

        public static string GetMessage(string key, params object[] args)
        {
            if (key == null || !Messages.TryGetValue(key, out var text)) return key;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>Text of an enum member, key "EnumType.Member"; the member name when the table has none.</summary>
        public static string GetEnumText(Enum value)
        {
            var name = GetEnumName(value);
            return Messages.TryGetValue(value.GetType().Name + "." + name, out var text) ? text : name;
        }

        /// <summary>The first declared name of the value: ToString picks any one of several names that share a value.</summary>
        public static string GetEnumName(Enum value)
        {
            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => value.Equals(f.GetValue(null)));
            return field?.Name ?? value.ToString();
        }

        private static Dictionary<string, string> Load()
        {
            var table = new Dictionary<string, string>();
            using (var stream = typeof(I18nHelper).Assembly.GetManifestResourceStream("Messages.txt"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var eq = line.IndexOf('=');
                    if (line.StartsWith("#") || eq <= 0) continue;
                    table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
            }
            return table;
        }
    }
}
