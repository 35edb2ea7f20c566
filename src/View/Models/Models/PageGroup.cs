/*
 * Declares the navigation groups of a document and the pages inside them, as bindable view models
 * whose flags raise change notifications through Set. A provider returns the groups; each group
 * owns a list of PageInfo entries, and each PageInfo keeps a back reference to its group.
 * PageInfo.IsAvailable combines the page's own visibility and enabled flags with those of its
 * group, so hiding or disabling a group makes all its pages unavailable without touching the
 * pages. Groups and pages start visible and enabled, and pages start unchecked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>Place of a page in its group; the providers use three spellings for the ends.</summary>
    public enum ItemPosition
    {
        Top,
        /// <summary>
        /// First and Fisrt are aliases that share Top's value 0, so a page marked with any of the
        /// three spellings compares equal to Top.
        /// </summary>
        First = Top,
        Fisrt = Top,
        Middle,
        Bottom,
        /// <summary>
        /// Last shares Bottom's value, which is 2 (Top 0, Middle 1, Bottom 2).
        /// </summary>
        Last = Bottom
    }

    /// <summary>
    /// Both provider interfaces declare the same method signature, so a class implementing both
    /// supplies one method for both unless it implements them explicitly.
    /// </summary>
    public interface IPageGroupProvider
    {
        ICollection<PageGroup> GetPageGroups();
    }

    public interface IStudyPageGroupProvider
    {
        ICollection<PageGroup> GetPageGroups();
    }

    /// <summary>One navigation group (setup, run, analysis, report) of a document.</summary>
    public class PageGroup : ViewModelBase
    {
        /// <summary>
        /// Groups start visible and enabled, while GroupContentVisibility starts false.
        /// </summary>
        private bool isVisible = true, isEnabled = true, groupContentVisibility;

        public string GroupKey { get; set; }
        public string GroupTitle { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// A plain List raises no change notification, so pages added after binding are not seen by
        /// the view.
        /// </summary>
        public List<PageInfo> Pages { get; set; } = new List<PageInfo>();
        public Button AnalysisSettingButton { get; set; }
        public FrameworkElement OtherElement { get; set; }

        public bool GroupContentVisibility
        {
            get { return groupContentVisibility; }
            set { Set(ref groupContentVisibility, value); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { Set(ref isVisible, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }
    }

    /// <summary>One page entry of a group; pages sharing a GroupKey are checked one at a time.</summary>
    public class PageInfo : ViewModelBase
    {
        /// <summary>
        /// A new page is unchecked, visible and enabled.
        /// </summary>
        private bool isChecked, isVisible = true, isEnabled = true;

        /// <summary>
        /// The group may be null; IsAvailable then judges the page by its own flags alone.
        /// </summary>
        public PageInfo(PageGroup group)
        {
            Group = group;
        }

        public PageGroup Group { get; }
        public string GroupKey { get; set; }
        public string PageTitle { get; set; }
        public string PageUri { get; set; }
        public string DataContextKey { get; set; }
        public ItemPosition ItemPosition { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { Set(ref isVisible, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }

        /// <summary>Shown and usable, inside a shown and usable group.</summary>
        public bool IsAvailable => IsVisible && IsEnabled && (Group == null || (Group.IsVisible && Group.IsEnabled));
    }
}
