/*
 * Edits the HRM analysis settings. Initialize wraps each assay setting of Experiment in a view
 * model and binds the list to the grid. Selecting a row sets the advanced-fitting checkbox and
 * enables or disables the PreMelt and PostMelt controls from that row's Used flag. Toggling the
 * checkbox writes Used back to the rows with the selected row's DisplayName. Experiment must be
 * assigned before Initialize runs, and Initialize must run before the other members, because they
 * cast the grid's ItemsSource to a List.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Windows.Controls;
using MsgBoxHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;


namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// HRMAnalysisSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class HRMAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        public HRMAnalysisSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each pre-melt and post-melt range must be at least 0.2 wide, and the gap between them at
        /// least 0.5.
        /// </summary>
        private const double LineSpaceLength = 0.2;
        private const double SpaceLength = 0.5;
        /// <summary>
        /// Differences are rounded to 3 decimals before they are compared. A width such as 60.3 -
        /// 60.1 can come out just under 0.2 as a double, and rounding makes it pass.
        /// </summary>
        private const int RoundCount = 3;

        public Experiment Experiment { get; set; }
        /// <summary>
        /// Only dg_target_SelectionChanged assigns this field. Window_Loaded and the checkbox
        /// handler read its DisplayName.
        /// </summary>
        private HRMAssayAnalysisSettingViewModel selectedItem;

        /// <summary>
        /// Handles only the Used == true case, so on load a manual-region row leaves the checkbox
        /// and region controls in their current state.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var chooseAssayRegions = (List<HRMAssayAnalysisSettingViewModel>)dgHRMAssays.ItemsSource;
            for (int i = 0; i < chooseAssayRegions.Count(); i++)
            {
                if (chooseAssayRegions[i].DisplayName == selectedItem.DisplayName)
                {
                    if (chooseAssayRegions[i].Used == true)
                    {
                        chkUseAdvanceFitting.IsChecked = true;
                        PreMelt.IsEnabled = false;
                        PostMelt.IsEnabled = false;
                    }
                }
            }

        }
        public void Initialize()
        {
            var setting = Experiment.Analysis.Setting.HRMSetting;

            //加载引物类型列表
            dgHRMAssays.ItemsSource = setting.HRMAssaySettings.Select(x => new HRMAssayAnalysisSettingViewModel(x)).ToList();
            gridAssays.DataContext = dgHRMAssays.ItemsSource;

            // The checkbox starts from the first assay's Used flag. First throws if there are no
            // HRM assay settings.
            chkUseAdvanceFitting.IsChecked = setting.HRMAssaySettings.First().Used;

            // 初始化熔解阶段列表
            var meltStages = Experiment.GetCanAnalyzedMeltStageIndexes();
            var items = new List<KeyValuePair<short, string>>();
            foreach (var meltStage in meltStages)
                items.Add(new KeyValuePair<short, string>(meltStage, I18nHelper.GetMessage("AnalysisSettingWindow.RunStage") + " " + (meltStage + 1)));
        }

        /// <summary>
        /// Returns true as soon as any row reports a change. An empty list gives false.
        /// </summary>
        public bool IsChanged()
        {
            var chooseAssayRegions = (List<HRMAssayAnalysisSettingViewModel>)dgHRMAssays.ItemsSource;
            foreach (var region in chooseAssayRegions)
                if (region.IsChanged())
                    return true;

            return false;
        }

        /// <summary>
        /// Only rows with Used == false, which use manual regions, are checked. The first failed
        /// check shows its message and returns false, so later rows are not examined.
        /// </summary>
        public bool ValidateBeforeSave()
        {
            var chooseAssayRegions = (List<HRMAssayAnalysisSettingViewModel>)dgHRMAssays.ItemsSource;
            for (int i = 0; i < chooseAssayRegions.Count; i++)
            {
                if (chooseAssayRegions[i].Used==false)
                {
                    var meltResult = Experiment.Analysis.Result.MeltResult.AssayResults;
                    // The temperature bounds are those of the first well result of this row's
                    // assay; every well of one melt stage shares them.
                    var wcResult = meltResult.Where(r => r.DetectorName == chooseAssayRegions[i].DisplayName).SelectMany(r => r.WcResults).First();
                    double minTemp = wcResult.StartTemp; //最小温度
                    double maxTemp = wcResult.EndTemp; // 最大温度
                    // Empty or non-numeric text in any region field is reported before the
                    // values are parsed below.
                    double parsedValue;
                    if (!double.TryParse(chooseAssayRegions[i].PreMeltStart, out parsedValue) || !double.TryParse(chooseAssayRegions[i].PreMeltStop, out parsedValue))
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PreMelt"));
                        return false;
                    }
                    if (!double.TryParse(chooseAssayRegions[i].PostMeltStart, out parsedValue) || !double.TryParse(chooseAssayRegions[i].PostMeltStop, out parsedValue))
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PostMelt"));
                        return false;
                    }
                    // These three checks together require PreStart < PreStop < PostStart <
                    // PostStop, with equal values rejected. For example, 60, 62, 80 and 82 pass.
                    if (double.Parse(chooseAssayRegions[i].PreMeltStart) >= double.Parse(chooseAssayRegions[i].PreMeltStop))
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PreMelt"));
                        return false;
                    }
                    if (double.Parse(chooseAssayRegions[i].PreMeltStop) >= double.Parse(chooseAssayRegions[i].PostMeltStart))
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PreStopGreaterThanPostStart"));
                        return false;
                    }
                    if (double.Parse(chooseAssayRegions[i].PostMeltStart) >= double.Parse(chooseAssayRegions[i].PostMeltStop))
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PostMelt"));
                        return false;
                    }
                    // The region must lie inside the well's temperature span. A value exactly
                    // equal to StartTemp or EndTemp is accepted.
                    if (double.Parse(chooseAssayRegions[i].PreMeltStart) < minTemp || double.Parse(chooseAssayRegions[i].PostMeltStop)>maxTemp)
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PreStartPostStopNotInRange"));
                        return false;
                    }
                    // Each region must be at least 0.2 wide after rounding. For example, 60.0 to
                    // 60.1 fails.
                    if (Math.Round(double.Parse(chooseAssayRegions[i].PreMeltStop) - double.Parse(chooseAssayRegions[i].PreMeltStart), RoundCount) < LineSpaceLength || Math.Round(double.Parse(chooseAssayRegions[i].PostMeltStop) - double.Parse(chooseAssayRegions[i].PostMeltStart), RoundCount) < LineSpaceLength)
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PreDifPostDif"));
                        return false;
                    }
                    // The gap from PreMeltStop to PostMeltStart must be at least 0.5. For example,
                    // 62.0 and 62.4 leave 0.4 and fail.
                    if (Math.Round(double.Parse(chooseAssayRegions[i].PostMeltStart) - double.Parse(chooseAssayRegions[i].PreMeltStop), RoundCount) < SpaceLength)
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("HRMAnalysisSettingControl.Set.Error.PreStopPostStartDif"));
                        return false;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// The checkbox handler has already written Used to the rows. This method passes the commit
        /// to each row's own AcceptChange.
        /// </summary>
        public void AcceptChange()
        {
            var chkUseAdvanceFittingbox = chkUseAdvanceFitting.IsChecked.GetValueOrDefault();
            var chooseAssayRegions = (List<HRMAssayAnalysisSettingViewModel>)dgHRMAssays.ItemsSource;
            foreach (var region in chooseAssayRegions)
            {
                region.AcceptChange();
            }
        }

        public AnalysisSettingCategory SettingCategory { get { return AnalysisSettingCategory.HRMAnalysis; } }

        private void dg_target_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With single selection this takes the newly added row. AddedItems is empty when the
            // selection is cleared, so the handler returns then.
            if (e.AddedItems.Count == 0)
                return;
            selectedItem = (HRMAssayAnalysisSettingViewModel)e.AddedItems[0];
            var chooseAssayRegions = (List<HRMAssayAnalysisSettingViewModel>)dgHRMAssays.ItemsSource;
            // Unlike Window_Loaded, both branches set the controls here, so selecting a
            // manual-region row unchecks the box and re-enables the region inputs.
            for (int i = 0; i < chooseAssayRegions.Count(); i++)
            {
                if (chooseAssayRegions[i].DisplayName == selectedItem.DisplayName)
                {
                    if (chooseAssayRegions[i].Used==true)
                    {
                        chkUseAdvanceFitting.IsChecked = true;
                        PreMelt.IsEnabled = false;
                        PostMelt.IsEnabled = false;
                    }
                    else
                    {
                        chkUseAdvanceFitting.IsChecked = false;
                        PreMelt.IsEnabled=true;
                        PostMelt.IsEnabled = true;
                    }

                }
            }
        }

        /// <summary>
        /// The handler branches on the checkbox's current value, so it handles both states. It
        /// changes only rows whose DisplayName equals the selected row's.
        /// </summary>
        private void chkUseAdvanceFitting_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            var chkUseAdvanceFittingbox = chkUseAdvanceFitting.IsChecked.GetValueOrDefault();
            var chooseAssayRegions = (List<HRMAssayAnalysisSettingViewModel>)dgHRMAssays.ItemsSource;
            var setting = Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings;
            if (chkUseAdvanceFittingbox==true)
            {
                for (int i = 0; i < chooseAssayRegions.Count(); i++)
                {
                    if (chooseAssayRegions[i].DisplayName == selectedItem.DisplayName)
                    {
                        chooseAssayRegions[i].Used = true;
                        PreMelt.IsEnabled = false;
                        PostMelt.IsEnabled = false;
                    }
                }
            }
            else
            {
                PreMelt.IsEnabled = true;
                PostMelt.IsEnabled = true;
                for (int i = 0; i < chooseAssayRegions.Count(); i++)
                {
                    if (chooseAssayRegions[i].DisplayName == selectedItem.DisplayName)
                    {
                        chooseAssayRegions[i].Used = false;
                    }
                }
            }


        }
    }
}
