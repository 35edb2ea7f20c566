/*
 * Shows the Ct, calculated quantity and melt peak temperatures of one well target, all read from
 * the experiment's analysis result. Refresh runs once at construction and again on every
 * AnalysisSuccess event of the experiment view model, so the three values always reflect the
 * latest analysis.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// Analysis result of one target in one well: Ct, calculated quantity and melt peaks. It reads
    /// the experiment's results again after every successful analysis.
    /// </summary>
    public class WellInfoViewModel : ViewModelBase
    {
        private readonly ExperimentViewModel experimentViewModel;
        private string ctValue, quantityAnalysis;
        private int validPeakCount;

        public WellInfoViewModel(TargetSelectViewModel target, ExperimentViewModel experimentViewModel)
        {
            Target = target;
            this.experimentViewModel = experimentViewModel;
            Refresh();
            experimentViewModel.AnalysisSuccess += (s, e) => Refresh();
        }

        public TargetSelectViewModel Target { get; }
        public ObservableCollection<string> TemperatureList { get; } = new ObservableCollection<string>();

        public string CtValue
        {
            get { return ctValue; }
            private set { Set(ref ctValue, value); }
        }

        public string QuantityAnalysis
        {
            get { return quantityAnalysis; }
            private set { Set(ref quantityAnalysis, value); }
        }

        public int ValidPeakCount
        {
            get { return validPeakCount; }
            private set { Set(ref validPeakCount, value); }
        }

        private void Refresh()
        {
            var result = experimentViewModel.Experiment.Analysis?.Result;
            var well = Target.Well;
            var assay = Target.DetectorViewModel.Assay;
            // A target without a well (a picker row) or an experiment without analysis results
            // gives no Ct result. The well and channel indexes are narrowed to short and byte for
            // the lookup.
            CtWcResult wc = result == null || well == null ? null : result.GetWcResult((short)well.WellIndex, (byte)assay.ChannelIndex);
            // A missing, NaN or non-positive Ct shows as empty; for example, a Ct of 23.456 shows
            // as "23.46".
            CtValue = wc == null || double.IsNaN(wc.Ct) || wc.Ct <= 0 ? null : wc.Ct.ToString("0.00");
            // The !(x > 0) form also treats a NaN concentration as missing.
            QuantityAnalysis = wc == null || !(wc.Concentration > 0) ? null : ConcentrationHelper.Format(wc.Concentration).ToString();

            TemperatureList.Clear();
            // Takes the first melt result, from any assay, that matches both this well and this
            // channel.
            var melt = result?.MeltResult?.AssayResults.SelectMany(a => a.WcResults)
                .FirstOrDefault(m => m.WellIndex == well.WellIndex && m.ChannelIndex == assay.ChannelIndex);
            if (melt != null)
                foreach (var peak in melt.Peaks)
                    TemperatureList.Add(peak.Temp.ToString("0.0"));
            // Zero when no melt result matches, otherwise one per listed peak.
            ValidPeakCount = TemperatureList.Count;
        }

    }
}
