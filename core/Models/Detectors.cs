using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PellaRa.BridaRa.Models
{
    /// <summary>A target: its assays (one per dye channel and tube).</summary>
    public class Detector
    {
        public string Name { get; set; }
        public List<Assay> Assays { get; set; } = new List<Assay>();
        /// <summary>"Horizontal" or "Vertical": how the tubes of a multi-tube target lie on the plate.</summary>
        public string TubeArrangement { get; set; }
        public bool IsEndogenousControl { get; set; }

        public int TubeCount => Assays.Select(a => a.TubeName).Distinct().Count();

        /// <summary>The plate target picker shows a target by its object (check box content).</summary>
        public override string ToString() => Name;
    }

    public class DetectorCollection : List<Detector>
    {
    }

    public class Assay
    {
        public string Name { get; set; }
        public string DyeName { get; set; }
        /// <summary>0-based (the dye's channel - 1).</summary>
        public int ChannelIndex { get; set; }
        public string TubeName { get; set; }
        /// <summary>Setting a dye also sets DyeName and ChannelIndex.</summary>
        public Dye Dye
        {
            get { return dye; }
            set
            {
                dye = value;
                if (value != null)
                {
                    DyeName = value.Name;
                    ChannelIndex = value.Channel - 1;
                }
            }
        }
        private Dye dye;
        public RenderSetting RenderSetting { get; set; } = new RenderSetting();
        /// <summary>The owning target; set again when an experiment is loaded.</summary>
        [XmlIgnore]
        public Detector Detector { get; set; }
        public string QualityTemp { get; set; }
        /// <summary>"alias-temp;alias-temp" pairs of the melt positive judgement.</summary>
        public string PositiveTemp { get; set; }
        public double? ReferenceConcentration { get; set; }
        public double? ReferenceCt { get; set; }
        public NegativeJudgementTargets Judgement { get; set; }
        public string PrintReferenceValue { get; set; }
        /// <summary>Note kept with the assay in the target library.</summary>
        public string Remark { get; set; }

        public string GetAssayName() => Name;

        /// <summary>Target, assay and dye, e.g. "HBV-FAM (FAM)".</summary>
        public string GetDisplayString()
        {
            string detector = Detector?.Name;
            string name = string.IsNullOrEmpty(detector) || detector == Name ? Name : detector + "-" + Name;
            return string.IsNullOrEmpty(DyeName) ? name : name + " (" + DyeName + ")";
        }

        /// <summary>Same target, same assay name and same channel.</summary>
        public bool AreEqual(Assay other)
        {
            return other != null && (ReferenceEquals(this, other)
                || (Detector?.Name == other.Detector?.Name && Name == other.Name && ChannelIndex == other.ChannelIndex));
        }
    }

    public class Dye
    {
        public string Name { get; set; }
        /// <summary>1-based.</summary>
        public byte Channel { get; set; }
    }

    public class DyeCollection : List<Dye>
    {
    }

    /// <summary>Display colour of an assay or sample; written as #AARRGGBB.</summary>
    public class RenderSetting : IXmlSerializable
    {
        public Color BackColor { get; set; } = Color.Empty;

        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            string text = reader.GetAttribute("BackColor");
            BackColor = string.IsNullOrEmpty(text) ? Color.Empty
                : Color.FromArgb(int.Parse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            reader.Skip();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            if (!BackColor.IsEmpty)
            {
                writer.WriteAttributeString("BackColor", "#" + BackColor.ToArgb().ToString("X8", CultureInfo.InvariantCulture));
            }
        }
    }

    public class Positive
    {
        public string MeltAlias { get; set; }
        public string PositiveTemp { get; set; }
    }

    public class NegativeJudgementSetting
    {
        public NegativeJudgementTargets Judgement { get; set; }
        public double? ReferenceConcentration { get; set; }
        public double? ReferenceCt { get; set; }
        public string PrintReferenceValue { get; set; }

        public bool AreEqual(NegativeJudgementSetting other)
        {
            return other != null && Judgement == other.Judgement && ReferenceConcentration == other.ReferenceConcentration
                && ReferenceCt == other.ReferenceCt && PrintReferenceValue == other.PrintReferenceValue;
        }
    }

    public class AnalysisSetting2
    {
        public NegativeJudgementSetting DefaultNegativeJudgementSetting { get; set; }
    }
}
