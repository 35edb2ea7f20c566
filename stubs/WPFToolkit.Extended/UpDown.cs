// Stand-in for the WPFToolkit.Extended library: the numeric up-down controls and their bases.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Microsoft.Windows.Controls
{
    public abstract class InputBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(InputBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((InputBase)d).OnTextChanged((string)e.NewValue)));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(InputBase), new PropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(InputBase), new PropertyMetadata(false));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        protected virtual void OnTextChanged(string text)
        {
        }
    }

    /// <summary>
    /// Value and Text follow each other; Up/Down keys go to class command bindings first and spin only when none took them.
    /// </summary>
    public abstract class UpDownBase<T> : InputBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T)e.OldValue, (T)e.NewValue), (d, v) => ((UpDownBase<T>)d).OnCoerceValue((T)v)));

        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register("ShowButtonSpinner", typeof(bool),
            typeof(UpDownBase<T>), new PropertyMetadata(true, (d, e) => ((UpDownBase<T>)d).UpdateSpinner()));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private TextBox textBox;
        private FrameworkElement spinner;
        private bool syncing;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool ShowButtonSpinner
        {
            get { return (bool)GetValue(ShowButtonSpinnerProperty); }
            set { SetValue(ShowButtonSpinnerProperty, value); }
        }

        public bool SelectAllOnGotFocus { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract T ConvertTextToValue(string text);

        protected abstract string ConvertValueToText();

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        protected virtual T OnCoerceValue(T value)
        {
            return value;
        }

        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            if (!syncing)
            {
                SyncText();
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        /// <summary>Typed text sets Value at once; the text is tidied to the (clamped) value once the user leaves it.</summary>
        protected override void OnTextChanged(string text)
        {
            if (syncing)
            {
                return;
            }
            syncing = true;
            try
            {
                Value = ConvertTextToValue(text);
            }
            finally
            {
                syncing = false;
            }
            if (!IsKeyboardFocusWithin)
            {
                SyncText();
            }
        }

        protected void SyncText()
        {
            syncing = true;
            try
            {
                Text = ConvertValueToText();
            }
            finally
            {
                syncing = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            spinner = GetTemplateChild("PART_Spinner") as FrameworkElement;
            if (textBox != null)
            {
                textBox.GotKeyboardFocus += (s, e) => { if (SelectAllOnGotFocus) { textBox.SelectAll(); } };
                textBox.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    if (SelectAllOnGotFocus && !textBox.IsKeyboardFocusWithin)
                    {
                        textBox.Focus();
                        e.Handled = true;
                    }
                };
            }
            if (GetTemplateChild("PART_IncreaseButton") is ButtonBase up)
            {
                up.Click += (s, e) => Spin(true);
            }
            if (GetTemplateChild("PART_DecreaseButton") is ButtonBase down)
            {
                down.Click += (s, e) => Spin(false);
            }
            UpdateSpinner();
        }

        private void UpdateSpinner()
        {
            if (spinner != null)
            {
                spinner.Visibility = ShowButtonSpinner ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Spin(bool up)
        {
            if (IsReadOnly || !IsEnabled)
            {
                return;
            }
            if (up)
            {
                OnIncrement();
            }
            else
            {
                OnDecrement();
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this && textBox != null)
            {
                textBox.Focus();
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
            {
                SyncText();
            }
        }

        /// <summary>Up/Down typed in the inner box are raised on this control, so its class bindings (or the spin) take them, not the box.</summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!e.Handled && textBox != null && e.OriginalSource == textBox && (e.Key == Key.Up || e.Key == Key.Down))
            {
                RaiseEvent(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = Keyboard.KeyDownEvent });
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Spin(e.Key == Key.Up);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                SyncText();
            }
        }
    }

    /// <summary>Clamps Value to Minimum/Maximum (either may be null for no limit) and formats the text with FormatString.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(NumericUpDown<T>),
            new PropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(NumericUpDown<T>),
            new PropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string),
            typeof(NumericUpDown<T>), new PropertyMetadata(string.Empty, (d, e) => ((NumericUpDown<T>)d).SyncText()));

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        protected override T OnCoerceValue(T value)
        {
            var comparer = Comparer<T>.Default;
            if (value == null)
            {
                return value;
            }
            if (Minimum != null && comparer.Compare(value, Minimum) < 0)
            {
                return Minimum;
            }
            if (Maximum != null && comparer.Compare(value, Maximum) > 0)
            {
                return Maximum;
            }
            return value;
        }

        protected override string ConvertValueToText()
        {
            return Value is IFormattable value ? value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }
    }

    public class IntegerUpDown : NumericUpDown<int?>
    {
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        /// <summary>Empty text is no value; text that is not a number keeps the current value.</summary>
        protected override int? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return int.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out int value) ? value : Value;
        }

        /// <summary>
        /// This stub always steps by 1. The toolkit's IntegerUpDown steps by its Increment
        /// property, which defaults to 1.
        /// </summary>
        protected override void OnIncrement()
        {
            Value = Value.HasValue ? (int?)(Value.Value == int.MaxValue ? int.MaxValue : Value.Value + 1) : Minimum ?? 0;
        }

        protected override void OnDecrement()
        {
            Value = Value.HasValue ? (int?)(Value.Value == int.MinValue ? int.MinValue : Value.Value - 1) : Minimum ?? 0;
        }
    }

    public class DoubleUpDown : NumericUpDown<double?>
    {
        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
        }

        /// <summary>Empty text is no value; text that is not a number keeps the current value.</summary>
        protected override double? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out double value) ? value : Value;
        }

        /// <summary>
        /// This stub always steps by 1. The toolkit's DoubleUpDown steps by its Increment property,
        /// which defaults to 1.
        /// </summary>
        protected override void OnIncrement()
        {
            Value = Value.HasValue ? Value + 1 : Minimum ?? 0;
        }

        protected override void OnDecrement()
        {
            Value = Value.HasValue ? Value - 1 : Minimum ?? 0;
        }
    }

    /// <summary>
    /// This class is empty in this stub and only derives from Control. The toolkit's DateTimeUpDown
    /// has a Value and a Format for the date and time it edits.
    /// </summary>
    public class DateTimeUpDown : Control
    {
    }

    /// <summary>
    /// This class is empty in this stub and only derives from Control. The toolkit's TimePicker has
    /// a Value and a drop-down list of times to pick from.
    /// </summary>
    public class TimePicker : Control
    {
    }
}
