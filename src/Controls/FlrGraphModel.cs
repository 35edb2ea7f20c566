/*
 * Holds the data behind one plotted fluorescence curve and decides what colour that curve is drawn
 * in. SingleFlrLine captures one point: its constructor reads one intensity out of a raw reading
 * by channel and well and turns the zero-based cycle index into a one-based cycle number.
 * FlrGraphModel groups those points with the well, assay, analysis results and the LineGraph that
 * draws them. Setting GraphColorDisplayType sets the line's pen brush from the well, its target,
 * its sample or its genotype, but only when WellInfo and LineGraph are both already set. The
 * standard concentration is either set explicitly or looked up from the well's assay task on the
 * model's channel.
 */
using PellaRa.BridaRa.Models;
using Microsoft.Research.DynamicDataDisplay;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;
using PellaRa.BridaRa.View.Models.Enums;
using System.Linq;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class SingleFlrLine
    {
        public SingleFlrLine() { }
        public SingleFlrLine(RawFlrData rfd, int channelIndex, int wellIndex)
        {
            RawFlrData = rfd;
            ChannelIndex = channelIndex;
            WellIndex = wellIndex;
            // Intensities is indexed channel first, then well; for example channelIndex 1 and
            // wellIndex 5 read Intensities[1][5].
            Intensity = rfd.Intensities[channelIndex][wellIndex];
            StageIndex = rfd.StageIndex;
            // Stored one-based, so a raw CycleIndex of 0 becomes cycle 1 here.
            CycleIndex = rfd.CycleIndex + 1;
        }

        /// <summary>
        /// 每个循环数
        /// </summary>
        public RawFlrData RawFlrData { get; private set; }

        /// <summary>
        /// 单条荧光曲线对应的通道索引
        /// </summary>
        public int ChannelIndex { get; set; }

        /// <summary>
        /// 单条荧光曲线对应的孔位置索引
        /// </summary>
        public int WellIndex { get; set; }

        /// <summary>
        /// 该点强度
        /// </summary>
        public double Intensity { get; set; }

        /// <summary>
        /// 阶段
        /// </summary>
        public byte StageIndex { get; set; }

        /// <summary>
        /// 循环数
        /// </summary>
        public double CycleIndex { get; set; }

        /// <summary>
        /// 荧光图上，线的水平索引
        /// </summary>
        public int FlrHorIndex { get; set; }
    }
}
namespace PellaRa.BridaRa.View.UI.Controls
{
    public class FlrGraphModel
    {
        /// <summary>
        /// 每个孔的荧光信号列表
        /// </summary>
        public ObservableCollection<SingleFlrLine> SingleFlrLineList { get; set; }

        /// <summary>
        /// 该曲线对应的孔信息
        /// </summary>
        public WellViewModel WellInfo { get; set; }

        public SnpGenotype Genotype { get; set; }

        public LineGraph LineGraph { get; set; }
        public LineAndMarker<MarkerPointsGraph> LineAndMarker { get; set; }

        /// <summary>
        /// The setter is the only place a brush is applied, so this default colours nothing until
        /// the property is actually assigned.
        /// </summary>
        private GraphColorDisplayType _graphColorDisplayType = GraphColorDisplayType.Target;
        /// <summary>
        /// Null means no concentration has been set explicitly, which makes
        /// GetStandardConcentration fall back to the well's assay task.
        /// </summary>
        private double? _standardConcentration;

