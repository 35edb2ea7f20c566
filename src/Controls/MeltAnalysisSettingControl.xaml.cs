/*
 * Melt analysis settings page. Initialize copies the experiment's melt setting into per-assay view
 * models, one fitting checkbox and two combo boxes. IsChanged compares those controls with the
 * stored setting, and AcceptChange writes them back. Experiment must be set before Initialize, and
 * Initialize must run before IsChanged, AcceptChange or the checkbox handler, because they cast
 * the grid's ItemsSource. The constructor also binds the Up and Down keys on the DoubleUpDown
 * class to steps of one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// MeltAnalysisSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class MeltAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        /// <summary>
        /// These are static and shared by all instances. Each constructor creates new commands and
        /// registers further class-level bindings for them, and the public properties return the
        /// latest ones.
        /// </summary>
        private static RoutedCommand m_IncreaseCommand;
        private static RoutedCommand m_DecreaseCommand;

        public MeltAnalysisSettingControl()
        {
            InitializeComponent();
            // Class bindings apply to every DoubleUpDown in the application, not only those inside
            // this control.
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_IncreaseCommand, new ExecutedRoutedEventHandler(OnIncreaseCommand)));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));
            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_DecreaseCommand, new ExecutedRoutedEventHandler(OnDecreaseCommand)));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));
        }

        public Experiment Experiment { get; set; }

        #region IAnalysisSettingControl Members

        public void Initialize()
        {
            // Expects at least one assay setting, because First throws on an empty list.
            MeltAnalysisSetting analysisSetting = Experiment.Analysis.Setting.MeltSetting;
            dgAssays.ItemsSource = analysisSetting.AssaySettings.Select(x => new MeltAssayAnalysisSettingViewModel(x)).ToList();
            this.gridAssays.DataContext = dgAssays.ItemsSource;

            // One checkbox stands for all assays. It shows the first assay's Used flag, and
            // AcceptChange writes its value to every assay.
            chkUseAdvanceFitting.IsChecked = analysisSetting.AssaySettings.First().Used;


            //UsedStageIndexes
            var runStageIndexes = Experiment.GetCanAnalyzedMeltStageIndexesBefore();
            // Pairs each zero-based stage index with a label numbered from one, so index 2 is
            // shown as stage 3.
            var list = new List<KeyValuePair<short, string>>();
            foreach (var i in runStageIndexes)
                list.Add(new KeyValuePair<short, string>(i, I18nHelper.GetMessage("AnalysisSettingWindow.RunStage") + " " + (i + 1)));
            cmbUsedStageIndexes.ItemsSource = list;
            cmbUsedStageIndexes.SelectedValue = analysisSetting.UsedStageIndex;


            //DerivativeMethod
            cmbDerivativeMethod.ItemsSource = AppCommon.DerivativeMethods;
            cmbDerivativeMethod.SelectedValue = analysisSetting.DerivativeMethodKey;

        }

        public bool IsChanged()
        {
            // Compares only against the first assay, as Initialize did when filling the checkbox.
            // An indeterminate checkbox counts as false.
            if (Experiment.Analysis.Setting.MeltSetting.AssaySettings.First().Used != chkUseAdvanceFitting.IsChecked.GetValueOrDefault()) return true;
            if ((short)cmbUsedStageIndexes.SelectedValue != Experiment.Analysis.Setting.MeltSetting.UsedStageIndex) return true;
            if ((short)cmbDerivativeMethod.SelectedValue != Experiment.Analysis.Setting.MeltSetting.DerivativeMethodKey) return true;
            // The cast relies on Initialize having set ItemsSource to a List of these view models.
            var assaysViewModels = (List<MeltAssayAnalysisSettingViewModel>)dgAssays.ItemsSource;
            foreach (var assaySetting in assaysViewModels)
            {
                if (assaySetting.IsChanged()) return true;
            }
            return false;

        }

        public void AcceptChange()
        {
            // The checkbox value is pushed into each assay view model before that model accepts,
            // so the Used flag is saved along with the assay's other edits.
            bool isChecked = chkUseAdvanceFitting.IsChecked.GetValueOrDefault();
            var assaysViewModels = (List<MeltAssayAnalysisSettingViewModel>)dgAssays.ItemsSource;
            foreach (var assaySetting in assaysViewModels)
            {
                assaySetting.Used = isChecked;
                assaySetting.AcceptChange();
            }
            // The casts expect the combo boxes' SelectedValue to hold short values.
            Experiment.Analysis.Setting.MeltSetting.UsedStageIndex = (short)this.cmbUsedStageIndexes.SelectedValue;
            Experiment.Analysis.Setting.MeltSetting.DerivativeMethodKey = (short)this.cmbDerivativeMethod.SelectedValue;
 
        }

        public bool ValidateBeforeSave()
        {
            return true;
        }

        public AnalysisSettingCategory SettingCategory { get { return AnalysisSettingCategory.Melt; } }
        /// <summary>
        /// Each time the box is checked, the grid selection moves to the first assay.
        /// </summary>
        private void chkUseAdvanceFitting_Checked(object sender, RoutedEventArgs e)
        {
            var assays = (List<MeltAssayAnalysisSettingViewModel>)dgAssays.ItemsSource;
            this.dgAssays.SelectedItem = assays.First();
        }
        #endregion

        #region IncreaseCommand routed command property
        public static RoutedCommand IncreaseCommand
        {
            get { return m_IncreaseCommand; }
        }

        public static RoutedCommand DecreaseCommand
        {
            get { return m_DecreaseCommand; }
        }
        #endregion

        #region DecreaseCommand routed command property
        /// <summary>
        /// Fires for any focused DoubleUpDown through the class binding. Any sender that is not a
        /// DoubleUpDown is ignored, and a matching one is stepped by exactly one.
        /// </summary>
        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown upDown = sender as DoubleUpDown;
            if (upDown != null)
            {
                upDown.Value = upDown.Value + 1;
            }
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown upDown = sender as DoubleUpDown;
            if (upDown != null)
            {
                upDown.Value = upDown.Value - 1;
            }
        }
        #endregion

    }
}
