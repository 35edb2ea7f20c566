namespace PellaRa.BridaRa.View.Models
{
    /// <summary>What the instrument information window shows about the connected instrument.</summary>
    public class InstrumentInfo
    {
        public bool IsRunning { get; set; }
        public string PortName { get; set; }
        public double RunMinutes { get; set; }
        public string SerialNo { get; set; }
        public string FirmwareVersion { get; set; }
    }
}
