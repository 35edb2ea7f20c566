/*
 * Draws a movable highlight frame over a block of data grid cells, sized to span a given number of
 * rows and columns starting at the adorned cell. The constructor computes the frame size from the
 * cell's measured size and stores one cell's size in the adorned element's RenderSize. The four
 * move methods use that size as their step. Each move shifts TopOffset or LeftOffset, updates the
 * current position and the net RowChange or ColChange, and the offset setters ask the adorner
 * layer to apply GetDesiredTransform again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.UI.Windows;
using Microsoft.Windows.Controls;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

// ReSharper disable once CheckNamespace
namespace PellaRa.BridaRa.View.UI.Common
{
    public class DragAdorner : Adorner
    {
        private Border _border = null;
        private double _leftOffset = 0;
        private double _topOffset = 0;
        /// <summary>
        /// Current top row (numX) and left column (numY) of the frame; the move methods clamp these
        /// against the span counts below.
        /// </summary>
        private int numX = 0;
        private int numY = 0;
        private int rowCnt = 0;
        private int colCnt = 0;
        /// <summary>
        /// Net number of column and row steps moved since construction, negative for left or up;
        /// exposed through ColChange and RowChange.
        /// </summary>
        private int colChange = 0;
        private int rowChange = 0;

        public int ColChange
        {
            get { return colChange; }
        } 
        public int RowChange
        {
            get { return rowChange; }
        } 

        /// <summary>
        /// Maps the rect's Left to the row index, Top to the column index, Height to the row span
        /// and Width to the column span, truncating each to int.
        /// </summary>
        public DragAdorner(DataGridRow row, UIElement adornedElement, Rect rect)
            : this(row, adornedElement, (int)rect.Left, (int)rect.Top, (int)rect.Height, (int)rect.Width)
        {
            
        }

        /// <summary>
        /// adornedElement must be a DataGridCell; row supplies a height when the cell has not been
        /// laid out yet.
        /// </summary>
        public DragAdorner(DataGridRow row, UIElement adornedElement, int numx,int numy, int rowCnt, int colCnt)
            : base(adornedElement)
        {
            numX = numx;
            numY = numy;
            this.rowCnt = rowCnt;
            this.colCnt = colCnt;
            _border = new Border();
            _border.Cursor = Cursors.SizeAll;
            double width = (adornedElement as DataGridCell).ActualWidth;
            // A zero width means the cell has not been measured yet, so the column's width is used
            // instead.
            if (width == 0)
            {
                width = (adornedElement as DataGridCell).Column.ActualWidth;
            }
            _border.Width = width* colCnt;
            if (colCnt == 16)
            {
                _border.Width += 20;
            }
            
            double height = (adornedElement as DataGridCell).ActualHeight;
            // The fallback subtracts one pixel so the per-row pixel added below is not counted
            // twice.
            if (height == 0)
            {
                height = row.ActualHeight -1;
            }
            // Each row counts the cell height plus one pixel, so a 24-pixel cell over 3 rows gives
            // a 75-pixel frame.
            _border.Height = (height+1) * rowCnt;
            _border.BorderBrush = new SolidColorBrush(Colors.DeepSkyBlue);
            _border.BorderThickness = new Thickness(1.5, 1.5, 1.5, 1.5);
         
            // Stores one cell's size, which the Set*Move methods read as their step.
            AdornedElement.RenderSize= new Size(width, height);
            this.Cursor = Cursors.SizeAll;
        }

        /// <summary>
        /// Draws the outline at the frame size from the origin with a 2-pixel pen, then a
        /// 3-pixel-radius dot at each corner; DesiredSize only supplies a Size whose dimensions are
        /// replaced.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Size defSize = base.AdornedElement.DesiredSize;
            defSize.Width = _border.Width;
            defSize.Height = _border.Height;
            Rect adornedElementRect = new Rect(defSize);
            Pen renderPen = new Pen(new SolidColorBrush(Colors.DeepSkyBlue), 2);
            drawingContext.DrawRectangle(null, renderPen, adornedElementRect);

            double radius = 3d;
            Point newPoint = new Point(defSize.Width, defSize.Height);

            drawingContext.DrawEllipse(Brushes.DeepSkyBlue, new Pen(Brushes.DeepSkyBlue, 1), newPoint, radius, radius);

            newPoint = new Point(0, defSize.Height);
            drawingContext.DrawEllipse(Brushes.DeepSkyBlue, new Pen(Brushes.DeepSkyBlue, 1), newPoint, radius, radius);
            newPoint = new Point(defSize.Width, 0);
            drawingContext.DrawEllipse(Brushes.DeepSkyBlue, new Pen(Brushes.DeepSkyBlue, 1), newPoint, radius, radius);
            newPoint = new Point(0, 0);
            drawingContext.DrawEllipse(Brushes.DeepSkyBlue, new Pen(Brushes.DeepSkyBlue, 1), newPoint, radius, radius);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _border.Measure(constraint);
            return _border.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _border.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// The border is the single visual child and is returned for any index.
        /// </summary>
        protected override Visual GetVisualChild(int index) { return _border; }
        protected override int VisualChildrenCount { get { return 1; } }

        /// <summary>
        /// Refuses to move above row 0; a vertical step is one cell height plus one pixel, matching
        /// the frame's row size.
        /// </summary>
        public void SetTopMove() {
            if (numX == 0) return;
            TopOffset = TopOffset - (AdornedElement.RenderSize.Height + 1);
            numX--;
            rowChange--;
        }
        public void SetBottomMove()
        {
            // Keeps the frame's last row inside 8 rows: with numX 5 and rowCnt 3 the sum is 8 and
            // the move is refused.
            if (numX+rowCnt >= 8) return;
            TopOffset = TopOffset + (AdornedElement.RenderSize.Height + 1);
            numX++;
            rowChange++;

        }
        public void SetLeftMove()
        {
            if (numY == 0) return;
            LeftOffset = LeftOffset - (AdornedElement.RenderSize.Width);
            numY--;
            colChange--;
        }
        public void SetRightMove()
        {
            // Same rule for columns against 12: with numY 10 and colCnt 2 the move is refused.
            if (numY + colCnt >= 12)
                return;
            LeftOffset = LeftOffset + (AdornedElement.RenderSize.Width);
            numY++;
            colChange++;
        }
        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Asks the adorner layer to refresh this element's adorners so GetDesiredTransform picks
        /// up the new offsets; before the adorner is in a layer the offset is only stored.
        /// </summary>
        private void UpdatePosition()
        {
            var adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                adornerLayer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// Applies the offsets after the base transform, so they move the frame relative to the
        /// adorned cell.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform) 
        {
            var result = new GeneralTransformGroup();

            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));

            return result;
        }
    }
}
