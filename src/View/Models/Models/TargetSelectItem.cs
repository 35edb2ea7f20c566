using System.Collections.Generic;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// An entry of the target, well, sample and task pickers: all targets, one target, one assay,
    /// or a plain text entry (whose Value is its text).
    /// </summary>
    public class TargetSelectItem
    {
        public TargetSelectItem(string text, bool isText)
        {
            Text = text;
            Value = text;
        }

        public TargetSelectItem(Detector detector)
        {
            Detector = detector;
            Text = detector.Name;
            Value = detector.Name;
        }

        public TargetSelectItem(Assay assay)
        {
            Assay = assay;
            Detector = assay.Detector;
            Text = assay.GetDisplayString();
            Value = Text;
        }

        public TargetSelectItem(List<Detector> detectors)
        {
            Detectors = detectors;
            IsAll = true;
            Text = I18nHelper.GetMessage("Analysis.Plot.AllTargets");
            Value = Text;
        }

        public string Text { get; }
        public object Value { get; }
        public Detector Detector { get; }
        public Assay Assay { get; }
        public List<Detector> Detectors { get; }
        public bool IsAll { get; }
        public bool IsAssay => Assay != null;
        public bool IsDetector => Detector != null && Assay == null;

        public override string ToString() => Text;
    }
}
