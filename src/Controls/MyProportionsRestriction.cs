/*
 * A chart viewport restriction that stops zooming in once the visible data rectangle becomes
 * smaller than Rect divided by Ratio on either axis. Apply does nothing until Rect has a positive
 * width and height. When both axes would fall below their minimum the zoom is refused and the old
 * rectangle is kept. When only one axis would, getRectAfterZoom grows each too-small side to its
 * minimum around the new rectangle's centre and clips the result to Rect.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    using Microsoft.Research.DynamicDataDisplay;
    using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
    using System;
    using System.Windows;

    public class MyProportionsRestriction : ViewportRestrictionBase
    {
        /// <summary>
        /// Maximum zoom factor: with a Rect width of 200 and a ratio of 100, the visible width must
        /// stay above 2.
        /// </summary>
        private double ratio = 100.0;

        public double Ratio
        {
            get { return this.ratio; }
            set { this.ratio = value; }
        }

        public MyProportionsRestriction()
        {
        }

        public System.Windows.Rect Rect { get; set; }

        public MyProportionsRestriction(double r)
        {
            this.Ratio = r;
        }

        #region 私有方法

        /// <summary>
        /// Rect defaults to an empty 0 by 0 rectangle, so the restriction stays inactive until Rect
        /// is given a real size.
        /// </summary>
        private bool rectSetted()
        {
            return this.Rect.Width > 0.0 && this.Rect.Height > 0.0;
        }

        private bool isRatioHVOk(Rect newRect)
        {
            return isRatioHOk(newRect) && isRatioVOk(newRect);
        }

        private bool isRatioHOk(Rect newRect)
        {
            // Strict comparison: a new width of exactly Rect.Width / Ratio already counts as too
            // small.
            return this.Rect.Width / newRect.Width < this.Ratio;
        }

        private bool isRatioVOk(Rect newRect)
        {
            return this.Rect.Height / newRect.Height < this.Ratio;
        }

        private double pixelPerWidth(Rect outPut, Rect curentRect)
        {
            return outPut.Width / curentRect.Width;
        }

        private double pixelPerHeight(Rect outPut, Rect curentRect)
        {
            return outPut.Height / curentRect.Height;
        }
        private double getMinHeight()
        {
            return this.Rect.Height / Ratio;
        }

        private double getMinWidth()
        {
            return this.Rect.Width / Ratio;
        }

        private Rect getRectAfterZoom(Rect newDataRect)
        {
            Rect result;
            double minHeight = getMinHeight();
            double height = Math.Max(minHeight, newDataRect.Height);
            // Growth is split evenly between both sides: with a Rect height of 100 and a ratio of
            // 100 the minimum is 1, so a new span of 10 to 10.4 grows by 0.3 each way to 9.7 to
            // 10.7.
            double halfHeightDiff = (height - newDataRect.Height) / 2.0;
            double minWidth = getMinWidth();
            double width = Math.Max(minWidth, newDataRect.Width);
            double halfWidthDiff = (width - newDataRect.Width) / 2.0;
            // Clipping to Rect is applied after the growth, so near a bound the result can stay
            // below the minimum size, because the extra growth is not shifted to the other side.
            double bottom = Math.Min(newDataRect.Bottom + halfHeightDiff, this.Rect.Bottom);
            double top = Math.Max(newDataRect.Top - halfHeightDiff, this.Rect.Top);
            double left = Math.Max(newDataRect.Left - halfWidthDiff, this.Rect.Left);
            double right = Math.Min(newDataRect.Right + halfWidthDiff, this.Rect.Right);

            // If clipping leaves a negative width or height, the new rectangle is passed through
            // unchanged.
            if (right - left < 0.0 || bottom - top < 0.0)
            {
                return newDataRect;
            }

            result = new Rect(left, top, right - left, bottom - top);
            return result;
        }

        #endregion

        #region 重写方法

        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            if (this.rectSetted())
            {
                // Both axes too small means the zoom is refused entirely and the viewport stays
                // where it was.
                if (!this.isRatioHOk(newDataRect) && !this.isRatioVOk(newDataRect))
                {
                    return oldDataRect;
                }
                else if (!this.isRatioHOk(newDataRect) || !this.isRatioVOk(newDataRect))
                {
                    return getRectAfterZoom(newDataRect);
                }
            }

            return newDataRect;
        }

        #endregion

    }
}
