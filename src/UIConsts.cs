/*
 * Names the UI's pages and navigation groups as string constants and sets a limit on open
 * documents. The page keys are grouped by stage: setup, running, analysis and report, plus a
 * separate pair for gene study setup and analysis.
 */
namespace PellaRa.BridaRa.View.UI
{
    public static class UIConsts
    {
        /// <summary>
        /// Upper limit on open documents. It is a static readonly field rather than a const, so the
        /// value is read at run time and other assemblies pick up a change without being
        /// recompiled.
        /// </summary>
        public static readonly int MaxAvailableDocuments = 6;

        /// <summary>
        /// 4大页面的Uri
        /// </summary>
        public static readonly string Uri_Setup_BaseInfoPage = "SetupBaseInfo_P",
            Uri_Setup_SampleInfoPage = "SetupSampleInfo_P",
            Uri_Setup_PlateSettingPage = "SetupPlateSetting_P",
            Uri_Setup_RunMethodPage = "SetupRunMethod_P",
            // 页面2
            Uri_RunFlrGraphPage = "RunFlrGraph_P",
            Uri_RunTemperaturePage = "RunTemperature_P",
            Uri_RunRunMethodPage = "RunRunning_P",
            // 页面3
            Uri_Analysis_CtCurvePage = "AnalysisCtCurve_P",
            Uri_Analysis_MeltCurvePage = "AnalysisMeltCurve_P",
            Uri_Analysis_HighMeltCurvePage = "AnalysisHighMeltCurve_P",
            Uri_Analysis_StandardCurvePage = "AnalysisStandardCurve_P",
            Uri_Analysis_AnalysisResultPage = "AnalysisResultPage",
            Uri_Analysis_AnalysisSnpPage = "AnalysisSnp_P",
            Uri_Analysis_AnalysisRelativePage = "AnalysisRelative_P",
            // 页面4
            Uri_Report_ReportDesignPage = "Inspection_P",
            Uri_Report_QcSummaryReportPage="QcSummaryReport_P",
            Uri_Report_MeltCurveReportPage="MeltCurveReport_P",
            Uri_Report_Custom1Page="Custom1Report_P";

        /// <summary>
        /// 组织分析文件的Uri
        /// </summary>
        public static readonly string
            Uri_GeneStudy_SetupPage = "GeneStudySetup_P",
            Uri_GeneStudy_AnalysisPage = "GeneStudyAnalysis_P";


        /// <summary>
        /// PROGRAM SETTING组名
        /// </summary>
        public static readonly string
            GroupName_ProgramSetting = "PROGRAMSETTING",
            GroupName_ProgramRunning = "PROGRAMRUNNNING",
            GroupName_Analysis = "ANALYSIS",
            GroupName_Report = "REPORT",
            GroupName_GeneStudySteup = "GeneStudySteup",
            GroupName_GeneStudyAnalysis = "GeneStudyAnalysis";
    }

}
