/*
 * A viewport restriction that returns the requested rectangle unchanged. It keeps the plotter it
 * was last applied to, so changing IsLogarithmicDisplay can refit that plotter's view.
 */
using System.Linq;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace PellaRa.BridaRa.View.UI.Controls.D3Graph
{
    /// <summary>
    /// 扩增曲线视口边界约束
    /// </summary>
    public class AmplificationCurveViewportRestriction : ViewportRestrictionBase
    {
        bool _isLogarithmicDisplay = false;
        /// <summary>
        /// 是否为对数展示曲线
        /// </summary>
        public bool IsLogarithmicDisplay
        {
            get => _isLogarithmicDisplay; set
            {
                _isLogarithmicDisplay = value;
                // _plotter stays null until Apply has run once, so setting the flag before then
                // only stores it.
                _plotter?.FitToView();
            }
        }


        Plotter2D _plotter;
        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            // This records the plotter that the setter above uses.
            _plotter = viewport.Plotter;
            var lineSeries = _plotter.Children.OfType<LineGraph>().ToArray();
            return newDataRect;
        }

    }
}
