// Stand-in for the WPFToolkit library: the DataGrid, its rows and cells, handed on to .NET's own DataGrid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SWC = System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public class DataGrid : SWC.DataGrid
    {
        private DataGridColumnCollection columns;

        public new DataGridColumnCollection Columns => columns ?? (columns = new DataGridColumnCollection(base.Columns));

        /// <summary>
        /// The args raised here carry only the row and the editing element, so a handler can
        /// neither cancel the edit nor see its column or edit action. The toolkit's args also carry
        /// Column, EditAction and Cancel.
        /// </summary>
        public new event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }

        protected override void OnCellEditEnding(SWC.DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            CellEditEnding?.Invoke(this, new DataGridCellEditEndingEventArgs(e.Row as DataGridRow, e.EditingElement));
        }
    }

    /// <summary>The grid's columns seen as toolkit columns; the grid's own collection holds them.</summary>
    public sealed class DataGridColumnCollection : IList, IEnumerable<DataGridColumn>
    {
        private readonly ObservableCollection<SWC.DataGridColumn> inner;

        internal DataGridColumnCollection(ObservableCollection<SWC.DataGridColumn> inner)
        {
            this.inner = inner;
        }

        private IList List => inner;

        public DataGridColumn this[int index]
        {
            // A column in the grid that is not a toolkit column reads as null here and in the
            // enumerator. The toolkit's own collection holds only toolkit columns.
            get { return inner[index] as DataGridColumn; }
            set { inner[index] = value; }
        }

        public int Count => inner.Count;

        public void Add(DataGridColumn column) => inner.Add(column);

        public void Clear() => inner.Clear();

        public IEnumerator<DataGridColumn> GetEnumerator()
        {
            foreach (var column in inner)
            {
                yield return column as DataGridColumn;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        object IList.this[int index] { get => List[index]; set => List[index] = value; }
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => ((ICollection)inner).SyncRoot;
        int IList.Add(object value) => List.Add(value);
        bool IList.Contains(object value) => List.Contains(value);
        int IList.IndexOf(object value) => List.IndexOf(value);
        void IList.Insert(int index, object value) => List.Insert(index, value);
        void IList.Remove(object value) => List.Remove(value);
        void IList.RemoveAt(int index) => List.RemoveAt(index);
        void ICollection.CopyTo(Array array, int index) => List.CopyTo(array, index);
    }

    public class DataGridRow : SWC.DataGridRow
    {
        static DataGridRow()
        {
            // The template in Themes/Generic.xaml places the toolkit's cells presenter.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridRow), new FrameworkPropertyMetadata(typeof(DataGridRow)));
        }
    }

    public class DataGridCell : SWC.DataGridCell
    {
        /// <summary>Typing into a text cell starts its edit, as the toolkit's text column does.</summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || IsEditing || IsReadOnly || !(Column is DataGridTextColumn) || string.IsNullOrEmpty(e.Text) || e.Text == "\u001b")
            {
                return;
            }
            DependencyObject parent = this;
            while (parent != null && !(parent is SWC.DataGrid))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (parent is SWC.DataGrid grid && grid.BeginEdit(e))
            {
                e.Handled = true;
            }
        }
    }

    public class DataGridCellEditEndingEventArgs : EventArgs
    {
        public DataGridCellEditEndingEventArgs(DataGridRow row, FrameworkElement editingElement)
        {
            Row = row;
            EditingElement = editingElement;
        }

        public DataGridRow Row { get; }

        public FrameworkElement EditingElement { get; }
    }

    /// <summary>Column width; converts to the framework's width so framework-typed properties take it.</summary>
    public struct DataGridLength
    {
        private readonly SWC.DataGridLength value;

        public DataGridLength(double pixels)
        {
            value = new SWC.DataGridLength(pixels);
        }

        private DataGridLength(SWC.DataGridLength value)
        {
            this.value = value;
        }

        public static DataGridLength Auto => new DataGridLength(SWC.DataGridLength.Auto);

        public static DataGridLength SizeToHeader => new DataGridLength(SWC.DataGridLength.SizeToHeader);

        public static implicit operator DataGridLength(double pixels) => new DataGridLength(pixels);

        public static implicit operator SWC.DataGridLength(DataGridLength length) => length.value;
    }

    /// <summary>Header visibility; converts to the framework's value so the grid's property takes it.</summary>
    public struct DataGridHeadersVisibility
    {
        private readonly SWC.DataGridHeadersVisibility value;

        private DataGridHeadersVisibility(SWC.DataGridHeadersVisibility value)
        {
            this.value = value;
        }

        /// <summary>
        /// Only Column and None are offered here; the toolkit's headers visibility also has Row and
        /// All.
        /// </summary>
        public static DataGridHeadersVisibility Column => new DataGridHeadersVisibility(SWC.DataGridHeadersVisibility.Column);

        public static DataGridHeadersVisibility None => new DataGridHeadersVisibility(SWC.DataGridHeadersVisibility.None);

        public static implicit operator SWC.DataGridHeadersVisibility(DataGridHeadersVisibility visibility) => visibility.value;
    }

    public class DatePicker : SWC.DatePicker
    {
    }
}

namespace Microsoft.Windows.Controls.Primitives
{
    /// <summary>Creates the toolkit's cells inside each row.</summary>
    public class DataGridCellsPresenter : SWC.Primitives.DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridCell();
        }
    }
}
