using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>Rows, cells and named template parts of a DataGrid (the toolkit grid is a System DataGrid).</summary>
    public static class DataGridHelper
    {
        /// <summary>The row container of item <paramref name="index"/>, scrolled into view if it is not yet generated.</summary>
        public static DataGridRow GetRow(DataGrid grid, int index)
        {
            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>The element named <paramref name="name"/> in the cell template of column <paramref name="column"/>, row <paramref name="row"/>.</summary>
        public static object FindName(DataGrid grid, int column, int row, string name)
        {
            var presenter = TreeHelper.FindVisualChild<ContentPresenter>(GetCell(grid, column, row));
            return presenter?.ContentTemplate?.FindName(name, presenter);
        }

        /// <summary>As FindName, but searches the cell's whole visual tree by name (for cells not built from one ContentTemplate).</summary>
        public static object FindNameCustom(DataGrid grid, int column, int row, string name)
        {
            return TreeHelper.FindVisualChild<FrameworkElement>(GetCell(grid, column, row), name);
        }

        private static DataGridCell GetCell(DataGrid grid, int column, int row)
        {
            var rowContainer = GetRow(grid, row);
            var cells = TreeHelper.FindVisualChild<DataGridCellsPresenter>(rowContainer);
            if (cells == null)
            {
                rowContainer.ApplyTemplate();
                cells = TreeHelper.FindVisualChild<DataGridCellsPresenter>(rowContainer);
            }
            var cell = (DataGridCell)cells.ItemContainerGenerator.ContainerFromIndex(column);
            if (cell == null)
            {
                grid.ScrollIntoView(rowContainer.Item, grid.Columns[column]);
                cell = (DataGridCell)cells.ItemContainerGenerator.ContainerFromIndex(column);
            }
            return cell;
        }
    }
}
