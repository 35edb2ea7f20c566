/*
 * Builds the navigation page groups for an experiment view: setup, run, analysis and report, in
 * that order. Each Get method creates a PageGroup and fills its pages with a localized title, a
 * page URI and the group's key, and it usually marks one page as checked. initPos then stamps
 * every page with its position inside its group. When ThemeHelper.IsTelmerex() returns true, the
 * run, analysis and report groups share the key "ALLGROUP" and the analysis and report groups get
 * no checked page. The setup group always gets its own indexed key.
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
    public class RelativePageGroupProvider : IPageGroupProvider
    {
        private readonly PlateType plateType;

        public RelativePageGroupProvider(PlateType plateType)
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
            // initPos must run after every group is filled, since it reads each group's final page
            // count.
            this.initPos(groupList);
            return groupList;
        }

        /// <summary>
        /// Position follows the order of the Adds, not the order in which pages were created. A
        /// group with one page gets only First, because index 0 is tested before the last index.
        /// Two pages get First and Last; four get First, Middle, Middle, Last.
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
            // The key is the localized title with the next GroupIndexKeeper index appended. Unlike
            // the other groups here, setup ignores IsTelmerex and never takes the shared key.
            rtn.GroupKey = rtn.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            rtn.GroupName = UIConsts.GroupName_ProgramSetting;
            rtn.Pages = new List<PageInfo>();
            var p = new PageInfo(rtn);
            p.PageUri = UIConsts.Uri_Setup_BaseInfoPage;
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Target");
            p.GroupKey = rtn.GroupKey;
            p.IsChecked = true;
            // DataContextKey is the view model's namespace-qualified type name, as Type.ToString
            // returns it.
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

            // Under IsTelmerex every group after setup gets "ALLGROUP", so those groups share one
            // key. Otherwise each group takes a fresh index. As a result, NextIndex runs four
            // times per GetPageGroups call outside IsTelmerex and once under it.
            if (ThemeHelper.IsTelmerex())
                rtn.GroupKey = "ALLGROUP";
            else
                rtn.GroupKey = rtn.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            rtn.GroupName = UIConsts.GroupName_ProgramRunning;
            rtn.Pages = new List<PageInfo>();
            var p = new PageInfo(rtn);
            p.GroupKey = rtn.GroupKey;
            p.PageUri = UIConsts.Uri_RunFlrGraphPage;
            p.DataContextKey = typeof(RunInitViewModel).ToString();
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Fluorescence");
            p.IsChecked = true;
            rtn.Pages.Add(p);
            // Only the fluorescence page in this group carries a DataContextKey; the temperature
            // and program pages leave it unset.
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

            var p = new PageInfo(rtn);
            p.PageUri = UIConsts.Uri_Analysis_StandardCurvePage;
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.StandardCurve");
            p.GroupKey = rtn.GroupKey;

            var p2 = new PageInfo(rtn);
            p2.PageUri = UIConsts.Uri_Analysis_MeltCurvePage;
            p2.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.MeltCurve");
            p2.GroupKey = rtn.GroupKey;

            var p3 = new PageInfo(rtn);
            p3.PageUri = UIConsts.Uri_Analysis_CtCurvePage;
            p3.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.AmplificationCurve");
            p3.GroupKey = rtn.GroupKey;

            var p4 = new PageInfo(rtn);
            p4.PageUri = UIConsts.Uri_Analysis_AnalysisRelativePage;
            p4.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.Relative");
            // The relative page is the checked page except under IsTelmerex, where no analysis
            // page is checked.
            if (!ThemeHelper.IsTelmerex())
                p4.IsChecked = true;
            p4.GroupKey = rtn.GroupKey;

            // Pages are added in a different order from their creation: amplification, standard
            // curve, melt curve, relative. initPos follows this order, so the amplification page
            // is First and the relative page Last.
            rtn.Pages.Add(p3);
            rtn.Pages.Add(p);
            rtn.Pages.Add(p2);
            rtn.Pages.Add(p4);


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
            var p = new PageInfo(rtn);
            p.PageUri = UIConsts.Uri_Report_QcSummaryReportPage;
            p.PageTitle = I18nHelper.GetMessage("ExperNav.Report.QcSummary");
            p.GroupKey = rtn.GroupKey;
            // QC summary is checked outside IsTelmerex, and the melt curve report is set unchecked
            // explicitly. With two pages, initPos marks them First and Last.
            if (!ThemeHelper.IsTelmerex())
                p.IsChecked = true;
            var p2 = new PageInfo(rtn);
            p2.PageUri = UIConsts.Uri_Report_MeltCurveReportPage;
            p2.PageTitle = I18nHelper.GetMessage("ExperNav.Report.MeltCurveReport");
            p2.GroupKey = rtn.GroupKey;
            p2.IsChecked = false;

            rtn.Pages.Add(p);
            rtn.Pages.Add(p2);

            return rtn;
        }
        #endregion
    }
}
