/*
 * Edits an experiment's Ct analysis settings. Initialize builds a CtAnalysisSettingViewModel from
 * Experiment, fills the stage and algorithm combo boxes and a grid of per-detector settings, and
 * shows the first detector in the edit area. Selecting a grid row makes it the current detector
 * and copies its threshold, baseline and automatic flags into the edit controls. The checkbox and
 * value handlers then write edits straight back to that detector while keeping control enablement
 * consistent. The host calls IsChanged to compare the controls with the view model and
 * AcceptChange to write the choices into it and save, both only after Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Commons;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// CtAnalysisSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class CtAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        /// <summary>
        /// Raised with the newly selected algorithm after the panel visibility has been refreshed;
        /// it is null-checked, so having no subscriber is fine.
        /// </summary>
        public Action<CtAnalysisAlgInfo> AlgorithmAlgChanged;
        public CtAnalysisSettingControl()
        {
            this.InitializeComponent();
            this.cmbAlgorithmNames.SelectionChanged += new SelectionChangedEventHandler(cmbAlgorithmNames_SelectionChanged);
            //一个UpDown上增加两个并列的命令/与键盘的绑定
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DoubleUpDown));
            // The commands are static and bound at class level, so every DoubleUpDown in the
            // application reacts to the Up and Down keys, not only those inside this control.
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_IncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));

            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_DecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));
        }

        #region view model

        /// <summary>
        /// Created in Initialize; it owns the per-detector rows shown in the grid, and IsChanged
        /// and AcceptChange compare against it and write into it.
        /// </summary>
        private CtAnalysisSettingViewModel _ctSetting;
        //显示界面模型数组
        public IEnumerable<DetectorCtAnalysisSettingViewModel> AssaySettingModels
        {
            get { return _ctSetting.DetectorCtSettings; }
        }
        //改变相应数据模型相关的设置控件是否能被编辑
        private void controlCtrlsDisplay()
        {
            // Without a selected algorithm the panels keep whatever visibility they already had.
            if (this.cmbAlgorithmNames.SelectedIndex == -1)
                return;
            //根据数学模型设置控件否能被操作的属性
            var info = this.cmbAlgorithmNames.SelectedItem as CtAnalysisAlgInfo;
            // Baseline panels are decided only inside this branch, so when the threshold is not
            // editable they keep their previous visibility; Hidden rather than Collapsed keeps
            // their layout space reserved.
            if (info.CanEditThreshold)
            {
                this.brdThreshold.Visibility = Visibility.Visible;
                this.gridThreshold.Visibility = Visibility.Visible;
                if (info.CanEditBaseline)
                {
                    this.pnlAutoBaseline.Visibility = Visibility.Visible;
                    this.pnlBaselineInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    this.pnlAutoBaseline.Visibility = Visibility.Hidden;
                    this.pnlBaselineInfo.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.brdThreshold.Visibility = Visibility.Hidden;
                this.gridThreshold.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region Default Setting
        private void setDefaultSetting()
        {
        }

        private void setDefaultBaseline()
        {
        }
        #endregion

        #region ResetControl
        //开放base设置框内的所有可编辑控件,为转换自动选择参数的bool值重置状态做
        private void enableBaseSettingElements()
        {
            // Turns all five controls on so that resetEnableStatus, which only ever disables,
            // starts from a known state.
            this.setEnable(true, this.chkAutomaticThreshold, this.txbThreshold, this.chkAutoBaseline,
                this.txbBaselineStart, this.txbBaselineEnd);
        }
        private void setDisplayAeraValues(DetectorCtAnalysisSettingViewModel vm)
        {
            // The enable state is rebuilt around the copy so controls disabled for the previous
            // detector don't carry over.
            enableBaseSettingElements();
            this.chkAutomaticThreshold.IsChecked = vm.AutomaticThreshold;
            this.txbThreshold.Text = vm.Threshold.ToString();
            this.chkAutoBaseline.IsChecked = vm.AutomaticBaseline;
            this.txbBaselineStart.Text = vm.BaselineStart.ToString();
            this.txbBaselineEnd.Text = vm.BaselineEnd.ToString();
            resetEnableStatus(vm);
        }
        /// <param name="vm">暂时是CurrentDetectorCtSetting属性,如果按目标值设置,可以进行更改</param>
        private void resetEnableStatus(DetectorCtAnalysisSettingViewModel vm)
        {
            // With no current detector nothing is disabled, so the controls stay as
            // enableBaseSettingElements left them.
            if (vm == null)
                return;
            // Example: AutomaticThreshold true and AutomaticBaseline false leaves baseline start
            // and end editable but disables the threshold text and the auto-baseline checkbox;
            // chkAutomaticThreshold is never disabled here.
            this.setEnable(!vm.AutomaticBaseline, this.txbBaselineStart, this.txbBaselineEnd);
            this.setEnable(!vm.AutomaticThreshold, this.chkAutoBaseline, this.txbThreshold);
        }

        private void setEnable(bool enable, params UIElement[] elements)
        {
            foreach (var e in elements)
                e.IsEnabled = enable;
        }
        #endregion

        #region DataGrid Control
        /// <summary>
        /// The detector row that the edit area reads from and writes to; it is null until
        /// Initialize or a grid selection sets it, which is why most handlers check it.
        /// </summary>
        DetectorCtAnalysisSettingViewModel _currentDetectorCtSetting = null;

        /// <summary>
        /// Panel visibility is updated before subscribers learn of the new algorithm.
        /// </summary>
        void cmbAlgorithmNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //数学模型改变刷新界面
            controlCtrlsDisplay();
            //冗余措施
            if (AlgorithmAlgChanged != null)
                AlgorithmAlgChanged((CtAnalysisAlgInfo)this.cmbAlgorithmNames.SelectedItem);
        }
        //当目标表发生改变的时候执行
        private void dg_target_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added row is used; a selection change that adds nothing keeps the
            // previous current detector.
            if (e.AddedItems.Count > 0)
            {
                var vm = e.AddedItems[0] as DetectorCtAnalysisSettingViewModel;
                // The field is set before the controls are filled, so any handler raised while
                // filling them acts on the new row.
                _currentDetectorCtSetting = vm;

                this.groupboxCTSetting.Text = _currentDetectorCtSetting.DisplayName;
                this.setDisplayAeraValues(vm);
            }
        }
        //checkbox作为挑选数据返回量的四个选框
        private void chkDefaultSetting_Checked(object sender, RoutedEventArgs e)
        {
            this.enableBaseSettingElements();
            // Makes the current detector fully automatic; resetEnableStatus then disables the
            // baseline range, the threshold text and the auto-baseline checkbox.
            this._currentDetectorCtSetting.AutomaticBaseline = true;
            this._currentDetectorCtSetting.AutomaticThreshold = true;
            this.chkAutomaticThreshold.IsChecked = true;
            this.chkAutoBaseline.IsChecked = true;
            this.setDefaultSetting();
            this.resetEnableStatus(_currentDetectorCtSetting);
        }

        private void chkAutomaticThreshold_Checked(object sender, RoutedEventArgs e)
        {
            if (_currentDetectorCtSetting == null)
                return;

            enableBaseSettingElements();
            // An automatic threshold forces the automatic baseline checkbox on, and
            // resetEnableStatus then disables that checkbox so it can't be unchecked while the
            // threshold stays automatic.
            this.chkAutoBaseline.IsChecked = true;
            this._currentDetectorCtSetting.AutomaticThreshold = true;

            this.setDefaultSetting();
            this.resetEnableStatus(_currentDetectorCtSetting);
        }

        private void chkAutoBaseline_Checked(object sender, RoutedEventArgs e)
        {
            // The enable state is refreshed even with no current detector; resetEnableStatus then
            // returns early and every control stays enabled.
            if (_currentDetectorCtSetting != null)
                this._currentDetectorCtSetting.AutomaticBaseline = true;

            enableBaseSettingElements();
            this.setDefaultBaseline();
            this.resetEnableStatus(_currentDetectorCtSetting);
        }
        private void chkAutomaticThreshold_Unchecked(object sender, RoutedEventArgs e)
        {
            // Example: unchecking while AutomaticBaseline is true enables the threshold text and
            // the auto-baseline checkbox, while the baseline range stays disabled.
            if (_currentDetectorCtSetting != null)
                this._currentDetectorCtSetting.AutomaticThreshold = false;
            this.resetEnableStatus(_currentDetectorCtSetting);
        }

        private void chkAutoBaseline_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_currentDetectorCtSetting != null)
                this._currentDetectorCtSetting.AutomaticBaseline = false;
            this.resetEnableStatus(_currentDetectorCtSetting);
        }
        #endregion

        #region Add Value Commited
        private void txbThreshold_TextChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_currentDetectorCtSetting != null)
            {
                double value;
                // Unparseable or cleared values leave the previous Threshold in place.
                if (double.TryParse(e.NewValue?.ToString(), out value))
                    _currentDetectorCtSetting.Threshold = value;
            }
        }
        private void txbBaselineStart_TextChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_currentDetectorCtSetting != null)
            {
                int value;
                // Baseline bounds take only whole numbers: "12" sets 12, while "12.5" or an empty
                // value leaves the previous bound.
                if (int.TryParse(e.NewValue?.ToString(), out value))
                    _currentDetectorCtSetting.BaselineStart = value;
            }
        }
        private void txbBaselineEnd_TextChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_currentDetectorCtSetting != null)
            {
                int value;
                // Same whole-number rule as the baseline start.
                if (int.TryParse(e.NewValue?.ToString(), out value))
                    _currentDetectorCtSetting.BaselineEnd = value;
            }
        }
        #endregion

        #region Command added to DoubleUpDown
        public static RoutedCommand IncreaseCommand
        {
            get { return m_IncreaseCommand; }
        }
        /// <summary>
        /// Assigned in the instance constructor, so IncreaseCommand returns null until the first
        /// control is built.
        /// </summary>
        private static RoutedCommand m_IncreaseCommand;

        public static RoutedCommand DecreaseCommand
        {
            get { return m_DecreaseCommand; }
        }
        private static RoutedCommand m_DecreaseCommand;

        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // With a class binding the sender is the DoubleUpDown that received the key; the step
            // is always 1.
            DoubleUpDown updown = sender as DoubleUpDown;
            if (updown != null)
                updown.Value += 1;
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown updown = sender as DoubleUpDown;
            if (updown != null)
                updown.Value -= 1;

        }
        #endregion

        public void Initialize()
        {
            //compute
            AnalysisSetting setting = Experiment.Analysis.Setting;
            // Experiment must be set before this call.
            _ctSetting = new CtAnalysisSettingViewModel(Experiment, setting.CtSetting);

            #region------------设置计算阶段------------
            int maxStage;
            IList<int[]> aStages = AnalysisHelper.GetCtAnalyzableStages(Experiment, out maxStage);
            // Position of the saved stage list among the analyzable stages, matched by content; it
            // stays -1, leaving the stage combo empty, when the saved stages are no longer
            // analyzable.
            int selIndex = -1;
            for (int i = 0; i < aStages.Count; i++)
            {
                var us = aStages[i];
                if (ArrayHelper.AreEqual(us, _ctSetting.UsedStages))
                {
                    selIndex = i;
                    break;
                }
            }
            // Linreg is not offered: a saved Linreg choice is shown as Default, and Linreg is also
            // dropped from the algorithm list below.
            if (_ctSetting.AlgorithmName == "Linreg")
            {
                _ctSetting.AlgorithmName = "Default";
            }
            Dictionary<int[], string> ctStagesDic = new Dictionary<int[], string>();
            foreach (int[] item in aStages)
            {
                // Stages are stored zero-based and shown one-based, e.g. {0, 2} becomes the
                // run-stage label followed by "1,3". The combo items are KeyValuePair<int[],
                // string>, which IsChanged and AcceptChange rely on when casting SelectedItem.
                ctStagesDic.Add(item, (I18nHelper.GetMessage("AnalysisSettingWindow.RunStage") + " " + string.Join(",", item.Select(it => it + 1))));
            }
            this.cmbUsedStages.ItemsSource = ctStagesDic;
            // selIndex is a position in aStages, used here as the combo index.
            this.cmbUsedStages.SelectedIndex = selIndex;
            #endregion
            //算法类型
            List<CtAnalysisAlgInfo> algInfos = UIServiceDataProvider.GetAlgorithmInfos(Experiment).ToList();
            CtAnalysisAlgInfo info = algInfos.FirstOrDefault(x => x.Name == "Linreg");
            if (info != null) algInfos.Remove(info);
            this.cmbAlgorithmNames.ItemsSource = algInfos;
            // Setting SelectedItem raises the selection handler, which refreshes the panels and
            // notifies AlgorithmAlgChanged; if no algorithm matches the saved name, nothing is
            // selected.
            this.cmbAlgorithmNames.SelectedItem = algInfos.FirstOrDefault(a => a.Name == this._ctSetting.AlgorithmName);
            // Hiding the S-curve checkbox only hides it; its state is still loaded, compared and
            // saved.
            if (!CalculateConfig.IsUseSfittingCurve)
                this.chkUseS.Visibility = Visibility.Hidden;    //隐藏S型曲线配置
            //S型曲线
            this.chkUseS.IsChecked = _ctSetting.IsSCurveFittingEnabled;
            //是否使用被动参考荧光
            if (string.IsNullOrEmpty(Experiment.Experiment_Property.PassiveReferenceDyeName))
                chkUsePassiveReference.Visibility = Visibility.Hidden;
            else
                this.chkUsePassiveReference.IsChecked = !string.IsNullOrEmpty(Experiment.Calibration.PassiveReferenceDyeName);
            //暂时隐藏被动荧光选择
            this.chkUsePassiveReference.Visibility = Visibility.Hidden;

            //数据源绑定到dataGrid 源：CtSettingViewModels
            this.dg_ctSetting.ItemsSource = _ctSetting.DetectorCtSettings;
            this.dg_ctSetting.SelectedIndex = 0;
            // The first row becomes the current detector directly and its values fill the edit
            // area.
            this._currentDetectorCtSetting = this.dg_ctSetting.Items[0] as DetectorCtAnalysisSettingViewModel;
            setDisplayAeraValues(this._currentDetectorCtSetting);
        }

        #region IAnalysisSettingControl members
        public Experiment Experiment { get; set; }
        //用于比较数据变化
        public bool IsChanged()
        {
            //各种参数的比较
            if (this.chkUseS.IsChecked.GetValueOrDefault() != _ctSetting.IsSCurveFittingEnabled)
                return true;
            // Counts as changed when the checkbox disagrees with whether Experiment.Calibration
            // currently names a dye.
            if (this.chkUsePassiveReference.IsChecked.GetValueOrDefault() != !string.IsNullOrEmpty(Experiment.Calibration.PassiveReferenceDyeName))
                return true;
            // A null selection differs from any non-null saved name.
            if ((string)this.cmbAlgorithmNames.SelectedValue != _ctSetting.AlgorithmName)
                return true;
            // No stage is offered while the program has no reading cycling stage.
            var ctStage = (KeyValuePair<int[], string>?)this.cmbUsedStages.SelectedItem;
            // With no stage selected the stage choice never counts as a change.
            if (ctStage != null && !ArrayHelper.AreEqual(ctStage.Value.Key, _ctSetting.UsedStages))
                return true;
            // Remaining differences, such as edits to the per-detector rows, are left to the view
            // model.
            return _ctSetting.HasChanged();
        }
        public void AcceptChange()
        {
            // With no algorithm selected the saved name becomes null.
            string an = this.cmbAlgorithmNames.SelectedValue as string;
            var ctStage = (KeyValuePair<int[], string>?)this.cmbUsedStages.SelectedItem;

            _ctSetting.AlgorithmName = an;
            // The previous stages are kept when none is selected.
            _ctSetting.UsedStages = ctStage?.Key ?? _ctSetting.UsedStages;

            // An unchecked or indeterminate checkbox turns S-curve fitting off.
            if (this.chkUseS.IsChecked == true)
            {
                _ctSetting.IsSCurveFittingEnabled = true;
            }
            else
            {
                _ctSetting.IsSCurveFittingEnabled = false;
            }
            if (this.chkUsePassiveReference.IsChecked == true)
            {
                // The passive reference dye is written straight into Experiment.Calibration: the
                // experiment's dye name when checked, otherwise null.
                Experiment.Calibration.PassiveReferenceDyeName = Experiment.Experiment_Property.PassiveReferenceDyeName;
            }
            else
            {
                Experiment.Calibration.PassiveReferenceDyeName = null;
            }
            // Save comes last so it sees the algorithm, stages and S-curve flag assigned above.
            _ctSetting.Save();
        }
        //保存前进行验证
        public bool ValidateBeforeSave()
        {
            // No checks are made, so this control never blocks a save.
            return true;
        }
        public AnalysisSettingCategory SettingCategory
        {
            get { return AnalysisSettingCategory.Ct; }
        }

        #endregion
    }
}
