using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// Visibility, enabled state and the checked page of a document's page groups. Every group
    /// starts shown; the page controller hides what an experiment without results cannot use.
    /// CurrentPage is the page the navigator shows.
    /// </summary>
    public class PcrPageNavigator : ViewModelBase
    {
        private PageInfo currentPage;

        public PcrPageNavigator(ICollection<PageGroup> groups)
        {
            Groups = groups.ToList();
            currentPage = AllPages.FirstOrDefault(p => p.IsChecked) ?? AllPages.FirstOrDefault();
        }

        public IList<PageGroup> Groups { get; }

        private IEnumerable<PageInfo> AllPages => Groups.SelectMany(g => g.Pages);

        public PageInfo CurrentPage
        {
            get { return currentPage; }
            private set { Set(ref currentPage, value); }
        }

        public PageGroup GetPageGroup(string groupName)
        {
            return Groups.FirstOrDefault(g => g.GroupName == groupName);
        }

        public PageInfo GetPage(string groupName, string pageUri)
        {
            return GetPageGroup(groupName)?.Pages.FirstOrDefault(p => p.PageUri == pageUri);
        }

        /// <summary>Checks the page (unchecking the others of its key) and makes it current.</summary>
        public void CheckPage(PageInfo page)
        {
            if (page == null) return;
            Check(page);
            CurrentPage = page;
        }

        private void Check(PageInfo page)
        {
            foreach (var p in AllPages.Where(p => p != page && p.GroupKey == page.GroupKey))
                p.IsChecked = false;
            page.IsChecked = true;
        }

        public void HiddenGroup(string groupName)
        {
            var group = GetPageGroup(groupName);
            if (group == null) return;
            group.IsVisible = false;
            LeaveIfCurrent(group.Pages);
        }

        public void ShowGroup(string groupName)
        {
            var group = GetPageGroup(groupName);
            if (group != null) group.IsVisible = true;
        }

        public void EnableGroup(string groupName)
        {
            var group = GetPageGroup(groupName);
            if (group == null) return;
            group.IsEnabled = true;
            foreach (var p in group.Pages) p.IsEnabled = true;
        }

        public void HiddenPage(string groupName, string pageUri)
        {
            var page = GetPage(groupName, pageUri);
            if (page == null) return;
            page.IsVisible = false;
            MoveCheckOff(page);
        }

        public void DisablePage(string groupName, string pageUri)
        {
            var page = GetPage(groupName, pageUri);
            if (page != null) page.IsEnabled = false;
        }

        /// <summary>Disables the page; when it was checked, the next usable page of its group is checked.</summary>
        public void DisablePageThenCheckNextPage(string groupName, string pageUri)
        {
            var page = GetPage(groupName, pageUri);
            if (page == null) return;
            page.IsEnabled = false;
            MoveCheckOff(page);
        }

        /// <summary>Selects the document (its tab) and shows the given page of it.</summary>
        public void NavigateToOtherDocument(PcrDocument document, string groupName, string pageUri)
        {
            var page = GetPage(groupName, pageUri);
            if (page == null) return;
            if (document != null) document.IsSelected = true;
            var group = page.Group;
            if (group != null)
            {
                group.IsVisible = true;
                group.IsEnabled = true;
            }
            page.IsVisible = true;
            page.IsEnabled = true;
            CheckPage(page);
        }

        private void MoveCheckOff(PageInfo page)
        {
            if (!page.IsChecked) return;
            var pages = page.Group.Pages;
            int i = pages.IndexOf(page);
            var next = pages.Skip(i + 1).Concat(pages.Take(i)).FirstOrDefault(p => p.IsAvailable);
            if (next == null)
                LeaveIfCurrent(new[] { page });
            else if (page == CurrentPage)
                CheckPage(next);
            else
                Check(next);
        }

        /// <summary>When the current page is among the given ones, the first usable page of any group becomes current.</summary>
        private void LeaveIfCurrent(IEnumerable<PageInfo> pages)
        {
            if (CurrentPage == null || !pages.Contains(CurrentPage)) return;
            var next = AllPages.FirstOrDefault(p => p.IsAvailable);
            if (next != null) CheckPage(next);
        }
    }
}
