/*
 * Decides which analysis and report pages of a PCR document's page navigator are shown, hidden,
 * enabled or disabled. The decision depends on whether the experiment is a normal one, which
 * results it holds (any, quantitative or melt), its experiment type and the active theme. One
 * method applies these rules after a document loads and another after a run completes. The two
 * other methods navigate to the first available analysis page or to a fixed page of the
 * program-running group. Every call acts on the navigator owned by the passed document, and the
 * class keeps no state of its own.
 */
using PellaRa.BridaRa.View.Models.Models;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.Common {
    public static class PcrNavigateController {
        /// <summary>
        /// 启动时，程序设置界面总是可视的，分析和报告默认隐藏
        /// 当导入了一个带结果的实验时，分析和报告界面设置为可视
        /// </summary>
        /// <param name="pcrDoc"></param>
        public static void ControlPagesWhenDocumentLoaded(PcrDocument pcrDoc) {
            // Non-normal experiments lose the sample info setup page and both result groups,
            // whatever results they carry.
            if(!BridaRa.Models.ExperimentPurpose.IsNormalExperiment(pcrDoc.Experiment)) {
                pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_ProgramSetting, UIConsts.Uri_Setup_SampleInfoPage);
                pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Analysis);
                pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Report);
            } else {
                // Without any result there is nothing to analyse or report, so both groups are
                // hidden and the later checks are skipped.
                if(!pcrDoc.Experiment.HasResult()) {
                    pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Analysis);
                    pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Report);
                } else {
                    // Without quantitative results the Ct curve page is hidden. The report group
                    // survives only for a Quantitative experiment that has melt results, and then
                    // it loses its QC summary and report design pages.
                    if(!pcrDoc.Experiment.HasQuanResult()) {
                        pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_CtCurvePage);
                        if(pcrDoc.Experiment.Experiment_Property.ExperimentType == BridaRa.Models.ExperimentType.Quantitative) {
                            if(!pcrDoc.Experiment.HasMeltResult()) {
                                pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Report);
                            } else {
                                pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_QcSummaryReportPage);
                                pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_ReportDesignPage);
                            }
                        } else {
                            pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Report);
                        }
                    }
                    // This check does not depend on the quantitative branch, so an experiment with
                    // quantitative but no melt results still loses its melt analysis and melt
                    // report pages.
                    if(!pcrDoc.Experiment.HasMeltResult()) {
                        pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_MeltCurvePage);
                        pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_MeltCurveReportPage);
                    }
                }
            }
        }

        public static void ShowAnalysispages(PcrDocument pcrDoc) {
            // Takes the first page flagged available, in the group's page order. The ?. turns a
            // missing analysis group into null, and then no navigation happens.
            var page = pcrDoc.PcrPageNavigator.GetPageGroup(UIConsts.GroupName_Analysis)?.Pages.FirstOrDefault(p => p.IsAvailable);
            if(page != null) pcrDoc.PcrPageNavigator.NavigateToOtherDocument(pcrDoc, UIConsts.GroupName_Analysis, page.PageUri);
        }

        /// <summary>
        /// 运行完成，根据情况决定分析和报告界面是否可用
        /// </summary>
        /// <param name="pcrDoc"></param>
        public static void ShowPagesWhenRunCompelete(PcrDocument pcrDoc) {
            // Returns early for non-normal experiments or experiments without results, leaving
            // whatever page visibility was set before unchanged.
            if(!BridaRa.Models.ExperimentPurpose.IsNormalExperiment(pcrDoc.Experiment) ||
                !pcrDoc.Experiment.HasResult()) { return; }
            // The Telmerex theme disables pages instead of hiding them, so both groups are first
            // enabled here and later steps pick which pages to disable; report design stays hidden
            // in this theme regardless of results.
            if(UI.ThemeHelper.IsTelmerex()) {
                pcrDoc.PcrPageNavigator.EnableGroup(UIConsts.GroupName_Analysis);
                pcrDoc.PcrPageNavigator.EnableGroup(UIConsts.GroupName_Report);
                pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_ReportDesignPage);//报告设计界面隐藏
            }
            // Once results exist, the analysis group is shown in every theme. The report group's
            // visibility is settled by the branches below.
            pcrDoc.PcrPageNavigator.ShowGroup(UIConsts.GroupName_Analysis);
            if(!pcrDoc.Experiment.HasQuanResult()) {
                // In the Telmerex theme, analysis pages use the DisablePageThenCheckNextPage call,
                // while report pages use plain DisablePage.
                if(UI.ThemeHelper.IsTelmerex()) pcrDoc.PcrPageNavigator.DisablePageThenCheckNextPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_CtCurvePage);
                else pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_CtCurvePage);
                if(UI.ThemeHelper.IsTelmerex()) pcrDoc.PcrPageNavigator.DisablePage(UIConsts.GroupName_Report, UIConsts.Uri_Report_QcSummaryReportPage);
                else {
                    // Outside Telmerex this is the same report rule as at load. For example, a
                    // Relative experiment with melt but no quantitative results gets its whole
                    // report group hidden here.
                    if(pcrDoc.Experiment.Experiment_Property.ExperimentType == BridaRa.Models.ExperimentType.Quantitative) {
                        if(!pcrDoc.Experiment.HasMeltResult()) {
                            pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Report);
                        } else {
                            pcrDoc.PcrPageNavigator.ShowGroup(UIConsts.GroupName_Report);
                            pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_QcSummaryReportPage);
                            pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_ReportDesignPage);
                        }
                    } else
                        pcrDoc.PcrPageNavigator.HiddenGroup(UIConsts.GroupName_Report);
                }
                // Pages that need quantitative data are removed by experiment type: the standard
                // curve for Quantitative, the standard curve and relative analysis pages for
                // Relative, and the SNP analysis page for SnpDect. Any other type skips this
                // chain.
                if(pcrDoc.Experiment.Experiment_Property.ExperimentType == BridaRa.Models.ExperimentType.Quantitative) {
                    if(UI.ThemeHelper.IsTelmerex()) pcrDoc.PcrPageNavigator.DisablePageThenCheckNextPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_StandardCurvePage);
                    else pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_StandardCurvePage);
                } else if(pcrDoc.Experiment.Experiment_Property.ExperimentType == BridaRa.Models.ExperimentType.Relative) {
                    if(UI.ThemeHelper.IsTelmerex()) {
                        pcrDoc.PcrPageNavigator.DisablePageThenCheckNextPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_StandardCurvePage);
                        pcrDoc.PcrPageNavigator.DisablePageThenCheckNextPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_AnalysisRelativePage);
                    } else {
                        pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_StandardCurvePage);
                        pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_AnalysisRelativePage);
                    }
                } else if(pcrDoc.Experiment.Experiment_Property.ExperimentType == BridaRa.Models.ExperimentType.SnpDect) {
                    if(UI.ThemeHelper.IsTelmerex()) pcrDoc.PcrPageNavigator.DisablePageThenCheckNextPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_AnalysisSnpPage);
                    else pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_AnalysisSnpPage);
                }
                // MutationDect hides the standard curve page in every theme, including Telmerex,
                // rather than disabling it.
                if(pcrDoc.Experiment.Experiment_Property.ExperimentType == BridaRa.Models.ExperimentType.MutationDect) {
                    pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_StandardCurvePage);
                }
            } else {
                // With quantitative results the whole report group is shown. In the Telmerex theme
                // it was also enabled above, and the report design page stays hidden.
                pcrDoc.PcrPageNavigator.ShowGroup(UIConsts.GroupName_Report);
            }
            // Without melt results the high melt curve page is always hidden, even in the Telmerex
            // theme, while the other melt pages follow the theme rule.
            if(!pcrDoc.Experiment.HasMeltResult()) {
                // Continuing the Relative example without Telmerex: the melt curve page stays,
                // because melt results exist. Only the Ct curve, standard curve and relative
                // analysis pages were hidden earlier.
                if(UI.ThemeHelper.IsTelmerex()) {
                    pcrDoc.PcrPageNavigator.DisablePage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_MeltCurvePage);
                    pcrDoc.PcrPageNavigator.DisablePage(UIConsts.GroupName_Report, UIConsts.Uri_Report_MeltCurveReportPage);
                } else {
                    pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_MeltCurvePage);
                    pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_MeltCurveReportPage);
                }
                pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Analysis, UIConsts.Uri_Analysis_HighMeltCurvePage);
            } else {
                // When melt results exist, the melt report page is kept only for Quantitative
                // experiments. Every other type hides it even though melt data is present.
                if(pcrDoc.Experiment.Experiment_Property.ExperimentType != BridaRa.Models.ExperimentType.Quantitative)
                    pcrDoc.PcrPageNavigator.HiddenPage(UIConsts.GroupName_Report, UIConsts.Uri_Report_MeltCurveReportPage);
            }
        }

        public static void ShowRunStartPage(PcrDocument pcrDoc) {
            // Navigates without checking page availability, unlike ShowAnalysispages, and switches
            // to the program-running group of the given document.
            pcrDoc.PcrPageNavigator.NavigateToOtherDocument(pcrDoc, UIConsts.GroupName_ProgramRunning, UIConsts.Uri_RunFlrGraphPage);
        }
    }
}
