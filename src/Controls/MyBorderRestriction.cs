/*
 * A chart viewport restriction that keeps panning of the visible data rectangle inside the bounds
 * held in Rect. Apply hands the new and old rectangles to getFixedRect. A new rectangle that does
 * not touch the bounds at all is refused and the old one is kept. Otherwise each edge that crosses
 * a bound is clamped to it, while the opposite edge is taken from the old rectangle so the visible
 * size stays as it was.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    using PellaRa.BridaRa.Services;
    using Microsoft.Research.DynamicDataDisplay;
    using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
    using System.Windows;

    public class MyBorderRestriction : ViewportRestrictionBase
    {
        private Rect border = new Rect(-1.0, -1.0, 200.0, 100.0);

        public MyBorderRestriction()
        {
        }

        public System.Windows.Rect Rect { get; set; }

        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            return getFixedRect(newDataRect, oldDataRect);
        }

        private Rect getFixedRect(Rect newRect, Rect oldRect)
        {
            if (newRect.IntersectsWith(this.Rect))
            {
                double left = newRect.Left;
                double bottom = newRect.Bottom;
                double right = newRect.Right;
                double top = newRect.Top;
                if (left < this.Rect.Left)
                {
                    left = this.Rect.Left;
                    // Taking the opposite edge from the old rectangle keeps the width: with a
                    // bound starting at 0, an old rectangle spanning 0 to 100 and a new one
                    // spanning -10 to 90, the result spans 0 to 100, not 0 to 90.
                    right = oldRect.Right;
                }
                if (top < this.Rect.Top)
                {
                    top = this.Rect.Top;
                    bottom = oldRect.Bottom;
                }
                if (bottom > this.Rect.Bottom)
                {
                    bottom = this.Rect.Bottom;
                    top = oldRect.Top;
                }
                if (right > this.Rect.Right)
                {
                    right = this.Rect.Right;
                    left = oldRect.Left;
                }

                // Clamps on opposite sides can combine so that the edges cross; then the unclamped
                // new rectangle is returned and an info entry is logged.
                if (right - left < 0.0 || bottom - top < 0.0)
                {
                    AppHelper.Logger.Info("MyBorderRestriction.getFixedRect拖动时发生异常，计算宽度或高度小于0");
                    return newRect;
                }

                Rect fixedRect = new Rect(left, top, right - left, bottom - top);
                return fixedRect;
            }
            else
                return oldRect;
        }



    }
}
