namespace PellaRa.BridaRa.Algorithms.Core
{
    public static class NumericsMethods
    {
        /// <summary>A copy of an amplification curve for display; smoothed by a 3-point moving average when smooth is set.</summary>
        public static double[] QuanBeautify(double[] data, bool smooth) =>
            smooth ? Algorithms.Amplification.Smooth(data, 1) : (double[])data.Clone();
    }
}
