/*
 * Builds a tabbed analysis-settings dialog for the experiment held by ExperimentViewModel, which
 * must be set before the window loads. On load, it chooses which setting controls to show. The
 * choice depends on whether the experiment already has results, on its experiment type and, when
 * there are no results, on whether the run program has a melt stage. Every control goes through
 * AddAnalysisSettingControl, so each tab holds one IAnalysisSettingControl. Save validates the
 * controls in tab order, then accepts each changed one and records their categories in
 * ChangedSettingCategory. Closing without saving asks the user before any changes are dropped.
 */
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using MsgBoxHelper;
using PellaRa.BridaRa.View.UI.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using PellaRa.BridaRa.Services;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// AnalysisSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisSetting_W : Window
    {
        private ExperimentViewModel _ExperimentViewModel;

        /// <summary>
        /// Reads through ExperimentViewModel, so it throws if that property has not been assigned.
        /// </summary>
        public Experiment Experiment => ExperimentViewModel.Experiment;

        public ExperimentViewModel ExperimentViewModel {
            get { return _ExperimentViewModel; }
            set {
                _ExperimentViewModel = value;
            }
        }

        /// <summary>
        /// 进行此次设置修改的种类
        /// </summary>
        public AnalysisSettingCategory ChangedSettingCategory { get; private set; }

        public AnalysisSetting_W()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Closing += AnalysisSettingWindow_Closing;
        }

        private void AnalysisSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            // A save that set DialogResult true closes the window on purpose, so no prompt is
            // shown.
            if (DialogResult == true)
                return;

            if (IsSettingsChanged()) {
                // Only No closes the window and discards the changes; Yes and Cancel both cancel
                // the close and keep the dialog open.
                var result = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("AnalysisSettingWindow.SettingHasChangedSureToExitWithOutSave"));
                if (result == MsgBoxResult.No) {
                    DialogResult = false;
                } else {
                    e.Cancel = true;
                }
            }

        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is accepted unless every control validates.
            if (!ValidateBeforeSave()) return;
            SaveSettings();

            // With results, the caller gets DialogResult true and can read ChangedSettingCategory.
            // Without results, the window just closes, and the Closing handler prompts only if a
            // control still reports a change after AcceptChange.
            if (this.Experiment.HasResult()) {
                this.DialogResult = true;
            } else {
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var experimentType = Experiment.Experiment_Property.ExperimentType;

            // Ensures the experiment has a setting before any control is created and initialised.
            if (Experiment.Analysis.Setting == null)
                Experiment.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(Experiment);

            // A tab added later with IsSelected set takes the selection from earlier ones, so the
            // last such tab added is the one shown first.
            if (Experiment.HasResult()) {
                if (Experiment.HasQuanResult()) {
                    {
                        var ctAnalysisSettingControl = new CtAnalysisSettingControl();
                        ctAnalysisSettingControl.Experiment = this.Experiment;
                        AddAnalysisSettingControl(ctAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Ct.Title"));

                        // Receives the Ct control's AssaySettingModels, so it must be created
                        // after the Ct control.
                        var advAnalysisSettingCtrl = new AdvAnalysisSettingControl();
                        advAnalysisSettingCtrl.Experiment = this.Experiment;
                        advAnalysisSettingCtrl.AssaySettingModels = ctAnalysisSettingControl.AssaySettingModels;
                        AddAnalysisSettingControl(advAnalysisSettingCtrl, I18nHelper.GetMessage("AnalysisSettingWindow.Adv.Title"));

                        // The advanced tab is shown only while the chosen algorithm allows
                        // baseline editing; a null algorithm hides it.
                        ctAnalysisSettingControl.AlgorithmAlgChanged = x => {
                            if (x != null && x.CanEditBaseline) {
                                advAnalysisSettingCtrl.Visibility = Visibility.Visible;
                            } else {
                                advAnalysisSettingCtrl.Visibility = Visibility.Collapsed;
                            }
                        };

                        // Standard-curve settings apply to absolute quantitation, relative
                        // quantitation and gene scanning.
                        if (experimentType == ExperimentType.AbsoluteQuantitation
                            || experimentType == ExperimentType.RelativeQuantitation
                            || experimentType == ExperimentType.GeneScanning) {
                            var stdCurveAnalysisSettingControl = new StdCurveAnalysisSettingControl();
                            stdCurveAnalysisSettingControl.Experiment = this.Experiment;
                            AddAnalysisSettingControl(stdCurveAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Std.Title"));
                        }

                        // For relative quantitation the relative tab becomes the selected tab,
                        // unless a melt or HRM tab is added after it.
                        if (experimentType == ExperimentType.RelativeQuantitation && Experiment.HasQuanResult()) {
                            var rqAnalysisSettingControl = new RqAnalysisSettingControl();
                            rqAnalysisSettingControl.Experiment = this.Experiment;
                            var tabItem = AddAnalysisSettingControl(rqAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Relative.Title"));
                            tabItem.IsSelected = true;
                        }
                        if (experimentType == ExperimentType.SnpGenotyping) {
                            var snpAnalysisSettingControl = new SnpAnalysisSettingControl();
                            snpAnalysisSettingControl.Experiment = this.Experiment;
                            var tabItem = AddAnalysisSettingControl(snpAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Snp.Title"));
                            tabItem.IsSelected = true;
                        }
                    }
                }
                // Melt results add one tab: HRM settings for gene scanning and ordinary melt
                // settings for every other type. Either one becomes the selected tab.
                if (Experiment.HasMeltResult()) {
                    if (experimentType == ExperimentType.GeneScanning) {
                        var hrmAnalysisSettingControl = new HRMAnalysisSettingControl();
                        hrmAnalysisSettingControl.Experiment = Experiment;
                        var tabItem = AddAnalysisSettingControl(hrmAnalysisSettingControl, I18nHelper.GetMessage("HRMAnalysisSettingControl.Title"));
                        tabItem.IsSelected = true;

                    } else {
                        var meltAnalysisSettingControl = new MeltAnalysisSettingControl();
                        meltAnalysisSettingControl.Experiment = Experiment;
                        var tabItem = AddAnalysisSettingControl(meltAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Melt.Title"));
                        tabItem.IsSelected = true;
                    }
                }
            } else {
                // no results
                {
                    // Without results, the Ct tab is always added and selected first, and the
                    // advanced tab is not offered in this branch.
                    var ctAnalysisSettingControl = new CtAnalysisSettingControl();
                    ctAnalysisSettingControl.Experiment = this.Experiment;
                    var ctabItem = AddAnalysisSettingControl(ctAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Ct.Title"));
                    ctabItem.IsSelected = true;

                    if (experimentType == ExperimentType.AbsoluteQuantitation
                            || experimentType == ExperimentType.RelativeQuantitation
                            || experimentType == ExperimentType.GeneScanning) {
                        var stdCurveAnalysisSettingControl = new StdCurveAnalysisSettingControl();
                        stdCurveAnalysisSettingControl.Experiment = this.Experiment;
                        AddAnalysisSettingControl(stdCurveAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Std.Title"));
                    }
                    if (experimentType == ExperimentType.RelativeQuantitation) {
                        var rqAnalysisSettingControl = new RqAnalysisSettingControl();
                        rqAnalysisSettingControl.Experiment = this.Experiment;
                        var tabItem = AddAnalysisSettingControl(rqAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Relative.Title"));
                        tabItem.IsSelected = true;
                    }
                    if (experimentType == ExperimentType.SnpGenotyping) {
                        var snpAnalysisSettingControl = new SnpAnalysisSettingControl();
                        snpAnalysisSettingControl.Experiment = this.Experiment;
                        var tabItem = AddAnalysisSettingControl(snpAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Snp.Title"));
                        tabItem.IsSelected = true;
                    }

                    // Without results, a melt or HRM tab is offered only when the run program
                    // contains at least one melt-curve stage.
                    var hasMeltStage = false;
                    foreach (var stage in Experiment.Run_Program.Stages) {
                        if (stage.StageType == RunStageType.MeltCurve) {
                            hasMeltStage = true;
                        }
                    }
                    if (experimentType == ExperimentType.GeneScanning) {
                        if (hasMeltStage) {
                            var hrmAnalysisSettingControl = new HRMAnalysisSettingControl();
                            hrmAnalysisSettingControl.Experiment = Experiment;
                            var tabItem = AddAnalysisSettingControl(hrmAnalysisSettingControl, I18nHelper.GetMessage("HRMAnalysisSettingControl.Title"));
                            tabItem.IsSelected = true;
                        }

                    } else {
                        if (hasMeltStage) {
                            var meltAnalysisSettingControl = new MeltAnalysisSettingControl();
                            meltAnalysisSettingControl.Experiment = Experiment;
                            var tabItem = AddAnalysisSettingControl(meltAnalysisSettingControl, I18nHelper.GetMessage("AnalysisSettingWindow.Melt.Title"));
                            tabItem.IsSelected = true;
                        }
                    }

                }

            }

        }

        /// <summary>
        /// Wraps a setting control in a new tab. The control must also be a UserControl for the
        /// margin cast. Initialize runs inside this method after the tab is added, so callers set
        /// Experiment, and AssaySettingModels for the advanced control, before calling.
        /// </summary>
        private System.Windows.Controls.TabItem AddAnalysisSettingControl(IAnalysisSettingControl ctrl, string title)
        {
            var item = new System.Windows.Controls.TabItem();
            item.Header = title;
            ((System.Windows.Controls.UserControl)ctrl).Margin = new Thickness(10);
            item.Content = ctrl;
            ctrlTab.Items.Add(item);
            ctrl.Initialize();
            return item;
        }

        private bool IsSettingsChanged()
        {
            var settingControls = GetSettingControls();
            // Any stops at the first control that reports a change.
            return settingControls.Any(x => x.IsChanged());
        }

        private bool ValidateBeforeSave()
        {
            var settingControls = GetSettingControls();
            // tabIndex matches each control's tab because GetSettingControls returns controls in
            // tab order, one per tab.
            var tabIndex = 0;
            foreach (var ctrl in settingControls) {
                // On the first failure, that control's tab is selected and later controls are not
                // validated. A collapsed advanced tab is still validated and can be selected here.
                if (!ctrl.ValidateBeforeSave()) {
                    ((System.Windows.Controls.TabItem)ctrlTab.Items[tabIndex]).IsSelected = true;
                    return false;
                }
                tabIndex++;
            }
            return true;
        }

        private void SaveSettings()
        {
            var settingControls = GetSettingControls();
            // Reset so that categories from an earlier save do not carry over.
            ChangedSettingCategory = default;
            foreach(var ctrl in settingControls) {
                if (ctrl.IsChanged()) {
                    // For example, if two controls with categories A and B changed, the result is
                    // A | B. Unchanged controls add nothing and skip AcceptChange.
                    ChangedSettingCategory |= ctrl.SettingCategory;
                    ctrl.AcceptChange();
                }
            }
        }

        private IEnumerable<IAnalysisSettingControl> GetSettingControls()
        {
            // ToArray takes a snapshot of the tabs' contents. The cast holds for tabs added
            // through AddAnalysisSettingControl.
            return ctrlTab.Items.Cast<System.Windows.Controls.TabItem>().Select(x => (IAnalysisSettingControl)x.Content).ToArray();
        }

        #region 窗口拖动功能
        //窗口拖动 
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // 窗体拖动
            if (e.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }

        // 关闭Window
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through the Closing handler, so unsaved changes still prompt.
            this.Close();
        }
        #endregion

    }
}
