/*
 * Builds the navigation for a gene study as one page group holding a setup page and an analysis
 * page, then tags each page Top, Middle or Bottom by its place in the group. The group key always
 * takes the next GroupIndexKeeper index, with no theme check, so each call gives a new key.
 */
using PellaRa.BridaRa.View.Models.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.Common;
public class GeneStudyPageGroupProvider : IStudyPageGroupProvider
{
    public ICollection<PageGroup> GetPageGroups()
    {
        List<PageGroup> list = new List<PageGroup>();
        list.Add(GetGeneStudy());
        initPos(list);
        return list;
    }

    /// <summary>
    /// With the two gene study pages, setup is marked Top and analysis Bottom; no page here ends up
    /// Middle.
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

    private PageGroup GetGeneStudy()
    {
        PageGroup pageGroup = new PageGroup();
        pageGroup.GroupTitle = I18nHelper.GetMessage("ExperNav.GeneStudy");
        // The key is the localized title followed by the counter value, e.g. the title plus "4" if
        // four indices were drawn before this call.
        pageGroup.GroupKey = pageGroup.GroupTitle + GroupIndexKeeper.NextIndex();
        pageGroup.GroupName = UIConsts.GroupName_GeneStudySteup;
        pageGroup.Pages = new List<PageInfo>();
        PageInfo pageInfo = new PageInfo(pageGroup);
        pageInfo.PageUri = UIConsts.Uri_GeneStudy_SetupPage;
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.GeneStudy.Setup");
        pageInfo.GroupKey = pageGroup.GroupKey;
        pageInfo.IsChecked = true;
        pageGroup.Pages.Add(pageInfo);
        // The variable is reused for the second page. The first PageInfo is already in the list,
        // so reassigning the variable leaves that entry as it is.
        pageInfo = new PageInfo(pageGroup);
        pageInfo.PageUri = UIConsts.Uri_GeneStudy_AnalysisPage;
        pageInfo.PageTitle = I18nHelper.GetMessage("ExperNav.GeneStudy.Analysis");
        pageInfo.GroupKey = pageGroup.GroupKey;
        pageInfo.IsChecked = false;
        pageGroup.Pages.Add(pageInfo);
        return pageGroup;
    }
}
