/*
 * A viewport transform that puts Y on a log10 scale and leaves X unchanged, so data Y 1000 maps to
 * 3 and viewport Y 3 maps back to 1000.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    using System;
    using System.Windows;
    using Microsoft.Research.DynamicDataDisplay.Charts;
    using Microsoft.Research.DynamicDataDisplay;
    using Microsoft.Research.DynamicDataDisplay.Common;
    using Microsoft.Research.DynamicDataDisplay.PointMarkers;

    public class Log10YTransform : DataTransform
    {
        /// <summary>
        /// Limits Y to the range from Double.Epsilon to Double.MaxValue, while X spans half the
        /// double range on each side.
        /// </summary>
        private readonly DataRect dataDomain = DataRect.FromPoints(
               Double.MinValue / 2, Double.Epsilon, Double.MaxValue / 2, Double.MaxValue);

        public Log10YTransform()
        {

        }

        public override Point DataToViewport(Point pt)
        {
            // Negative values map to Double.MinValue; zero reaches Log10 and becomes negative
            // infinity.
            if (pt.Y < 0)
            {
                pt.Y = Double.MinValue;
            }
            else
            {
                pt.Y = Math.Log10(pt.Y);
            }
            return pt;
        }

        public override Point ViewportToData(Point pt)
        {
            pt.Y = Math.Pow(10, pt.Y);

            return pt;
        }

        public override DataRect DataDomain
        {
            get
            {
                return dataDomain;
            }
        }
    }
}
