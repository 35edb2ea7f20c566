/*
 * Lets the user pick what a plot shows: a target or detector, a sample or a task. A mode combo
 * (cmbWellSelect) decides which of three panels is visible, and each pick is passed on through the
 * delegate events. When a target is picked, the selected assay's Ct setting is wrapped in a
 * DetectorCtAnalysisSettingViewModel. Its property changes are saved and then announced through
 * OnThresholdChanged and OnAnalysisSettingChanged. ExperimentViewModel must be set before Loaded
 * or BindAnalysisSetting runs, and BindAnalysisSetting fills analysisSetting, lastThreshold and
 * thresholdKeeper, which the threshold handlers read later. A small wrapper view model pairs a
 * target name and assay with a Ct setting view model.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;
using PellaRa.BridaRa.View.Models.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// GraphTargetSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class GraphTargetSelectControl : UserControl
    {

        public GraphTargetSelectControl()
        {
            this.InitializeComponent();

            // The handlers are attached before Loaded fills the combos, so setting the first index
            // there already raises these handlers.
            cmbTargetSelect.SelectionChanged += cmbTargetSelect_SelectionChanged;

            cmbWellSelect.SelectionChanged += cmbWellSelect_SelectionChanged;
            cmbSampleSelect.SelectionChanged += cmbSampleSelect_SelectionChanged;
            cmbTaskSelect.SelectionChanged += cmbTaskSelect_SelectionChanged;

            // Loaded reads ExperimentViewModel.Experiment, so the owner has to assign
            // ExperimentViewModel before the control is shown.
            Loaded += this.GraphTargetSelectControl_Loaded;

            // 绑定增加减小阈值keybinding
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DoubleUpDown));
            // These are class-level bindings, so the Up and Down keys step every DoubleUpDown in
            // the application, not only the ones inside this control.
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_IncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));
            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_DecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));
        }

        #region 增加减小阈值

        /// <summary>
        /// Replaced with a new wrapper each time the selected target has a Ct setting, and kept as
        /// it is when the target has none.
        /// </summary>
        public DetectorCtAnalysisSettingViewModel CurrentThresholdHolder;
        private AnalysisSetting analysisSetting;

        private static RoutedCommand m_IncreaseCommand;

        public static RoutedCommand IncreaseCommand
        {
            get { return m_IncreaseCommand; }
        }

        private static RoutedCommand m_DecreaseCommand;

        public static RoutedCommand DecreaseCommand
        {
            get { return m_DecreaseCommand; }
        }

        /// <summary>
        /// A null value is set to 0 first, so that the addition has a number to work on. The three
        /// duGradVisible controls step by 0.1 and all others by 1; for example, an empty
        /// duGradVisible2 becomes 0 and then 0.1.
        /// </summary>
        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown dou = sender as DoubleUpDown;
            if (dou != null)
            {
                if (dou.Value == null)
                    dou.Value = 0;
                if (dou.Name == "duGradVisible1" || dou.Name == "duGradVisible2" || dou.Name == "duGradVisible3")
                {
                    dou.Value += 0.1;
                }
                else
                    dou.Value += 1;
            }
        }

        /// <summary>
        /// Mirror of OnIncreaseCommand. For example, a value of 5 on a control outside the
        /// duGradVisible group becomes 4.
        /// </summary>
        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown dou = sender as DoubleUpDown;
            if (dou != null)
            {
                if (dou.Value == null)
                    dou.Value = 0;
                if (dou.Name == "duGradVisible1" || dou.Name == "duGradVisible2" || dou.Name == "duGradVisible3")
                {
                    dou.Value -= 0.1;
                }
                else
                    dou.Value -= 1;
            }
        }

        #endregion

        #region 属性

        public ExperimentViewModel ExperimentViewModel { get; set; }

        

        /// <summary>
        /// Null when nothing is selected or when the selected object is not a TargetSelectItem.
        /// </summary>
        public TargetSelectItem SelectedItem
        {
            get
            {
                return cmbTargetSelect.SelectedItem as TargetSelectItem;
            }
        }

        #endregion

        #region 事件


        /// <summary>
        /// Raised after each save with a null old value and the experiment's current CtSetting as
        /// the new value.
        /// </summary>
        public event EventHandler<ChangedEventArgs<CtAnalysisSetting>> OnAnalysisSettingChanged;

        /// <summary>
        /// The old value is lastThreshold, which stays NaN until BindAnalysisSetting finds a Ct
        /// setting for the selected target.
        /// </summary>
        public event EventHandler<ChangedEventArgs<double>> OnThresholdChanged;

        /// <summary>
        /// Handlers get the selected item, which can be null when the target combo has no
        /// selection.
        /// </summary>
        public delegate void TargetSelectChanged(TargetSelectItem item);
        
        public event TargetSelectChanged OnTargetSelectChanged;
        public event TargetSelectChanged OnWellSelectChanged;
        public event TargetSelectChanged OnTaskSelectChanged;
        public event TargetSelectChanged OnSampleSelectChanged;

        #endregion

        /// <summary>
        /// The caller fills these lists before addSampleAndWell runs, and that method sorts them in
        /// place.
        /// </summary>
        public List<string> tasks = new List<string>();
        public List<string> sampleIds = new List<string>();

        public void BindAnalysisSetting(AnalysisSetting setting)
        {
            // 绑定数据，给ComboBox绑定数据
            ComboBoxHelper.BindTargetSelectComboBox(
                this.cmbTargetSelect,
                this.ExperimentViewModel.Experiment,
                true);
            // analysisSetting is assigned before currentCtSetting is read below, so lastThreshold
            // comes from this new setting for the selected assay.
            analysisSetting = setting;

            // 当更换设置的时候，将上一个的阈值先取出来
            if (currentCtSetting != null)
            {
                this.lastThreshold = currentCtSetting.Threshold;
            }

            // 首先将手动设置的阈值保存下来
            this.backUpThresholds();

            // Raised even when the selection itself did not change, so listeners redraw against
            // the new setting.
            if (this.OnTargetSelectChanged != null)
            {
                this.OnTargetSelectChanged(this.SelectedItem);
            }
        }

        /// <summary>
        /// Holds a snapshot of thresholds per assay, which backUpThresholds rebuilds on every bind.
        /// It is read back when AutomaticThreshold toggles.
        /// </summary>
        private Dictionary<Assay, double> thresholdKeeper = new Dictionary<Assay, double>();
        /// <summary>
        /// NaN means that no earlier threshold has been taken.
        /// </summary>
        private double lastThreshold = double.NaN;

        #region 阈值
        /// <summary>
        /// 首先将手动设置的阈值保存下来
        /// </summary>
        private void backUpThresholds()
        {
            // Cleared first so that assays from an earlier setting do not remain.
            thresholdKeeper.Clear();
            // Expects ItemsSource to hold a List<TargetSelectItem>; the cast gives null for any
            // other type.
            List<TargetSelectItem> views = this.cmbTargetSelect.ItemsSource as List<TargetSelectItem>;
            foreach (var view in views)
            {
                Assay assay = this.getAssayWithItem(view);
                if (assay != null)
                {
                    CtAssayAnalysisSetting assaySetting = getDetectorCtAnalysisSettingByAssay(assay);
                    // Returning here ends the whole loop, so items after an assay that has no
                    // setting are not recorded.
                    if (assaySetting == null)
                        return;
                    // Only assays whose setting uses an automatic threshold are kept.
                    // Dictionary.Add throws if two items resolve to the same assay.
                    if (assaySetting.AutomaticThreshold)
                    {
                        this.thresholdKeeper.Add(assay, assaySetting.Threshold);
                    }
                }
            }
        }

        private CtAssayAnalysisSetting getDetectorCtAnalysisSettingByAssay(Assay assay)
        {
            if (analysisSetting == null)
                return null;

            // Looks the setting up by the assay together with the experiment type. It returns null
            // while no analysis setting is bound.
            return analysisSetting
                .CtSetting
                .AssaySettings
                .Find(assay, ExperimentViewModel.Experiment.Experiment_Property.ExperimentType);
        }

        /// <summary>
        /// 根据靶标或检测器BDF/BDH加载当前温循手动阈值、是否自动阈值
        /// Load當前溫循手動閾值、是否自動閾值
        /// </summary>
        private void setCurrentThresholdHolder()
        {
            // When the target has no Ct setting, CurrentThresholdHolder keeps the wrapper from the
            // earlier target.
            if (currentCtSetting != null)
            {

                CurrentThresholdHolder = new DetectorCtAnalysisSettingViewModel(currentCtSetting);
                CurrentThresholdHolder.PropertyChanged += th_PropertyChanged;
            }
        }

        /// <summary>
        /// 手动阈值或未需自动阈值的改动会保存到临时变量中，手动阈值或需自动阈值的改变也会单独提取出来
        /// 为的是在手动和自动之间循环改动时，将所有改动都保存到临时变量里.
        /// 临时变量会被分析程序从xml读取收集到当前分析参数中
        /// 移动了thresholdKeeper的变动，只要不是自动阈值的时候，就可以改变Threshold
        /// 2015-06-01
        /// 发现了一种新的情况，当某个曲线是手动阈值时，切换了靶标或者检测器，
        /// 再返回后发现阈值变成原始默认值1000.在这之前是不会跳转的。原因和前后的Threshold不一致触发了changed有关.
        /// 所以放到thresholdKeeper前面，如果是自动阈值，那么就可以保持手动阈值不会变动。
        /// BUG TAPD #1001709
        /// </summary>
        void th_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender is the wrapper created in setCurrentThresholdHolder.
            DetectorCtAnalysisSettingViewModel th = sender as DetectorCtAnalysisSettingViewModel;
            if (e.PropertyName == "Threshold")
            {

                if (this.OnThresholdChanged != null)
                {
                    // Reports the threshold captured at bind time as the old value and the
                    // wrapper's threshold as the new value.
                    this.OnThresholdChanged(this, new ChangedEventArgs<double>(this.lastThreshold, th.Threshold));
                }
            }
            if (e.PropertyName == "AutomaticThreshold")
            {
                // When the automatic flag toggles, the selected assay's threshold is set back to
                // its snapshot, if the assay has one.
                Assay selectedAssay = this.getSelecteAssay();
                if (selectedAssay != null)
                {
                    if (this.thresholdKeeper.ContainsKey(selectedAssay))
                    {
                        th.Threshold = this.thresholdKeeper[selectedAssay];
                    }
                }
            }

            // Runs for every property name, so each change is saved and announced, not only
            // threshold changes.
            setDetectorCtSettings(th);
        }


        private Assay getSelecteAssay()
        {
            TargetSelectItem selected = this.selectedItem;
            if (selected == null)
            {
                return null;
            }

            return this.getAssayWithItem(selected);
        }

        /// <summary>
        /// A detector resolves to an assay only when it has exactly one; a detector with two assays
        /// gives null.
        /// </summary>
        private Assay getAssayWithItem(TargetSelectItem selected)
        {
            if (selected.IsAssay)
            {
                return selected.Assay;
            }
            else if (selected.IsDetector && selected.Detector.Assays.Count == 1)
            {
                return selected.Detector.Assays[0];
            }
            return null;
        }

        private void setDetectorCtSettings(DetectorCtAnalysisSettingViewModel th)
        {
            try
            {
                // Any exception from Save or from the event handlers is logged with its message
                // and not rethrown.
                th.Save();
                if (OnAnalysisSettingChanged != null)
                    OnAnalysisSettingChanged(this, new ChangedEventArgs<CtAnalysisSetting>(null, ExperimentViewModel.Experiment.Analysis.Setting.CtSetting)); // 不用特意刷到relativeEfficiencyCte里了，因为setting是引用类型，已经是最新的了
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error("设置分析参数出错：" + ex.Message);
            }
        }

        #endregion

        #region WindowLoaded
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. This flag keeps
        /// addSampleAndWell from rebuilding the three combos after the first time.
        /// </summary>
        private bool isFirst = false;
        private void GraphTargetSelectControl_Loaded(object sender, RoutedEventArgs e)
        {

            // 绑定数据，给ComboBox绑定数据
            ComboBoxHelper.BindTargetSelectComboBox(
                this.cmbTargetSelect,
                this.ExperimentViewModel.Experiment,
                true);
            // Picks the first target when the rebinding leaves nothing selected.
            if (cmbTargetSelect.SelectedIndex == -1 && cmbTargetSelect.Items.Count > 0)
                cmbTargetSelect.SelectedIndex = 0; // 选择第一个
            if(!isFirst)
                addSampleAndWell();
            isFirst = true;
        }

        public void addSampleAndWell()
        {
            //所有的孔
            List<TargetSelectItem> comboItems = new List<TargetSelectItem>();
            // The order is fixed: index 0 is target, 1 is sample and 2 is detector type.
            // cmbWellSelect_SelectionChanged switches panels by these indices.
            comboItems.Add(new TargetSelectItem(I18nHelper.GetMessage("Analysis.Plot.Target"), true));
            comboItems.Add(new TargetSelectItem(I18nHelper.GetMessage("Analysis.Plot.Sample"), true));
            comboItems.Add(new TargetSelectItem(I18nHelper.GetMessage("Analysis.Plot.DetectorType"), true));

            this.cmbWellSelect.DisplayMemberPath = "Text";
            this.cmbWellSelect.SelectedValuePath = "Value";
            this.cmbWellSelect.ItemsSource = comboItems;
            // Setting index 0 raises cmbWellSelect_SelectionChanged, which invokes
            // OnWellSelectChanged.
            if (cmbWellSelect.SelectedIndex == -1)
                cmbWellSelect.SelectedIndex = 0; // 选择第一个

            List<TargetSelectItem> comboItems2 = new List<TargetSelectItem>();
            sampleIds.Sort();
            foreach (string id in sampleIds)
            {
                comboItems2.Add(new TargetSelectItem(id, true));
            }
            // A placeholder sits at index 0. The sample handler compares Value with this text to
            // skip raising its event.
            comboItems2.Insert(0, new TargetSelectItem(I18nHelper.GetMessage("Analysis.Plot.SelectItem"), true));

            this.cmbSampleSelect.DisplayMemberPath = "Text";
            this.cmbSampleSelect.SelectedValuePath = "Value";
            this.cmbSampleSelect.ItemsSource = comboItems2;
            if (cmbSampleSelect.SelectedIndex == -1)
                cmbSampleSelect.SelectedIndex = 0; // 选择第一个

            List<TargetSelectItem> comboItems3 = new List<TargetSelectItem>();
            tasks.Sort();
            foreach (string id in tasks)
            {
                comboItems3.Add(new TargetSelectItem(id, true));
            }
            // The same placeholder is used here; the task handler compares against it.
            comboItems3.Insert(0, new TargetSelectItem(I18nHelper.GetMessage("Analysis.Plot.SelectItem"), true));

            this.cmbTaskSelect.DisplayMemberPath = "Text";
            this.cmbTaskSelect.SelectedValuePath = "Value";
            this.cmbTaskSelect.ItemsSource = comboItems3;
            if (cmbTaskSelect.SelectedIndex == -1)
                cmbTaskSelect.SelectedIndex = 0; // 选择第一个
        }
        #endregion

        private void cmbWellSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Index 0 shows the target panel, 1 the sample panel and 2 the task panel, matching
            // the item order in addSampleAndWell.
            if (this.cmbWellSelect.SelectedIndex == 0)
            {
                this.mainTarget.Visibility = Visibility.Visible;
                this.mainSample.Visibility = Visibility.Collapsed;
                this.mainTask.Visibility = Visibility.Collapsed;
            }
            else if (this.cmbWellSelect.SelectedIndex == 1)
            {
                this.mainTarget.Visibility = Visibility.Collapsed;
                this.mainSample.Visibility = Visibility.Visible;
                this.mainTask.Visibility = Visibility.Collapsed;
            }
            else if (this.cmbWellSelect.SelectedIndex == 2)
            {

                this.mainTarget.Visibility = Visibility.Collapsed;
                this.mainSample.Visibility = Visibility.Collapsed;
                this.mainTask.Visibility = Visibility.Visible;
            }

            // All three combos go back to index 0, so the sample and task combos show the
            // placeholder.
            cmbTargetSelect.SelectedIndex = 0;
            cmbSampleSelect.SelectedIndex = 0;
            cmbTaskSelect.SelectedIndex = 0;

            OnWellSelectChanged(cmbWellSelect.SelectedItem as TargetSelectItem);
        }

        /// <summary>
        /// Holds the last sample index picked, which setSampleSelect restores.
        /// </summary>
        private int sampleSelect = 0;
        /// <summary>
        /// Marks a sample change since the last setSampleSelect call, which setComboxSelect checks.
        /// </summary>
        private bool sample = false;//解决首次加载的问题

        private void cmbSampleSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            sample = true;
            sampleSelect = this.cmbSampleSelect.SelectedIndex;
            // No event is raised for the placeholder. Because the check compares text, a sample ID
            // equal to the localized placeholder text is skipped as well.
            if (cmbSampleSelect.SelectedItem is TargetSelectItem && (cmbSampleSelect.SelectedItem as TargetSelectItem).Value.ToString() != I18nHelper.GetMessage("Analysis.Plot.SelectItem"))
                OnSampleSelectChanged(cmbSampleSelect.SelectedItem as TargetSelectItem);
        }
        /// <summary>
        /// Restoring the index can raise the handler, which sets the flag to true, so the flag is
        /// cleared after that.
        /// </summary>
        public void setSampleSelect()
        {
            cmbSampleSelect.SelectedIndex = sampleSelect;
            sample = false;
        }
        /// <summary>
        /// The task counterpart of setSampleSelect: it restores the remembered index and then
        /// clears the task flag.
        /// </summary>
        public void setTaskSelect()
        {
            cmbTaskSelect.SelectedIndex = taskSelect;
            task = false;
        }

        /// <summary>
        /// These two fields track task picks the same way sampleSelect and sample track sample
        /// picks.
        /// </summary>
        private int taskSelect = 0;
        private bool task = false;
        private void cmbTaskSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            task = true;
            taskSelect = this.cmbTaskSelect.SelectedIndex;
            if (cmbTaskSelect.SelectedItem is TargetSelectItem && (cmbTaskSelect.SelectedItem as TargetSelectItem).Value.ToString() != I18nHelper.GetMessage("Analysis.Plot.SelectItem"))
                OnTaskSelectChanged(cmbTaskSelect.SelectedItem as TargetSelectItem);
        }

        //窗口加载时触发
        private void cmbTargetSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //难点：上个靶标的阈值，和 新靶标阈值
            //结果状态：靶标切换，上个靶标的阈值已经保存下来

            if (cmbTargetSelect.SelectedIndex == -1)
            {
                // With no selection, listeners are told only when the combo is empty, and they get
                // a null item. A combo that has items but no selection returns without raising.
                if (this.OnTargetSelectChanged != null)
                {
                    if (cmbTargetSelect.HasItems)//判断cobox没有item时跳出
                        return;
                    this.OnTargetSelectChanged(this.SelectedItem);
                }
                return;
            }
            // 设置手动阈值 volue
            this.setCurrentThresholdHolder();

            //Description: Error -- "WellInfo" byte[] is 0 length.The target selection was under 'ALL' mode.
            if (this.SelectedItem != null)
            {
                if (this.OnTargetSelectChanged != null)
                {
                    this.OnTargetSelectChanged(this.SelectedItem);
                }
            }
        }

        /// <summary>
        /// 设置Combox为空，同时刷新曲线图
        /// </summary>
        public void setComboxSelect()
        {
            // The reset is skipped when the sample or task flag shows a pick since the last
            // restore.
            if (cmbWellSelect.SelectedIndex == 1)
            {
                if (sample)
                    return;//不是点击发生的改变
                cmbSampleSelect.SelectedIndex = 0;
            }
            else if (cmbWellSelect.SelectedIndex == 2)
            {
                if (task)
                    return;//不是点击发生的改变
                cmbTaskSelect.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 设置Combox为空，同时刷新曲线图 不受cmbWellSelect影响
        /// </summary>
        public void setComboxSelectAll()
        {
            // Resets without checking those flags.
            if (cmbWellSelect.SelectedIndex == 1)
            {
                cmbSampleSelect.SelectedIndex = 0;
            }
            else if (cmbWellSelect.SelectedIndex == 2)
            {
                cmbTaskSelect.SelectedIndex = 0;
            }
        }



        #region 当前选择
        private TargetSelectItem selectedItem
        {
            get
            {
                return this.cmbTargetSelect.SelectedItem as TargetSelectItem;
            }
        }

        private CtAssayAnalysisSetting currentCtSetting
        {
            get
            {
                // Items for "all", and items without an Assay, give null. Unlike getAssayWithItem,
                // a single-assay detector is not resolved here.
                if (this.selectedItem == null || this.selectedItem.IsAll)
                {
                    return null;
                }
                else if (this.selectedItem.Assay == null)
                {
                    return null;
                }
                else
                {
                    return this.getDetectorCtAnalysisSettingByAssay(this.selectedItem.Assay);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs a target name and its Assay with a Ct setting view model. TargetName and CtSetting
    /// raise change notification, while Assay does not.
    /// </summary>
    public class DetectorCtAnalysisSettingViewModelWrap : PellaRa.BridaRa.View.Models.ViewModels.ViewModelBase
    {
        private string targetName;
        private DetectorCtAnalysisSettingViewModel detectorCtAnalysisSettingViewModel;
        /// <summary>
        /// 靶标名称
        /// </summary>
        public string TargetName
        {
            get
            {
                return targetName;
            }
            set
            {
                targetName = value;
                base.OnPropertyChanged("TargetName");
            }
        }
        /// <summary>
        /// 靶标对象
        /// </summary>
        public Assay Assay { get; set; }
        /// <summary>
        /// 检测器的Ct
        /// </summary>
        public DetectorCtAnalysisSettingViewModel CtSetting
        {
            get
            {
                return detectorCtAnalysisSettingViewModel;
            }
            set
            {
                detectorCtAnalysisSettingViewModel = value;
                base.OnPropertyChanged("CtSetting");
            }
        }
    }
}
