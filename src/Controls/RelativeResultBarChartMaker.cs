/*
 * Adds a whisker to the bar marker, showing the Min to Max spread of a RelativeQuanResult around
 * its average. The tooltip text is built once at construction, before CreateMarker reads it
 * through SetMarkerProperties. On each SetPosition the base class first sizes and places the bar's
 * canvas. drawRuler then adds or updates three Line children: a vertical line plus caps at max and
 * min. Their coordinates are relative to the canvas's top-left corner, which is the top of the
 * bar. lineList holds these three lines in the order vertical, max, min, and they are reused by
 * index.
 */
using PellaRa.BridaRa.Services;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using MediaBrush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;

using Microsoft.Research.DynamicDataDisplay;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Draw D3 marker with whisker - extensions of D3BarChartMarker
    /// </summary>
    public class RelativeResultBarChartMaker : D3BarChartMarker
    {
        /// <summary>
        /// Source of Avg, Min and Max for every whisker position, and of the tooltip text.
        /// </summary>
        protected RelativeQuanResult RqResult
        {
            get;
            private set;
        }

        public MediaBrush LineStroke
        {
            get
            {
                return this._LineStroke;
            }
            set
            {
                this._LineStroke = value;
            }
        }

        public double LineStrokeThickness
        {
            get
            {
                return this._LineStrokeThickness;
            }
            set
            {
                this._LineStrokeThickness = value;
            }
        }

        public double LineRatio
        {
            get
            {
                return this._LineRatio;
            }
            set
            {
                this._LineRatio = value;
            }
        }

        MediaBrush _LineStroke = Brushes.Red;
        double _LineStrokeThickness = 1;
        /// <summary>
        /// These are read only when lines are created, so later changes do not restyle existing
        /// lines. LineRatio 0.8 makes each cap span the middle 80% of the bar width.
        /// </summary>
        double _LineRatio = 0.8;

        List<Line> lineList = new List<Line>();
        public RelativeResultBarChartMaker(Plotter2D plotter, RelativeQuanResult rqResult)
            : base(plotter)
        {
            this.RqResult = rqResult;
            this.setToolTip();
        }

        private void setToolTip()
        {
            // For example, sample "S1", detector "D1" and average 1.234 give "( S1 , D1 ) = 1.23".
            // With no sample id the text is "( D1 ) = 1.23".
            var sample = RqResult.Sample.SampleId == null || RqResult.Sample.SampleId == "" ? "" : RqResult.Sample.SampleId + " , ";
            ToolTipText = "( " + sample + RqResult.Detector.Name + " ) = " + Math.Round(RqResult.Avg, 2).ToString();
        }

        private void drawRuler(Canvas canvas, Point screenPoint)
        {
            // When Min equals Max there is no spread, so no lines are added or updated.
            if (RqResult.Min == RqResult.Max) return;

            Line line = null;
            Line max = null;
            Line min = null;
            // A canvas holding only the bar rectangle, such as a fresh one from CreateMarker, gets
            // three new lines, and lineList is refilled with them in order. Otherwise the stored
            // lines are updated.
            if (lineList.Count == 0 || canvas.Children.Count == 1)
            {
                lineList.Clear();
                line = this.CreateLine();
                canvas.Children.Add(line);

                max = this.CreateLine();
                canvas.Children.Add(max);

                min = this.CreateLine();
                canvas.Children.Add(min);
            }
            else
            {
                line = lineList[0];
                max = lineList[1];
                min = lineList[2];
            }

            // For a 20 pixel bar with ratio 0.8, x2 = 16 is the cap length and x1 = 2 is its
            // start, so the caps span 2 to 18 and the vertical line sits at 10.
            var widthPerDataX = this.getChartScreenWidth();
            var x2 = widthPerDataX * this.LineRatio;
            var x1 = widthPerDataX * (1 - this.LineRatio) / 2;
            var heightPerDataY = this.get1DataHeight();

            max.X1 = x1;
            max.Y1 = this.getMaxPos(screenPoint, heightPerDataY);
            max.X2 = x1 + x2;
            max.Y2 = this.getMaxPos(screenPoint, heightPerDataY);

            min.X1 = x1;
            min.Y1 = this.getMinPos(screenPoint, heightPerDataY);
            min.X2 = x1 + x2;
            min.Y2 = this.getMinPos(screenPoint, heightPerDataY);

            line.X1 = widthPerDataX * 0.5;
            line.Y1 = this.getMaxPos(screenPoint, heightPerDataY);
            line.X2 = widthPerDataX * 0.5;
            line.Y2 = this.getMinPos(screenPoint, heightPerDataY);

        }

        private Line CreateLine()
        {
            Line line = new Line();
            line.Stroke = LineStroke;
            line.StrokeThickness = LineStrokeThickness;
            this.lineList.Add(line);
            return line;
        }

        /// <summary>
        /// Avg below 0 is treated as 0, the top of a bar whose point is on the zero line. With a
        /// normal y axis, avg 3, min 2 and 10 pixels per unit, the min cap sits 10 pixels below the
        /// canvas top. When heiPerData is not positive, the distance is flipped and the bar's
        /// absolute screen height is added.
        /// </summary>
        private double getMinPos(Point p, double heiPerData)
        {
            var dataAvg = this.RqResult.Avg > 0 ? this.RqResult.Avg : 0;
            var data = dataAvg - this.RqResult.Min;
            if (heiPerData > 0)
            {
                return data * heiPerData;
            }
            else
            {
                return data * -heiPerData + Math.Abs(this.getChartScreenHeight(p));
            }
        }

        /// <summary>
        /// This mirrors getMinPos. For example, max 4, avg 3 and 10 pixels per unit give -10, so
        /// the cap sits 10 pixels above the canvas top.
        /// </summary>
        private double getMaxPos(Point p, double heiPerData)
        {
            var dataAvg = this.RqResult.Avg > 0 ? this.RqResult.Avg : 0;
            var data = this.RqResult.Max - dataAvg;
            if (heiPerData > 0)
            {
                return -data * heiPerData;
            }
            else
            {
                return -data * -heiPerData + Math.Abs(this.getChartScreenHeight(p));
            }
        }

        /// <summary>
        /// The base call runs first, so the canvas is sized and placed before the whisker lines are
        /// laid out relative to it.
        /// </summary>
        public override void SetPosition(UIElement marker, Point screenPoint)
        {
            base.SetPosition(marker, screenPoint);
            this.drawRuler(marker as Canvas, screenPoint);
        }

        /// <summary>
        /// Releases the result as well as the plotter, so neither the tooltip text nor the whisker
        /// can be rebuilt afterward.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RqResult = null;
        }
    }
}
