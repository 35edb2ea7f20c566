/*
 * Places x-axis ticks for the bar chart. Visible contexts are sorted by DisplayIndex and given odd
 * positions 1, 3, 5 and so on. A tick is added only where the group name changes from the previous
 * context, so a run of same-group bars gets one label at its first bar. The range and ticksCount
 * arguments are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace PellaRa.BridaRa.View.UI.Controls.D3Graph
{
    public class RelativeXAxisTicksProvider : ITicksProvider<int>
    {
        private readonly IEnumerable<RqBarChartContext> contexts;

        public RelativeXAxisTicksProvider(IEnumerable<RqBarChartContext> contexts)
        {
            this.contexts = contexts;
        }

        public ITicksInfo<int> GetTicks(Range<int> range, int ticksCount)
        {
            var actualContexts = contexts.Where(x => x.IsVisible).OrderBy(x => x.DisplayIndex).ToArray();

            List<int> labelIndexes = new List<int>();
            string previousGroupName = null;
            int position = 1;
            foreach (var context in actualContexts)
            {
                if (context.GroupName != previousGroupName)
                {
                    // For example, visible groups A, A, B sit at positions 1, 3 and 5, which gives
                    // ticks 1 and 5.
                    labelIndexes.Add(position);
                    previousGroupName = context.GroupName;
                }

                // Each context takes two units, so the positions stay odd and halve to consecutive
                // indexes in the label provider.
                position += 2;
            }

            return new TicksInfo<int> { Info = 0 /*null is not possible here*/, Ticks = labelIndexes.ToArray() };
        }

        public int IncreaseTickCount(int ticksCount)
        {
            // The tick count is fixed, so both adjust methods return 2 whatever they are given.
            return 2;
        }

        public int DecreaseTickCount(int ticksCount)
        {
            return 2;
        }

        public ITicksProvider<int> MinorProvider { get { return null; } }

        public ITicksProvider<int> MayorProvider { get { return null; } }

        protected void RaiseChangedEvent()
        {
            Changed.Raise(this);
        }

        public event EventHandler Changed;
    }
}
