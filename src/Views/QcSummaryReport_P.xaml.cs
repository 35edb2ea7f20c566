/*
 * Builds a printable QC summary of the current experiment. Reload fills a header with the
 * experiment name and run start time, a standard-curve table that is collapsed when there are no
 * standard results, and a table of replicate groups with their Ct mean, SD and a flag. Printing
 * prints the report element as shown. Printing is refused with a warning while the analysis
 * settings differ from those of the last analysis, and the same condition shows a message on the
 * page.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// QC summary: the standard curves (slope, intercept, efficiency) and the replicate groups with their Ct mean and
    /// spread; groups whose Ct SD exceeds 0.5 and NTCs with a Ct are flagged. Prints as shown.
    /// </summary>
    public partial class QcSummaryReport_P : PcrSubPage
    {
        /// <summary>
        /// The SD limit in cycles; only an SD strictly above it is flagged, so exactly 0.5 passes.
        /// </summary>
        private const double MaxReplicateSD = 0.5;

        public QcSummaryReport_P()
        {
            InitializeComponent();
            btnPrint.Content = I18nHelper.GetMessage("InspectionView.Print");
            txtTitle.Text = I18nHelper.GetMessage("ExperNav.Report.QcSummary");
            colStdAssay.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            colSlope.Header = I18nHelper.GetMessage("Analysis.Std.Slope");
            colIntercept.Header = I18nHelper.GetMessage("Analysis.Std.Intercept");
            colEfficiency.Header = I18nHelper.GetMessage("Analysis.Std.Efficiency");
            colSample.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Sample");
            colTarget.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            colTask.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Task");
            colWells.Header = I18nHelper.GetMessage("Report.Qc.Wells");
            colCtMean.Header = I18nHelper.GetMessage("Report.Qc.CtMean");
            colCtSD.Header = I18nHelper.GetMessage("Report.Qc.CtSD");
            colFlag.Header = I18nHelper.GetMessage("Report.Qc.Flag");
        }

        public override bool RequireNavigateIn() => Experiment.HasQuanResult();

        public override void Reload()
        {
            var result = Experiment.Analysis.Result;
            // "g" gives the short date with short time in the current culture.
            txtInfo.Text = string.Format("{0}   {1:g}", Experiment.Experiment_Property.Name, Experiment.RunInfo.StartTime);
            gridStd.ItemsSource = result.StandardResults.Select(r => new StandardCurveResultModel(r,
                Experiment.Detector_Collection.FirstOrDefault(d => d.Name == r.DetectorName)?.Assays.FirstOrDefault(a => a.ChannelIndex == r.ChannelIndex))).ToList();
            gridStd.Visibility = result.StandardResults.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // A group with an empty SampleId counts as an NTC. An NTC with a CtMean above zero is
            // flagged as amplified, ahead of any SD check: SampleId "", CtMean 35 and SD 0.8 gives
            // the NTC flag. A sample group with SD 0.6 gets the high-SD flag.
            gridReplicates.ItemsSource = result.ScResults.Select(r => new
            {
                r.SampleId,
                r.DetectorName,
                Task = EnumHelper.GetLocalizationString(r.TaskType),
                r.WellCount,
                r.CtMean,
                r.CtSD,
                Flag = string.IsNullOrEmpty(r.SampleId) && r.CtMean > 0 ? I18nHelper.GetMessage("Report.Qc.NtcAmplified")
                    : r.CtSD > MaxReplicateSD ? I18nHelper.GetMessage("Report.Qc.HighSD") : ""
            }).ToList();
            // The message stays on the page as long as the settings differ from those used for the
            // shown results.
            txtMessage.Text = ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged() ? I18nHelper.GetMessage("CannotPrintReportBecauseOfNeedAnayzeAgain") : "";
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The check is repeated here because the settings can change after Reload.
            if (ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotPrintReportBecauseOfNeedAnayzeAgain"));
                return;
            }
            var dialog = new PrintDialog();
            // PrintVisual prints the element as it is laid out now, with the experiment name as
            // the print job's description.
            if (dialog.ShowDialog() == true) dialog.PrintVisual(report, Experiment.Experiment_Property.Name);
        }
    }
}
