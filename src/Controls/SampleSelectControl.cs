/*
 * Lists an experiment's samples in a grid with checkboxes, keeping its own wrapper list in step
 * with the view model's sample collection. For SNP experiments it also shows a reference-sample
 * combo and a detector combo that chooses the endogenous control. InitDataBind must run before
 * most members do anything. It builds sampleList, subscribes to changes in the source collection,
 * and binds both the grid and the reference combo to that same list. A user's checkbox click
 * raises the bubbling Sample_Checked event unless CheckCanSelect rejects the sample, and changes
 * made through SetSampleCheckStatus are silenced through canRaiseCheckEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using WindowsControl=System.Windows.Controls.Control;
using System.Windows.Input;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// SampleSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class SampleSelectControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Zero-based index into dg_sample.Columns of the column whose header and DisplayName
        /// values setDisplayCol rewrites, so the grid needs at least three columns.
        /// </summary>
        private const int DisplayColPos = 2;
        /// <summary>
        /// One wrapper per source sample, in source order; it is the ItemsSource of both the grid
        /// and the reference combo, so clearing it empties both.
        /// </summary>
        private ObservableCollection<SampleSelectViewModel> sampleList = new ObservableCollection<SampleSelectViewModel>();
        /// <summary>
        /// Cleared only while SetSampleCheckStatus changes IsChecked from code, so CheckBox_Checked
        /// ignores those changes.
        /// </summary>
        private bool canRaiseCheckEvent = true;
        /// <summary>
        /// Optional filter consulted only when a box becomes checked; a false result unchecks it
        /// again and suppresses Sample_Checked.
        /// </summary>
        public Predicate<SampleSelectViewModel> CheckCanSelect;
        private String _displayCol;

        public SampleSelectControl()
        {
            InitializeComponent();
            this.Loaded += SampleSelectControl_Loaded;
        }

        public bool IsSampleEnabled
        {
            get
            {
                return dg_sample.IsEnabled;
            }
            set
            {
                dg_sample.IsEnabled = value;
            }
        }

        private ExperimentViewModel ExperimentViewModel { get; set; }

        /// <summary>
        /// 初始化数据绑定
        /// </summary>
        /// <param name="expVm"></param>
        public void InitDataBind(ExperimentViewModel expVm)
        {
            ExperimentViewModel = expVm;
            var samples = ExperimentViewModel.SampleInfoViewModel.Samples;
            // Removing before adding keeps a single subscription when InitDataBind is called again
            // with the same collection.
            samples.CollectionChanged -= samples_CollectionChanged;
            samples.CollectionChanged += samples_CollectionChanged;
            // Clearing the list may clear the reference combo's selection, which resets the
            // stored reference sample id, so the id is read first and restored afterwards.
            var referenceSampleId = ExperimentViewModel.Experiment.GetReferenceSampleId();
            sampleList.Clear();
            ExperimentViewModel.Experiment.SetReferenceSampleId(referenceSampleId);
            foreach (var item in samples)
            {
                sampleList.Add(new SampleSelectViewModel(item));
            }
            dg_sample.ItemsSource = sampleList;


            // 比较实验
            if (ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == PellaRa.BridaRa.Models.ExperimentType.SNP)
            {
                pnlReferenceSample.Visibility = Visibility.Visible;
                cmbReferenceSample.ItemsSource = sampleList;
                // The selection is restored from the stored id after ItemsSource is set, since the
                // combo can only select an item it already holds.
                cmbReferenceSample.SelectedValue = ExperimentViewModel.Experiment.GetReferenceSampleId();

                // Genebutler选择
                InitCmbGenebutlerDataBind(expVm);
            }
            else
            {
                pnlReferenceSample.Visibility = Visibility.Collapsed;
            }
        }

        public void InitCmbGenebutlerDataBind(ExperimentViewModel expVm)
        {
            ExperimentViewModel = expVm;
            // 比较实验,Genebutler选择
            if (ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == PellaRa.BridaRa.Models.ExperimentType.SNP)
            {
                // The first detector flagged as endogenous control becomes the selection; if none
                // is flagged, the combo stays unselected.
                var endogenousControl = ExperimentViewModel.Experiment.Detector_Collection.FirstOrDefault(d => d.IsEndogenousControl);
                var genebutlers = ExperimentViewModel.Experiment.Detector_Collection.Select(x => x.Name).ToArray();
                cmbGenebutler.ItemsSource = genebutlers;
                if (endogenousControl != null)
                {
                    cmbGenebutler.SelectedItem = endogenousControl.Name;
                }
            }
        }

        private IEnumerable<ColumnDef> SampleColumns
        {
            get
            {
                return ExperimentViewModel.Experiment.ColumnSetting.GetSampleColumns();
            }
        }

        /// <summary>
        /// Setting this before InitDataBind stores the name but changes nothing, because
        /// setDisplayCol returns early; the Loaded handler applies it again.
        /// </summary>
        public string DisplayCol
        {
            get
            {
                return _displayCol;
            }
            set
            {
                _displayCol = value;
                setDisplayCol(value);
            }
        }
        /// <summary>
        /// Reapplies DisplayCol and rebuilds the detector combo once the control is loaded, which
        /// covers values set before the view model was available.
        /// </summary>
        private void SampleSelectControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(DisplayCol))
            {
                setDisplayCol(DisplayCol);
            }

            if (ExperimentViewModel != null)
            {
                // 1个下拉框做特殊处理
                InitCmbGenebutlerDataBind(ExperimentViewModel);
            }
        }
        private void setDisplayCol(String colName)
        {
            if (ExperimentViewModel == null)
                return;
            var cols = SampleColumns;
            // An unknown column name leaves the header and every DisplayName as they were.
            var col = cols.FirstOrDefault(c => c.Name == colName);
            if (col == null)
                return;
            dg_sample.Columns[DisplayColPos].Header = col.GetLocalizedName(null);
            foreach (var sample in sampleList)
            {
                // Only rows present now are updated; rows that samples_CollectionChanged inserts
                // later keep their own DisplayName until this runs again.
                sample.DisplayName = col.Format(sample.Sample.Sample.Get(colName));
            }
        }

        /// <summary>
        /// 样品集合变化时同步列表
        /// </summary>
        private void samples_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Inserting at NewStartingIndex and counting up keeps positions aligned with the
                // source, e.g. two samples added at index 3 land at 3 and 4.
                int index = e.NewStartingIndex;
                foreach (var newItem in e.NewItems)
                {
                    sampleList.Insert(index++, new SampleSelectViewModel(newItem as SampleViewModel));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                SampleSelectViewModel removed = null;
                foreach (var oldItem in e.OldItems)
                {
                    // Matches by reference on the wrapped SampleViewModel; when no wrapper
                    // matches, removed is null and Remove(null) changes nothing.
                    removed = sampleList.Where(x => x.Sample == oldItem as SampleViewModel).FirstOrDefault();
                    sampleList.Remove(removed);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset only empties the list, and samples the source still holds afterwards are
                // not added back here.
                sampleList.Clear();
            }
        }

        /// <summary>
        /// 当前cheked的样品
        /// </summary>
        public SampleSelectViewModel CheckSample { get; private set; }

        public ObservableCollection<SampleSelectViewModel> SampleList
        {
            get { return sampleList; }
        }

        /// <summary>
        /// checked事件
        /// </summary>
        public static readonly RoutedEvent CheckedSampleEvent = EventManager.RegisterRoutedEvent("Sample_Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SampleSelectControl));
        public event RoutedEventHandler Sample_Checked
        {
            add { AddHandler(CheckedSampleEvent, value); }
            remove { RemoveHandler(CheckedSampleEvent, value); }
        }

        private void dg_target_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dg_sample.SelectedIndex > -1)
            {
            }
        }

        /// <summary>
        /// checked选项事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!canRaiseCheckEvent)
                return;
            // The sample is taken from the checkbox's own row, whatever row is selected and
            // however the grid is sorted.
            CheckBox selectedCheck = sender as CheckBox;
            // CheckSample is taken from the sender's row and is updated even when the check is
            // then rejected.
            CheckSample = selectedCheck.DataContext as SampleSelectViewModel;
            // Only a change to true is vetted, so unchecking always reaches RaiseEvent.
            if (selectedCheck.IsChecked == true && CheckCanSelect != null && !CheckCanSelect(CheckSample))
            {
                selectedCheck.IsChecked = false;
            }
            else
            {

                // The routed event's source is the checkbox, whose DataContext is the sample.
                RaiseEvent(new RoutedEventArgs(CheckedSampleEvent, sender));
            }
        }

        /// <summary>
        /// 滚动到视图
        /// </summary>
        private void scrollToView(SampleSelectViewModel sample)
        {
            dg_sample.ScrollIntoView(sample);
        }

        public void SetSampleCheckStatus(SampleSelectViewModel sample, bool? isCheck)
        {
            try
            {
                // The finally block restores the flag even if setting IsChecked throws, so later
                // user clicks still raise events.
                canRaiseCheckEvent = false;
                sample.IsChecked = isCheck;
                if (isCheck == true)
                {
                    scrollToView(sample);
                }
            }
            finally
            {
                canRaiseCheckEvent = true;
            }
        }

        private void cmbReferenceSample_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var referenceSample = cmbReferenceSample.SelectedItem as SampleSelectViewModel;
            // A null selection, such as after sampleList is cleared, also clears the stored
            // reference id, which is why InitDataBind saves and restores it.
            if (referenceSample!=null)
                ExperimentViewModel.Experiment.SetReferenceSampleId(referenceSample.SampleId);
            else
                ExperimentViewModel.Experiment.SetReferenceSampleId(null);
        }

        private void cmbReferenceSample_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.cmbReferenceSample.IsVisible && this.cmbReferenceSample.ItemsSource != null)
            {
                // The id is read before ItemsSource is touched, because refreshing the items can
                // fire cmbReferenceSample_SelectionChanged, which rewrites the stored id.
                string selValue = ExperimentViewModel.Experiment.GetReferenceSampleId();
                var bindValue = this.cmbReferenceSample.ItemsSource;
                this.cmbReferenceSample.ItemsSource = bindValue;
                this.cmbReferenceSample.SelectedValue = selValue;
            }
        }

        private void cmbGenebutler_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, for instance after ItemsSource is
            // replaced; returning then keeps the current flags.
            if (cmbGenebutler.SelectedIndex == -1 || this.ExperimentViewModel == null)
                return;
            // Every flag is cleared first, so after this handler the flag sits only on the first
            // detector whose name matches the selection.
            foreach (var d in ExperimentViewModel.Experiment.Detector_Collection)
            {
                d.IsEndogenousControl = false;
            }

            var selectedGenebutler = cmbGenebutler.SelectedItem as String;
            var setting = ExperimentViewModel.Experiment.Analysis.Setting;
            if (setting != null)
            {
                if (setting.RqSetting != null)
                {
                    // The RQ setting's list is replaced with a one-element array; when Setting or
                    // RqSetting is null, only the detector flags change.
                    setting.RqSetting.EndogenousControlDetectors = new[] { selectedGenebutler };
                }
            }

            // The combo's items come from these detector names, so a match exists while the
            // collection is unchanged since InitCmbGenebutlerDataBind.
            var detector = ExperimentViewModel.Experiment.Detector_Collection.FirstOrDefault(d => d.Name == selectedGenebutler);
            detector.IsEndogenousControl = true;
        }
    }
}
