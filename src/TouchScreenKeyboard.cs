/*
 * Pops up a numeric keypad window under any control whose attached TouchScreenKeyboardSwitch
 * property is true, and writes the typed value back into that control. When the control gets
 * focus, OnGotFocus highlights it, creates the single keypad window, places and shows it with
 * syncchild, and copies the control's text into the template's "TextBuff" box. The thirteen routed
 * commands are bound at class level to RunCommand, which edits that box at the caret. OK writes
 * the value back, moves focus to the next button-like element and closes the window, and
 * OnLostFocus restores the highlight and also closes it. All state is static, so only one control
 * is edited at a time; TimePicker and DateTimeUpDown get colon-aware editing and two-digit
 * padding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PellaRa.BridaRa.Commons.Log;
using Microsoft.Windows.Controls;


namespace PellaRa.BridaRa.View.UI
{
    public partial class TouchScreenKeyboard : Window
    {
        /// <summary>
        /// Default keypad size: the constructor copies both values into Width and Height, and
        /// syncchild uses them to keep the window on screen, so changes only affect keypads built
        /// afterwards.
        /// </summary>
        private static double _WidthTouchKeyboard = 230;
        private static double _HeightTouchKeyboard = 306;
        /// <summary>
        /// Only OnLostFocus writes to this logger, when closing the keypad throws.
        /// </summary>
        private static ILogger logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// The one keypad window that is open, or null when none is. OnGotFocus creates it only
        /// while null, and both OK and OnLostFocus close it and set it back to null.
        /// </summary>
        private static Window _InstanceObject = null;
        /// <summary>
        /// These three fields keep the focused control's own styling so that OnLostFocus can undo
        /// the yellow and red highlight. There is one slot each, so only the latest control's look
        /// is kept.
        /// </summary>
        private static Brush _PreviousTextBoxBackgroundBrush = null;
        private static Brush _PreviousTextBoxBorderBrush = null;
        private static Thickness _PreviousTextBoxBorderThickness;
        /// <summary>
        /// The control being edited. TouchScreenText reads and writes its text, and the OK search
        /// for the next focus target starts from its parent.
        /// </summary>
        private static Control _CurrentControl = null;

        //当前光标
        private static int _cursorPos = 0;
        /// <summary>
        /// The "TextBuff" text box inside the open keypad's template, which is the edit buffer. It
        /// is assigned in OnGotFocus, and RunCommand and Buff need it to be set.
        /// </summary>
        private static TextBox _TextBuffBox = null;

        #region Command定义
        /// <summary>
        /// RunCommand tells the keys apart by comparing e.Command against these fields by
        /// reference, so each key must raise its own field.
        /// </summary>
        public static RoutedUICommand Cmd1 = new RoutedUICommand();
        public static RoutedUICommand Cmd2 = new RoutedUICommand();
        public static RoutedUICommand Cmd3 = new RoutedUICommand();
        public static RoutedUICommand Cmd4 = new RoutedUICommand();
        public static RoutedUICommand Cmd5 = new RoutedUICommand();
        public static RoutedUICommand Cmd6 = new RoutedUICommand();
        public static RoutedUICommand Cmd7 = new RoutedUICommand();
        public static RoutedUICommand Cmd8 = new RoutedUICommand();
        public static RoutedUICommand Cmd9 = new RoutedUICommand();
        public static RoutedUICommand Cmd0 = new RoutedUICommand();
        public static RoutedUICommand CmdBackspace = new RoutedUICommand();
        public static RoutedUICommand CmdPoint = new RoutedUICommand();
        public static RoutedUICommand CmdOK = new RoutedUICommand();

        #endregion
        #region 拖动
        /// <summary>
        /// Lets the borderless window be dragged. DragMove throws unless the left button is down,
        /// so it is only called while the button is pressed.
        /// </summary>
        private void BackGround_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        #endregion
        #region Propertys
        /// <summary>
        /// Static size settings shared by every keypad. They must be set before OnGotFocus
        /// constructs the window to take effect.
        /// </summary>
        public static double WidthTouchKeyboard
        {
            get { return TouchScreenKeyboard._WidthTouchKeyboard; }
            set { TouchScreenKeyboard._WidthTouchKeyboard = value; }
        }

        public static double HeightTouchKeyboard
        {
            get { return TouchScreenKeyboard._HeightTouchKeyboard; }
            set { TouchScreenKeyboard._HeightTouchKeyboard = value; }
        }

        /// <summary>
        /// The edited control's text: read when the keypad opens, written back by OK (time values padded to "hh:mm").
        /// </summary>
        private static string TouchScreenText
        {
            get { return KeypadText.Get(_CurrentControl); }
            // Padding applies only to time controls. For example, "9:5" is written as "09:05",
            // while other controls get the text unchanged.
            set { KeypadText.Set(_CurrentControl, _CurrentControl is TimePicker || _CurrentControl is DateTimeUpDown ? ValueToCanBeParsed(value) : value); }
        }

        /// <summary>
        /// Caret index into the buffer. It is refreshed from SelectionStart each time Buff is read,
        /// and RunCommand moves it as it inserts or deletes.
        /// </summary>
        private static int CursorPos
        {
            get { return _cursorPos; }
            set { _cursorPos = value; }
        }
        private static string Buff
        {
            // Reading has a side effect: it updates CursorPos. RunCommand therefore reads Buff
            // first and relies on CursorPos afterwards.
            get { CursorPos = _TextBuffBox.SelectionStart; return _TextBuffBox.Text; }
            // Callers set SelectionStart again after each assignment so that the caret lands where
            // the edit happened.
            set { _TextBuffBox.Text = value; }
        }
        #endregion

        /// <summary>
        /// Makes every colon-separated part exactly two characters. Shorter parts are left-padded
        /// with '0' and longer parts lose leading characters, then the parts are rejoined with
        /// colons. Example: "7:123" splits into "7" and "123", which become "07" and "23", giving
        /// "07:23". An empty part becomes "00". The value must not be null.
        /// </summary>
        static string ValueToCanBeParsed(string value)
        {
            string[] valueParse = value.Split(':');
            int numberOfColons = valueParse.Length;
            for (int i = 0; i < numberOfColons; ++i)
            {
                if (valueParse[i].Length < 2)
                {
                    valueParse[i] = valueParse[i].PadLeft(2, '0');
                }

                else
                {
                    while (valueParse[i].Length > 2)
                    {
                        valueParse[i] = valueParse[i].Remove(0, 1);
                    }
                }
            }
            string bufferString = "";

            //  建立字符串
            foreach (string part in valueParse)
            {
                bufferString += part;
                // numberOfColons is reused as a countdown so that a colon follows every part
                // except the last. Three parts get two colons.
                if (numberOfColons > 1)
                {
                    --numberOfColons;
                    bufferString += ":";
                }
            }
            return bufferString;
        }

        /// <summary>
        /// Each keypad takes the current static size, cannot be resized, and can be dragged by its
        /// background.
        /// </summary>
        public TouchScreenKeyboard()
        {
            this.Width = WidthTouchKeyboard;
            this.Height = HeightTouchKeyboard;
            this.ResizeMode = ResizeMode.NoResize;
            this.MouseMove += new MouseEventHandler(BackGround_MouseMove);
        }

        static TouchScreenKeyboard()
        {
            // The default style key makes the keypad use the style and template registered for its
            // type, and that template must contain "TextBuff". The static constructor runs once,
            // so the bindings are registered once.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchScreenKeyboard), new FrameworkPropertyMetadata(typeof(TouchScreenKeyboard)));
            SetCommandBinding();
        }

        /// <summary>
        /// Class-level bindings apply to every TouchScreenKeyboard instance, so a command raised
        /// from a key inside any keypad window reaches RunCommand.
        /// </summary>
        private static void SetCommandBinding()
        {
            CommandBinding cb1 = new CommandBinding(TouchScreenKeyboard.Cmd1, RunCommand);
            CommandBinding cb2 = new CommandBinding(TouchScreenKeyboard.Cmd2, RunCommand);
            CommandBinding cb3 = new CommandBinding(TouchScreenKeyboard.Cmd3, RunCommand);
            CommandBinding cb4 = new CommandBinding(TouchScreenKeyboard.Cmd4, RunCommand);
            CommandBinding cb5 = new CommandBinding(TouchScreenKeyboard.Cmd5, RunCommand);
            CommandBinding cb6 = new CommandBinding(TouchScreenKeyboard.Cmd6, RunCommand);
            CommandBinding cb7 = new CommandBinding(TouchScreenKeyboard.Cmd7, RunCommand);
            CommandBinding cb8 = new CommandBinding(TouchScreenKeyboard.Cmd8, RunCommand);
            CommandBinding cb9 = new CommandBinding(TouchScreenKeyboard.Cmd9, RunCommand);
            CommandBinding cb0 = new CommandBinding(TouchScreenKeyboard.Cmd0, RunCommand);
            CommandBinding cbBackspace = new CommandBinding(TouchScreenKeyboard.CmdBackspace, RunCommand);
            CommandBinding cbPoint = new CommandBinding(TouchScreenKeyboard.CmdPoint, RunCommand);
            CommandBinding cbOK = new CommandBinding(TouchScreenKeyboard.CmdOK, RunCommand);

            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb1);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb2);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb3);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb4);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb5);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb6);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb7);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb8);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb9);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cb0);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cbBackspace);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cbPoint);
            CommandManager.RegisterClassCommandBinding(typeof(TouchScreenKeyboard), cbOK);
        }

        #region 命令定义

        /// <summary>
        /// Handles every key. It reads the buffer (which also refreshes CursorPos), rejects input
        /// at the length limit, and drops a selection that has no colon in it. It then inserts a
        /// digit or point at the caret, deletes for backspace, or commits for OK, and finally hands
        /// focus back to the buffer box.
        /// </summary>
        private static void RunCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string str = Buff;
            bool isCanBePointLike = false;
            if (_CurrentControl is TimePicker || _CurrentControl is DateTimeUpDown)
            {
                isCanBePointLike = true;
            }

            // The limit of 40 matches the MaxLength set in OnGotFocus. At the limit, digits and
            // the point are ignored, but backspace and OK still work.
            if (str.Length >= 40 && e.Command != CmdBackspace && e.Command != CmdOK)
            {
                _TextBuffBox.Focus();
                return;
            }

            // A selection is replaced only when it has no colon, so time separators survive.
            // Example: in "12:34" with "34" selected, pressing 5 removes "34" and inserts at index
            // 3, giving "12:5" with the caret at 4.
            if (_TextBuffBox.SelectionLength > 0)
            {
                if (!str.Substring(CursorPos, _TextBuffBox.SelectionLength).Contains(":"))
                {
                    str = str.Remove(CursorPos, _TextBuffBox.SelectionLength);
                }
            }

            if (e.Command == TouchScreenKeyboard.Cmd1)
            {
                // Each digit key follows the same pattern: insert at the caret, advance CursorPos,
                // then set SelectionStart after the text assignment so the caret sits just after
                // the new digit.
                Buff = str.Insert(CursorPos, "1");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd2)
            {
                Buff = str.Insert(CursorPos, "2");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd3)
            {
                Buff = str.Insert(CursorPos, "3");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd4)
            {
                Buff = str.Insert(CursorPos, "4");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd5)
            {
                Buff = str.Insert(CursorPos, "5");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd6)
            {
                Buff = str.Insert(CursorPos, "6");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd7)
            {
                Buff = str.Insert(CursorPos, "7");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd8)
            {
                Buff = str.Insert(CursorPos, "8");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd9)
            {
                Buff = str.Insert(CursorPos, "9");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.Cmd0)
            {
                Buff = str.Insert(CursorPos, "0");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == TouchScreenKeyboard.CmdPoint)
            {
                // Time controls take no decimal point; the key only returns focus to the buffer.
                if (isCanBePointLike)
                {
                    _TextBuffBox.Focus();
                    return;
                }

                Buff = str.Insert(CursorPos, ".");
                _TextBuffBox.SelectionStart = ++CursorPos;

            }
            else if (e.Command == TouchScreenKeyboard.CmdBackspace)
            {

                // With the caret at the start there is nothing to delete before it. Assigning str
                // still applies a selection removal made above.
                if (_cursorPos == 0)
                {
                    _TextBuffBox.Focus();
                    Buff = str;
                    return;
                }

                if (!string.IsNullOrEmpty(str))
                {
                    // A shorter str means the selection was already removed above. Backspace then
                    // only commits that removal and leaves the caret at the selection start.
                    if (str.Length < _TextBuffBox.Text.Length)
                    {
                        _TextBuffBox.Focus();
                        Buff = str;
                        _TextBuffBox.SelectionStart = CursorPos;
                        return;
                    }
                    // For time controls, a character before the caret that does not sort between
                    // "0" and "9" is kept. Example: in "12:34" with the caret at 3, the colon is
                    // not deleted.
                    if (isCanBePointLike && (str.Substring(CursorPos - 1, 1).CompareTo("0") < 0 ||
                        str.Substring(CursorPos - 1, 1).CompareTo("9") > 0))
                    {
                        _TextBuffBox.Focus();
                        Buff = str;
                        _TextBuffBox.SelectionStart = CursorPos;
                        return;
                    }

                    // With the caret inside the text, the character before it is removed. At the
                    // end, the last character is dropped. Both cases move the caret back by one.
                    if (CursorPos < str.Length)
                    {
                        CursorPos--;
                        Buff = str.Remove(CursorPos, 1);

                        _TextBuffBox.SelectionStart = CursorPos;
                    }
                    else
                    {
                        CursorPos--;
                        Buff = str.Substring(0, str.Length - 1);

                        _TextBuffBox.SelectionStart = CursorPos;

                    }

                }

            }
            else if (e.Command == TouchScreenKeyboard.CmdOK)
            {
                // OK writes the buffer back first. It then searches the current control's parent
                // subtree for a focus target, climbing one ancestor at a time until EnumVisual
                // finds one or the root is passed.
                TouchScreenKeyboard.TouchScreenText = Buff;
                var parent = GetParent(_CurrentControl);
                while (parent != null)
                {
                    EnumVisual(parent);
                    if (NextFocusElement == null)
                    {
                        parent = GetParent(parent as FrameworkElement);
                        
                    }
                    else
                    {
                        break;
                    }
                }
                if (NextFocusElement != null)
                {
                    NextFocusElement.Focus();
                }
                // Focusing the next element can already have run OnLostFocus, which closes the
                // keypad and clears the field, so the window is closed only if it is still set.
                if (_InstanceObject != null)
                {
                    _InstanceObject.Close();
                    _InstanceObject = null;
                }
            }
            // Every path that does not return early ends here, so focus goes back to the buffer
            // box and the SelectionStart set above is where the next key lands.
            _TextBuffBox.Focus();
        }


        #endregion


        /// <summary>
        /// Prefers the logical parent and falls back to the visual parent, so the walk also crosses
        /// template boundaries. Returns null at the root.
        /// </summary>
        private static DependencyObject GetParent(FrameworkElement elem)
        {
            var parent = elem.Parent;
            if (parent == null)
            {
                parent = VisualTreeHelper.GetParent(elem);
            }
            return parent;
        }
         /// <summary>
         /// Result of the OK search. It is static so that the recursive EnumVisual calls stop once
         /// it is set, and OnLostFocus clears it so each editing session searches again.
         /// </summary>
         private static FrameworkElement NextFocusElement = null;
        /// <summary>
        /// Depth-first search in child order for the first CheckBox, Button or ComboBox that is not
        /// the edited control and is focusable, enabled, visible and not already focused. Elements
        /// of other types, or that fail these checks, are searched into further.
        /// </summary>
        private static void EnumVisual(DependencyObject visual)
        {
            if (NextFocusElement != null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    Visual cv = VisualTreeHelper.GetChild(visual, i) as Visual;

                    if (cv is CheckBox || cv is Button || cv is ComboBox)
                    {
                        FrameworkElement fe = cv as FrameworkElement;
                        if (fe != _CurrentControl && fe.Focusable && fe.IsEnabled && fe.Visibility == Visibility.Visible && !fe.IsFocused)
                        {
                            NextFocusElement = fe;
                            return;
                        }
                    }

                    EnumVisual(cv);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, checking each child
        /// before its subtree, or null when none exists.
        /// </summary>
        static T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }
                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Stops the keypad opening for a TimePicker whose first ToggleButton in its template is
        /// checked. Every other control is accepted.
        /// </summary>
        private static bool IsStartable(Visual visual)
        {
            if (visual is TimePicker)
            {
                ToggleButton UpDownButton = FindVisualChild<ToggleButton>(visual);
                if (UpDownButton != null && UpDownButton.IsChecked.GetValueOrDefault())
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Places the keypad 3 units below the control's bottom-left corner. PointToScreen gives
        /// device pixels, which are scaled by the primary screen's pixel size over its size in
        /// units. For a 1920 px screen reported as 1280 units, the ratio is 1.5, so 960 px
        /// becomes 640.
        /// </summary>
        static void syncchild()
        {
            // Both the control and the window must exist. The window is shown here, before
            // OnGotFocus looks up TextBuff in its template.
            if (_CurrentControl != null && _InstanceObject != null)
            {
                // The Forms screen bounds are in device pixels, while the SystemParameters values
                // are in WPF units, which is why the conversion below divides by their ratio.
                double ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                double ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                double OrSystemScreenWidth = SystemParameters.VirtualScreenWidth;
                double OrSystemScreenHeight = SystemParameters.VirtualScreenHeight;
                Point p = new Point(0, _CurrentControl.ActualHeight + 3);
                Point realp = _CurrentControl.PointToScreen(p);
                //修复wpf正屏下的坐标
                Point wpfRealp = new Point(realp.X / (ScreenWidth / SystemParameters.PrimaryScreenWidth), realp.Y / (ScreenHeight / (SystemParameters.PrimaryScreenHeight)));

                // If the keypad would pass the right edge, it is shifted left by the overflow.
                // Example: X 1200, width 230 and screen width 1280 give an overflow of 150, so
                // Left is 1050. Positions at or left of 1 are clamped to 1.
                if (WidthTouchKeyboard + wpfRealp.X > OrSystemScreenWidth)
                {
                    double t = WidthTouchKeyboard + wpfRealp.X - OrSystemScreenWidth;
                    _InstanceObject.Left = wpfRealp.X - t;
                }
                else if (wpfRealp.X <= 1)
                {
                    _InstanceObject.Left = 1;
                }
                else
                    _InstanceObject.Left = wpfRealp.X;
                // If the keypad would pass the bottom edge, it is placed above the point instead.
                // Example: Y 900, height 306 and screen height 1024 give 1206 > 1024, so Top is
                // 900 − 306 − 30 = 564.
                if (HeightTouchKeyboard + wpfRealp.Y > OrSystemScreenHeight)
                {
                    _InstanceObject.Top = wpfRealp.Y - HeightTouchKeyboard - 30;
                }
                else
                {
                    _InstanceObject.Top = wpfRealp.Y;
                }
                _InstanceObject.Show();
            }
        }

        #region 附加属性

        /// <summary>
        /// Attached bool flag that defaults to false. Setting it on an element turns the keypad on
        /// or off for that element through the change callback.
        /// </summary>
        public static readonly DependencyProperty TouchScreenKeyboardSwitchProperty =
            DependencyProperty.RegisterAttached("TouchScreenKeyboardSwitch",
                typeof(bool), typeof(TouchScreenKeyboard),
                new UIPropertyMetadata(false, TouchScreenKeyboardSwitchPropertyChanged));

        public static bool GetTouchScreenKeyboardSwitch(DependencyObject obj)
        {
            return (bool)obj.GetValue(TouchScreenKeyboardSwitchProperty);
        }

        public static void SetTouchScreenKeyboardSwitch(DependencyObject obj, bool value)
        {
            obj.SetValue(TouchScreenKeyboardSwitchProperty, value);
        }

        /// <summary>
        /// Handlers are attached when the value becomes true and detached when it becomes false.
        /// </summary>
        private static void TouchScreenKeyboardSwitchPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement c = sender as FrameworkElement;
            if (c != null)
            {
                // Removing the handlers before adding them means setting true twice leaves a
                // single subscription. Removing a handler that is not attached does nothing.
                c.GotFocus -= new RoutedEventHandler(OnGotFocus);
                c.LostFocus -= new RoutedEventHandler(OnLostFocus);
                if ((bool)e.NewValue)
                {
                    c.GotFocus += new RoutedEventHandler(OnGotFocus);
                    c.LostFocus += new RoutedEventHandler(OnLostFocus);
                }
            }
        }


        /// <summary>
        /// On focus, this saves the control's styling, highlights it, and makes it the current
        /// control. If no keypad is open, it also hooks the owner window, builds and shows the
        /// keypad, and loads the control's text into the buffer.
        /// </summary>
        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            Control tb = sender as Control;
            if (!IsStartable(tb))
                return;
            _PreviousTextBoxBackgroundBrush = tb.Background;
            _PreviousTextBoxBorderBrush = tb.BorderBrush;
            _PreviousTextBoxBorderThickness = tb.BorderThickness;
            tb.Background = Brushes.Yellow;
            tb.BorderBrush = Brushes.Red;
            tb.BorderThickness = new Thickness(1);
            _CurrentControl = tb;

            if (_InstanceObject == null)
            {
                FrameworkElement parent = tb as FrameworkElement;
                // Walks up through GetParent to the enclosing Window, so the keypad's Topmost can
                // follow that window's activation.
                while (true)
                {
                    if (parent is Window)
                    {
                        ((Window)parent).LocationChanged += TouchScreenKeyboard_LocationChanged;
                        ((Window)parent).Activated += TouchScreenKeyboard_Activated;
                        ((Window)parent).Deactivated += TouchScreenKeyboard_Deactivated;
                        break;
                    }
                    else if (GetParent(parent) != null)
                    {
                        parent = GetParent(parent) as FrameworkElement;
                    }
                    else
                    {
                        break;
                    }
                }
                _InstanceObject = new TouchScreenKeyboard();

                // The keypad is a borderless, transparent, topmost window that stays out of the
                // taskbar.
                _InstanceObject.AllowsTransparency = true;
                _InstanceObject.WindowStyle = WindowStyle.None;
                _InstanceObject.ShowInTaskbar = false;
                _InstanceObject.Topmost = true;

                syncchild();

                // The keypad's template must contain a TextBox named "TextBuff", or this cast and
                // the later buffer accesses fail.
                _TextBuffBox = (TextBox) _InstanceObject.Template.FindName("TextBuff", _InstanceObject);

                string valueToEdit = TouchScreenKeyboard.TouchScreenText;
                Buff = valueToEdit;
                _TextBuffBox.TextWrapping = TextWrapping.Wrap;
                _TextBuffBox.MaxLength = 40;
                // The caret is placed at the end of the loaded value. A null value leaves it where
                // it is.
                if (valueToEdit != null)
                    _TextBuffBox.SelectionStart = valueToEdit.Length;
                _TextBuffBox.Focus();

                bool isTimeControl = false;
                if (_CurrentControl is TimePicker || _CurrentControl is DateTimeUpDown)
                {
                    isTimeControl = true;
                }
                // Non-time controls select everything, so the first key replaces the old value.
                if (!isTimeControl)
                {
                    _TextBuffBox.SelectAll();
                }
                else
                {
                    // Time controls start with the last two characters selected. Shorter values
                    // are selected whole.
                    _TextBuffBox.Select(Math.Max(0, _TextBuffBox.Text.Length - 2), Math.Min(2, _TextBuffBox.Text.Length));
                    // Each keypad has a new buffer box, so these tap handlers attach to it once
                    // per keypad.
                    _TextBuffBox.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
                    _TextBuffBox.PreviewTouchUp += OnTouchUp;
                }
            }
        }

        

        /// <summary>
        /// A mouse click and a touch release both reselect the tapped time section.
        /// </summary>
        private static void OnMouseLeftButtonUp(object sender, EventArgs e)
        {
            SelectTimeSection();
        }

        private static void OnTouchUp(object sender, EventArgs e)
        {
            SelectTimeSection();
        }

        /// <summary>
        /// Selects the colon-separated part that holds the caret. Example: in "12:34:56", a caret
        /// at 4 is past 2 but within 5, so Select(3, 2) picks "34". A caret at 7 falls to the third
        /// part, so Select(6, 2) picks "56". Text without a colon is selected whole, and an empty
        /// text selects nothing.
        /// </summary>
        private static void SelectTimeSection()
        {
            string str = Buff;
            int selectStart = _TextBuffBox.SelectionStart;

            string[] timeString = str.Split(':');
            int len = timeString.Length;

            bool isSelect = false;
            if (selectStart >= 0 && selectStart <= timeString[0].Length)
            {
                _TextBuffBox.Select(0, timeString[0].Length);
                isSelect = true;
            }
            else if (selectStart > timeString[0].Length &&
                     selectStart <= timeString[1].Length + timeString[0].Length + 1)
            {
                //记得 timeString[0].Length + 1
                _TextBuffBox.Select(timeString[0].Length + 1, timeString[1].Length);
                isSelect = true;
            }
            if (len == 3 && !isSelect)
            {
                _TextBuffBox.Select(str.Length - timeString[2].Length, timeString[2].Length);
            }
        }

        /// <summary>
        /// The keypad stays on top only while the owner window is active. These two handlers drop
        /// and restore Topmost as it deactivates and activates.
        /// </summary>
        private static void TouchScreenKeyboard_Deactivated(object sender, EventArgs e)
        {
            if (_InstanceObject != null)
            {
                _InstanceObject.Topmost = false;
            }
        }

        private static void TouchScreenKeyboard_Activated(object sender, EventArgs e)
        {
            if (_InstanceObject != null)
            {
                _InstanceObject.Topmost = true;
            }
        }

        private static void TouchScreenKeyboard_LocationChanged(object sender, EventArgs e)
        {
        }
        private static void tb_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On losing focus, this clears the next-focus result, restores the saved styling, and
        /// closes the keypad. An exception while closing is logged and not rethrown.
        /// </summary>
        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            NextFocusElement = null;
            Control tb = sender as Control;
            tb.Background = _PreviousTextBoxBackgroundBrush;
            tb.BorderBrush = _PreviousTextBoxBorderBrush;
            tb.BorderThickness = _PreviousTextBoxBorderThickness;
            try
            {
                if (_InstanceObject != null)
                {
                    _InstanceObject.Close();
                    _InstanceObject = null;
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

    }
}
