/*
 * Keeps per-user key/value settings as Item elements with Key and Value attributes in one XML
 * file, which is loaded once and rewritten on every change.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// Per-user settings: key/value pairs kept in an XML file in the data folder.
    /// </summary>
    public class UserConfig
    {
        private readonly string _path;
        private readonly XElement _root;

        public UserConfig(string path)
        {
            _path = path;
            // A missing file starts an empty root, and nothing is written until the first Set.
            _root = File.Exists(path) ? XElement.Load(path) : new XElement("UserConfig");
        }

        public string ExperimentArchivedDirectory => GetValue("experiment_archived_directory");

        public string GetValue(string key)
        {
            // Returns null when no Item has the key or the Item has no Value; the first match
            // wins.
            return _root.Elements("Item").FirstOrDefault(e => (string)e.Attribute("Key") == key)?.Attribute("Value")?.Value;
        }

        public void Set(string key, string value)
        {
            var item = _root.Elements("Item").FirstOrDefault(e => (string)e.Attribute("Key") == key);
            if (item == null)
            {
                _root.Add(item = new XElement("Item", new XAttribute("Key", key)));
            }
            item.SetAttributeValue("Value", value);
            // Each Set saves the whole document, so several changes mean several writes.
            _root.Save(_path);
        }
    }
}
