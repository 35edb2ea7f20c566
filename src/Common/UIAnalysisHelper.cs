/*
 * Shows the analysis settings dialog for a PCR document and runs analysis again when the user
 * confirms. Both dialog entry points bring the settings up to date and deep-clone them as a
 * backup. They then pass that backup to Analyze, which writes it back if analysis fails. Analyze
 * does its work inside the wait box and picks a lighter allele-discrimination-only pass when that
 * is the only change. It then raises the analysis success event through the application
 * dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.UI;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class UIAnalysisHelper
    {
        /// <summary>
        /// Documents without results take the no-result path; otherwise settings are rebuilt only
        /// when the plate setting reports a change.
        /// </summary>
        public static void ShowAnalysisSettings(Models.Models.PcrDocument document)
        {
            if (!document.Experiment.HasResult())
            {
                ShowAnalysisSettingsForNoResult(document);
                return;
            }
            
            if (document.ExperimentViewModel.AnalysisSettingInfoModel.IsPlateSettingChanged(-1))
            {
                AnalysisHelper.PrepareAnalysisSetting(document.Experiment);
            }

            // Cloned after any rebuild and before the dialog edits the settings, so a failed
            // analysis restores what the dialog started from.
            var analysisSettingBackup = document.Experiment.Analysis.Setting.DeepClone();
            var analysisSetting_W = new AnalysisSetting_W();
            analysisSetting_W.Owner = Application.Current.MainWindow;
            analysisSetting_W.ExperimentViewModel = document.ExperimentViewModel;
            if (analysisSetting_W.ShowDialog() == true)
            {
                var changedSettingCategory = analysisSetting_W.ChangedSettingCategory;
                var model = document.ExperimentViewModel.AnalysisSettingInfoModel;
                var onlySnpSettingChange = false;
                // The lighter pass is chosen only when the allele discrimination plot category
                // changed and neither passive nor plate settings changed; any other change runs
                // the full analysis.
                if (changedSettingCategory == Models.AnalysisSettingCategory.AlleleDiscriminationPlot && !model.IsPassiveChanged() && !model.IsPlateSettingChanged(-1))
                {
                    onlySnpSettingChange = true;
                }
                DispatcherHelper.DoEvents();
                Analyze(document,analysisSettingBackup, onlySnpSettingChange);
            }
        }

        public static void ShowAnalysisSettingsForNoResult(Models.Models.PcrDocument document)
        {
            // Without results the run program may have changed too, so the settings always follow plate and program.
            AnalysisHelper.PrepareAnalysisSettingForNoResult(document.Experiment);
            
            // Warns and stops before opening the dialog when no well has any task.
            var any = document.ExperimentViewModel.Experiment.Plate.Wells
                .Any(x => x.Tasks.Count > 0);
            if (!any)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("Setup.PleaseSetPlate"));
                return;
            }
            
            var analysisSettingBackup = document.Experiment.Analysis.Setting.DeepClone();
            var analysisSetting_W = new AnalysisSetting_W();
            analysisSetting_W.Owner = Application.Current.MainWindow;
            analysisSetting_W.ExperimentViewModel = document.ExperimentViewModel;
            if (analysisSetting_W.ShowDialog() == true)
            {
                var changedSettingCategory = analysisSetting_W.ChangedSettingCategory;
                var model = document.ExperimentViewModel.AnalysisSettingInfoModel;
                var onlySnpSettingChange = false;
                if (changedSettingCategory == Models.AnalysisSettingCategory.AlleleDiscriminationPlot && !model.IsPassiveChanged() && !model.IsPlateSettingChanged(-1))
                {
                    onlySnpSettingChange = true;
                }
                DispatcherHelper.DoEvents();
                Analyze(document,analysisSettingBackup, onlySnpSettingChange);
            }
        }

        /// <summary>
        /// setting is the backup restored on failure; passing null leaves the current settings in
        /// place.
        /// </summary>
        public static void Analyze(Models.Models.PcrDocument document, AnalysisSetting setting, bool onlySnpSettingChange = false)
        {
            try
            {
                // With no well tasks nothing is analyzed: a warning is shown and the settings are
                // not touched.
                var any = document.ExperimentViewModel.Experiment.Plate.Wells
                    .Any(x => x.Tasks.Count > 0);
                if (!any)
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("Setup.PleaseSetPlate"));
                    return;
                }
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    // Settings are prepared before either analysis path runs.
                    AnalysisHelper.PrepareAnalysisSetting(document.Experiment);
                    if (onlySnpSettingChange)
                    {
                        ServiceHelper.GetAnalysisService().ExcuteForSnpSettingChanged(document.Experiment);
                    }
                    else
                    {
                        UIServiceDataProvider.Analyze(document.Experiment);
                    }
                    Delegates.NoArgDelegate noArgDelegate = (Delegates.NoArgDelegate) (() =>
                        {
                            document.ExperimentViewModel.FireAnalysisSuccessEvent();
                        });
                    // Invoke waits until the success event has run through the application
                    // dispatcher at Background priority.
                    Application.Current.Dispatcher.Invoke((Delegate) noArgDelegate, System.Windows.Threading.DispatcherPriority.Background);
                }, I18nHelper.GetMessage("Analysis.Analysising"));

                // Quantification-only experiments also sync the endogenous control with the Rq
                // analysis setting; this sits inside the try, so a failure here also restores the
                // backup.
                if (document.Experiment.Experiment_Property.ExperimentType == ExperimentType.QuanOnly) document.ExperimentViewModel.BaseInfoViewModel.Detectors.SynchronousEndogenousControlWithRqAnalysisSetting();
            }
            catch (Exception ex)
            {
                // Restores the backup, then logs the exception and shows it with the failure
                // message.
                if (setting != null)
                {
                    document.Experiment.Analysis.Setting = setting;
                }
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(I18nHelper.GetMessage("Analysis.AnalysisFialed") + Environment.NewLine + ex.Message);
                return;
            }
        }
    }
}
