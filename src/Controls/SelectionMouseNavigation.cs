/*
 * Lets the user drag with the left mouse button over a DynamicDataDisplay plot to select either a
 * rectangle or a freehand shape, then reports the result as a GraphSelectedRange. Preview mouse
 * handlers on the parent drive the sequence. A press inside the viewport output starts a
 * selection, captures the mouse and adds an adorner. Each move grows the rectangle or adds a point
 * and redraws the adorner. A left release or loss of focus raises OnRangeSelected and removes the
 * adorner. Selections are kept in screen coordinates, and GraphSelectedRange carries the viewport
 * transform so callers can test data points.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class SelectionMouseNavigation : NavigationBase
    {
        public event RangeSelected OnRangeSelected;
        public delegate void RangeSelected(GraphSelectedRange selectedRange);
        private SelectionMode _selectionMode = SelectionMode.RectSelect;

        /// <summary>
        /// Changing the mode drops the current rectangle and the collected points, because each
        /// mode reads only its own state.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return this._selectionMode; }
            set
            {
                _selectionMode = value;
                this.selectRect = null;
                this.points.Clear();
            }
        }

        /// <summary>
        /// Freehand outline in screen coordinates: StartSelect adds the press point and each move
        /// adds one more.
        /// </summary>
        List<Point> points = new List<Point>();
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Looked up on first use and cached once found; while the lookup returns null, it is
        /// retried on each access. Hit testing on the layer is turned off so the drawn selection
        /// does not intercept mouse input.
        /// </summary>
        protected AdornerLayer AdornerLayer
        {
            get
            {
                if (adornerLayer == null)
                {
                    adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    if (adornerLayer != null)
                        adornerLayer.IsHitTestVisible = false;
                }
                return adornerLayer;
            }
        }

        private bool adornerAdded;
        private RectangleSelectionAdorner selectionAdorner;
        private CustomSelectionAdorner customSelectAdorner;
        private bool isSelecting = false;
        private Point selectStartPoint;
        private Rect? selectRect = null;

        public SelectionMouseNavigation()
        {
        }

        /// <summary>
        /// Handlers go on the parent rather than on this control, so presses on the parent are seen
        /// in the tunnelling preview phase before child elements handle them.
        /// </summary>
        public override void OnPlotterAttached(Plotter plotter)
        {
            base.OnPlotterAttached(plotter);

            var parent = Parent;
            Mouse.AddPreviewMouseDownHandler(parent, OnMouseDown);
            Mouse.AddPreviewMouseMoveHandler(parent, OnMouseMove);
            Mouse.AddPreviewMouseUpHandler(parent, OnMouseUp);
        }

        public override void OnPlotterDetaching(Plotter plotter)
        {
            var parent = Parent;
            Mouse.RemovePreviewMouseDownHandler(parent, OnMouseDown);
            Mouse.RemovePreviewMouseMoveHandler(parent, OnMouseMove);
            Mouse.RemovePreviewMouseUpHandler(parent, OnMouseUp);

            base.OnPlotterDetaching(plotter);
        }

        private void AddSelectionAdorner()
        {
            if (!adornerAdded)
            {
                AdornerLayer layer = AdornerLayer;

                if (layer != null)
                {
                    Adorner adorner = null;

                    if (SelectionMode == SelectionMode.CustomSelect)
                    {
                        this.customSelectAdorner = new CustomSelectionAdorner(this) { Points = points};
                        
                        adorner = customSelectAdorner;
                    }
                    else
                    {
                        this.selectionAdorner = new RectangleSelectionAdorner(this) { Border = this.selectRect };
                        adorner = selectionAdorner;
                    }
                    

                    layer.Add(adorner);
                    adornerAdded = true;
                }
            }
        }

        /// <summary>
        /// In freehand mode the collected points are cleared here, so the next press starts a new
        /// outline. isSelecting is reset even when no layer was found.
        /// </summary>
        private void RemoveSelectionAdorner()
        {
            AdornerLayer layer = AdornerLayer;

            if (layer != null)
            {
                if (SelectionMode == SelectionMode.CustomSelect)
                {
                    layer.Remove(customSelectAdorner);
                    customSelectAdorner.Points.Clear();
                    points.Clear();
                }
                else
                {  
                    layer.Remove(selectionAdorner);
                }
               
                adornerAdded = false;
            }

            isSelecting = false;
        }

        protected virtual void StartSelect(MouseButtonEventArgs e)
        {
            // The press point is recorded only inside the output area, where it becomes the first
            // point of the shape.
            this.selectStartPoint = e.GetPosition(this);

            if (Viewport.Output.Contains(this.selectStartPoint))
            {
                points.Add(selectStartPoint);
                isSelecting = true;

                AddSelectionAdorner();

                CaptureMouse();
            }
        }

        /// <summary>
        /// Rect puts the two corners in order, and the result is then clipped to the output area.
        /// For example, with output from 0,0 to 100,100, a start of 90,10 and an end of 120,50 give
        /// a width of 30 and a height of 40, which clipping reduces to a width of 10. In freehand
        /// mode the clipped rectangle is not used and the raw end point is added, so points can lie
        /// outside the output.
        /// </summary>
        private void UpdateSelectRect(Point selectEndPoint)
        {
            Rect output = Viewport.Output;
            Rect rectOut = new Rect(selectStartPoint, selectEndPoint);
            rectOut = Rect.Intersect(rectOut, output);

            if (SelectionMode == SelectionMode.CustomSelect)
            {
                points.Add(selectEndPoint);
            }
            else
            {
                selectRect = rectOut;
            }

            UpdateSelectedAeradorner();
        }

        private void UpdateSelectedAeradorner()
        {
            if (SelectionMode == SelectionMode.CustomSelect)
            {
                customSelectAdorner.Points = points;
                customSelectAdorner.InvalidateVisual();
            }
            else
            {
                selectionAdorner.Border = selectRect;
                selectionAdorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// The event is raised before selectRect is reset and the adorner removed, because it reads
        /// both.
        /// </summary>
        protected virtual void StopSelecting()
        {
            fireOnRangeSelected();

            selectRect = null;
            ReleaseMouseCapture();

            RemoveSelectionAdorner();
        }

        /// <summary>
        /// Nothing is built when no handler is attached. In rectangle mode, a press and release
        /// without a move leaves selectRect null, so no event is raised. Freehand mode always
        /// reports the adorner's geometry.
        /// </summary>
        private void fireOnRangeSelected()
        {
            if (OnRangeSelected != null)
            {
                GraphSelectedRange ret = null;
                CoordinateTransform transform = this.Plotter2D.Viewport.Transform;

                if (SelectionMode == SelectionMode.CustomSelect)
                {
                    ret = new GraphSelectedRange(transform, this.customSelectAdorner.Geometry);
                    OnRangeSelected(ret);
                }
                else
                {
                    if (this.selectRect != null)
                    {
                        ret = new GraphSelectedRange(transform, (Rect)this.selectRect);
                        OnRangeSelected(ret);
                    }
                }
            }
        }

        /// <summary>
        /// Any button press focuses the parent, but only the left button can start a selection.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                StartSelect(e);
            (this.Parent as FrameworkElement).Focus();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves made with the left button up are ignored, but the selection stays active until
            // a left release or loss of focus.
            if( !isSelecting)
            {
                return;
            }
            if (isSelecting && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(this);
                UpdateSelectRect(pt);
            }
        }

        private static bool IsShiftPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) ||
                Keyboard.IsKeyDown(Key.RightShift);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnParentMouseUp(e);
        }

        /// <summary>
        /// Virtual, so a subclass can change what ends a selection; here, only a left release
        /// during a selection does.
        /// </summary>
        protected virtual void OnParentMouseUp(MouseButtonEventArgs e)
        {
            if (isSelecting && e.ChangedButton == MouseButton.Left)
            {
                StopSelecting();
            }
        }

        /// <summary>
        /// Losing focus during a selection still reports it before cleanup; the rectangle and mouse
        /// capture are released in either case.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (isSelecting)
            {
                fireOnRangeSelected();

                RemoveSelectionAdorner();
            }
            selectRect = null;
            ReleaseMouseCapture();

            base.OnLostFocus(e);
        }
    }

    /// <summary>
    /// Holds one finished selection, either a rectangle or a geometry, in screen coordinates. The
    /// constructor used sets exactly one of IsRectSelected and IsGeometrySelected to true.
    /// </summary>
    public class GraphSelectedRange
    {
        private CoordinateTransform transform;

        public System.Windows.Rect Rect { get; private set; }
        public bool IsRectSelected{ get; private set; }

        public bool IsGeometrySelected { get; private set; }

        public Geometry Geometry { get; private set; }

        public GraphSelectedRange(CoordinateTransform t, System.Windows.Rect r)
        {
            this.transform = t;

            this.Rect = r;
            this.IsRectSelected = true;
            this.IsGeometrySelected = false;
        }

        public GraphSelectedRange(CoordinateTransform t, Geometry g)
        {
            this.transform = t;

            this.Geometry = g;
            this.IsRectSelected = false;
            this.IsGeometrySelected = true;
        }

        /// <summary>
        /// Converts a data-space point to screen space with the stored transform, then tests it the
        /// same way as a screen point.
        /// </summary>
        public bool ContainsData(Point data)
        {
            var screenPoint = data.DataToScreen(this.transform);

            return ContainsScreenData(screenPoint);
        }

        public bool ContainsScreenData(Point screenData)
        {
            if (this.IsGeometrySelected)
            {
                // FillContains tests the filled interior, so a freehand outline counts as closed
                // between its last and first points.
                return this.Geometry.FillContains(screenData);
            }
            else
            {
                return this.Rect.Contains(screenData);
            }

        }
    }
}
