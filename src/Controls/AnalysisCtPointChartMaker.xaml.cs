/*
 * Draws two small squares on a DynamicDataDisplay plot around the Ct of one fluorescence curve
 * held in Data. For Ct = 23.4 it uses the SingleFlrLineList entries 22 and 23. It takes their
 * cycle positions and their intensities, which are log10 values in log mode. It then maps them to
 * screen pixels through the plotter's viewport transform. The owner sets VisbSelector and
 * IsLogModel, and Plotter must stay set while rendering.
 */
using PellaRa.BridaRa.View.Models.ViewModels;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System;
using System.Windows;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class AnalysisCtPointChartMaker : CirclePointMarker, IDisposable
    {
        private bool isLogModel;
        public Microsoft.Research.DynamicDataDisplay.Plotter2D Plotter { get; private set; }

        public FlrGraphModel Data { get; set; }

        private Func<FlrGraphModel, Color> _colorSelector;
        private Func<FlrGraphModel, bool> _visbSelector;

        public AnalysisCtPointChartMaker(Microsoft.Research.DynamicDataDisplay.Plotter2D p,
               FlrGraphModel data)
        {
            Plotter = p;
            Data = data;
        }

        public bool IsLogModel
        {
            get { return isLogModel; }
            set
            {
                // Turning log mode off replaces VisbSelector with one that always returns false,
                // so Render draws nothing; turning it back on keeps that selector until the owner
                // assigns another.
                isLogModel = value;
                if (!isLogModel)
                {
                    VisbSelector = f => { return false; };
                }
            }
        }

        public Func<FlrGraphModel, Color> ColorSelector
        {
            get { return _colorSelector; }
            set { _colorSelector = value; }
        }

        public Func<FlrGraphModel, bool> VisbSelector
        {
            get { return _visbSelector; }
            set { _visbSelector = value; }
        }

        /// <summary>
        /// With no selector or no Data the markers count as visible.
        /// </summary>
        private bool Visibility
        {
            get
            {
                if (VisbSelector == null || Data == null)
                {
                    return true;
                }
                return VisbSelector(Data);
            }
        }

        protected Microsoft.Research.DynamicDataDisplay.CoordinateTransform Transform
        {
            get
            {
                return Plotter.Viewport.Transform;
            }
        }

        /// <summary>
        /// Returns the intensity in the plotted scale: 1000 becomes 3 in log mode, and zero becomes
        /// negative infinity.
        /// </summary>
        private double getIntensityAtIndexOf(int idx)
        {
            double intensity = Data.SingleFlrLineList[idx].Intensity;
            if (IsLogModel)
            {
                intensity = Math.Log10(intensity);
            }
            return intensity;
        }

        private Point? GetScreenPoint1()
        {
            // Ct is truncated, so Ct = 23.4 gives entry 22 here and entry 23 in GetScreenPoint2; a
            // Ct below 1 makes this index negative, and no first point is returned.
            var idx = (int)Data.WdAnalysisResult.Ct - 1;
            if (idx < 0)
            {
                return new Point?();
            }
            Point point = new Point(Data.SingleFlrLineList[idx].CycleIndex + 1, getIntensityAtIndexOf(idx));
            return Transform.DataToScreen(point);
        }

        private Point GetScreenPoint2()
        {
            var idx = (int)Data.WdAnalysisResult.Ct;
            Point point = new Point(Data.SingleFlrLineList[idx].CycleIndex + 1, getIntensityAtIndexOf(idx));
            return Transform.DataToScreen(point);
        }

        /// <summary>
        /// Markers are drawn only when Data has an analysis result with a positive Ct.
        /// </summary>
        private bool drawPoints()
        {
            if (!(Data != null &&
                Data.WdAnalysisResult != null) ||
                Data.WdAnalysisResult.Ct <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The screenPoint argument is not used; both marker positions come from Data.
        /// </summary>
        public override void Render(DrawingContext dc, Point screenPoint)
        {
            if (!Visibility || !drawPoints())
            {
                return;
            }

            var screenPoint1 = GetScreenPoint1();
            if (screenPoint1.HasValue && screenPoint1.HasValue)
            {
                drawRect(dc, screenPoint1.Value);
            }

            Point screenPoint2 = GetScreenPoint2();
            drawRect(dc, screenPoint2);
        }

        /// <summary>
        /// Draws a 5×5 pixel square centred on the point, using the Fill and Pen inherited from the
        /// circle marker base.
        /// </summary>
        private void drawRect(DrawingContext dc, Point point)
        {
            var r = RectExtensions.FromCenterSize(new Point(point.X, point.Y), new Size(5, 5));
            dc.DrawRectangle(Fill, Pen, r);
        }

        /// <summary>
        /// Only drops the plotter reference; Transform reads through Plotter, so Render cannot
        /// place markers after this.
        /// </summary>
        public void Dispose()
        {
            Plotter = null;
        }
    }
}
