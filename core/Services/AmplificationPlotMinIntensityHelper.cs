using System.Globalization;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The minimum intensity span a plot shows (0 = fit to the data), kept per plot kind in the experiment's view state.</summary>
    public static class AmplificationPlotMinIntensityHelper
    {
        private static readonly int[] Intensities = { 1000, 2000, 5000, 10000, 20000, 50000, 100000 };

        public static int[] GetAllIntenisties() => (int[])Intensities.Clone();

        public static int GetIntensityForRun(ExperimentViewState state) => Get(state, "MinIntensity.Run");
        public static int GetIntensityForQuanAnalysis(ExperimentViewState state) => Get(state, "MinIntensity.QuanAnalysis");
        public static int GetIntensityForMeltAnalysis(ExperimentViewState state) => Get(state, "MinIntensity.MeltAnalysis");
        public static void SetIntensityForRun(ExperimentViewState state, int value) => Set(state, "MinIntensity.Run", value);
        public static void SetIntensityForQuanAnalysis(ExperimentViewState state, int value) => Set(state, "MinIntensity.QuanAnalysis", value);
        public static void SetIntensityForMeltAnalysis(ExperimentViewState state, int value) => Set(state, "MinIntensity.MeltAnalysis", value);

        private static int Get(ExperimentViewState state, string key)
        {
            return int.TryParse(state.Properties.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        private static void Set(ExperimentViewState state, string key, int value)
        {
            state.Properties.Set(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
