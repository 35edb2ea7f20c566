using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Models
{
    /// <summary>The scan method window's setting; read and written with PcrInstrument.ReadSetting/WriteSetting.</summary>
    public class ScanMethod : ScanMethodSetting
    {
    }
}
