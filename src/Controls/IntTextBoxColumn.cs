/*
 * Makes a data grid column whose display and edit cells are both MyIntegerUpDown editors bounded
 * by MinValue and MaxValue, with text alignment taken from the inherited alignment settings. It
 * handles bindings the same way as the decimal column: a plain Binding is switched to two-way with
 * PropertyChanged updates, then attached to the editor's Value property each time an element is
 * generated.
 */
using Microsoft.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class IntTextBoxColumn : ExtendedTextBoxColumn
    {
        private BindingBase _binding;
        /// <summary>
        /// The defaults cover the whole int range, so a column with no settings gives the editor
        /// the bounds int.MinValue and int.MaxValue.
        /// </summary>
        private int maxValue = int.MaxValue;
        private int minValue = int.MinValue;

        public int MaxValue
        {
            get { return this.maxValue; }
            set
            {
                this.maxValue = value;
            }
        }

        public int MinValue
        {
            get { return this.minValue; }
            set
            {
                this.minValue = value;
            }
        }

        public override System.Windows.Data.BindingBase Binding
        {
            get { return this._binding; }
            set
            {
                this._binding = value;
                Binding binding = this._binding as Binding;
                if (binding != null)
                {
                    // A binding already set to TwoWay keeps its own UpdateSourceTrigger; other
                    // modes are forced to two-way with PropertyChanged, so each edit reaches the
                    // source at once.
                    if (binding.Mode != System.Windows.Data.BindingMode.TwoWay)
                    {
                        binding.Mode = BindingMode.TwoWay;
                        binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// When no binding is set, this clears the target's binding instead of leaving an earlier
        /// one active.
        /// </summary>
        private void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            var binding = this.Binding;
            if (binding != null)
                BindingOperations.SetBinding(target, property, binding);
            else
                BindingOperations.ClearBinding(target, property);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            MyIntegerUpDown element = new MyIntegerUpDown();
            element.Maximum = this.MaxValue;
            element.Minimum = this.MinValue;
            element.TextAlignment = GetTextAlignment();
            element.VerticalContentAlignment = VerticalAlignment;

            element.SelectAllOnGotFocus = true;

            // Display and edit use the same editor, so a read-only cell's editor is disabled here
            // and also in GenerateEditingElement.
            element.IsEnabled = !cell.IsReadOnly;

            this.ApplyBinding(element, MyIntegerUpDown.ValueProperty);
            TouchScreenKeyboardHelper.BindTouchScreenKeyboard(element);
            return element;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            MyIntegerUpDown element = new MyIntegerUpDown();
            element.Maximum = this.MaxValue;
            element.Minimum = this.MinValue;
            element.TextAlignment = GetTextAlignment();
            element.VerticalContentAlignment = VerticalAlignment;

            element.SelectAllOnGotFocus = true;

            element.IsEnabled = !cell.IsReadOnly;

            this.ApplyBinding(element, MyIntegerUpDown.ValueProperty);
            TouchScreenKeyboardHelper.BindTouchScreenKeyboard(element);
            return element;
        }
    }
}
