/*
 * Holds one channel number with its minimum and maximum wavelength, which XmlSerializer writes as
 * attributes, not child elements.
 */
using System.Xml.Serialization;

namespace PellaRa.BridaRa.Models
{
    public class ChannelItemSetting
    {
        [XmlAttribute]
        public int Channel { get; set; }
        [XmlAttribute]
        public int MinWaveLength { get; set; }
        [XmlAttribute]
        public int MaxWaveLength { get; set; }
    }
}
