/*
 * Shows a check list that narrows which channels or assays of the selected target a graph
 * displays, and reports each change of the checked set. Assigning TargetSelectItem rebuilds the
 * view model, provided Experiment is already set. For the all-targets item it lists the plate's
 * used channels, and for a detector item it lists that detector's used assays. In each case the
 * whole grid is collapsed when there is at most one entry. Every entry starts checked, and any
 * IsChecked change gathers the currently checked entries into a GraphDisplayInfo raised through
 * OnDisplayItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using PellaRa.BridaRa.View.Services;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Carries either the checked channels or the checked assays; each constructor sets exactly one
    /// flag and its list, leaving the other list null.
    /// </summary>
    public class GraphDisplayInfo
    {
        public bool IsDisplayChannel { get; private set; }
        public bool IsDisplayAssay { get; private set; }

        public List<Assay> AssayList { get; private set; }
        public List<byte> ChannelList { get; private set; }

        public GraphDisplayInfo(List<byte> channelList)
        {
            IsDisplayChannel = true;
            ChannelList = channelList;
        }

        public GraphDisplayInfo(List<Assay> assayList)
        {
            IsDisplayAssay = true;
            AssayList = assayList;
        }
    }

    public partial class GraphTargetChannelSelectControl : UserControl
    {
        /// <summary>
        /// Raised with a null old value and the new selection as the new value; the list is empty
        /// when every entry is unchecked.
        /// </summary>
        public event EventHandler<ChangedEventArgs<GraphDisplayInfo>> OnDisplayItemChanged;

        TargetSelectItem targetSelectItem;

        Experiment exp;

        /// <summary>
        /// Setting this before Experiment only stores the value; no list is built until the setter
        /// runs again with Experiment present.
        /// </summary>
        public TargetSelectItem TargetSelectItem
        {
            get { return targetSelectItem; }
            set 
            {
                targetSelectItem = value;
                if (Experiment != null)
                {
                    createDataSource(value);
                }
            }
        }

        public Experiment Experiment
        {
            get
            {
                return exp;
            }
            set
            {
                exp = value;
            }
        }

        /// <summary>
        /// Replaced on every rebuild; the check handlers read its lists at call time, so they see
        /// the latest instance.
        /// </summary>
        GraphTagetChannelViewModel graphTagetChannelViewModel;

        public GraphTargetChannelSelectControl()
        {
            InitializeComponent();
            

        }

        /// <summary>
        /// Each read calls GetPlateUsedChannels and builds fresh checked entries with the change
        /// handler attached, so separate reads return separate collections.
        /// </summary>
        ObservableCollection<ChannelCheckViewModel> usedChannelList
        {
            get
            {

                ObservableCollection<ChannelCheckViewModel> channelList =
                    new ObservableCollection<ChannelCheckViewModel>();
                foreach (var c in Experiment.GetPlateUsedChannels().ToList())
                {
                    ChannelCheckViewModel ccwm =
                        new ChannelCheckViewModel { Channel = c, IsChecked = true };
                    ccwm.PropertyChanged += ccwm_PropertyChanged;

                    channelList.Add(ccwm);
                }
                return channelList;
            }
        }

        private void createDataSource(TargetSelectItem targetSelectItem)
        {
            graphTagetChannelViewModel = new GraphTagetChannelViewModel();
            // Reset to visible first, because an earlier rebuild may have collapsed the grid.
            gridMain.Visibility = Visibility.Visible;

            if (targetSelectItem.IsAll)
            {
                // Example: used channels 1 and 2 give a count of 2, so the channel list is shown;
                // a single channel collapses the grid, since there is nothing to choose.
                if (usedChannelList.Count <= 1)
                {
                    gridMain.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Reads the property again, so the bound collection is a second, freshly built
                    // set, and its entries are the ones whose changes reach the handler.
                    graphTagetChannelViewModel.ChannelList = usedChannelList;
                    icChannel.ItemsSource = graphTagetChannelViewModel.ChannelList;

                    spChannel.Visibility = Visibility.Visible;
                    spAssay.Visibility = Visibility.Collapsed;
                }
            }
            else if (targetSelectItem.IsDetector)
            {
                // Offers only the used assays whose Detector matches the selected detector; one or
                // none of them collapses the grid.
                var assaylist = exp.Plate.GetUsedAssays().Where(x => x.Detector == targetSelectItem.Detector).ToArray();
                if (assaylist.Length <= 1)
                {
                    gridMain.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ObservableCollection<AssayCheckViewModel> assayList =
                        new ObservableCollection<AssayCheckViewModel>();
                    foreach (var a in assaylist)
                    {
                        AssayCheckViewModel acvm = new AssayCheckViewModel { Assay = a, IsChecked = true };
                        acvm.PropertyChanged += acvm_PropertyChanged;
                        assayList.Add(acvm);
                    }
                    graphTagetChannelViewModel.AssayList = assayList;
                    icTarget.ItemsSource = graphTagetChannelViewModel.AssayList;

                    spAssay.Visibility = Visibility.Visible;
                    spChannel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // The item is neither the all-targets item nor a detector, so no narrowing list
                // applies.
                gridMain.Visibility = Visibility.Collapsed;
            }
        }

        void acvm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Built from the whole current list rather than from the sender, so the event always
            // carries the complete checked set.
            var a = graphTagetChannelViewModel.AssayList.Where(acvm => acvm.IsChecked).Select(aa => aa.Assay).ToList();
            var d = new GraphDisplayInfo(a);
            fireEvent(d);
        }

        void fireEvent(GraphDisplayInfo gdi)
        {
            if (OnDisplayItemChanged != null)
            {
                OnDisplayItemChanged(this, new ChangedEventArgs<GraphDisplayInfo>(null, gdi));
            }
        }

        void ccwm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var ccwm =
                graphTagetChannelViewModel.ChannelList.Where(c => c.IsChecked).Select(cc => cc.Channel).ToList();
            var d = new GraphDisplayInfo(ccwm);
            fireEvent(d);
        }


    }

    public class ChannelCheckViewModel : ViewModelBase
    {
        public byte Channel { get; set; }

        bool _IsCheck;
        public bool IsChecked
        {
            get
            {
                return _IsCheck;
            }
            set
            {
                // The equality guard stops a repeated assignment from raising PropertyChanged, so
                // the control's handler fires only on real changes.
                if (_IsCheck == value)
                {
                    return;
                }
                _IsCheck = value;
                this.OnPropertyChanged("IsChecked");
            }
        }
    }

    public class AssayCheckViewModel : ViewModelBase
    {
        public Assay Assay { get; set; }

        public string AssayDisplayname
        {
            // Display text for binding, read from Assay on each access.
            get { return Assay.GetAssayName(); }
        }

        bool _IsCheck;
        public bool IsChecked
        {
            get
            {
                return _IsCheck;
            }
            set
            {
                if (_IsCheck == value)
                {
                    return;
                }
                _IsCheck = value;
                this.OnPropertyChanged("IsChecked");
            }
        }
    }

    /// <summary>
    /// Filled once per rebuild; only the list for the chosen mode is set, and the other stays null.
    /// </summary>
    public class GraphTagetChannelViewModel
    {
        public ObservableCollection<ChannelCheckViewModel> ChannelList { get; set; }
        public ObservableCollection<AssayCheckViewModel> AssayList { get; set; }
    }
}
