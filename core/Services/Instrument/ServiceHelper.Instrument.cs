/*
 * Gives out a new calibration config service on each call; nothing is kept between calls.
 */
namespace PellaRa.BridaRa.Services
{
    public static partial class ServiceHelper
    {
        public static IInstrumentCalibrationConfigService GetInstrumentCalibrationConfigService()
        {
            return new CalibrationConfigService();
        }
    }
}
