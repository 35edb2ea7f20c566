/*
 * A numeric text box that blocks keys other than digits, one decimal point and Tab, then checks
 * the text against MinValue, MaxValue and DecimalPointCount. Every edit goes through TextChanged.
 * Valid text is saved as lastValidString, and text with too many decimals is always put back to
 * it. In propertyChanged mode, text out of range or unparsable is put back as well. GotFocus saves
 * the text, and LostFocus restores that text or clamps to a limit when leaving with bad input,
 * depending on ValidValueResetMode. While focused, the mouse wheel steps the value by
 * MouseWheelIncreasement and ignores steps that would leave the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// A TextBox that allow user use scroll mouse wheel to incresing or decresing the 
    /// int value and ensure the input in the range of MaxValue and MinValue.
    /// 只有当文本框获取焦点的时候才能滚动加减
    /// 只有当文本框不是只读并且可用的时候才能滚动
    /// </summary>
    public class ScrollAbleNumberTextBox : TextBox
    {
        /// <summary>
        /// Defaults to true; OnGotKeyboardFocus and OnPreviewMouseLeftButtonDown read it.
        /// </summary>
        public static readonly DependencyProperty SelectAllOnGotFocusProperty =
            DependencyProperty.Register("SelectAllOnGotFocus", typeof(bool), typeof(ScrollAbleNumberTextBox), new PropertyMetadata(true));



        /// <summary>
        /// 获取或设置此文本框的最大值
        /// </summary>
        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 4. Nothing checks that MaxValue stays above MinValue.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(ScrollAbleNumberTextBox), new PropertyMetadata(4D));

        /// <summary>
        /// 获取或设置此文本框的最小值
        /// </summary>
        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 0.1. CheckValid also compares MinValue with 0.1 to decide whether to accept
        /// short "0.x" text that is still below the minimum.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(ScrollAbleNumberTextBox), new PropertyMetadata(0.1));

        /// <summary>
        /// 获取或设置此文本框的小数点后准许存在的最大位数。
        /// 可选值为大于等于0的值，当等于0的时候则不可以输入小数了;
        /// </summary>
        public int DecimalPointCount
        {
            get
            {
                return (int)GetValue(DecimalPointCountProperty);
            }
            set
            {
                SetValue(DecimalPointCountProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 1. At 0, TextBox_KeyDown blocks both decimal-point keys.
        /// </summary>
        public static readonly DependencyProperty DecimalPointCountProperty =
            DependencyProperty.Register("DecimalPointCount", typeof(int), typeof(ScrollAbleNumberTextBox), new PropertyMetadata(1));

        /// <summary>
        /// A whole-number step: the wheel adds it when Delta &gt; 0 and subtracts it otherwise.
        /// </summary>
        private int mouseWheelIncreasement = 1;//每次滚轮数字的增加幅度

        /// <summary>
        /// 获取或设置此文本框的通过滚轮滚动的增加幅度
        /// 可选的值为大于0的值；
        /// </summary>
        public int MouseWheelIncreasement { get => mouseWheelIncreasement; set => mouseWheelIncreasement = value; }

        /// <summary>
        /// These are plain fields, not dependency properties, and each handler reads their current
        /// value when it runs.
        /// </summary>
        public ValidTrigger ValidTrigger = ValidTrigger.propertyChanged;
        public ValidValueResetMode ValidValueResetMode = ValidValueResetMode.MinOrMaxValue;

        /// <summary>
        /// GotFocus captures this text. LostFocus restores it when the box is left empty, or when
        /// it is invalid in LastValidValue mode.
        /// </summary>
        private string foucsText = null;// 当控件获取焦点的时候 保存的原来的文本内容
                                        // 通过changed事件判断最大值和最小值的时候 commonly FALSE 说明数据无效 直接赋值为上次有效的数值
        private string lastValidString = "";  //最后一次的有效值

        #region Ctor

        public bool SelectAllOnGotFocus
        {
            get { return (bool)GetValue(SelectAllOnGotFocusProperty); }
            set { SetValue(SelectAllOnGotFocusProperty, value); }
        }
        /// <summary>
        /// All validation runs through these handlers.
        /// </summary>
        public ScrollAbleNumberTextBox()
        {
            TextAlignment = TextAlignment.Right;
            this.KeyDown += new KeyEventHandler(TextBox_KeyDown);
            this.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            this.MouseWheel += new MouseWheelEventHandler(ScrollAbleTextBox_MouseWheel);
            this.LostFocus += ScrollAbleNumberTextBox_LostFocus;
            this.GotFocus += ScrollAbleNumberTextBox_GotFocus;
        }

        private void ScrollAbleNumberTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            foucsText = this.Text;
        }

        /// <summary>
        /// An empty box is always restored first, whatever the trigger mode; range checks here run
        /// in lostFocus mode, and in propertyChanged mode only when the value left is out of range.
        /// </summary>
        private void ScrollAbleNumberTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box is restored before the checks below, so the checks see the text from
            // focus time.
            if (this.Text == "")
            {
                this.Text = foucsText;
            }
            if (ValidTrigger == ValidTrigger.propertyChanged && IsValidOnLeave(this.Text))
            {
                return;
            }
            if (!IsValidOnLeave(this.Text))
            {
                // Here "last valid value" means the text captured at focus time, not
                // lastValidString.
                if (ValidValueResetMode == ValidValueResetMode.LastValidValue)
                {
                    this.Text = foucsText;
                }
                else
                {
                    // For example, with MinValue 0.1, leaving "0." parses to 0 and becomes "0.1",
                    // and with MaxValue 4, "35" becomes "4". Text that does not parse goes back to
                    // the focus-time text.
                    double temp = 0;
                    if (Double.TryParse(this.Text, out temp))
                    {
                        if (temp < MinValue)
                        {
                            this.Text = MinValue.ToString();
                        }
                        else if (temp > MaxValue)
                        {
                            this.Text = MaxValue.ToString();
                        }
                    }
                    else
                    {
                        this.Text = foucsText;
                    }

                }
            }
        }

        private void ScrollAbleTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!IsFocused || IsReadOnly|| !IsEnabled)
            {
                return;
            }


            String text = (sender as TextBox).Text;

            int decrement = e.Delta > 0 ? mouseWheelIncreasement : -mouseWheelIncreasement;

            double currentValue = 0;
            // When parsing fails, currentValue stays 0 and is not stepped, so the text is set to
            // "0" only if 0 lies in the range.
            if (Double.TryParse(text, out currentValue))
            {
                currentValue += decrement;
            }
            // The step is dropped, not clamped. For example, with MaxValue 4 and a step of 1,
            // "3.5" does not change on wheel-up, while "2.5" becomes "3.5".
            if (currentValue > this.MaxValue || currentValue < this.MinValue)
            {
                return;
            }
            else
            {
                (sender as TextBox).Text = currentValue.ToString();
            }
        }

        /// <summary>
        /// 进入时 焦点时选择所有数字 Select all on tabbing and begin editing ScrollableNumberTextBox
        /// </summary>
        protected override void OnGotKeyboardFocus(
            KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // When the flag is false, the selection collapses instead of keeping whatever
            // selection came with focus.
            if (SelectAllOnGotFocus) this.SelectAll(); else SelectionLength = 0;
        }

        /// <summary>
        /// 鼠标单击选择输入 Select all and begin editing ScrollableNumberTextBox by clicking on it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(
            MouseButtonEventArgs e)
        {
            // On the first click into an unfocused box, the click is swallowed and focus is taken,
            // so the select-all from OnGotKeyboardFocus is not undone by the click placing the
            // caret. Later clicks work as normal.
            if (!this.IsKeyboardFocused && SelectAllOnGotFocus)
            {
                e.Handled = true;
                this.Focus();
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        #endregion // Ctor

        /// <summary>
        /// 判定输入文本合法性
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox currentTextBox = sender as TextBox;

            // A handled key is not typed, so only keypad digits, top-row digits without Shift, one
            // decimal point and Tab get through. No minus sign can be typed.
            if (DecimalPointCount == 0 && (e.Key == Key.Decimal || e.Key == Key.OemPeriod))
            {
                e.Handled = true;
            }
            else if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal)
            {
                if (currentTextBox.Text.Contains(".") && e.Key == Key.Decimal)
                {
                    e.Handled = true;
                }
                else e.Handled = false;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemPeriod) && !(e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
            {
                if (currentTextBox.Text.Contains(".") && e.Key == Key.OemPeriod)
                {
                    e.Handled = true;
                }
                else e.Handled = false;
            }
            else
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = false;
                }
                else e.Handled = true;
            }
        }
        /// <summary>
        /// 改变后验证输入文本合法性
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skipping changes before load stops initial Text assignments from being validated or
            // saved as lastValidString.
            if (!IsLoaded) return;

            TextBox tb = sender as TextBox;

            // The offset of the first change is used to put the caret back where the edit began
            // after the text is reverted.
            TextChange[] tc = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(tc, 0);
            int offset = tc[0].Offset;

            if (CheckValid(tb.Text))
            {
                lastValidString = tb.Text;
            }
            else
            {
                // Too many decimals are reverted in either trigger mode; other invalid text is
                // kept here and handled below only in propertyChanged mode. For example, with
                // MaxValue 4, typing "5" after "3" gives "35", which is reverted only in
                // propertyChanged mode.
                if (!checkPointValid(tb.Text))
                {
                    // Setting Text raises TextChanged again. The restored text passes CheckValid,
                    // so it is simply saved again.
                    tb.Text = lastValidString;
                    tb.Select(offset, 0);
                }
            }

            if (ValidTrigger != ValidTrigger.propertyChanged) return;

            if (tc[0].AddedLength > 0 || tc[0].RemovedLength > 0)
            {
                if (!CheckValid(tb.Text))
                {
                    tb.Text = lastValidString;
                    tb.Select(offset, 0);
                }
            }
        }

        /// <summary>
        /// Empty text, "0" and "0." count as valid here as in-progress input, even when they are
        /// outside the range. IsValidOnLeave checks the range strictly.
        /// </summary>
        private bool CheckValid(string text)
        {
            // 确定文本存在
            if (string.IsNullOrEmpty(text))
            {
                // Treat empty as '0'.
                return true;
            }

            double val = 0;
            // 特殊情况处理 只输入一个0 则认为合法
            if (text.Length == 1 && text == "0")
            {
                return true;
            }
            //当文本长度=2,并且第一个符号是0，并且第二个符号是小数点 则认为合法(虽然后面还要输入数字 但是属于合法文本)
            else if (text.Length == 2 && text[0].ToString() == "0" && text[1].ToString() == ".")
            {
                return true;
            }
            //文本可以解析成数值 并且该数值不超过显示的范围
            if (!Double.TryParse(text, out val) || val > MaxValue
                        || val < MinValue)
            {

                // 特殊情况处理 最小值小于0.1的时候 可能输入0.少于0.1的数值 应解析成合法 则不拦截
                // 而非此种情况 如果数值是小于0.1或者非法数字 则认为输入文本是非法的
                if (MinValue < 0.1 && text[0].ToString() == "0" && text[1].ToString() == "." && text.Length == 3 && val < MinValue)
                {
                    // This accepts three-character text such as "0.0" while MinValue is below 0.1,
                    // so the user can go on typing toward a minimum such as 0.05.
                    return true;
                }
                else
                    return false;
            }

            // Text that parses and is in range still fails here if it has too many decimals.
            return checkPointValid(text);
        }

        /// <summary>
        /// The check fails when more than DecimalPointCount characters follow the last dot. With a
        /// count of 1, "2.35" has length 4 and the dot at index 1, and 4 - 1 = 3 &gt; 2, so it
        /// fails. "2.3" gives 3 - 1 = 2, so it passes.
        /// </summary>
        private bool checkPointValid(string text)
        {
            int dotIndex = text.LastIndexOf('.');
            // 检验小数点后的内容长度
            if (dotIndex > -1
                && (text.Length - dotIndex) > DecimalPointCount + 1)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Adds a strict range check on top of CheckValid whenever the text parses. With MinValue
        /// 0.1, "0" passes CheckValid but fails here. Empty text still passes because it does not
        /// parse.
        /// </summary>
        private bool IsValidOnLeave(string text)
        {
            double val;
            return CheckValid(text)
                && (!Double.TryParse(text, out val) || (val >= MinValue && val <= MaxValue));
        }
    }

    /// <summary>
    /// propertyChanged reverts bad text on every edit. lostFocus lets it stay until focus leaves,
    /// except for too many decimals, which is always reverted.
    /// </summary>
    public enum ValidTrigger
    {
        propertyChanged,
        lostFocus
    }

    public enum ValidValueResetMode
    {
        /// <summary>
        /// 当输入非法情况的时候 将数值重置为 最小或最大值
        /// </summary>
        MinOrMaxValue,
        /// <summary>
        /// 当输入非法情况的时候 将数值重置为 最后的合法数值
        /// </summary>
        LastValidValue
    }
}
