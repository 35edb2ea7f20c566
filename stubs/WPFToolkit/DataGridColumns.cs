// Stand-in for the WPFToolkit library: the DataGrid column family, generating cells for .NET's own DataGrid.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SWC = System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    /// <summary>Hands the framework's element generation on to overloads that take the toolkit's cell.</summary>
    public abstract class DataGridColumn : SWC.DataGridColumn
    {
        protected sealed override FrameworkElement GenerateElement(SWC.DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell as DataGridCell, dataItem);
        }

        protected sealed override FrameworkElement GenerateEditingElement(SWC.DataGridCell cell, object dataItem)
        {
            return GenerateEditingElement(cell as DataGridCell, dataItem);
        }

        protected abstract FrameworkElement GenerateElement(DataGridCell cell, object dataItem);

        protected abstract FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem);

        internal static bool IsLeftMouseDownOver(FrameworkElement element, RoutedEventArgs e)
        {
            return e is MouseButtonEventArgs m && m.ChangedButton == MouseButton.Left && m.ButtonState == MouseButtonState.Pressed
                && element.InputHitTest(m.GetPosition(element)) != null;
        }
    }

    public abstract class DataGridBoundColumn : DataGridColumn
    {
        private BindingBase binding;

        /// <summary>
        /// Setting the binding here does not refresh cells that are already generated. The
        /// toolkit's bound column, in contrast, notifies its cells that Binding changed.
        /// </summary>
        public virtual BindingBase Binding
        {
            get { return binding; }
            set
            {
                binding = value;
                if (value is System.Windows.Data.Binding b && b.Path != null && string.IsNullOrEmpty(SortMemberPath))
                {
                    SortMemberPath = b.Path.Path;
                }
            }
        }

        protected void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            if (Binding != null)
            {
                BindingOperations.SetBinding(target, property, Binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }
    }

    public class DataGridTextColumn : DataGridBoundColumn
    {
        public static readonly DependencyProperty ForegroundProperty =
            System.Windows.Documents.TextElement.ForegroundProperty.AddOwner(typeof(DataGridTextColumn), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush));

        /// <summary>
        /// Foreground is the only text property given here; the toolkit's text column also has
        /// FontFamily, FontSize, FontStyle and FontWeight.
        /// </summary>
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>A foreground set on the column wins over the cell's (selection) colours.</summary>
        private void ApplyForeground(FrameworkElement element)
        {
            if (ReadLocalValue(ForegroundProperty) != DependencyProperty.UnsetValue)
            {
                element.SetValue(System.Windows.Documents.TextElement.ForegroundProperty, Foreground);
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            ApplyForeground(textBlock);
            ApplyBinding(textBlock, TextBlock.TextProperty);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new TextBox { BorderThickness = new Thickness(0), Padding = new Thickness(0) };
            ApplyForeground(textBox);
            ApplyBinding(textBox, TextBox.TextProperty);
            return textBox;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            if (!(editingElement is TextBox textBox))
            {
                return null;
            }
            textBox.Focus();
            string original = textBox.Text;
            if (editingEventArgs is TextCompositionEventArgs text)
            {
                textBox.Text = text.Text;
                textBox.Select(text.Text.Length, 0);
            }
            else
            {
                textBox.SelectAll();
            }
            return original;
        }
    }

    public class DataGridCheckBoxColumn : DataGridBoundColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var checkBox = new CheckBox { IsHitTestVisible = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            ApplyBinding(checkBox, SWC.Primitives.ToggleButton.IsCheckedProperty);
            return checkBox;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var checkBox = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            ApplyBinding(checkBox, SWC.Primitives.ToggleButton.IsCheckedProperty);
            return checkBox;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            if (!(editingElement is CheckBox checkBox))
            {
                return null;
            }
            checkBox.Focus();
            bool? original = checkBox.IsChecked;
            bool space = editingEventArgs is KeyEventArgs k && k.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.None;
            if (space || IsLeftMouseDownOver(checkBox, editingEventArgs))
            {
                // The toggle never gives null, since null and false both become true. The
                // toolkit's column cycles through null when IsThreeState is set, a property this
                // stub lacks.
                checkBox.IsChecked = original != true;
            }
            return original;
        }
    }

    public class DataGridComboBoxColumn : DataGridColumn
    {
        private static ControlTemplate displayTemplate;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGridComboBoxColumn));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Only the selected-value binding is offered; the toolkit's combo column also takes
        /// SelectedItemBinding and TextBinding.
        /// </summary>
        public BindingBase SelectedValueBinding { get; set; }

        /// <summary>
        /// DisplayMemberPath and SelectedValuePath are plain properties here, unlike the toolkit's
        /// dependency properties, so a binding or a style cannot set them.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        public string SelectedValuePath { get; set; }

        /// <summary>The display element shows only the selected item, like a text cell.</summary>
        private static ControlTemplate DisplayTemplate
        {
            get
            {
                if (displayTemplate == null)
                {
                    var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                    presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ComboBox.SelectionBoxItemProperty));
                    presenter.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ComboBox.SelectionBoxItemTemplateProperty));
                    presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
                    displayTemplate = new ControlTemplate(typeof(ComboBox)) { VisualTree = presenter };
                    displayTemplate.Seal();
                }
                return displayTemplate;
            }
        }

        private ComboBox CreateComboBox()
        {
            var comboBox = new ComboBox { ItemsSource = ItemsSource, DisplayMemberPath = DisplayMemberPath, SelectedValuePath = SelectedValuePath };
            if (SelectedValueBinding != null)
            {
                BindingOperations.SetBinding(comboBox, SWC.Primitives.Selector.SelectedValueProperty, SelectedValueBinding);
            }
            return comboBox;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var comboBox = CreateComboBox();
            comboBox.Template = DisplayTemplate;
            comboBox.IsHitTestVisible = false;
            comboBox.Focusable = false;
            return comboBox;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return CreateComboBox();
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            if (!(editingElement is ComboBox comboBox))
            {
                return null;
            }
            comboBox.Focus();
            comboBox.IsDropDownOpen = IsLeftMouseDownOver(comboBox, editingEventArgs);
            return comboBox.SelectedValue;
        }
    }

    /// <summary>
    /// Templates here come only from CellTemplate and CellEditingTemplate; the toolkit's template
    /// column can also choose them through CellTemplateSelector and CellEditingTemplateSelector.
    /// </summary>
    public class DataGridTemplateColumn : DataGridColumn
    {
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(DataGridTemplateColumn), new PropertyMetadata(OnTemplateChanged));

        public static readonly DependencyProperty CellEditingTemplateProperty =
            DependencyProperty.Register("CellEditingTemplate", typeof(DataTemplate), typeof(DataGridTemplateColumn), new PropertyMetadata(OnTemplateChanged));

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public DataTemplate CellEditingTemplate
        {
            get { return (DataTemplate)GetValue(CellEditingTemplateProperty); }
            set { SetValue(CellEditingTemplateProperty, value); }
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGridTemplateColumn)d).NotifyPropertyChanged(e.Property.Name);
        }

        /// <summary>A cell shows its item through the template: the editing one while editing, if there is one.</summary>
        private DataTemplate TemplateFor(bool editing)
        {
            return editing && CellEditingTemplate != null ? CellEditingTemplate : CellTemplate;
        }

        private FrameworkElement LoadTemplateContent(bool editing)
        {
            var template = TemplateFor(editing);
            if (template == null)
            {
                return null;
            }
            var presenter = new ContentPresenter { ContentTemplate = template };
            BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new System.Windows.Data.Binding());
            return presenter;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return LoadTemplateContent(false);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return LoadTemplateContent(true);
        }

        protected override void RefreshCellContent(FrameworkElement element, string propertyName)
        {
            if (element is SWC.DataGridCell cell && cell.Content is ContentPresenter presenter
                && (propertyName == "CellTemplate" || propertyName == "CellEditingTemplate"))
            {
                presenter.ContentTemplate = TemplateFor(cell.IsEditing);
                return;
            }
            base.RefreshCellContent(element, propertyName);
        }
    }
}
