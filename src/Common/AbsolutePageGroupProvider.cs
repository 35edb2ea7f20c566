/*
 * Builds the navigation for an experiment as four page groups: setup, running, analysis and
 * report, in that order. GetPageGroups calls one builder per group. Each builder creates a
 * PageGroup with a localized title and a key, then adds PageInfo entries; the order they are added
 * in is their order in the group. initPos then tags every page Top, Middle or Bottom by that
 * place. When ThemeHelper.IsTelmerex() is true, every group gets the same key "ALLGROUP" and no
 * index is drawn from GroupIndexKeeper. The report builder reads Custom1ReportUsed while it runs,
 * so that property must be set before GetPageGroups is called.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.Common;
public class AbsolutePageGroupProvider : IPageGroupProvider
{
    private readonly PlateType plateType;

    /// <summary>
    /// Read only when GetReport runs, so set it before calling GetPageGroups. Starts from the
    /// program setting "Custom1ReportUsed".
    /// </summary>
    public bool Custom1ReportUsed { get; set; } = AppHelper.Config.Setting.Properties.Get("Custom1ReportUsed") == "true";

    public AbsolutePageGroupProvider(PlateType plateType)
    {
        this.plateType = plateType;
    }

    /// <summary>
    /// Each call builds new group and page objects. Outside the theme case it draws four new
    /// indices from GroupIndexKeeper, so keys differ between calls: with the counter at 5, the
    /// setup, running, analysis and report keys end in 5, 6, 7 and 8. The order of the Add calls
    /// fixes both the group order and which index each group receives.
    /// </summary>
    public ICollection<PageGroup> GetPageGroups()
    {
        List<PageGroup> list = new List<PageGroup>();
        list.Add(GetSetting());
        list.Add(GetRunning());
        list.Add(GetAnalysis());
        list.Add(GetReport());
        initPos(list);
        return list;
    }

    /// <summary>
    /// Marks the first page of each group Top, the last Bottom and the rest Middle. Because the i
    /// == 0 test comes first, a group with one page is marked Top, not Bottom, and an empty group
    /// is left alone. The setup group's four pages come out Top, Middle, Middle, Bottom.
    /// </summary>
    private void initPos(List<PageGroup> list)
    {
        foreach (PageGroup item in list)
        {
            for (int i = 0; i < item.Pages.Count; i++)
            {
                if (i == 0)
                {
                    item.Pages.ElementAt(i).ItemPosition = ItemPosition.Top;
                }
                else if (i == item.Pages.Count - 1)
                {
                    item.Pages.ElementAt(i).ItemPosition = ItemPosition.Bottom;
                }
                else
                {
                    item.Pages.ElementAt(i).ItemPosition = ItemPosition.Middle;
                }
            }
        }
    }

    private PageGroup GetSetting()
    {
        PageGroup pageGroup = new PageGroup();
        pageGroup.GroupTitle = I18nHelper.GetMessage("ExperNav.Setup");
        // Under this theme all groups share one key and the counter is not advanced. Otherwise the
        // key is the localized title followed by the next counter value, e.g. the title plus "0"
        // for the first group built in the process.
        if (ThemeHelper.IsTelmerex())
            pageGroup.GroupKey = "ALLGROUP";
        else
            pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.GroupName = UIConsts.GroupName_ProgramSetting;
        pageGroup.Pages = new List<PageInfo>();
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.PageUri = UIConsts.Uri_Setup_BaseInfoPage;
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Target");
        // Each page holds its own copy of the group key, taken from the group at this point.
        pageInfo.GroupKey = pageGroup.GroupKey;
        // Only the first setup page is set checked here; the other three are not assigned
        // IsChecked.
        pageInfo.IsChecked = true;
        // DataContextKey is the view model's namespace-qualified type name as returned by
        // Type.ToString, which the setup pages use to name their view model.
        pageInfo.DataContextKey = typeof(Models.ViewModels.BaseInfoViewModel).ToString();
        pageGroup.Pages.Add(pageInfo);
        PageInfo pageInfo2 = new PageInfo(pageGroup);
        pageInfo2.PageUri = UIConsts.Uri_Setup_SampleInfoPage;
        pageInfo2.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Sample");
        pageInfo2.GroupKey = pageGroup.GroupKey;
        pageInfo2.DataContextKey = typeof(Models.ViewModels.SampleInfoViewModel).ToString();
        pageGroup.Pages.Add(pageInfo2);
        PageInfo pageInfo3 = new PageInfo(pageGroup);
        pageInfo3.PageUri = UIConsts.Uri_Setup_PlateSettingPage;
        pageInfo3.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Plate");
        pageInfo3.GroupKey = pageGroup.GroupKey;
        pageInfo3.DataContextKey = typeof(Models.ViewModels.PlateSettingViewModel).ToString();
        pageGroup.Pages.Add(pageInfo3);
        PageInfo pageInfo4 = new PageInfo(pageGroup);
        pageInfo4.PageUri = UIConsts.Uri_Setup_RunMethodPage;
        pageInfo4.GroupKey = pageGroup.GroupKey;
        pageInfo4.DataContextKey = typeof(Models.ViewModels.RunMethodViewModel).ToString();
        pageInfo4.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Program");
        pageGroup.Pages.Add(pageInfo4);
        return pageGroup;
    }

    private PageGroup GetRunning()
    {
        PageGroup pageGroup = new PageGroup();
        // The running group has three pages, so initPos marks fluorescence Top, temperature Middle
        // and program Bottom.
        pageGroup.GroupTitle = I18nHelper.GetMessage("ExperNav.Run");
        if (ThemeHelper.IsTelmerex())
            pageGroup.GroupKey = "ALLGROUP";
        else
            pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.GroupName = UIConsts.GroupName_ProgramRunning;
        pageGroup.Pages = new List<PageInfo>();
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.GroupKey = pageGroup.GroupKey;
        pageInfo.PageUri = UIConsts.Uri_RunFlrGraphPage;
        // Only the fluorescence page gets a DataContextKey in this group; the temperature and
        // program pages leave it unset.
        pageInfo.DataContextKey = typeof(Models.ViewModels.RunInitViewModel).ToString();
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Fluorescence");
        pageInfo.IsChecked = true;
        pageGroup.Pages.Add(pageInfo);
        PageInfo pageInfo2 = new PageInfo(pageGroup);
        pageInfo2.PageUri = UIConsts.Uri_RunTemperaturePage;
        pageInfo2.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Temperature");
        pageInfo2.GroupKey = pageGroup.GroupKey;
        pageGroup.Pages.Add(pageInfo2);
        PageInfo pageInfo3 = new PageInfo(pageGroup);
        pageInfo3.PageUri = UIConsts.Uri_RunRunMethodPage;
        pageInfo3.PageTitle = I18nHelper.GetMessage("ExperNav.Run.Program");
        pageInfo3.GroupKey = pageGroup.GroupKey;
        pageGroup.Pages.Add(pageInfo3);
        return pageGroup;
    }

    private PageGroup GetAnalysis()
    {
        PageGroup pageGroup = new PageGroup();
        pageGroup.GroupTitle = I18nHelper.GetMessage("ExperNav.Analysis");
        pageGroup.GroupName = UIConsts.GroupName_Analysis;
        if (ThemeHelper.IsTelmerex())
            pageGroup.GroupKey = "ALLGROUP";
        else
            pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.Pages = new List<PageInfo>();
        // Pages are created in the order standard curve, melt curve, amplification, but added
        // below in a different order; the add order is what sets position and display order.
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.PageUri = UIConsts.Uri_Analysis_StandardCurvePage;
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.StandardCurve");
        pageInfo.GroupKey = pageGroup.GroupKey;
        PageInfo pageInfo2 = new PageInfo(pageGroup);
        pageInfo2.PageUri = UIConsts.Uri_Analysis_MeltCurvePage;
        pageInfo2.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.MeltCurve");
        pageInfo2.GroupKey = pageGroup.GroupKey;
        PageInfo pageInfo3 = new PageInfo(pageGroup);
        pageInfo3.PageUri = UIConsts.Uri_Analysis_CtCurvePage;
        pageInfo3.PageTitle = I18nHelper.GetMessage("ExperNav.Analysis.AmplificationCurve");
        // In the theme case no analysis page is set checked here; otherwise only the amplification
        // curve page is.
        if (!ThemeHelper.IsTelmerex())
            pageInfo3.IsChecked = true;
        pageInfo3.GroupKey = pageGroup.GroupKey;
        // Added order is amplification, standard curve, melt curve, so the amplification page
        // becomes Top and the melt curve page Bottom.
        pageGroup.Pages.Add(pageInfo3);
        pageGroup.Pages.Add(pageInfo);
        pageGroup.Pages.Add(pageInfo2);
        return pageGroup;
    }

    private PageGroup GetReport()
    {
        PageGroup pageGroup = new PageGroup();
        pageGroup.GroupTitle = I18nHelper.GetMessage("ExperNav.Report");
        pageGroup.GroupName = UIConsts.GroupName_Report;
        if (ThemeHelper.IsTelmerex())
            pageGroup.GroupKey = "ALLGROUP";
        else
            pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.Pages = new List<PageInfo>();
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.PageUri = UIConsts.Uri_Report_ReportDesignPage;
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.Report.Print");
        pageInfo.GroupKey = pageGroup.GroupKey;
        // As in the analysis group, the print page is checked only outside the theme case; the
        // other report pages are set unchecked explicitly.
        if (!ThemeHelper.IsTelmerex())
            pageInfo.IsChecked = true;
        pageGroup.Pages.Add(pageInfo);
        PageInfo pageInfo2 = new PageInfo(pageGroup);
        pageInfo2.PageUri = UIConsts.Uri_Report_QcSummaryReportPage;
        pageInfo2.PageTitle = I18nHelper.GetMessage("ExperNav.Report.QcSummary");
        pageInfo2.GroupKey = pageGroup.GroupKey;
        pageInfo2.IsChecked = false;
        pageGroup.Pages.Add(pageInfo2);
        PageInfo pageInfo3 = new PageInfo(pageGroup);
        pageInfo3.PageUri = UIConsts.Uri_Report_MeltCurveReportPage;
        pageInfo3.PageTitle = I18nHelper.GetMessage("ExperNav.Report.MeltCurveReport");
        pageInfo3.GroupKey = pageGroup.GroupKey;
        pageInfo3.IsChecked = false;
        pageGroup.Pages.Add(pageInfo3);
        // Custom1ReportUsed is read only here, at build time. When true, the custom page is
        // appended last and becomes Bottom; when false, the melt curve report page is Bottom and
        // the group has three pages.
        if (Custom1ReportUsed)
        {
            PageInfo pageInfo4 = new PageInfo(pageGroup);
            pageInfo4.PageUri = UIConsts.Uri_Report_Custom1Page;
            pageInfo4.PageTitle = I18nHelper.GetMessage("ExperNav.Report.Custom1Report");
            pageInfo4.GroupKey = pageGroup.GroupKey;
            pageInfo4.IsChecked = false;
            pageGroup.Pages.Add(pageInfo4);
        }
        return pageGroup;
    }
}
