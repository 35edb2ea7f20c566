/*
 * Makes a data grid column whose cells use DoubleUpDown numeric editors in both display and edit
 * mode, set up from the column's range, format, spinner and inherited alignment settings. The
 * Binding setter forces a plain Binding to two-way so that changes in a cell write back to the
 * item. Each generate method attaches that same binding to the editor's Value property. Limits and
 * format are copied when a cell element is generated, so changing them later affects only elements
 * generated afterwards.
 */
using System.Windows;
using System.Windows.Data;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class DecimalTextBoxColumn : ExtendedTextBoxColumn
    {
        /// <summary>
        /// Backing store for the overridden Binding; both generate methods read it through
        /// ApplyBinding.
        /// </summary>
        private BindingBase _binding;
        private double maxValue = double.MaxValue;
        private double minValue = double.MinValue;
        /// <summary>
        /// Passed to the editor's FormatString; with 0.## the value 3.456 shows as 3.46 and 3.0
        /// shows as 3.
        /// </summary>
        private string stringFormat = "0.##";
        private bool _showButtonSpinner = true;

        public double MaxValue
        {
            get { return this.maxValue; }
            set
            {
                this.maxValue = value;
            }
        }

        public double MinValue
        {
            get { return this.minValue; }
            set
            {
                this.minValue = value;
            }
        }

        public string StringFormat
        {
            get { return this.stringFormat; }
            set
            {
                this.stringFormat = value;
            }
        }

        public bool ShowButtonSpinner
        {
            get { return this._showButtonSpinner; }
            set
            {
                this._showButtonSpinner = value;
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
                    // Only a binding that is not already two-way is changed, and only then is its
                    // trigger set to PropertyChanged; a binding already marked TwoWay keeps its
                    // own UpdateSourceTrigger. Bindings that are not Binding instances, such as
                    // MultiBinding, are stored as given.
                    if (binding.Mode != System.Windows.Data.BindingMode.TwoWay)
                    {
                        binding.Mode = BindingMode.TwoWay;
                        binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A null binding clears any binding already on the property instead of leaving it active.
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
            DoubleUpDown element = new DoubleUpDown();
            element.Maximum = this.MaxValue;
            element.Minimum = this.MinValue;
            element.FormatString = this.stringFormat;
            element.TextAlignment = GetTextAlignment();
            element.VerticalContentAlignment = VerticalAlignment;
            element.SelectAllOnGotFocus = true;
            // The same editor is used for display, so a read-only cell's editor is disabled to
            // block edits outside edit mode.
            element.IsEnabled = !cell.IsReadOnly;
            element.ShowButtonSpinner = ShowButtonSpinner;

            this.ApplyBinding(element, DoubleUpDown.ValueProperty);
            TouchScreenKeyboardHelper.BindTouchScreenKeyboard(element);
            return element;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            DoubleUpDown element = new DoubleUpDown();
            element.Maximum = this.MaxValue;
            element.Minimum = this.MinValue;
            element.FormatString = this.stringFormat;
            element.TextAlignment = GetTextAlignment();
            element.VerticalContentAlignment = VerticalAlignment;
            element.SelectAllOnGotFocus = true;
            element.IsEnabled = !cell.IsReadOnly;
            element.ShowButtonSpinner = ShowButtonSpinner;

            this.ApplyBinding(element, DoubleUpDown.ValueProperty);

            TouchScreenKeyboardHelper.BindTouchScreenKeyboard(element);
            return element;
        }
    }
}
