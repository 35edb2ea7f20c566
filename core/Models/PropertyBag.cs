using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// String key/value store of experiments, samples, columns and reports; written as Property elements.
    /// </summary>
    public class PropertyBag : Dictionary<string, string>, IXmlSerializable
    {
        /// <summary>
        /// A null or missing key gives null, where the indexer would throw.
        /// </summary>
        public string Get(string key)
        {
            return key != null && TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            // Adds or overwrites; a null key throws from the dictionary.
            this[key] = value;
        }

        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            Clear();
            // IsEmptyElement must be read before ReadStartElement, since an empty element has no
            // end tag to read.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }
            // Child elements are read until the end tag. A child without Key is skipped, a missing
            // Value reads as null, and a repeated key keeps the last value.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string key = reader.GetAttribute("Key");
                string value = reader.GetAttribute("Value");
                if (key != null)
                {
                    this[key] = value;
                }
                // Skip moves past the whole child, including any content.
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Key", pair.Key);
                // A null value omits the attribute, which reads back as null.
                if (pair.Value != null)
                {
                    writer.WriteAttributeString("Value", pair.Value);
                }
                writer.WriteEndElement();
            }
        }
    }
}
