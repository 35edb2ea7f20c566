/*
 * Gives tick positions for a chart axis whose values are base-ten exponents. It has no minor or
 * major sub-providers, and its Changed event never fires.
 */
using System;
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>Ticks of a log10 axis (values are exponents): 1, 2 and 5 times each power of ten inside the range.</summary>
    public class MyLogarithmicTicksProvider : ITicksProvider<double>
    {
        public event EventHandler Changed
        {
            add { }
            remove { }
        }

        public ITicksProvider<double> MinorProvider => null;

        public ITicksProvider<double> MayorProvider => null;

        public ITicksInfo<double> GetTicks(Range<double> range, int ticksCount)
        {
            var ticks = new List<double>();
            // An empty or reversed range, or one spanning 400 decades or more, gets no ticks.
            if (range.Max > range.Min && range.Max - range.Min < 400)
            {
                for (double p = Math.Floor(range.Min); p <= range.Max; p++)
                {
                    foreach (var m in new[] { 1, 2, 5 })
                    {
                        double t = p + Math.Log10(m);
                        // Example: the range 0.2 to 2.5 spans under four decades, so its ticks are
                        // 0.301, 0.699, 1, 1.301, 1.699, 2 and 2.301; from four decades up, only
                        // whole powers are kept.
                        if (t >= range.Min && t <= range.Max && (m == 1 || range.Max - range.Min < 4)) ticks.Add(t);
                    }
                }
            }
            return new TicksInfo<double> { Ticks = ticks.ToArray() };
        }

        public int IncreaseTickCount(int ticksCount) => ticksCount * 2;

        public int DecreaseTickCount(int ticksCount) => Math.Max(1, ticksCount / 2);
    }
}
