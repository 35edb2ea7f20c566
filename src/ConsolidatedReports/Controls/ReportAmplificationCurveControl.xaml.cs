/*
 * Draws amplification curves for a report. UpdateView stores the view setting, picks logarithmic
 * or default Y ticks, and then rebuilds the plot. The rebuild reads intensities for each colour
 * channel and well from the experiment's Ct data, clamps and smooths them through QuanBeautify,
 * and turns each series into SingleFlrLine points. A series is drawn only when its well has a
 * target with an assay on that channel, and it takes the well's sample colour. ExperimentViewModel
 * must be assigned before UpdateView, and _viewSetting must be stored before the rebuild because
 * every drawing step reads it.
 */
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportAmplificationCurveControl.xaml
    /// </summary>
    public partial class ReportAmplificationCurveControl : UserControl
    {
        public ReportAmplificationCurveControl()
        {
            InitializeComponent();

            Helper.RemoveSysControlsFromGraph(plotter);

            // 注意：必须在移除系统控件后，记录 DefaultYTicksProvider
            DefaultYTicksProvider = verAxis.AxisControl.TicksProvider;
        }

        #region Public Members

        public ExperimentViewModel ExperimentViewModel { get; set; }
        /// <summary>
        /// Rows of well view models, read through ExperimentViewModel, so that property must be set
        /// before any well lookup.
        /// </summary>
        public ObservableCollection<RowWellViewModel> WellList
        {
            get
            {
                return ExperimentViewModel.PlateSettingViewModel.Wells;
            }
        }

        public void UpdateView(AmpCurveSettingViewModel viewSetting)
        {
            plotter.FitToView();

            // Must be stored before initDataSource, since addAdjustPoint and CreateFlrGraph read
            // GraphType from it.
            _viewSetting = viewSetting;

            // Ticks depend on LogarithmicDifferenceGraph here, while the Y mapping of the points
            // is chosen separately by whether the type is LinearGraph.
            if (_viewSetting.GraphType == AmpGraphType.LogarithmicDifferenceGraph)
            {
                initVerTicks();
            }
            else
            {
                // Restores the provider captured in the constructor, so switching back from the
                // log view gives ordinary ticks and labels again.
                verAxis.AxisControl.TicksProvider = DefaultYTicksProvider;
                verAxis.LabelProvider.CustomFormatter = PcrGraphBase.DefaultDoubleCustomFormatter;
            }

            initDataSource();
        }


        #endregion

        #region Private RawData

        /// <summary>
        /// Tick provider the axis had after construction, kept to undo the logarithmic ticks.
        /// </summary>
        ITicksProvider<double> DefaultYTicksProvider = null;

        private AmpCurveSettingViewModel _viewSetting = null;

        EnumerableDataSource<SingleFlrLine> AdjuxstPoint;

        Func<SingleFlrLine, double> linearMapping = delegate (SingleFlrLine i) { return i.Intensity; };
        /// <summary>
        /// Non-positive intensities map to 0, the same as an intensity of 1; for example, 1000 maps
        /// to 3.
        /// </summary>
        Func<SingleFlrLine, double> logMapping = delegate (SingleFlrLine i) { return i.Intensity > 0 ? Math.Log10(i.Intensity) : 0; };

        #endregion

        #region Private Functions


        private void clearOldData()
        {
            Helper.RemoveLineAndPointsFromGrahp(plotter);
        }


        private void initVerTicks()
        {
            verAxis.AxisControl.TicksProvider = new MyLogarithmicTicksProvider();

            // Ticks are log10 values, so labels show the raw intensity: tick 3 prints 1000, and
            // tick 2.5 prints 316 after rounding 316.2.
            verAxis.LabelProvider.CustomFormatter = delegate (LabelTickInfo<double> f)
            {
                double g = Math.Pow(10, f.Tick);
                return ((int)Math.Round(g)).ToString();
            };
        }


        private void initDataSource()
        {
            clearOldData();
            UpdateUserInterface(getAnyData(ExperimentViewModel.Experiment));
        }


        private ObservableCollection<SingleFlrLine>[,] getAnyData(Experiment exp)
        {
            var datas = exp.Analysis.CtData.Intensities;

            // With no intensities the method returns null, and UpdateUserInterface then draws only
            // the adjusting line.
            if (datas.Count == 0)
            {
                return null;
            }
            else
            {
                // The grid is 8 channels by the plate's well count; a cell stays null when
                // GetIntensities returns null, and such cells are skipped when drawing.
                int numColor = 8;
                int numWellNum = exp.Plate.PlateType.WellCount;
                ObservableCollection<SingleFlrLine>[,] singleFlrLineArray = new ObservableCollection<SingleFlrLine>[numColor, numWellNum];

                for (int currColor = 0; currColor < numColor; currColor++)
                {
                    for (int wellIndex = 0; wellIndex < numWellNum; wellIndex++)
                    {
                        double[] dataArray = exp.Analysis.CtData.GetIntensities(currColor, wellIndex);

                        if (dataArray != null)
                        {
                            for (int index = 0; index < dataArray.Length; index++)
                            {
                                // Before smoothing, values below 0.0001, including zero and
                                // negatives, are raised to 0.0001, which the log mapping turns
                                // into -4 rather than 0.
                                if (dataArray[index] < 0.0001)
                                    dataArray[index] = 0.0001;
                            }
                            dataArray = Algorithms.Core.NumericsMethods.QuanBeautify(dataArray, true);
                            singleFlrLineArray[currColor, wellIndex] = createSingleFlrLine(currColor, wellIndex, dataArray);
                        }
                    }
                }
                return singleFlrLineArray;
            }
        }

        private void UpdateUserInterface(ObservableCollection<SingleFlrLine>[,] singleFlrLineArray)
        {
            // The transparent adjusting line is added before the null check, so it is on the plot
            // even when there is no data.
            addAdjustPoint();

            if (singleFlrLineArray == null)
            {
                return;
            }

            int arrWidth = singleFlrLineArray.GetLength(0);
            int arrHeigh = singleFlrLineArray.GetLength(1);
            for (int i = 0; i < arrWidth; i++)
            {
                for (int j = 0; j < arrHeigh; j++)
                {
                    ObservableCollection<SingleFlrLine> singleFlrLine = singleFlrLineArray[i, j];
                    if (singleFlrLine != null && singleFlrLine.Count > 0)
                    {
                        var wivm = getWellsFromWellViewModel(WellList, j);

                        PellaRa.BridaRa.Models.Assay assay = null;
                        // GetTargetWithChannel numbers channels from 1 while the array's first
                        // index starts at 0, hence i + 1; the curve is drawn only if that target
                        // exists and its detector has an assay.
                        var tsvm = wivm.GetTargetWithChannel(i + 1);
                        if (tsvm != null)
                        {
                            assay = tsvm.DetectorViewModel.Assay;
                        }

                        if (assay != null)
                        {
                            CreateFlrGraph(singleFlrLine, wivm.SampleColor);
                        }
                    }
                }
            }
            // Hiding the legend and fitting come after all lines are added, so the fit covers
            // every curve plus the adjusting line.
            plotter.Legend.Visibility = Visibility.Collapsed;
            plotter.FitToView();
        }

        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            // GetWellLocation turns the linear well index into a plate position; Y selects the row
            // and X the well within that row.
            System.Drawing.Point p = ExperimentViewModel.Experiment.Plate.PlateType.GetWellLocation(idx);
            return wells[p.Y].RowWells[p.X];
        }

        /// <summary>
        /// 添加一个虚拟的控件来调整X坐标轴上的比例
        /// </summary>
        private void addAdjustPoint()
        {
            // Both points sit at X = 1 and span intensity 0 to 500, so the fitted view always
            // covers that range: 0 to 500 in linear mode, or 0 to about 2.7 (log10 of 500)
            // otherwise.
            SingleFlrLine startPoint = new SingleFlrLine
            {
                FlrHorIndex = 1,
                Intensity = 0
            };
            SingleFlrLine endPoint = new SingleFlrLine
            {
                FlrHorIndex = 1,
                Intensity = 500
            };
            List<SingleFlrLine> list = new List<SingleFlrLine> { startPoint, endPoint };

            AdjuxstPoint = new EnumerableDataSource<SingleFlrLine>(list);
            AdjuxstPoint.SetXMapping(x => x.FlrHorIndex);

            if (_viewSetting.GraphType == AmpGraphType.LinearGraph)
            {
                AdjuxstPoint.SetYMapping(linearMapping);
            }
            else
            {
                AdjuxstPoint.SetYMapping(logMapping);
            }

            // Drawn in transparent colour, so it only widens the fitted range and is never seen.
            var lineChart = plotter.AddLineGraph(AdjuxstPoint, Colors.Transparent);
        }

        /// <summary>
        /// 绘制扩增曲线
        /// </summary>
        private LineGraph CreateFlrGraph(ObservableCollection<SingleFlrLine> source, Color c)
        {
            var ds = new EnumerableDataSource<SingleFlrLine>(source);
            // createSingleFlrLine stores CycleIndex as i * 0.1, so point i lands at X = 1 + 0.1i;
            // 400 points span 1.0 to 40.9.
            ds.SetXMapping(pi => pi.CycleIndex + 1);
            if (_viewSetting.GraphType == AmpGraphType.LinearGraph)
            {
                ds.SetYMapping(linearMapping);
            }
            else
            {
                ds.SetYMapping(logMapping);
            }
            var lineChart = plotter.AddLineGraph(ds, c, 1);
            return lineChart;
        }

        /// <summary>
        /// 创建信号线
        /// </summary>
        private ObservableCollection<SingleFlrLine> createSingleFlrLine(int c, int w, double[] data)
        {
            ObservableCollection<SingleFlrLine> coll = new ObservableCollection<SingleFlrLine>();

            for (int i = 0; i < data.Length; i++)
            {
                double s = data[i];
                SingleFlrLine pi = new SingleFlrLine();
                pi.ChannelIndex = c;
                pi.Intensity = s;
                // Points are a tenth of a cycle apart; CreateFlrGraph adds 1 to get the X value.
                pi.CycleIndex = i * 0.1;
                coll.Add(pi);
            }
            return coll;
        }

        #endregion
    }
}