        public GraphColorDisplayType GraphColorDisplayType
        {
            get { return _graphColorDisplayType; }
            set
            {
                // The mode is stored even when WellInfo or LineGraph is still null, but in that
                // case the brush is not touched and the property must be set again later for the
                // colour to take effect.
                _graphColorDisplayType = value;
                if (WellInfo != null && LineGraph != null)
                {
                    switch (_graphColorDisplayType)
                    {
                        case GraphColorDisplayType.FR_Dye:
                            LineGraph.LinePen.Brush = new SolidColorBrush(WellInfo.WellColor);
                            break;
                        // The assay's back colour takes priority over the first target's colour;
                        // with no targets and no assay the brush is left unchanged.
                        case GraphColorDisplayType.Target:
                            if (WellInfo.Targets.Count > 0)
                            {
                                SolidColorBrush colorBrush;
                                if (Assay == null)
                                {
                                    colorBrush = new SolidColorBrush(WellInfo.Targets.First().TargetColor);
                                }
                                else
                                {
                                    colorBrush = new SolidColorBrush(Assay.RenderSetting.GetBackColor());
                                }
                                LineGraph.LinePen.Brush = colorBrush;
                            }
                            else if (Assay != null)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(Assay.RenderSetting.GetBackColor());
                            }
                            break;
                        case GraphColorDisplayType.Sample:
                            if (WellInfo.Sample != null)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(WellInfo.Sample.Color);
                            }
                            else
                            {
                                // When the well has no sample, a placeholder sample view model is
                                // built once and cached in sampleColor, so later repaints reuse
                                // the same colour.
                                if (sampleColor == null)
                                {
                                    setSampleColor();
                                }
                                LineGraph.LinePen.Brush = new SolidColorBrush(sampleColor.Color);
                            }
                            break;
                        // Genotype values other than the five listed below leave the brush as it
                        // was.
                        case GraphColorDisplayType.Genotyping:
                            if (Genotype == SnpGenotype.Heterozygote)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(UIColorTables.Genotype.Heterozygote);
                            }
                            else if (Genotype == SnpGenotype.Homozygote1)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(UIColorTables.Genotype.Homozygote1);
                            }
                            else if (Genotype == SnpGenotype.Homozygote2)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(UIColorTables.Genotype.Homozygote2);
                            }
                            else if (Genotype == SnpGenotype.NoTemplateControl)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(UIColorTables.Genotype.NTC);
                            }
                            else if (Genotype == SnpGenotype.Undetermined)
                            {
                                LineGraph.LinePen.Brush = new SolidColorBrush(UIColorTables.Genotype.Undetermined);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        private void setSampleColor()
        {
            // The temporary sample is created against a deep clone of the current experiment
            // rather than the experiment itself; only its view model is kept, for its colour.
            Experiment exp = AppCommon.PcrDocuments.Current.Experiment.DeepClone();
            Sample sampleTemp = ExperimentEditor.CreateSample(exp, "tester001");
            sampleColor = new SampleViewModel(sampleTemp);
        }
        private SampleViewModel sampleColor = null;

        public CtWcResult WdAnalysisResult { get; set; }
        public SnpWdResult WdSnpAnalysisResult { get; set; }
        public MeltWcResult WdMeltResult { get; set; }
        public HRMWcResult WdHRMResult { get; set; }
        public Assay Assay { get; set; }

        /// <summary>
        /// Returns -1 when no assay is attached; GetStandardConcentration then looks for assay
        /// tasks whose ChannelIndex is -1.
        /// </summary>
        public int ChannelIndex
        {
            get
            {
                if (Assay != null)
                {
                    return Assay.ChannelIndex;
                }
                return -1;
            }
        }

        public Visibility Visibility
        {
            get
            {
                return LineGraph.Visibility;
            }
            set
            {
                // An assignment made before LineGraph exists is dropped rather than stored for
                // later.
                if (LineGraph == null)
                {
                    return;
                }
                LineGraph.Visibility = value;
            }
        }

        /// <summary>
        /// Without an assay the label is the well name plus the channel of the first point, for
        /// example well A1 with ChannelIndex 0 gives "A1  F1"; with no points it is the well name
        /// alone. With an assay it is the well name, three spaces and the assay's display string.
        /// </summary>
        public string GetWellTargetInfoString()
        {
            if (Assay == null)
            {
                if (SingleFlrLineList != null && SingleFlrLineList.Count > 0)
                {
                    return WellInfo.WellName + "  " + string.Format("F{0}", SingleFlrLineList[0].ChannelIndex + 1);
                }
                return WellInfo.WellName;
            }
            string s = string.Format("{0}   {1}", WellInfo.WellName, Assay.GetDisplayString());
            return s;
        }

        public object Tag { get; set; }

        /// <summary>
        /// 设置标曲浓度
        /// </summary>
        /// <param name="standardConcentration">标曲浓度</param>
        public void SetStandardConcentration(double standardConcentration)
        {
            this._standardConcentration = standardConcentration;
        }

        /// <summary>
        /// 获取标曲浓度
        /// </summary>
        /// <returns>标曲浓度</returns>
        public double GetStandardConcentration()
        {
            // The fallback is looked up on every call and not cached; it uses the first assay task
            // on this model's channel, or 0 when there is none.
            if (this._standardConcentration == null)
            {
                AssayTask task = this.WellInfo.Well.FindAssayTasks(x => x.ChannelIndex == this.ChannelIndex).FirstOrDefault();
                if (task != null) return task.KnownConcentration;
                return 0;
            }
            // An explicitly set value, including 0, always wins over the task lookup.
            return this._standardConcentration.Value;
        }
    }
}
