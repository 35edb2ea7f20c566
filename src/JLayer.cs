/*
 * Overlays one of several registered user controls on the adorned element, chosen by its
 * LayerName. Add collects controls that implement ILayerControl. Show picks the first match, puts
 * it in the adorner's visual collection once, and attaches the adorner to the element's adorner
 * layer or refreshes that layer. Show then dims and disables the element and makes the control
 * visible. Hide re-enables the element and collapses the control. _currentVisual is shared state
 * set by ResetVisual and read by ArrangeOverride, so arranging relies on a Show that found its
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Linq;

namespace PellaRa.BridaRa.View.UI
{
    public class JLayer : Adorner
    {
        /// <summary>
        /// Holds the adorner's child visuals. A control added by Show stays here after Hide, which
        /// only collapses it.
        /// </summary>
        private VisualCollection _visuals;
        private UserControl _currentVisual = null;
        private List<ILayerControl> _layerControls = new List<ILayerControl>();
        public JLayer(UIElement ui) : base(ui)
        {
            _visuals = new VisualCollection(this);
        }

        /// <summary>
        /// Controls that do not implement ILayerControl are dropped without notice. Duplicates are
        /// not checked, but ResetVisual stops at the first match.
        /// </summary>
        public void Add(UserControl layerControl)
        {
            if (layerControl is ILayerControl)
            {
                _layerControls.Add((ILayerControl)layerControl);
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The current control is stretched over the whole size given to the adorner.
            _currentVisual.Arrange(new Rect(finalSize));
            return base.ArrangeOverride(finalSize);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return _visuals.Count;
            }
        }

        /// <summary>
        /// Linear search using case-sensitive string Equals on LayerName. On no match it returns
        /// false and leaves _currentVisual as it was.
        /// </summary>
        private bool ResetVisual(string typeName)
        {
            bool flag = false;
            foreach (var item in _layerControls)
            {
                if (item.LayerName.Equals(typeName))
                {
                    _currentVisual = item as UserControl;
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        public void Show(string typeName, double opacity = 0.5, bool isEnabled = false)
        {
            if (_layerControls.Count == 0)
                return;
            if (!ResetVisual(typeName))
                return;
            // A visual can have only one parent, so the Contains check keeps a repeated Show of
            // the same layer from adding it twice.
            if (!_visuals.Contains(_currentVisual))
                _visuals.Add(_currentVisual);
            // If the element has no adorner layer, the control is still in the collection, but the
            // element keeps its opacity and enabled state.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (adornerLayer != null)
            {
                Adorner[] adorners= adornerLayer.GetAdorners(AdornedElement);
                // The overlay is added to the adorner layer only when it is not among the element's
                // adorners yet; otherwise the layer is only refreshed.
                if (adorners == null || !adorners.Contains(this))
                {
                    adornerLayer.Add(this);
                }
                else
                    adornerLayer.Update();
                AdornedElement.Opacity = opacity;
                AdornedElement.IsEnabled = isEnabled;
                _currentVisual.Visibility = Visibility.Visible;
            }
        }

        public void Hide(string typeName)
        {
            if (!ResetVisual(typeName))
                return;
            // The element is reset to fixed values, opacity 1 and enabled, not to what it had
            // before Show.
            AdornedElement.Opacity = 1;
            AdornedElement.IsEnabled = true;
            _currentVisual.Visibility = Visibility.Collapsed;
        }
    }
}
