/*
 * Tick information with no ticks: zero-length tick and size arrays and a null Info, so an axis
 * using it has nothing to draw.
 */
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class EmptyTicksInfo<T> : ITicksInfo<T>
    {
        #region ITicksInfo<T> Members

        public T[] Ticks
        {
            get { return ticks; }
        }

        private T[] ticks = new T[0];

        public double[] TickSizes
        {
            get { return tickSizes; }
        }

        private double[] tickSizes = new double[0];

        public object Info
        {
            get { return info; }

        }

        private object info = null;

        #endregion
    }
}
