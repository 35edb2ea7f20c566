/*
 * Lists the per-well baseline overrides for each detector channel in the experiment's Ct settings
 * in a grid, and writes them back when the dialog accepts changes. Initialize wraps each stored
 * WellBaselineSetting in a view model. It pairs that view model with the assay-level view model
 * for the same channel from AssaySettingModels. So Experiment and AssaySettingModels must be set
 * before Initialize, and Initialize must run before any grid event. IsChanged and AcceptChange
 * then walk the same list, and the constructor adds Up/Down key stepping for DoubleUpDown editors.
 */
using PellaRa.BridaRa.Commons;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;
using Microsoft.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public partial class AdvAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        /// <summary>
        /// Shared by every instance and recreated by each constructor call; the public
        /// IncreaseCommand and DecreaseCommand getters return whichever command the latest
        /// construction created.
        /// </summary>
        private static RoutedCommand m_IncreaseCommand;
        private static RoutedCommand m_DecreaseCommand;

        public AdvAnalysisSettingControl()
        {
            InitializeComponent();

            //初始化属性编辑控件的键盘快捷键命令
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DoubleUpDown));
            // Class-level bindings apply to every DoubleUpDown in the application, not only those
            // inside this control: pressing Up raises IncreaseCommand, whose handler adds 1 to the
            // editor's Value.
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_IncreaseCommand, new ExecutedRoutedEventHandler(OnIncreaseCommand)));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));

            // Down mirrors Up, subtracting 1 through OnDecreaseCommand.
            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_DecreaseCommand, new ExecutedRoutedEventHandler(OnDecreaseCommand)));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));
        }

        public Experiment Experiment
        {
            get;
            set;
        }

        public IEnumerable<DetectorCtAnalysisSettingViewModel> AssaySettingModels
        {
            get;
            set;
        }

        /// <summary>
        /// Holds one view model per (channel, well) pair; the same list backs both the grid and the
        /// collection view that tracks the selected row.
        /// </summary>
        private readonly ObservableCollection<WellBaselineSettingViewModel> wellBaselineSettingList
            = new ObservableCollection<WellBaselineSettingViewModel>();

        /// <summary>
        /// Stays null until Initialize runs, so CurrentWellBaselineSettingModel cannot be read
        /// before then.
        /// </summary>
        private ICollectionView advView = null;

        /// <summary>
        /// 当前选定的阈值设置
        /// </summary>
        private WellBaselineSettingViewModel CurrentWellBaselineSettingModel
        {
            get
            {
                // Gives null when no row is current or the current item is of another type.
                return advView.CurrentItem as WellBaselineSettingViewModel;
            }
        }

        #region Event Handler
        /// <summary>
        /// 使用全局Baseline设置
        /// </summary>
        private void chkUseCtSetting_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the channel-level baseline into the selected well's row: the automatic flag
            // always, but start and end only for a manual baseline; with an automatic baseline the
            // row keeps its own start and end values.
            WellBaselineSettingViewModel current = CurrentWellBaselineSettingModel;
            current.AutomaticBaseline = current.AssaySettingViewModel.AutomaticBaseline;
            if (!current.AutomaticBaseline)
            {
                current.BaselineStart = current.AssaySettingViewModel.BaselineStart;
                current.BaselineEnd = current.AssaySettingViewModel.BaselineEnd;
            }
        }
        #endregion


        private string getWellNameWithWellIndex(int idx)
        {
            // Indexes the plate's well list directly, so a WellIndex outside its range throws.
            return Experiment.Plate.Wells[idx].Name;
        }

        public void Initialize()
        {
            // Ct设置
            // 收集所有染料的ct设置
            AnalysisSetting analysisSetting = Experiment.Analysis.Setting;
            IEnumerable<DetectorCtAnalysisSettingViewModel> ctSettings = AssaySettingModels;

            // Each assay setting is matched to its view model by both detector name and channel
            // index; First throws if AssaySettingModels has no such entry.
            foreach (CtAssayAnalysisSetting ctAssaySetting in analysisSetting.CtSetting.AssaySettings)
            {
                DetectorCtAnalysisSettingViewModel ctSetting = ctSettings.First(x => x.DetectorName == ctAssaySetting.DetectorName &&
                    x.ChannelIndex == ctAssaySetting.ChannelIndex);
                foreach (WellBaselineSetting wellBaselineSetting in ctAssaySetting.WellSettings)
                {
                    WellBaselineSettingViewModel wellBaselineSettingViewModel = new WellBaselineSettingViewModel(wellBaselineSetting, ctSetting);
                    // The label comes from the experiment's detector with the same name and that
                    // detector's assay on the same channel, again through First, which throws when
                    // either is missing.
                    wellBaselineSettingViewModel.DisplayName = Experiment.Detector_Collection.First(d => d.Name == ctAssaySetting.DetectorName).Assays.First(a => a.ChannelIndex == ctAssaySetting.ChannelIndex).GetDisplayString();
                    wellBaselineSettingViewModel.WellName = getWellNameWithWellIndex(wellBaselineSetting.WellIndex);
                    this.wellBaselineSettingList.Add(wellBaselineSettingViewModel);
                }
            }

            this.gridAdvSetting.DataContext = wellBaselineSettingList;

            this.dg_advSetting.ItemsSource = this.wellBaselineSettingList;
            // The default view over the same list supplies the CurrentItem that the checkbox
            // handler edits.
            advView = CollectionViewSource.GetDefaultView(this.dg_advSetting.ItemsSource);
        }

        public bool IsChanged()
        {
            // True as soon as any row reports a change; an empty list gives false.
            return wellBaselineSettingList.Any(s => s.HasChanged());
        }

        public void AcceptChange()
        {
            // Saves every row, changed or not.
            foreach (WellBaselineSettingViewModel wellBaselineSetting in wellBaselineSettingList)
            {
                wellBaselineSetting.Save();
            }
        }


        public bool ValidateBeforeSave()
        {
            // This tab has no cross-row checks, so it never blocks a save.
            return true;
        }

        public AnalysisSettingCategory SettingCategory
        {
            get { return AnalysisSettingCategory.Adv; }
        }




        #region Increase/Decrease command

        public static RoutedCommand IncreaseCommand
        {
            get
            {
                return m_IncreaseCommand;
            }
        }

        public static RoutedCommand DecreaseCommand
        {
            get
            {
                return m_DecreaseCommand;
            }
        }

        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender is the DoubleUpDown that the class binding fired on; any other sender is
            // ignored.
            DoubleUpDown doubleUpDown = sender as DoubleUpDown;
            if (doubleUpDown != null)
            {
                doubleUpDown.Value = doubleUpDown.Value + 1;
            }
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown doubleUpDown = sender as DoubleUpDown;
            if (doubleUpDown != null)
            {
                doubleUpDown.Value = doubleUpDown.Value - 1;
            }
        }

        #endregion

    }
}
