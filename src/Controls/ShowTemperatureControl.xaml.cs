/*
 * A chart control plots cover and real temperature against elapsed seconds on a DynamicDataDisplay
 * plotter, and shows a gradient temperature panel for the current run step. The constructor adds a
 * transparent anchor graph, builds the first two temperature graphs and wires axis labels, the
 * cursor readout, zoom events and the legend. SetTemps swaps in new data by removing every graph
 * tagged "temp" and building fresh ones, so the tag is shared state between it and CreateTemGraph.
 * SetPlateType sizes the gradient panel, and UpdateGradTemp then decides, from the plate type and
 * instrument version, how many zone temperatures it receives and whether it is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// 温度 状态确认和显示
    /// </summary>
    public partial class ShowTemperatureControl : IDisposable
    {
        /// <summary>
        /// Defaults to Pt96 until SetPlateType is called; SetPlateType uses it to choose the panel
        /// width and label.
        /// </summary>
        private PlateType PlateType = PlateType.Pt96;
        ObservableCollection<TempTimeModel> _SourceTargetTemp = new ObservableCollection<TempTimeModel>();
        ObservableCollection<TempTimeModel> _SourceCoverTemp = new ObservableCollection<TempTimeModel>();
        ObservableCollection<TempTimeModel> _SourceRealTemp = new ObservableCollection<TempTimeModel>();

        /// <summary>
        /// 设定温度
        /// </summary>
        public ObservableCollection<TempTimeModel> SourceTargetTemp
        {
            get => _SourceTargetTemp;
        }

        /// <summary>
        /// 盖头温度
        /// </summary>
        public ObservableCollection<TempTimeModel> SourceCoverTemp
        {
            get => _SourceCoverTemp;
        }

        /// <summary>
        /// 实际温度
        /// </summary>
        public ObservableCollection<TempTimeModel> SourceRealTemp
        {
            get => _SourceRealTemp;
        }

        /// <summary>
        /// 设置温度数据
        /// </summary>
        /// <param name="coverTemps"></param>
        /// <param name="realTemps"></param>
        public void SetTemps(IEnumerable<TempTimeModel> coverTemps, IEnumerable<TempTimeModel> realTemps)
        {
            // 移除之前的温度Graph
            var graphs = this.plotter.Children.OfType<LineGraph>().Where(x => x.Tag != null && x.Tag.ToString() == "temp").ToArray();
            // The matches were copied into an array first, so removing them from Children inside
            // this loop does not change the collection being enumerated; the untagged anchor graph
            // is not matched and stays.
            foreach (var graph in graphs)
            {
                this.plotter.Children.Remove(graph);
            }
            // 赋值新数据
            this._SourceCoverTemp = new ObservableCollection<TempTimeModel>(coverTemps);
            this._SourceRealTemp = new ObservableCollection<TempTimeModel>(realTemps);

            // The collections are new instances, so the old graphs' data sources no longer point
            // at them and the graphs must be rebuilt; each rebuilt graph is tagged "temp" again,
            // so the next call can remove it.
            this.CreateTemGraph(this.SourceCoverTemp, System.Windows.Media.Colors.Fuchsia, I18nHelper.GetMessage("RunView.CoverTemp"));
            this.CreateTemGraph(this.SourceRealTemp, System.Windows.Media.Colors.Blue, I18nHelper.GetMessage("RunView.RealTemp"));
        }

        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        private bool showDescription = false;

        /// <summary>
        /// 温度
        /// </summary>
        public ShowTemperatureControl()
        {
            InitializeComponent();
            // Axis ticks are treated as elapsed seconds and shown as hours:minutes:seconds.
            horAxis.LabelProvider.CustomFormatter = (v) =>
            {
                return second2TimeFormart(v.Tick);
            };

            // 占位，主要为了不改变横坐标范围
            var dataSource1 = new EnumerableDataSource<System.Windows.Point>(_ankorPositions);
            // The anchor points (0,25) and (120,100) make the plot cover at least 0–120 seconds
            // and 25–100 degrees even before real data arrives.
            dataSource1.SetXMapping(x => x.X);
            dataSource1.SetYMapping(x => x.Y);
            // Drawn in transparent colour with its legend entry collapsed, so it only shapes the
            // axes.
            var transparentGraph = this.plotter.AddLineGraph(dataSource1, System.Windows.Media.Colors.Transparent);
            transparentGraph.Description.LegendItem.Visibility = System.Windows.Visibility.Collapsed;

            // 初始化图形
            CreateTemGraph(this.SourceCoverTemp, System.Windows.Media.Colors.Fuchsia, I18nHelper.GetMessage("RunView.CoverTemp"));
            CreateTemGraph(this.SourceRealTemp, System.Windows.Media.Colors.Blue, I18nHelper.GetMessage("RunView.RealTemp"));

            // Plotter zoom events are raised again with this control as the sender.
            this.plotter.OnZoomIn += (s, e) => { this.OnZoomIn?.Invoke(this, e); };
            this.plotter.OnZoomOut += (s, e) => { this.OnZoomOut?.Invoke(this, e); };
            // 图例
            this.plotter.Legend.MouseEnter += this.Legend_MouseEnter;
            // Mouse entry on the legend moves it to the opposite side, so it steps away from the
            // pointer.
            this.plotter.Legend.Visibility = System.Windows.Visibility.Collapsed;
            // The cursor's X value is cast to int, so fractional seconds are dropped before
            // formatting.
            this.plotter.CursorCoordinateGraph.XTextMapping = (d) =>
             {
                 return second2TimeFormart((int)d);
             };

            this.plotter.CoustomContextMenu.ShowZoomMenuItems = false;
            // The gradient panel starts hidden; UpdateGradTemp shows it only when a gradient
            // applies.
            this.HideGradTemp();
        }

        /// <summary>
        /// 将秒转换时分秒
        /// </summary>
        /// <param name="second"></param>
        private string second2TimeFormart(int second)
        {
            // Days are folded into the hour field so long runs keep counting hours; for example
            // 90061 seconds is 1 day, 1 hour, 1 minute and 1 second, giving 25 hours and the text
            // "025:01:01".
            var time = TimeSpan.FromSeconds(second);
            return string.Format("{0:000}:{1:00}:{2:00}", time.Hours + (time.Days * 24), time.Minutes, time.Seconds);
        }

        private void Legend_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.autoSetLegend();
        }

        private void chart_DataChanged(object sender, EventArgs e)
        {
            // Subscribed only when showDescription is true. The graph's Tag is used as a format
            // string, and the Y value of the last point fills its first placeholder.
            var lineGraph = (LineGraph)sender;
            // 仅仅更新说明行的最后一个数据
            var data = lineGraph.DataSource.GetPoints().LastOrDefault();
            if (lineGraph.Tag != null)
            {
                var tag = lineGraph.Tag.ToString();
                lineGraph.Description = new PenDescription(string.Format(tag, data.Y));
            }
        }

        private void CreateTemGraph(ObservableCollection<TempTimeModel> source, System.Windows.Media.Color c, string desc)
        {
            var dataSource = new EnumerableDataSource<TempTimeModel>(source);
            // X comes from the sample time in seconds and Y from the temperature value; the line
            // is drawn 2 pixels wide.
            dataSource.SetXMapping(pi => pi.Time);
            dataSource.SetYMapping(pi => pi.Value);
            var targetTempGraph = this.plotter.AddLineGraph(dataSource, c, 2, desc);
            // This tag is how SetTemps finds the graphs it must replace.
            targetTempGraph.Tag = "temp";
            if (showDescription)
            {
                targetTempGraph.DataChanged += this.chart_DataChanged;
            }
        }

        bool isLegendAtLeft = false;
        System.Windows.Point[] _ankorPositions = new System.Windows.Point[] { new System.Windows.Point(0, 25), new System.Windows.Point(120, 100) };

        private void setLegendToLeft()
        {
            // Setting the other edge to NaN leaves only one edge offset in effect; isLegendAtLeft
            // records the side for the next toggle.
            this.plotter.Legend.LegendLeft = 10;
            this.plotter.Legend.LegendRight = double.NaN;
            this.isLegendAtLeft = true;
        }

        private void setLegendToRight()
        {
            this.plotter.Legend.LegendRight = 10;
            this.plotter.Legend.LegendLeft = double.NaN;
            this.isLegendAtLeft = false;
        }

        private void autoSetLegend()
        {
            // Each call flips the legend to the side it is not on.
            if (this.isLegendAtLeft)
            {
                this.setLegendToRight();
            }
            else
            {
                this.setLegendToLeft();
            }
        }

        public void FitToView()
        {
            this.plotter.FitToView();
        }

        public void Dispose()
        {
            // Removes every graph, including the transparent anchor.
            this.plotter.Children.Clear();
        }

        /// <summary>
        /// 设置板子类型
        /// </summary>
        /// <param name="plateType"></param>
        public void SetPlateType(PlateType plateType)
        {
            this.PlateType = plateType;
            // The child control gets the plate type before its width is set. 48- and 16-well
            // plates use the narrow 300-pixel panel, and every other type uses 630.
            this.ctrlGradTemp.SetPlateType(plateType);
            if (PlateType.Equals(PlateType.Pt48))
            {
                this.ctrlGradTemp.Width = 300;
                this.tbGradTemp.Text = I18nHelper.GetMessage("RunView.48Well.GradTempLabel");
            }
            else if (PlateType.Equals(PlateType.Pt16))
            {
                this.ctrlGradTemp.Width = 300;
                this.tbGradTemp.Text = I18nHelper.GetMessage("RunView.16Well.GradTempLabel");
            }
            else
            {
                this.ctrlGradTemp.Width = 630;
                this.tbGradTemp.Text = I18nHelper.GetMessage("RunView.GradTempLabel");
            }
        }

        public void UpdateGradTemp(Experiment exper)
        {
            var info = exper.RuntimeInfo;
            // This branch reads the plate type from the experiment, not from the field set by
            // SetPlateType. info.RunStage and info.RunStep must be valid indexes into Stages and
            // Steps.
            if (PlateType.Pt48.Equals(exper.Plate.PlateType))
            {
                var runStep = exper.Run_Program.Stages[info.RunStage].Steps[info.RunStep];
                var gradTemp = runStep.GradTemp ?? 0;
                var ladderSet = runStep.LadderSet ?? 0;
                // The panel shows the left, middle and right temperatures when the step has either
                // a gradient or a ladder setting; zero or null for both hides it.
                if (gradTemp != 0 || ladderSet != 0)
                {
                    this.ctrlGradTemp.SetTemps(info.LeftTemp, info.MiddleTemp, info.RightTemp);
                    this.ctrlGridTempContainer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.ctrlGridTempContainer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                // If either outer temperature is zero, the method returns and the panel keeps its
                // current visibility.
                if (info.LeftTemp == 0 || info.RightTemp == 0)
                    return;
                // The version of the connected instrument is copied into the experiment's run info
                // before it is tested.
                exper.RunInfo.InstrumentVersion = RunExperimentManager.Instance.RunExperimentController.RunExperimentContext.Instrument.InstFeature.Version;
                // 新25孔5温控
                if (exper.RunInfo.InstrumentVersion == 3 || exper.RunInfo.InstrumentVersion == 4)
                {
                    // Versions 3 and 4 also need nonzero middle and fourth temperatures. Version 4
                    // sends six zone values and version 3 sends four.
                    if (info.MiddleTemp == 0 || info.Temp4 == 0)
                        return;
                    if (exper.RunInfo.InstrumentVersion == 4)
                        this.ctrlGradTemp.SetTemps(info.LeftTemp, info.MiddleTemp, info.RightTemp, info.Temp4, info.Temp5, info.Temp6);
                    else
                        this.ctrlGradTemp.SetTemps(info.LeftTemp, info.MiddleTemp, info.RightTemp, info.Temp4);
                    this.ctrlGridTempContainer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    var runStep = exper.Run_Program.Stages[info.RunStage].Steps[info.RunStep];
                    var gradTemp = runStep.GradTemp ?? 0;
                    // Other versions show only the two outer temperatures, and only when the
                    // current step has a nonzero gradient.
                    if (gradTemp != 0)
                    {
                        this.ctrlGradTemp.SetTemps(info.LeftTemp, info.RightTemp);
                        this.ctrlGridTempContainer.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.ctrlGridTempContainer.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        public void HideGradTemp()
        {
            // Only collapses the panel; the values already passed to ctrlGradTemp stay as they
            // were.
            this.ctrlGridTempContainer.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
