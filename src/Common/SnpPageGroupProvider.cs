/*
 * Builds the navigation page groups for an SNP experiment view: setup, run, analysis and report,
 * in that order. A final pass stamps each page with its first, middle or last position inside its
 * group. Each Get method creates a PageGroup, adds pages with localized titles, URIs and the
 * group's key, and usually marks a checked page. When ThemeHelper.IsTelmerex() returns true, every
 * group, setup included, takes the shared key "ALLGROUP", and the analysis and report groups get
 * no checked page. Otherwise each key is the group title plus the next GroupIndexKeeper index.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class SNPPageGroupProvider : IPageGroupProvider
    {
        private readonly PlateType plateType;

        public SNPPageGroupProvider(PlateType plateType)
        {
            this.plateType = plateType;
        }

        public System.Collections.Generic.ICollection<PageGroup> GetPageGroups()
        {
            List<PageGroup> groupList = new List<PageGroup>();

            groupList.Add(GetSetting());
            groupList.Add(GetRunning());
            groupList.Add(GetAnalysis());
            groupList.Add(GetReport());
            // Positions are assigned only after all four groups exist, since initPos reads each
            // group's final page count.
            this.initPos(groupList);
            return groupList;
        }

        /// <summary>
        /// Indexes follow the order of the Adds, and a single page gets only First because index 0
        /// is tested before the last index. Here analysis gets First and Last, and report gets
        /// First, Middle, Last.
        /// </summary>
        private void initPos(List<PageGroup> list)
        {
            foreach (var group in list)
            {
                for (int i = 0; i < group.Pages.Count; i++)
                {
                    if (i == 0)
                    {
                        group.Pages.ElementAt(i).ItemPosition = ItemPosition.Fisrt;
                    }
                    else if (i == group.Pages.Count - 1)
                    {
                        group.Pages.ElementAt(i).ItemPosition = ItemPosition.Last;
                    }
                    else
                    {
                        group.Pages.ElementAt(i).ItemPosition = ItemPosition.Middle;
                    }
                }
            }
        }



        #region setting
        PageGroup GetSetting()
        {
            var rtn = new PageGroup();

            rtn.GroupTitle = I18nHelper.GetMessage("ExperNav.Setup");
            // Unlike the setup group in RelativePageGroupProvider, this one also switches to the
            // shared key under IsTelmerex. So NextIndex is called four times per GetPageGroups
            // call outside IsTelmerex and never under it.
            if (ThemeHelper.IsTelmerex())
                rtn.GroupKey = "ALLGROUP";
            else
                rtn.GroupKey = rtn.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            rtn.GroupName = UIConsts.GroupName_ProgramSetting;
            rtn.Pages = new List<PageInfo>();
            var p = new PageInfo(rtn);
            p.PageUri = UIConsts.Uri_Setup_BaseInfoPage;
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Target");
            p.GroupKey = rtn.GroupKey;
            p.IsChecked = true;
            // Each setup page stores its view model's namespace-qualified type name as
            // DataContextKey.
            p.DataContextKey = typeof(BaseInfoViewModel).ToString();
            rtn.Pages.Add(p);
            var p2 = new PageInfo(rtn);
            p2.PageUri = UIConsts.Uri_Setup_SampleInfoPage;
            p2.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Sample");
            p2.GroupKey = rtn.GroupKey;
            p2.DataContextKey = typeof(SampleInfoViewModel).ToString();
            rtn.Pages.Add(p2);

            var p3 = new PageInfo(rtn);
            p3.PageUri = UIConsts.Uri_Setup_PlateSettingPage;
            p3.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Plate");
            p3.GroupKey = rtn.GroupKey;
            p3.DataContextKey = typeof(PlateSettingViewModel).ToString();
            rtn.Pages.Add(p3);
            var p4 = new PageInfo(rtn);
            p4.PageUri = UIConsts.Uri_Setup_RunMethodPage;
            p4.GroupKey = rtn.GroupKey;
            p4.DataContextKey = typeof(RunMethodViewModel).ToString();
            p4.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Program");
            rtn.Pages.Add(p4);

            return rtn;
        }
        #endregion

        #region running
        PageGroup GetRunning()
        {
            var rtn = new PageGroup();
            rtn.GroupTitle = I18nHelper.GetMessage("ExperNav.Run");
            // The run group follows the same rule as setup: the shared key under IsTelmerex, a
            // fresh indexed key otherwise.
            if (ThemeHelper.IsTelmerex())
                rtn.GroupKey = "ALLGROUP";
            else
                rtn.GroupKey = rtn.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            rtn.GroupName = UIConsts.GroupName_ProgramRunning;
            rtn.Pages = new List<PageInfo>();
            var p = new PageInfo(rtn);
            p.GroupKey = rtn.GroupKey;
            p.PageUri = UIConsts.Uri_RunFlrGraphPage;
            // Only the fluorescence page in this group has a DataContextKey and the checked flag.
            p.DataContextKey = typeof(RunInitViewModel).ToString();
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Fluorescence");
            p.IsChecked = true;
            rtn.Pages.Add(p);
            var p2 = new PageInfo(rtn);
            p2.PageUri = UIConsts.Uri_RunTemperaturePage;
            p2.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Temperature");
            p2.GroupKey = rtn.GroupKey;
            rtn.Pages.Add(p2);

            var p3 = new PageInfo(rtn);
            p3.PageUri = UIConsts.Uri_RunRunMethodPage;
            p3.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Program");
            p3.GroupKey = rtn.GroupKey;
            rtn.Pages.Add(p3);

            return rtn;
        }
        #endregion

        #region analysis
        PageGroup GetAnalysis()
        {
            var rtn = new PageGroup();
            rtn.GroupTitle = I18nHelper.GetMessage("ExperNav.Analysis");
            rtn.GroupName = UIConsts.GroupName_Analysis;
            if (ThemeHelper.IsTelmerex())
                rtn.GroupKey = "ALLGROUP";
            else
                rtn.GroupKey = rtn.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            rtn.Pages = new List<PageInfo>();

            var p3 = new PageInfo(rtn);
            p3.PageUri = UIConsts.Uri_Analysis_CtCurvePage;
            p3.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.AmplificationCurve");
            p3.GroupKey = rtn.GroupKey;

            var p5 = new PageInfo(rtn);
            p5.PageUri = UIConsts.Uri_Analysis_AnalysisSnpPage;
            // The SNP page title is a fixed string, not looked up through I18nHelper, so it is the
            // same in every language.
            p5.PageTitle = "SNP";
            if (!ThemeHelper.IsTelmerex())
                p5.IsChecked = true;
            p5.GroupKey = rtn.GroupKey;

            // The amplification page goes first and the SNP analysis page last; the SNP page is
            // checked outside IsTelmerex.
            rtn.Pages.Add(p3);
            rtn.Pages.Add(p5);



            return rtn;
        }
        #endregion

        #region report
        PageGroup GetReport()
        {
            var rtn = new PageGroup();
            rtn.GroupTitle = I18nHelper.GetMessage("ExperNav.Report");
            rtn.GroupName = UIConsts.GroupName_Report;
            if (ThemeHelper.IsTelmerex())
                rtn.GroupKey = "ALLGROUP";
            else
                rtn.GroupKey = rtn.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            rtn.Pages = new List<PageInfo>();

            var p1 = new PageInfo(rtn);
            p1.PageUri = UIConsts.Uri_Report_ReportDesignPage;
            p1.PageTitle = I18nHelper.GetMessage("ExperNav.Report.SNPPrint");
            p1.GroupKey = rtn.GroupKey;
            // The SNP print page is the checked page outside IsTelmerex. QC summary and melt curve
            // report are created after it and both set unchecked explicitly.
            if (!ThemeHelper.IsTelmerex())
                p1.IsChecked = true;
            rtn.Pages.Add(p1);
            var p = new PageInfo(rtn);
            p.PageUri = UIConsts.Uri_Report_QcSummaryReportPage;
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Report.QcSummary");
            p.GroupKey = rtn.GroupKey;
            p.IsChecked = false;
            var p2 = new PageInfo(rtn);
            p2.PageUri = UIConsts.Uri_Report_MeltCurveReportPage;
            p2.PageTitle = I18nHelper.GetMessage("ExperNav.Report.MeltCurveReport");
            p2.GroupKey = rtn.GroupKey;
            p2.IsChecked = false;




            // The print page was added first, so the final order is print, QC summary, melt curve
            // report, which gives positions First, Middle, Last.
            rtn.Pages.Add(p);
            rtn.Pages.Add(p2);

            return rtn;
        }
        #endregion
    }
}
