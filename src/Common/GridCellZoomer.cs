/*
 * Temporarily enlarges one cell of each given WPF Grid so that it fills the grid, then restores
 * the earlier layout. ZoomIn first saves each column's and row's length and limits into its
 * position's GridLengths. It then sets the chosen column and row to one star and every other
 * column and row to zero. ZoomOut reads those records back by index, so it needs a prior ZoomIn
 * with the same row and column definitions. ZoomIn clears the records first, so calling it twice
 * without ZoomOut saves the zoomed sizes in place of the original ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Common;

public class GridCellZoomer
{
    /// <summary>
    /// A grid and the cell to enlarge in it; GridLengths holds that grid's saved sizes from ZoomIn
    /// until ZoomOut.
    /// </summary>
    public class ZoomCellPosition
    {
        public readonly Grid Grid;
        public readonly int RowIndex;
        public readonly int ColumnIndex;

        internal List<GridLengthInfo> GridLengths { get; private set; }

        public ZoomCellPosition(Grid grid, int rowIndex, int columnIndex)
        {
            Grid = grid;
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            GridLengths = new List<GridLengthInfo>();
        }
    }

    private ZoomCellPosition[] _positions;

    public GridCellZoomer(ZoomCellPosition[] positions)
    {
        _positions = positions;
    }

    public GridCellZoomer(ZoomCellPosition position)
    {
        _positions = new[] { position };
    }

    public void ZoomIn()
    {
        // All positions are recorded before any grid is changed, so positions that share a Grid
        // each save its original sizes.
        foreach (var position in _positions)
        {
            position.GridLengths.Clear();

            int index = 0;
            foreach (var colInfo in position.Grid.ColumnDefinitions)
            {
                // Columns are stored with RowIndex 0 and rows with ColumnIndex 0, so column 0 and
                // row 0 share key (0,0); rows are added last, so ZoomOut takes the last match for a row.
                position.GridLengths.Add(new GridLengthInfo(0, index++) { Length = colInfo.Width, MinLength = colInfo.MinWidth, MaxLength = colInfo.MaxWidth });
            }

            index = 0;
            foreach (var colInfo in position.Grid.RowDefinitions)
            {
                position.GridLengths.Add(new GridLengthInfo(index++, 0) { Length = colInfo.Height, MinLength = colInfo.MinHeight, MaxLength = colInfo.MaxHeight });
            }
        }

        GridLength gridLength = new GridLength(1, GridUnitType.Star);
        GridLength gridLengthZero = new GridLength(0);

        foreach (var position in _positions)
        {
            int index = 0;
            foreach (var colInfo in position.Grid.ColumnDefinitions)
            {
                // Limits are lifted so that a MinWidth cannot hold a zeroed column open and a
                // MaxWidth cannot cap the star column; ZoomOut puts the saved limits back.
                colInfo.MaxWidth = double.PositiveInfinity;
                colInfo.MinWidth = 0;

                // Example: in a 3x3 grid with position (1, 2), column 2 gets 1* and columns 0 and
                // 1 get 0, and only row 1 keeps height, so that one cell fills the grid. An index
                // outside the range zeroes every column or row.
                if (position.ColumnIndex == index)
                    colInfo.Width = gridLength;
                else
                    colInfo.Width = gridLengthZero;
                index++;
            }

            index = 0;
            foreach (var colInfo in position.Grid.RowDefinitions)
            {
                colInfo.MaxHeight = double.PositiveInfinity;
                colInfo.MinHeight = 0;
                if (position.RowIndex == index)
                    colInfo.Height = gridLength;
                else
                    colInfo.Height = gridLengthZero;
                index++;
            }
        }
    }

    public void ZoomOut()
    {
        foreach (var position in _positions)
        {
            int index = 0;
            foreach (var colInfo in position.Grid.ColumnDefinitions)
            {
                // First throws InvalidOperationException when no record matches, as when ZoomIn
                // was never called or a column was added after it.
                var item = position.GridLengths.First(x => x.RowIndex == 0 && x.ColumnIndex == index);
                colInfo.Width = item.Length;
                colInfo.MinWidth = item.MinLength;
                colInfo.MaxWidth = item.MaxLength;
                index++;
            }

            index = 0;
            foreach (var colInfo in position.Grid.RowDefinitions)
            {
                var item = position.GridLengths.Last(x => x.RowIndex == index && x.ColumnIndex == 0);
                colInfo.Height = item.Length;
                colInfo.MinHeight = item.MinLength;
                colInfo.MaxHeight = item.MaxLength;
                index++;
            }
        }
    }

    /// <summary>
    /// One saved column or row: its index pair, its length and its min and max limits.
    /// </summary>
    internal class GridLengthInfo
    {
        public readonly int RowIndex;
        public readonly int ColumnIndex;

        public double MinLength { get; set; }
        public double MaxLength { get; set; }
        public GridLength Length { get; set; }

        public GridLengthInfo(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }
    }
}
