using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>One bar of the relative-quantification chart: a sample's RQ for a detector (Avg with its Min/Max range).</summary>
    public class RelativeQuanResult
    {
        public Sample Sample { get; set; }
        public Detector Detector { get; set; }
        public double Avg { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
    }
}
