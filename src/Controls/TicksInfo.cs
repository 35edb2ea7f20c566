/*
 * Mutable tick information whose members can be assigned only from within the assembly.
 */
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace PellaRa.BridaRa.View.UI.Controls
{
    internal class TicksInfo<T> : ITicksInfo<T>
    {
        #region ITicksInfo<T> Members

        private T[] ticks = new T[0];
        public T[] Ticks
        {
            get
            {
                return ticks;
            }
            internal set
            {
                ticks = value;
            }
        }

        private double[] tickSizes = new double[0];
        public double[] TickSizes
        {
            get
            {
                // Sizes are rebuilt as all 1.0 whenever their count differs from Ticks, so five
                // ticks with no sizes read as five 1.0 values; sizes that were set explicitly last
                // only while the two lengths match.
                if (tickSizes.Length != ticks.Length)
                    tickSizes = ArrayExtensions.CreateArray(ticks.Length, 1.0);
                return tickSizes;
            }
            internal set
            {
                tickSizes = value;
            }
        }

        private object info = null;
        public object Info
        {
            get { return info; }
            internal set
            {
                info = value;
            }
        }

        #endregion
    }
}
