/*
 * A tick provider for integer axes that never produces ticks. Each GetTicks call returns a new
 * empty EmptyTicksInfo, the tick-count adjustments return 0, and there are no minor or major
 * sub-providers. Only the step limits are stored, and changing either one raises Changed.
 */
using System;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class NoTicksProvider : ITicksProvider<int>
    {
        #region ITicksProvider<int> Members

        private int minStep = 0;
        public int MinStep
        {
            get { return minStep; }
            set
            {
                // Changed fires only on a real change; assigning the current value does nothing.
                if (minStep != value)
                {
                    minStep = value;
                    OnChanged();
                }
            }
        }

        private int maxStep = int.MaxValue;
        public int MaxStep
        {
            get { return maxStep; }
            set
            {
                if (maxStep != value)
                {
                    maxStep = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Ignores range and ticksCount and returns a fresh empty info on each call.
        /// </summary>
        public ITicksInfo<int> GetTicks(Range<int> range, int ticksCount)
        {
            return new EmptyTicksInfo<int>();
        }

        public int DecreaseTickCount(int ticksCount)
        {
            return 0;
        }

        public int IncreaseTickCount(int ticksCount)
        {
            return 0;
        }

        public ITicksProvider<int> MinorProvider
        {
            get { return null; }
        }

        public ITicksProvider<int> MayorProvider
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        public event EventHandler Changed;
    }
}
