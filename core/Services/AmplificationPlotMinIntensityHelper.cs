/*
 * Remembers, for each of three plots (run, quantification analysis, melt analysis), the chosen top
 * of the intensity axis. Each value is stored as invariant text under its own key in the
 * experiment view state's PropertyBag. Reading a missing or non-integer value gives 0.
 */
using System.Globalization;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The lowest top of the amplification plots' intensity axis, kept per plot in the experiment's view state (0 = fit to the data).</summary>
    public static class AmplificationPlotMinIntensityHelper
    {
        /// <summary>
        /// Each plot has its own key, so the three choices live side by side in one bag.
        /// </summary>
        private const string RunKey = "MinIntensity.Run", QuanKey = "MinIntensity.QuanAnalysis", MeltKey = "MinIntensity.MeltAnalysis";

        /// <summary>The minimums the plots' context menu offers.</summary>
        public static int[] GetAllIntenisties() => new[] { 1000, 2000, 5000, 10000, 20000, 50000 };

        public static int GetIntensityForRun(ExperimentViewState state) => Get(state, RunKey);
        public static int GetIntensityForQuanAnalysis(ExperimentViewState state) => Get(state, QuanKey);
        public static int GetIntensityForMeltAnalysis(ExperimentViewState state) => Get(state, MeltKey);

        public static void SetIntensityForRun(ExperimentViewState state, int value) => Set(state, RunKey, value);
        public static void SetIntensityForQuanAnalysis(ExperimentViewState state, int value) => Set(state, QuanKey, value);
        public static void SetIntensityForMeltAnalysis(ExperimentViewState state, int value) => Set(state, MeltKey, value);

        private static int Get(ExperimentViewState state, string key)
        {
            // The invariant parse matches Set's invariant write: a stored "5000" reads back as
            // 5000, while a missing or non-numeric value reads as 0.
            return int.TryParse(state.Properties.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        private static void Set(ExperimentViewState state, string key, int value)
        {
            state.Properties.Set(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
