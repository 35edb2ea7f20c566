/*
 * Draws melt curves for a report on one of two plotters, raw fluorescence or its derivative,
 * chosen by the flag passed to UpdateView. Each well-channel result of each assay in the
 * experiment's melt result becomes one line, coloured by its well and spread evenly over that
 * result's temperature range. Each line is also wrapped, together with its well, result and assay,
 * in a FlrGraphModel kept in the list for that plotter. ExperimentViewModel must be set before
 * UpdateView, since the melt data, well lookup and colours all come through it.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Melt 曲线
    /// </summary>
    public partial class ReportMeltGraphControl : UserControl
    {
        public ReportMeltGraphControl()
        {
            this.InitializeComponent();

            Helper.RemoveSysControlsFromGraph(plotterDer);
            Helper.RemoveSysControlsFromGraph(plotterFlr);
        }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        /// <summary>
        /// Returns null when ExperimentViewModel is unset.
        /// </summary>
        ObservableCollection<RowWellViewModel> WellList
        {
            get
            {
                if (ExperimentViewModel != null)
                {
                    return ExperimentViewModel.PlateSettingViewModel.Wells;
                }

                return null;
            }
        }


        /// <summary>
        /// Stored by UpdateView and read by createMeltGraph to pick the plotter and the Y data.
        /// </summary>
        private bool IsFlr = false;

        /// <summary>
        /// Models for derivative lines (type 1) and fluorescence lines (type 0), both cleared on
        /// each rebuild.
        /// </summary>
        private List<FlrGraphModel> meltGraphDfDtViewModelList = new List<FlrGraphModel>();
        private List<FlrGraphModel> meltGraphFlrViewModelList = new List<FlrGraphModel>();

        public void UpdateView(bool isFlr)
        {
            IsFlr = isFlr;
            // Only one plotter is visible at a time, matching the one createMeltGraph draws on.
            if (isFlr)
            {
                plotterFlr.Visibility = Visibility.Visible;
                plotterDer.Visibility = Visibility.Collapsed;
            }
            else
            {
                plotterFlr.Visibility = Visibility.Collapsed;
                plotterDer.Visibility = Visibility.Visible;
            }

            createMeltGraph();
        }

        private void clearAllChildGraphs()
        {
            Helper.RemoveLineAndPointsFromGrahp(plotterDer);
            Helper.RemoveLineAndPointsFromGrahp(plotterFlr);
        }
        private void clearOldData()
        {
            meltGraphFlrViewModelList.Clear();
            meltGraphDfDtViewModelList.Clear();

            clearAllChildGraphs();
        }

        private void createMeltGraph()
        {
            var exp = ExperimentViewModel.Experiment;
            MeltResult melt = exp.Analysis.Result.MeltResult;

            // Returning before clearOldData leaves the previous curves and models in place when no
            // melt result exists.
            if (melt == null) return;

            clearOldData();

            // Shared by both modes: yProvider picks Intensities or Derivatives, and the target
            // plotter decides which model list receives the line.
            Action<ChartPlotter, Func<MeltWcResult, double[]>> showMeltCurve = delegate (ChartPlotter plotter, Func<MeltWcResult, double[]> yProvider)
            {
                var allAssayResults = melt.AssayResults.SelectMany(x => x.WcResults);
                foreach (var wd in allAssayResults)
                {
                    Color lineColor = getLineColor(wd.WellIndex, wd.ChannelIndex);
                    var yDatas = yProvider(wd);
                    int countOfPoint = yDatas.Length;

                    // since we can't know the exact temperature at every point,
                    // we'll just split the slope into equal parts for all points and use them accordingly.
                    double tempGain = (wd.EndTemp - wd.StartTemp) / (countOfPoint - 1);
                    // tempIndex starts at -1 and is pre-incremented in the lambda, so the first
                    // point sits at StartTemp and the last at EndTemp; 60 to 95 over 36 points
                    // gives a step of 1 and X values 60, 61, ..., 95.
                    double tempIndex = -1;

                    var graphDatas = yDatas.Select(y => new Point(wd.StartTemp + tempGain * ++tempIndex, y)).ToArray();
                    var graphSource = new RawDataSource(graphDatas);
                    var lineGraph = plotter.AddLineGraph(graphSource, lineColor, 1);
                    // ZIndex 1 draws the curves above sibling elements with a lower ZIndex.
                    lineGraph.ZIndex = 1;

                    if (plotter == plotterFlr)
                    {
                        meltGraphFlrViewModelList.Add(createFlrGraphModel(lineGraph, wd, 0));
                    }
                    else
                    {
                        meltGraphDfDtViewModelList.Add(createFlrGraphModel(lineGraph, wd, 1));
                    }
                }
            };

            if (IsFlr)
            {
                showMeltCurve(plotterFlr, x => x.Intensities);
                // hide the legend since there are too many curves.
                this.plotterFlr.LegendVisible = false;
                plotterFlr.FitToView();
            }
            else
            {
                showMeltCurve(plotterDer, x => x.Derivatives);
                // hide the legend since there are too many curves.
                this.plotterDer.LegendVisible = false;
                plotterDer.FitToView();
            }

        }

        private FlrGraphModel createFlrGraphModel(LineGraph chart, MeltWcResult wd, int type)
        {
            var wellInfo = this.getWellsFromWellViewModel(WellList, wd.WellIndex);
            // The same type number goes on the chart's Tag and on the model, 0 for fluorescence
            // and 1 for derivative, so a line can be traced back to its kind.
            chart.Tag = type;
            // The target lookup uses the 1-based channel number, hence ChannelIndex + 1, and the
            // assay comes from that target's detector.
            FlrGraphModel model = new FlrGraphModel()
            {
                LineGraph = chart,
                WellInfo = wellInfo,
                WdMeltResult = wd,
                Assay = wellInfo.GetTargetWithChannel(wd.ChannelIndex + 1).DetectorViewModel.Assay,
                Tag = type
            };

            return model;
        }
        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            System.Drawing.Point p = ExperimentViewModel.Experiment.Plate.PlateType.GetWellLocation(idx);
            // Y of the plate location selects the row and X the well within it.
            return wells[p.Y].RowWells[p.X];
        }


        private Color getLineColor(Int16 wellIndex, Byte channelIndex)
        {
            // The colour depends only on the well, so all channels of one well share its
            // WellColor.
            var wv = this.getWellsFromWellViewModel(WellList, wellIndex);
            return wv.WellColor;
        }
    }
}
