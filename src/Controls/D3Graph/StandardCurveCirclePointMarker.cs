/*
 * Draws a point as two concentric circles. The outer one is outlined with Pen on a transparent
 * fill, with radius Size/2. The inner one is filled with Fill and has a 1-pixel white outline,
 * with radius one less. With Size 10, the radii are 5 and 4.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Common.Auxiliary;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace PellaRa.BridaRa.View.UI.Controls.D3Graph
{
    public class StandardCurveCirclePointMarker : CirclePointMarker
    {
        public override void Render(DrawingContext dc, Point screenPoint)
        {
            dc.DrawEllipse(Brushes.Transparent, Pen, screenPoint, Size / 2, Size / 2);
         // This is drawn second, so its white ring and fill sit inside the outer outline.
         dc.DrawEllipse(Fill, new Pen(Brushes.White, 1), screenPoint, Size / 2-1, Size /2-1);
        }
    }
}
