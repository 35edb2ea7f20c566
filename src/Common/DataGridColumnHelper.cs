/*
 * Builds DataGrid columns in code for the toolkit DataGrid whose types are aliased above, each
 * factory setting the binding, header, sizing and the shared centered dim-gray look. Template
 * columns are put together with FrameworkElementFactory inside DataTemplates. The integer, date
 * and delegate-configured combo columns pair an editing-control template with a read-only
 * TextBlock display template from the private helpers, while the custom text column shows a
 * TextBox that can be edited at any time.
 */
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridComboBoxColumn = Microsoft.Windows.Controls.DataGridComboBoxColumn;
using DatePicker = Microsoft.Windows.Controls.DatePicker;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class DataGridColumnHelper
    {
        /// <summary>
        /// 获得TextColumn
        /// </summary>
        public static ExtendedTextBoxColumn CreateTextColumn(string path, string header)
        {
            // Every text column made here caps input at MaxLengthConsts.Sample, whatever property
            // it binds to; width follows content but never drops below 40.
            var column = new ExtendedTextBoxColumn();
            column.MaxLength = MaxLengthConsts.Sample;
            column.MinWidth = 40d;
            column.Width = DataGridLength.Auto;
            column.Binding = new Binding(path);
            column.Header = header;
            column.HorizontalAlignment = HorizontalAlignment.Center;
            column.VerticalAlignment = VerticalAlignment.Center;
            column.Foreground = Brushes.DimGray;
            return column;
        }


        public static DataGridColumn CreateCustomTextColumn(string path, string header)
        {

            // Only CellTemplate is set, so the TextBox is live even outside edit mode; TwoWay
            // binding with PropertyChanged pushes each keystroke to the source.
            var column = new ExtendedDataGridTemplateColumn<TextBox>();

            var cellTemplate = new DataTemplate();

            var cellFactory = new FrameworkElementFactory(typeof(TextBox));
            var binding = new Binding
            {
                Path = new PropertyPath(path),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            cellFactory.SetBinding(TextBox.TextProperty, binding);
            cellFactory.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Center);
            cellFactory.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            cellFactory.SetValue(Control.ForegroundProperty, Brushes.DimGray);
            cellTemplate.VisualTree = cellFactory;
            column.CellTemplate = cellTemplate;

            column.MinWidth = 40d;
            column.Width = DataGridLength.Auto;
            column.Header = header;

            return column;

        }

        public static DataGridColumn CreateIntegerColumn(string path, string header)
        {
            // The up-down control exists only while a cell is being edited; otherwise a one-way
            // TextBlock shows the value, so it cannot change outside edit mode.
            var column = new ExtendedDataGridTemplateColumn<MyIntegerUpDown>();

            var cellTemplate = new DataTemplate();

            var cellFactory = new FrameworkElementFactory(typeof(MyIntegerUpDown));
            var binding = new Binding
            {
                Path = new PropertyPath(path),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            cellFactory.SetBinding(MyIntegerUpDown.ValueProperty, binding);
            cellFactory.SetValue(Control.ForegroundProperty, Brushes.DimGray);
            cellTemplate.VisualTree = cellFactory;

            column.MinWidth = 40d;
            column.Width = DataGridLength.Auto;
            column.Header = header;
            column.CellEditingTemplate = cellTemplate;
            column.CellTemplate = createTextBolckCellTemplate(path);

            return column;
        }
        /// <summary>
        /// Shared display template: the OneWay binding means the TextBlock never writes back to the
        /// source; used by the integer and delegate-configured combo columns.
        /// </summary>
        private static DataTemplate createTextBolckCellTemplate(string path)
        {
            var template = new DataTemplate();
            var cellFactory = new FrameworkElementFactory(typeof(TextBlock));
            var binding = new Binding
            {
                Path = new PropertyPath(path),
                Mode = BindingMode.OneWay,
            };
            cellFactory.SetBinding(TextBlock.TextProperty, binding);
            cellFactory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            cellFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            cellFactory.SetValue(TextBlock.ForegroundProperty, Brushes.DimGray);
            template.VisualTree = cellFactory;

            return template;
        }

        /// <summary>
        /// Same display template as above but with the yyyy-MM-dd format, which only takes effect
        /// for formattable values such as DateTime.
        /// </summary>
        private static DataTemplate createDataTimeTextBolckCellTemplate(string path)
        {
            var template = new DataTemplate();
            var cellFactory = new FrameworkElementFactory(typeof(TextBlock));
            var binding = new Binding
            {
                Path = new PropertyPath(path),
                StringFormat = "yyyy-MM-dd",
                Mode = BindingMode.OneWay,
            };
            cellFactory.SetBinding(TextBlock.TextProperty, binding);
            cellFactory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            cellFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            cellFactory.SetValue(TextBlock.ForegroundProperty, Brushes.DimGray);
            template.VisualTree = cellFactory;

            return template;
        }


        public static DataGridColumn CreateDateColumn(string path, string header)
        {
            var column = new ExtendedDataGridTemplateColumn<DatePicker>();

            var cellTemplate = new DataTemplate();

            var cellFactory = new FrameworkElementFactory(typeof(DatePicker));
            var binding = new Binding
            {
                Path = new PropertyPath(path),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // SelectedDate is written back as soon as it changes; unlike the auto-sized columns
            // this one has a fixed width of 100.
            cellFactory.SetBinding(DatePicker.SelectedDateProperty, binding);
            cellTemplate.VisualTree = cellFactory;

            column.MinWidth = 100d;
            column.Width = 100d;
            column.Header = header;
            column.CellEditingTemplate = cellTemplate;
            column.CellTemplate = createDataTimeTextBolckCellTemplate(path);

            return column;
        }

        /// <summary>
        /// return DataGridCustomTemplateColumn
        /// with template(DataTemplate)
        /// </summary>
        public static DataGridColumn CreateCheckBoxColumn(string path, string header, DataTemplate cellTemplate)
        {
            // The caller's template must provide all the cell visuals; the column adds a two-way
            // binding on the path plus a fixed width of 45 with a minimum of 30.
            var column = new DataGridCustomTemplateColumn();
            column.CellTemplate = cellTemplate;
            column.MinWidth = 30d;
            column.Width = 45d;
            column.Binding = new Binding(path) { Mode = BindingMode.TwoWay };
            column.Header = header;
            return column;
        }

        /// <summary>
        /// return DataGridComboBoxColumn
        /// with itemsSource
        /// 需设置DataGrid.AutoGenerateColumn="False"
        /// </summary>
        /// <param name="selectedValueBindingPath">绑定路径</param>
        /// <param name="header">列头</param>
        /// <param name="displayMemberPath">ComboBox的ItemsSource的每一项的去显示的属性名称</param>
        /// <param name="selectedValuePath">ComboBox的ItemsSource每一项作为选中值的属性名称</param>
        /// <param name="itemsSource">ComboBox的ItemsSource</param>
        public static DataGridColumn CreateComboBoxColumn(string selectedValueBindingPath, string header,
            string displayMemberPath, string selectedValuePath, IEnumerable itemsSource)
        {
            // The cell stores the property named by selectedValuePath and shows the one named by
            // displayMemberPath. Example: items with Id and Name, selectedValuePath "Id" and
            // displayMemberPath "Name" show Name in the list but write Id to
            // selectedValueBindingPath.
            var column = new DataGridComboBoxColumn();
            column.MinWidth = 30d;
            column.Width = 45d;
            column.SelectedValueBinding = new Binding(selectedValueBindingPath);
            column.DisplayMemberPath = displayMemberPath;
            column.SelectedValuePath = selectedValuePath;
            column.Header = header;
            column.ItemsSource = itemsSource;

            return column;
        }

        /// <summary>
        /// return DataGridComboBoxColumn
        /// with paramters
        /// 需设置DataGrid.AutoGenerateColumn="False"
        /// </summary>
        public static DataGridColumn CreateComboBoxColumn(string path, Action<DataGridColumn, FrameworkElementFactory> creator)
        {
            // This method sets no header, width or ComboBox bindings; the creator delegate must
            // set them on the column and factory before the factory becomes the template's visual
            // tree.
            var column = new ExtendedDataGridTemplateColumn<ComboBox>();
            var editingTemplate = new DataTemplate();
            var cellEditingTemplateFactory = new FrameworkElementFactory(typeof(ComboBox));
            creator(column, cellEditingTemplateFactory);
            editingTemplate.VisualTree = cellEditingTemplateFactory;
            // The display TextBlock shows the raw value at path, so if the combo writes a key
            // rather than display text, that key is what appears outside edit mode.
            column.CellTemplate = createTextBolckCellTemplate(path);
            column.CellEditingTemplate = editingTemplate;

            return column;
        }
    }
}
