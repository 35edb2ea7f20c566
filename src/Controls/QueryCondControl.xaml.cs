/*
 * A single filter-condition editor: the user picks a column, an operator, and a value in an editor
 * that matches the column's data type. Assigning CondItems puts a blank item at the front so "no
 * condition" can be chosen, and resets all three parts. Choosing a column fills the operator list
 * and swaps in a date, integer, double or text editor, keeping a delegate that reads it.
 * GetQueryCond combines the chosen column, the operator text and that delegate's value, and
 * returns null when no real column is selected.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    using PellaRa.BridaRa.Models;
    using Microsoft.Windows.Controls;
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// 模糊符合查询控件
    /// </summary>
    public partial class QueryCondControl : UserControl
    {
        public QueryCondControl()
        {
            this.InitializeComponent();
            // The selection handler is wired here in code, so every change of column, including
            // clearing it, rebuilds the operator list and the value editor.
            this.QueryName.SelectionChanged += new SelectionChangedEventHandler(this.QueryName_SelectionChanged);
        }

        private IEnumerable<QueryCondItem> _condItems;
        private Func<object> _getQueryValue = null;

        public IEnumerable<QueryCondItem> CondItems
        {
            get
            {
                return this._condItems;
            }
            set
            {
                // A null list is kept as null, with no blank item added.
                if (value == null)
                {
                    this._condItems = value;
                }
                else
                {
                    List<QueryCondItem> items = new List<QueryCondItem>();
                    // The blank item has no column and displays as an empty string; choosing it
                    // removes the value editor.
                    items.Add(new QueryCondItem(null, null));
                    items.AddRange(value);
                    this._condItems = items;
                }
                this.InitializeQueryCond();
            }
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <returns>最终输出查询条件 没有查询条件则输出空</returns>
        public QueryCond GetQueryCond()
        {
            // The ColumnDef check matters because _getQueryValue is not cleared when the blank
            // item is chosen, so it can still point at the editor of an earlier column.
            if (_getQueryValue == null || QueryName.SelectedItem == null || (QueryName.SelectedItem as QueryCondItem).ColumnDef == null) return null;
            return new QueryCond()
            {
                Name = (QueryName.SelectedItem as QueryCondItem).ColumnDef.Name,
                Operator = QueryOperator.Text,
                Value = _getQueryValue()
            };
        }

        /// <summary>
        /// 清除查询条件
        /// </summary>
        public void ClearQueryCond()
        {
            // Clearing the selection triggers QueryName_SelectionChanged, which removes the value
            // editor and the operator list.
            QueryName.SelectedItem = null;
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void QueryName_SelectionChanged(object sender, RoutedEventArgs e)
        {
            QueryCondItem selectedItem = (QueryCondItem)this.QueryName.SelectedItem;
            // Operators are cleared first so that a blank or null selection never shows the
            // previous column's operators.
            this.QueryOperator.ItemsSource = null;
            if (selectedItem == null || selectedItem.ColumnDef == null)
            {
                this.QueryValueContainer.Content = null;
            }
            else
            {
                this.QueryOperator.ItemsSource = selectedItem.Operators;
                // The first operator is preselected, so Operator is non-empty as soon as a column
                // with operators is chosen.
                this.QueryOperator.SelectedIndex = 0;
                if (selectedItem.ColumnDef.DataType == ColumnDataType.Date || selectedItem.ColumnDef.DataType == ColumnDataType.DateTime)
                {
                    System.Windows.Controls.DatePicker dtp = new System.Windows.Controls.DatePicker();
                    // Each delegate captures the editor instance it was created with, and choosing
                    // another column replaces both, so GetQueryCond always reads the editor
                    // currently shown.
                    this._getQueryValue = () =>
                    {
                        if (dtp.SelectedDate == null) return null;
                        return dtp.SelectedDate.Value;
                    };
                    this.QueryValueContainer.Content = dtp;
                }
                else if (selectedItem.ColumnDef.DataType == ColumnDataType.Integer)
                {
                    MyIntegerUpDown iud = new MyIntegerUpDown();
                    this._getQueryValue = () =>
                    {
                        // An empty numeric or date editor gives a null Value in the resulting
                        // condition.
                        if (iud.Value == null) return null;
                        return iud.Value;
                    };
                    this.QueryValueContainer.Content = iud;
                }
                else if (selectedItem.ColumnDef.DataType == ColumnDataType.Double)
                {
                    DoubleUpDown dud = new DoubleUpDown();
                    this._getQueryValue = () =>
                    {
                        if (dud.Value == null) return null;
                        return dud.Value;
                    };
                    this.QueryValueContainer.Content = dud;
                }
                else
                {
                    TextBox txb = new TextBox();
                    // Text input is passed on as is, so an empty box gives an empty string rather
                    // than null.
                    this._getQueryValue = () => txb.Text;
                    this.QueryValueContainer.Content = txb;
                }
            }
        }

        private void InitializeQueryCond()
        {
            // Setting ItemsSource to null before assigning it again forces the list to refresh
            // even when the same collection instance is assigned.
            this.QueryOperator.ItemsSource = null;
            this.QueryValueContainer.Content = null;
            this.QueryName.ItemsSource = null;
            this.QueryName.ItemsSource = this._condItems;
        }

        #region 内置类
        public class QueryCondItem
        {
            public ColumnDef ColumnDef { get; private set; }
            public string[] Operators { get; private set; }
            public QueryCondItem(ColumnDef fieldDefinition, string[] operators)
            {
                this.ColumnDef = fieldDefinition;
                this.Operators = operators;
            }
            /// <summary>
            /// Gives the item's text: an empty string for the blank item, otherwise the column's
            /// localized name.
            /// </summary>
            public override string ToString()
            {
                if (this.ColumnDef == null) return string.Empty;
                return this.ColumnDef.GetLocalizedName();
            }
        }
        #endregion
    }
}
