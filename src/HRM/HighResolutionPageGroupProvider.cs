/*
 * Builds the four navigation groups for a high-resolution melt experiment: setup, run, analysis
 * and report, in that order. Each group gets a localized title and a key made from that title plus
 * GroupIndexKeeper.NextIndex(). Each of its pages carries that key, a page URI, a localized title
 * and, for some pages, the view-model type name that supplies its data context. The first page
 * listed in each group is marked checked. After all groups are built, initPos tags every page as
 * First, Middle or Last by its index within its group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.HRM
{
    public class HighResolutionPageGroupProvider : IPageGroupProvider
    {
        readonly PlateType plateType;
        public HighResolutionPageGroupProvider(PlateType PlateType)
        {
            this.plateType = PlateType;
        }

        /// <summary>
        /// The list order here is the order the groups are returned in. initPos runs last because
        /// each page's position depends on the final page count of its group.
        /// </summary>
        public ICollection<PageGroup> GetPageGroups()
        {
            var ret = new List<PageGroup>();

            ret.Add(GetSetting());
            ret.Add(GetRunning());
            ret.Add(GetAnalysis());
            ret.Add(GetReport());

            this.initPos(ret);

            return ret;
        }

        /// <summary>
        /// Sets ItemPosition by index. For a group of four pages this gives First, Middle, Middle,
        /// Last, and for two pages First, Last.
        /// </summary>
        void initPos(List<PageGroup> list)
        {
            foreach (var pg in list)
            {
                for (int i = 0; i < pg.Pages.Count; i++)
                {
                    // The i == 0 test comes first, so a one-page group gets First and never Last.
                    if (i == 0)
                    {
                        pg.Pages.ElementAt(i).ItemPosition = ItemPosition.First;
                    }
                    else if (i == pg.Pages.Count - 1)
                    {
                        pg.Pages.ElementAt(i).ItemPosition = ItemPosition.Last;
                    }
                    else
                    {
                        pg.Pages.ElementAt(i).ItemPosition = ItemPosition.Middle;
                    }
                }

            }
        }

        PageGroup GetSetting()
        {
            var ret = new PageGroup();
            ret.GroupTitle = I18nHelper.GetMessage("ExperNav.Setup");
            // Every page below copies this key into its own GroupKey, which ties it back to this
            // group.
            ret.GroupKey = ret.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            ret.GroupName = UIConsts.GroupName_ProgramSetting;

            ret.Pages = new List<PageInfo>();

            var page = new PageInfo(ret);
            page.PageUri = UIConsts.Uri_Setup_BaseInfoPage;
            page.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Target");
            page.GroupKey = ret.GroupKey;
            // Only the first page in each group has IsChecked set, so it is the page that starts
            // selected.
            page.IsChecked = true;
            // DataContextKey holds the view model's full type name as a string, not the type
            // itself.
            page.DataContextKey = typeof(BaseInfoViewModel).ToString();
            ret.Pages.Add(page);

            PageInfo actions = new PageInfo(ret);
            actions.PageUri = UIConsts.Uri_Setup_SampleInfoPage;
            actions.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Sample");
            actions.GroupKey = ret.GroupKey;
            actions.DataContextKey = typeof(SampleInfoViewModel).ToString();
            ret.Pages.Add(actions);

            PageInfo details = new PageInfo(ret);
            details.PageUri = UIConsts.Uri_Setup_PlateSettingPage;
            details.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Plate");
            details.GroupKey = ret.GroupKey;
            details.DataContextKey = typeof(PlateSettingViewModel).ToString();
            ret.Pages.Add(details);

            PageInfo programeSettingPage = new PageInfo(ret);
            programeSettingPage.PageUri = UIConsts.Uri_Setup_RunMethodPage;
            programeSettingPage.GroupKey = ret.GroupKey;
            programeSettingPage.DataContextKey = typeof(RunMethodViewModel).ToString();
            programeSettingPage.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Program");
            ret.Pages.Add(programeSettingPage);

            return ret;
        }

        PageGroup GetRunning()
        {
            var ret = new PageGroup();

            ret.GroupTitle = I18nHelper.GetMessage("ExperNav.Run");
            ret.GroupKey = ret.GroupTitle + GroupIndexKeeper.NextIndex().ToString();
            ret.GroupName = UIConsts.GroupName_ProgramRunning;

            ret.Pages = new List<PageInfo>();

            var overall = new PageInfo(ret);
            overall.GroupKey = ret.GroupKey;
            overall.PageUri = UIConsts.Uri_RunFlrGraphPage;
            overall.DataContextKey = typeof(RunInitViewModel).ToString();
            overall.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Fluorescence");
            overall.IsChecked = true;
            ret.Pages.Add(overall);

            // The temperature and program pages set no DataContextKey, unlike the fluorescence
            // page.
            PageInfo humiture = new PageInfo(ret);
            humiture.PageUri = UIConsts.Uri_RunTemperaturePage;
            humiture.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Temperature");
            humiture.GroupKey = ret.GroupKey;
            ret.Pages.Add(humiture);

            PageInfo runMethod = new PageInfo(ret);
            runMethod.PageUri = UIConsts.Uri_RunRunMethodPage;
            runMethod.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Program");
            runMethod.GroupKey = ret.GroupKey;
            ret.Pages.Add(runMethod);

            return ret;
        }

        PageGroup GetAnalysis()
        {
            var ret = new PageGroup();
            ret.GroupTitle = I18nHelper.GetMessage("ExperNav.Analysis");
            ret.GroupName = UIConsts.GroupName_Analysis;
            ret.GroupKey = ret.GroupTitle + GroupIndexKeeper.NextIndex().ToString();

            ret.Pages = new List<PageInfo>();

            // The pages are built in one order and added in another. Because ctCurve is added
            // first, it becomes the First, checked page, and meltCurve ends up Last.
            var standardCurve = new PageInfo(ret);
            standardCurve.PageUri = UIConsts.Uri_Analysis_StandardCurvePage;
            standardCurve.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.StandardCurve");
            standardCurve.GroupKey = ret.GroupKey;

            var meltCurve = new PageInfo(ret);
            meltCurve.PageUri = UIConsts.Uri_Analysis_HighMeltCurvePage;
            meltCurve.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.HRM");
            meltCurve.GroupKey = ret.GroupKey;

            var ctCurve = new PageInfo(ret);
            ctCurve.PageUri = UIConsts.Uri_Analysis_CtCurvePage;
            ctCurve.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.AmplificationCurve");
            ctCurve.IsChecked = true;
            ctCurve.GroupKey = ret.GroupKey;
            ret.Pages.Add(ctCurve);

            ret.Pages.Add(standardCurve);
            ret.Pages.Add(meltCurve);

            return ret;
        }

        PageGroup GetReport()
        {
            PageGroup ret = new PageGroup();
            ret.GroupTitle = I18nHelper.GetMessage("ExperNav.Report");
            ret.GroupName = UIConsts.GroupName_Report;
            ret.GroupKey = ret.GroupTitle + GroupIndexKeeper.NextIndex().ToString();

            ret.Pages = new List<PageInfo>();

            // This group has a single page, so initPos marks it First only.
            var page = new PageInfo(ret);
            page.PageUri = UIConsts.Uri_Report_QcSummaryReportPage;
            page.PageTitle = I18nHelper.GetMessage("ExperNav.Report.QcSummary");
            page.GroupKey = ret.GroupKey;
            page.IsChecked = true;
            ret.Pages.Add(page);

            return ret;
        }
    }
}
