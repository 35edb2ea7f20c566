/*
 * Builds the x-axis labels for the bar chart. Each tick value is halved to get a display index,
 * and the label shows the group name of the first visible context with that index. All labels
 * share one 315-degree rotation.
 */
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls.D3Graph
{
    public class RelativeXAxisLabelProvider : LabelProviderBase<int>
    {
        private readonly IEnumerable<RqBarChartContext> contexts;

        public RelativeXAxisLabelProvider(IEnumerable<RqBarChartContext> contexts)
        {
            this.contexts = contexts;
        }

        public override UIElement[] CreateLabels(ITicksInfo<int> ticksInfo)
        {
            var ticks = ticksInfo.Ticks;
            var labels = new UIElement[ticks.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                // Integer division maps tick 1 to index 0 and tick 3 to index 1, matching the odd
                // positions that each bar slot uses.
                var displayIndex = ticks[i] / 2;
                // If no visible context has this index, the label is given empty text rather than
                // being left out, so the array stays the same length as the ticks.
                var context = contexts.FirstOrDefault(x => x.DisplayIndex == displayIndex && x.IsVisible);
                var label = new TextBlock
                {
                    Text = context == null ? "" : context.GroupName,
                    LayoutTransform = GetLayoutTransform()
                };

                labels[i] = label;
            }

            return labels;
        }

        private Transform _rotateTransform;
        /// <summary>
        /// The RotateTransform is created on first use and the same instance is reused for every
        /// label.
        /// </summary>
        private Transform GetLayoutTransform()
        {
            if (_rotateTransform == null)
            {
                _rotateTransform = new RotateTransform(315);
            }

            return _rotateTransform;
        }
    }
}
