/*
 * Shows the analysis of one plate well as a cell. The cell has one text row per used channel (Ct
 * and concentration, or melt peak temperatures and derivatives) coloured by dye, task type icons
 * and the well name. Setting WellDetail runs setDataContext. That pads the view model's
 * DisplayItems list in place to one row per used channel, fills each row's strings, binds the item
 * controls and subscribes to the view model's PropertyChanged. After that, changes to
 * DisplayedTaskType or DisplayedDyes blank or restore rows through setDisplyStrings. The tooltip
 * is rebuilt from the current rows each time it opens, so it never caches stale results.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Commons.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// analysiswell.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisWell : UserControl
    {
        /// <summary>
        /// Registered under the name "WellDetail". The callback fires whenever a different value is
        /// set, not for the initial null default.
        /// </summary>
        public static readonly DependencyProperty WellDetailDependency =
            DependencyProperty.Register("WellDetail", typeof(AnalysisWellCellDspViewModel),
            typeof(AnalysisWell), new PropertyMetadata(null, ContentChangedCallback));

        /// <summary>
        /// Reads through WellDetail, so WellDetail must be set before any method that uses
        /// Experiment runs.
        /// </summary>
        public Experiment Experiment
        {
            get
            {
                return WellDetail.Experiment;
            }
        }

        /// <summary>
        /// WELL对象
        /// </summary>
        public AnalysisWellCellDspViewModel WellDetail
        {
            get
            {
                return (AnalysisWellCellDspViewModel)GetValue(WellDetailDependency);
            }
            set
            {
                SetValue(WellDetailDependency, value);
            }
        }

        /// <summary>
        /// WELL对象任务侦听
        /// </summary>
        /// <param name="property"></param>
        /// <param name="args"></param>
        private static void ContentChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            AnalysisWell _AnalysisWell = (AnalysisWell)property;
            _AnalysisWell.setDataContext();
        }

        private List<AnalysisWellCellRowDspViewModel> DisplayItems
        {
            get
            {
                return WellDetail.DisplayItems;
            }
        }

        /// <summary>
        /// The first row with data. Its detector name heads the tooltip, and when it is null no
        /// tooltip is shown.
        /// </summary>
        private AnalysisWellCellRowDspViewModel FirstNotEmptyModel
        {
            get
            {
                return DisplayItems.FirstOrDefault(m => !m.IsEmpty);
            }
        }

        /// <summary>
        /// 添加侦听
        /// </summary>
        private void setDataContext()
        {
            try
            {
                // A well with no tasks returns here, so nothing is bound and no PropertyChanged
                // handler is attached.
                if (WellDetail.Well.Tasks == null || WellDetail.Well.Tasks.Count <= 0)
                {
                    return;
                }
                // Padding runs before strings are filled and the list is bound, so placeholder
                // rows appear in the ItemsSource too.
                PopulateEmptyResults();

                foreach (var itme in DisplayItems)
                {
                    // Omitted-well rows and empty rows keep their current strings and colour.
                    if (itme.Well.Omit)
                    {
                        continue;
                    }
                    if (itme.IsEmpty)
                    {
                        continue;
                    }
                    //设置文字
                    resetDisplayString(itme, true);
                    //设置颜色
                    itme.TextColor = DyeColorHelper.GetDyeColor(Experiment, itme.Assay.Dye);
                }
                //设置文字
                icDetails.ItemsSource = DisplayItems;
                //设置图片
                var tasks = new Dictionary<String, Object>();
                if (WellDetail.Well.Tasks.Count > 0 && !WellDetail.Well.Omit)
                {
                    // Icons come only from the first task group's assay tasks. They are
                    // deduplicated by localized name, so task types sharing one localized text
                    // show a single icon.
                    foreach (AssayTask task in WellDetail.Well.Tasks[0].AssayTasks)
                    {
                        String localizationString = task.TaskType.GetLocalizationString();
                        if (!tasks.ContainsKey(localizationString))
                            tasks.Add(localizationString, TaskHelper.GetImage(task.TaskType));
                    }
                    icImgTaskType.ItemsSource = tasks;
                }
                //设置样本名称
                if (!WellDetail.Well.Omit) txbWellName.Text = WellDetail.Well.Name;

                //侦听属性变化
                WellDetail.PropertyChanged += WellDetail_PropertyChanged;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds DisplayItems as one row per used channel, in channel order. Used channels are
        /// compared 1-based (i + 1) while Assay.ChannelIndex is matched 0-based (i). For example,
        /// with used channels {1, 3}, the maximum is 3. i = 0 keeps the ChannelIndex 0 row or adds
        /// a new row built from WellDetail. i = 1 is skipped because channel 2 is unused. i = 2
        /// takes ChannelIndex 2. Rows on unused channels are dropped. If no channel is used, Max
        /// throws on the empty sequence and the catch leaves the list unchanged.
        /// </summary>
        private void PopulateEmptyResults()
        {
            try
            {
                var maxChannel = Experiment.GetPlateUsedChannels().Max();

                var temp = new List<AnalysisWellCellRowDspViewModel>();

                for (int i = 0; i < maxChannel; i++)
                {
                    var item = DisplayItems.FirstOrDefault(d => d.Assay.ChannelIndex == i);

                    if (!Experiment.GetPlateUsedChannels().Contains((byte)(i + 1)))
                    {
                        continue;
                    }

                    if (item == null)
                    {
                        var assay = new AnalysisWellCellRowDspViewModel(WellDetail);
                        temp.Add(assay);
                    }
                    else
                    {
                        temp.Add(item);
                    }
                }
                // The list is refilled in place because DisplayItems is the view model's own list
                // and has no setter here.
                DisplayItems.Clear();
                foreach (var t in temp)
                {
                    DisplayItems.Add(t);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 判断配置文件属性变化
        /// </summary>
        private void WellDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = sender as AnalysisWellCellDspViewModel;
            // Only changes to the displayed task types or dyes affect the rows. Other property
            // changes are ignored.
            if (e.PropertyName == "DisplayedTaskType" || e.PropertyName == "DisplayedDyes")
            {
                setDisplyStrings(model);
            }
        }


        /// <summary>
        /// 设置控件删除和锁定
        /// </summary>
        /// <param name="model"></param>
        private void setDisplyStrings(AnalysisWellCellDspViewModel model)
        {
            foreach (var item in DisplayItems)
            {
                // Rows whose well has no tasks are not touched, so they keep their current
                // strings.
                if (item.Well.Tasks.Count <= 0)
                {
                    continue;
                }
                // Distinct task types gathered across all of the row's well's task groups. The row
                // passes this test if any of them is currently displayed.
                var taskList = item.Well.Tasks.SelectMany(t => t.AssayTasks.Select(at => at.TaskType)).Distinct().ToList();
                var equalTask = model.DisplayedTaskType.Any(m => taskList.Contains(m));
                // A row is blanked when its well is omitted, none of its well's task types is in the
                // displayed set, it has no assay, or its dye name is not among the displayed dyes.
                if (item.Well.Omit || !equalTask || item.Assay == null || model.DisplayedDyes.Where(d => d == item.Assay.DyeName).Count() == 0)
                {
                    resetDisplayString(item, false);
                }
                else
                {
                    resetDisplayString(item, true);
                }
            }
        }

        /// <summary>
        /// A row shows text only when show is true and the row is not empty. Without an analysis
        /// result, each melt peak takes one line: temperature on the left rounded to 1 decimal,
        /// derivative on the right rounded to 2. For example, peaks (82.34, 0.456) and (76.1, 0.2)
        /// give "82.3\r\n76.1" and "0.46\r\n0.2". With a result, only positive values are written,
        /// so a Ct of 0 leaves the left string as it was. A Ct of 24.567 shows as "24.57".
        /// </summary>
        private void resetDisplayString(AnalysisWellCellRowDspViewModel item, Boolean show)
        {
            if (show && !item.IsEmpty)
            {
                if (item.AnalysisResult == null)
                {
                    if (item.MeltPeaks != null && item.MeltPeaks.Length > 0)
                    {
                        item.DisplayStringLeft = String.Join("\r\n", item.MeltPeaks.Select(x => Math.Round(x.Temp, 1)));
                        item.DisplayStringRight = String.Join("\r\n", item.MeltPeaks.Select(x => Math.Round(x.Derivative, 2)));
                    }
                    else
                    {
                        item.DisplayStringLeft = "";
                        item.DisplayStringRight = "";
                    }
                }
                else
                {
                    if (item.AnalysisResult.Concentration > 0)
                        item.DisplayStringRight = ConcentrationHelper.Format(item.AnalysisResult.Concentration);

                    if (item.AnalysisResult.Ct > 0)
                        item.DisplayStringLeft = item.AnalysisResult.Ct.ToString("0.##");
                }
            }
            else
            {
                item.DisplayStringLeft = "";
                item.DisplayStringRight = "";
            }
        }

        public AnalysisWell()
        {
            InitializeComponent();
            // Hooking ToolTipOpening builds the tooltip lazily from the current data each time it
            // opens.
            mainGrid.ToolTipOpening += mainGrid_ToolTipOpening;
        }

        private void mainGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            createTooltip();
        }

        /// <summary>
        /// The resource "analysisWellTooltipDt" must be a DataTemplate whose root is a DockPanel.
        /// When there is no non-empty row the model is null and the tooltip is removed.
        /// </summary>
        private void createTooltip()
        {
            var str = getToolTipStr();
            var dt = this.FindResource("analysisWellTooltipDt") as DataTemplate;
            var panel = dt.LoadContent() as DockPanel;

            var tooltipModel = getToolTipModel();
            panel.DataContext = tooltipModel;
            if (tooltipModel != null)
            {
                mainGrid.ToolTip = panel;
            }
            else
            {
                mainGrid.ToolTip = null;
            }
        }

        /// <summary>
        /// Builds a plain-text form: a header of well name and first detector, then one line per
        /// non-empty row. Each line gives Ct when above 0 and concentration when above 1, or the
        /// melt peaks if there is no result.
        /// </summary>
        private String getToolTipStr()
        {
            var sb = new StringBuilder();
            if (WellDetail.DisplayItems != null && WellDetail.DisplayItems.Count > 0 && FirstNotEmptyModel != null)
            {
                sb.AppendLine(WellDetail.Well.Name + "    " + FirstNotEmptyModel.Assay.Detector.Name);
                foreach (var item in WellDetail.DisplayItems)
                {
                    if (item.IsEmpty)
                    {
                        continue;
                    }
                    sb.Append(item.Assay.GetAssayName());
                    if (item.AnalysisResult != null)
                    {
                        if (item.AnalysisResult.Ct > 0)
                        {
                            sb.Append(" CT:" + item.AnalysisResult.Ct.ToString("0.##"));
                        }
                        if (item.AnalysisResult.Concentration > 1)
                        {
                            sb.Append(I18nHelper.GetMessage("SetupView.SetupPlate.CalculatedConcentration") + ":" + ConcentrationHelper.Format(item.AnalysisResult.Concentration));
                        }
                    }
                    else
                    {
                        AddMeltTooltip(item, sb);
                    }
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Produces the bound tooltip model: a header of well name, four spaces and the first
        /// non-empty row's detector name, then one detail per non-empty row. In the tooltip,
        /// concentration appears only above 1, while the cell text shows it above 0. A row's icon
        /// comes from the first assay task whose assay equals the row's assay, and a row with no
        /// such task gets no image.
        /// </summary>
        private AnalysisWellTooltipModel getToolTipModel()
        {
            AnalysisWellTooltipModel model = null;
            if (WellDetail.DisplayItems != null && WellDetail.DisplayItems.Count > 0 && FirstNotEmptyModel != null)
            {
                model = new AnalysisWellTooltipModel();
                var taskDetails = new List<AnalysisWellTooltipDetailModel>();
                model.DetailList = taskDetails;
                model.Text = WellDetail.Well.Name + "    " + FirstNotEmptyModel.Assay.Detector.Name;
                foreach (var item in WellDetail.DisplayItems)
                {
                    if (item.IsEmpty)
                    {
                        continue;
                    }
                    var detail = new AnalysisWellTooltipDetailModel();
                    var sb = new StringBuilder();
                    sb.Append(item.Assay.GetAssayName());
                    if (item.AnalysisResult != null)
                    {
                        if (item.AnalysisResult.Ct > 0)
                        {
                            sb.Append(" CT:" + item.AnalysisResult.Ct.ToString("0.##"));
                        }
                        if (item.AnalysisResult.Concentration > 1)
                        {
                            sb.Append(" " + I18nHelper.GetMessage("SetupView.SetupPlate.CalculatedConcentration") + ":" + ConcentrationHelper.Format(item.AnalysisResult.Concentration));
                        }
                    }
                    else
                    {
                        AddMeltTooltip(item, sb);
                    }
                    detail.DetailText = sb.ToString();
                    var tasks = item.Well.Tasks.SelectMany(t => t.AssayTasks);
                    var task = tasks.FirstOrDefault(at => at.Assay.AreEqual(item.Assay));
                    if (task != null)
                    {
                        detail.Image = TaskHelper.GetImage(task.TaskType);
                    }
                    taskDetails.Add(detail);
                }
            }
            return model;
        }

        private static void AddMeltTooltip(AnalysisWellCellRowDspViewModel item, StringBuilder sb)
        {
            // Adds nothing when MeltPeaks is null; each extra peak starts a new line repeating the
            // assay name so every line reads on its own.
            for (int intPeak = 0; item.MeltPeaks != null && intPeak < item.MeltPeaks.Length; intPeak++)
            {
                if (intPeak > 0)
                {
                    sb.AppendLine();
                    sb.Append(item.Assay.GetAssayName());
                }
                sb.Append(" ");
                // The peak label message takes the 1-based peak number. The temperature is written
                // with one decimal and the derivative with up to two, for example ":82.3,0.46".
                sb.Append(I18nHelper.GetMessage("Analysis.ToolTip.PeakTempA", intPeak + 1));
                sb.AppendFormat(":{0:0.#}", item.MeltPeaks[intPeak].Temp);
                sb.AppendFormat(",{0:0.##}", item.MeltPeaks[intPeak].Derivative);
            }
        }



        /// <summary>
        /// Data for the tooltip template: Text is the header line, and DetailList holds one entry
        /// per shown row.
        /// </summary>
        private class AnalysisWellTooltipModel
        {
            public List<AnalysisWellTooltipDetailModel> DetailList { set; get; }

            public String Text { set; get; }
        }

        private class AnalysisWellTooltipDetailModel
        {
            /// <summary>
            /// 显示图标
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage Image { set; get; }

            /// <summary>
            /// 显示文本
            /// </summary>
            public String DetailText { set; get; }
        }
    }
}
