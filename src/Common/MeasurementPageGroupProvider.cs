/*
 * Builds the navigation for a measurement run as two page groups, setup and running, and then tags
 * each page Top, Middle or Bottom by its place in its group. Each builder creates a group with a
 * localized title and a key, then adds PageInfo entries; the add order is their order in the
 * group. Only the first page of each group is set checked. When ThemeHelper.IsTelmerex() is true,
 * both groups share the key "ALLGROUP" and no GroupIndexKeeper index is used.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.Common;
public class MeasurementPageGroupProvider : IPageGroupProvider
{
    private readonly PlateType plateType;

    public MeasurementPageGroupProvider(PlateType plateType)
    {
        this.plateType = plateType;
    }

    /// <summary>
    /// Each call builds new groups. Outside the theme case it draws two indices: with the counter
    /// at 3, the setup key ends in 3 and the running key in 4.
    /// </summary>
    public ICollection<PageGroup> GetPageGroups()
    {
        List<PageGroup> list = new List<PageGroup>();
        list.Add(GetSetting());
        list.Add(GetRunning());
        initPos(list);
        return list;
    }

    /// <summary>
    /// Marks the first page Top, the last Bottom and the others Middle. The setup group's four
    /// pages become Top, Middle, Middle, Bottom and the running group's three become Top, Middle,
    /// Bottom. A group with one page would be marked Top.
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
        // Under this theme both groups share one key and the counter is left untouched; otherwise
        // the key is the localized title followed by the next counter value.
        if (ThemeHelper.IsTelmerex())
            pageGroup.GroupKey = "ALLGROUP";
        else
            pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.GroupName = UIConsts.GroupName_ProgramSetting;
        pageGroup.Pages = new List<PageInfo>();
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.PageUri = UIConsts.Uri_Setup_BaseInfoPage;
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.Setup.Target");
        // Every page copies the group key at creation, so pages and their group carry the same
        // key.
        pageInfo.GroupKey = pageGroup.GroupKey;
        pageInfo.IsChecked = true;
        // DataContextKey is the view model's namespace-qualified type name from Type.ToString;
        // each setup page names its own view model this way.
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
        pageGroup.GroupTitle = I18nHelper.GetMessage("ExperNav.Run");
        if (ThemeHelper.IsTelmerex())
            pageGroup.GroupKey = "ALLGROUP";
        else
            pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.GroupName = UIConsts.GroupName_ProgramRunning;
        pageGroup.Pages = new List<PageInfo>();
        // The fluorescence page is the only running page given a DataContextKey and the only one
        // set checked; the temperature and program pages leave both unset.
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.GroupKey = pageGroup.GroupKey;
        pageInfo.PageUri = UIConsts.Uri_RunFlrGraphPage;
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
}
