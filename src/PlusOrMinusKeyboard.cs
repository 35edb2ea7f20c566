/*
 * A touch numeric keypad window shared by every control whose attached PlusOrMinusKeyboardSwitch
 * is true. Focusing such a control highlights it, creates one keypad window placed just below it,
 * and copies the control's text into the window's "TextBuff" box. Each key runs RunCommand, which
 * edits that buffer at the caret. OK writes the buffer back, focuses a nearby button, check box or
 * combo box found by walking up the parents, and closes the window. Losing focus restores the
 * control's look and closes the window too. All state lives in static fields, so one keypad and
 * one edited control are tracked at a time; time controls get padded parts, no decimal point and
 * part-wise selection.
 */
using PellaRa.BridaRa.Commons.Log;
using Microsoft.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace PellaRa.BridaRa.View.UI
{
    public partial class PlusOrMinusKeyboard : System.Windows.Window
    {
        #region 变量部分
        /// <summary>
        /// Default keypad size in device-independent units. It is applied in the constructor and
        /// used by syncchild for the screen-edge checks.
        /// </summary>
        private static double _WidthTouchKeyboard = 230;
        private static double _HeightTouchKeyboard = 306;
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        private static System.Windows.Window _InstanceObject; //键盘程序内部容器
        /// <summary>
        /// This and the next two fields hold the look of the focused control before highlighting;
        /// OnLostFocus puts them back.
        /// </summary>
        private static Brush _PreviousTextBoxBackgroundBrush = null;
        private static Brush _PreviousTextBoxBorderBrush = null;
        private static Thickness _PreviousTextBoxBorderThickness;
        /// <summary>
        /// The control being edited. It is set in OnGotFocus and read by TouchScreenText,
        /// RunCommand and syncchild.
        /// </summary>
        private static System.Windows.Controls.Control _CurrentControl;
        /// <summary>
        /// Cached caret index, refreshed from the buffer box each time Buff is read.
        /// </summary>
        private static int _cursorPos = 0;
        /// <summary>
        /// The "TextBuff" text box from the keypad template. It is looked up after the window is
        /// created and shown.
        /// </summary>
        private static TextBox _TextBuffBox;
        #endregion

        #region 命令部分

        /// <summary>
        /// Fourteen commands are declared here. Each is bound to RunCommand, which tells them apart
        /// by reference.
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

        public static RoutedUICommand CmdPlusOrMinus = new RoutedUICommand();

        /// <summary>
        /// Cleared in OnLostFocus. While it is non-null, EnumVisual returns at once, so the OK
        /// search ends at the first candidate.
        /// </summary>
        static FrameworkElement NextFocusElement = null;//打开键盘输入后，才按Tab键 触发元素进入时，记录下一个需要聚焦的元素

        /// <summary>
        /// 把外部宽度传进来 自动生成的控件外观排列不用
        /// </summary>
        public static double WidthTouchKeyboard
        {
            get { return _WidthTouchKeyboard; }
            set { _WidthTouchKeyboard = value; }
        }
        public static double HeightTouchKeyboard
        {
            get { return _HeightTouchKeyboard; }
            set { _HeightTouchKeyboard = value; }
        }

        /// <summary>
        /// The edited control's text: read when the keypad opens, written back by OK (time values padded to "hh:mm").
        /// </summary>
        private static string TouchScreenText
        {
            get { return KeypadText.Get(_CurrentControl); }
            // Whether the value gets padded depends on the type of the control being edited at the
            // moment of writing.
            set { KeypadText.Set(_CurrentControl, _CurrentControl is TimePicker || _CurrentControl is DateTimeUpDown ? ValueToCanBeParsed(value) : value); }
        }

        private static int CursorPos
        {
            get
            {
                return _cursorPos;
            }
            set
            {
                _cursorPos = value;
            }
        }

        /// <summary>
        /// Reading the text also copies SelectionStart into CursorPos, so code that reads Buff
        /// first sees the current caret.
        /// </summary>
        private static string Buff
        {
            get
            {
                CursorPos = _TextBuffBox.SelectionStart;
                return _TextBuffBox.Text;
            }
            set
            {
                _TextBuffBox.Text = value;
            }
        }

        /// <summary>
        /// 转换TimePicker等控件的Value属性格式，如08:8 转为08:08
        /// </summary>
        private static string ValueToCanBeParsed(string value)
        {
            // Each colon-separated part is forced to two characters. Short parts are left-padded
            // with '0' and long parts lose leading characters. For example, "8:123" becomes "08"
            // and "23", giving "08:23"; "5" gives "05" and an empty part gives "00".
            string[] arr = value.Split(':');
            int arrLen = arr.Length;
            for (int i = 0; i < arrLen; i++)
            {
                if (arr[i].Length < 2)
                {
                    arr[i] = arr[i].PadLeft(2, '0');
                }
                else
                {
                    while (arr[i].Length > 2)
                    {
                        arr[i] = arr[i].Remove(0, 1);
                    }
                }
            }
            // The loop adds a colon after every part except the last by counting arrLen down.
            string retVal = "";
            foreach (string s in arr)
            {
                retVal += s;
                if (arrLen > 1)
                {
                    arrLen--;
                    retVal += ":";
                }
            }
            return retVal;
        }
        #endregion 命令部分

        private void BackGround_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Holding the left button anywhere on the borderless window drags it.
                this.DragMove();
            }
        }

        public PlusOrMinusKeyboard()
        {
            // The size comes from the static properties, so changing them affects only keypads
            // created later.
            Width = WidthTouchKeyboard;
            Height = HeightTouchKeyboard;

            ResizeMode = ResizeMode.NoResize;

            this.MouseMove += new MouseEventHandler(BackGround_MouseMove);
        }

        static PlusOrMinusKeyboard()
        {
            // Gives the window its own default style; its template must contain the "TextBuff"
            // text box that OnGotFocus looks up.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PlusOrMinusKeyboard), new FrameworkPropertyMetadata(typeof(PlusOrMinusKeyboard)));
            // Command bindings are registered once for the type, here in the static constructor.
            SetCommandBinding();
        }

        /// <summary>
        /// 设置命令绑定
        /// </summary>
        private static void SetCommandBinding()
        {
            // Class-level bindings apply to every keypad instance, so these commands run only when
            // routed inside a keypad window.
            CommandBinding cb = new CommandBinding(Cmd1, RunCommand);
            CommandBinding cb2 = new CommandBinding(Cmd2, RunCommand);
            CommandBinding cb3 = new CommandBinding(Cmd3, RunCommand);
            CommandBinding cb4 = new CommandBinding(Cmd4, RunCommand);
            CommandBinding cb5 = new CommandBinding(Cmd5, RunCommand);
            CommandBinding cb6 = new CommandBinding(Cmd6, RunCommand);
            CommandBinding cb7 = new CommandBinding(Cmd7, RunCommand);
            CommandBinding cb8 = new CommandBinding(Cmd8, RunCommand);
            CommandBinding cb9 = new CommandBinding(Cmd9, RunCommand);
            CommandBinding cb0 = new CommandBinding(Cmd0, RunCommand);
            CommandBinding cBackspace = new CommandBinding(CmdBackspace, RunCommand);
            CommandBinding cPoint = new CommandBinding(CmdPoint, RunCommand);
            CommandBinding cOk = new CommandBinding(CmdOK, RunCommand);
            CommandBinding cOpp = new CommandBinding(CmdPlusOrMinus, RunCommand);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb2);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb3);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb4);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb5);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb6);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb7);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb8);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb9);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cb0);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cBackspace);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cPoint);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cOk);
            CommandManager.RegisterClassCommandBinding(typeof(PlusOrMinusKeyboard), cOpp);
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="sender">命令源</param>
        /// <param name="e">命令参数</param>
        private static void RunCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Reading Buff here also stores the caret in CursorPos for all the steps below.
            string buff = Buff;
            bool format = false;
            if (_CurrentControl is TimePicker || _CurrentControl is DateTimeUpDown)
            {
                format = true;
            }
            // The limit of 40 matches the box's MaxLength. At that length only Backspace and OK go
            // on; every other key, including sign and point, just refocuses the box.
            if (buff.Length >= 40)
            {
                if (e.Command == CmdBackspace || e.Command == CmdOK)
                {

                }
                else
                {
                    _TextBuffBox.Focus();
                    return;
                }
            }
            // A selection without ':' is removed first, so the next key replaces it. A selection
            // containing ':' is kept, so a digit is inserted at its start and the separator
            // survives.
            bool selectionRemoved = false;
            if (_TextBuffBox.SelectionLength > 0)
            {
                if (!buff.Substring(CursorPos, _TextBuffBox.SelectionLength).Contains(":"))
                {
                    buff = buff.Remove(CursorPos, _TextBuffBox.SelectionLength);
                    selectionRemoved = true;
                }
            }
            if (e.Command == PlusOrMinusKeyboard.Cmd1)
            {
                // Setting the text moves the caret, so SelectionStart is set again one past the
                // new character. For example, "12" with the caret at 1 and key 5 gives "152" with
                // the caret at 2.
                Buff = buff.Insert(CursorPos, "1");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd2)
            {
                Buff = buff.Insert(CursorPos, "2");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd3)
            {
                Buff = buff.Insert(CursorPos, "3");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd4)
            {
                Buff = buff.Insert(CursorPos, "4");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd5)
            {
                Buff = buff.Insert(CursorPos, "5");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd6)
            {
                Buff = buff.Insert(CursorPos, "6");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd7)
            {
                Buff = buff.Insert(CursorPos, "7");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd8)
            {
                Buff = buff.Insert(CursorPos, "8");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd9)
            {
                Buff = buff.Insert(CursorPos, "9");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.Cmd0)
            {
                Buff = buff.Insert(CursorPos, "0");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.CmdPoint)
            {
                // Time controls take no decimal point; the key only refocuses the box.
                if (format)
                {
                    _TextBuffBox.Focus();
                    return;
                }
                Buff = buff.Insert(CursorPos, ".");
                _TextBuffBox.SelectionStart = ++CursorPos;
            }
            else if (e.Command == PlusOrMinusKeyboard.CmdBackspace)
            {
                // If a selection was just removed, Backspace deletes only that selection and
                // leaves the caret at its start.
                if (selectionRemoved)
                {
                    Buff = buff;
                    _TextBuffBox.SelectionStart = CursorPos;
                    _TextBuffBox.Focus();
                    return;
                }
                // With the caret at the start there is nothing to delete, so the text is written
                // back unchanged.
                if (_cursorPos == 0)
                {
                    _TextBuffBox.Focus();
                    Buff = buff;
                    return;
                }
                if (!string.IsNullOrEmpty(buff))
                {
                    // In time controls only a digit left of the caret can be deleted. With "08:30"
                    // and the caret at 3, the ':' blocks the delete and the text stays.
                    if (format)
                    {
                        if (buff.Substring(CursorPos - 1, 1).CompareTo("0") < 0 || buff.Substring(CursorPos - 1, 1).CompareTo("9") > 0)
                        {
                            _TextBuffBox.Focus();
                            Buff = buff;
                            _TextBuffBox.SelectionStart = CursorPos;
                            return;
                        }
                    }
                    // Both branches remove the character before the caret. For "123", caret 2
                    // gives "13" with the caret at 1, and caret 3 gives "12" with the caret at 2.
                    if (CursorPos < buff.Length)
                    {
                        --CursorPos;
                        Buff = buff.Remove(CursorPos, 1);
                        _TextBuffBox.SelectionStart = CursorPos;
                    }
                    else
                    {
                        --CursorPos;
                        Buff = buff.Substring(0, buff.Length - 1);
                        _TextBuffBox.SelectionStart = CursorPos;
                    }
                }
            }
            else if (e.Command == PlusOrMinusKeyboard.CmdOK)
            {
                // The buffer is stored through TouchScreenText, so time values are padded to
                // two-digit parts.
                TouchScreenText = Buff;

                // Each ancestor's whole subtree is searched depth-first, one level up at a time,
                // until a candidate is found or the root is passed. The first match in child order
                // wins, even if it comes before the edited control.
                DependencyObject parent = GetParent(_CurrentControl);
                while (parent != null)
                {
                    EnumVisual(parent);
                    if (NextFocusElement == null)
                    {
                        parent = GetParent((FrameworkElement)parent);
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
                // Closes and forgets the keypad; the next qualifying focus creates a new one.
                if (_InstanceObject != null)
                {
                    _InstanceObject.Close();
                    _InstanceObject = null;
                }
                return;
            }
            else if (e.Command == PlusOrMinusKeyboard.CmdPlusOrMinus)
            {
                // Buff is read again here, so a selection removed earlier is not applied. Text
                // that parses as a double is negated and written back with ToString, so "12.5"
                // becomes "-12.5". Text that does not parse stays as it is, and the caret moves to
                // the end either way.
                double dblRes = 0;
                buff = Buff;
                if (Double.TryParse(buff, out dblRes))
                {
                    dblRes *= -1;
                    Buff = dblRes.ToString();
                }
                CursorPos = _TextBuffBox.Text.Length;
                _TextBuffBox.SelectionStart = CursorPos;
            }
            // Every editing path ends by giving focus back to the buffer box.
            _TextBuffBox.Focus();
        }

        /// <summary>
        /// 获取父容器
        /// </summary>
        private static DependencyObject GetParent(FrameworkElement elem)
        {
            // The logical parent is used first and the visual parent only when there is none, as
            // with elements inside a template.
            DependencyObject parent = elem.Parent;
            if (parent == null)
            {
                parent = VisualTreeHelper.GetParent(elem);
            }
            return parent;
        }

        /// <summary>
        /// 查找下一个接受触摸部分
        /// </summary>
        private static void EnumVisual(DependencyObject visual)
        {
            // Once a target is found, every pending recursive call returns without searching
            // further.
            if (NextFocusElement != null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                    // Only check boxes, buttons and combo boxes qualify. Of those, the edited
                    // control is skipped, as are ones that are not focusable, disabled, not
                    // Visible or already focused. The search still descends into skipped elements.
                    if (child is CheckBox || child is Button || child is ComboBox)
                    {
                        FrameworkElement baseButton = child as FrameworkElement;
                        if (baseButton != _CurrentControl)
                        {
                            if (baseButton.Focusable && baseButton.IsEnabled && baseButton.Visibility == Visibility.Visible && !baseButton.IsFocused)
                            {
                                NextFocusElement = baseButton;
                                return;
                            }
                        }
                    }
                    EnumVisual(child);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 查找某一类visual
        /// </summary>
        static T FindVisualChild<T>(Visual visual) where T : Visual
        {
            // Depth-first, parent before children. It returns the first visual of type T in child
            // order, or null when there is none.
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
        /// 判断当前控件是否可以接受键盘输入
        /// </summary>
        private static bool IsStartable(Visual visual)
        {
            //TimePicker &&弹出层可见
            if (visual is TimePicker)
            {
                // A TimePicker whose first templated ToggleButton is checked does not open the
                // keypad. Every other control, or a TimePicker without such a checked button, can.
                ToggleButton tpButton = FindVisualChild<ToggleButton>(visual);
                if (tpButton != null && tpButton.IsChecked.GetValueOrDefault())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 同步键盘位置
        /// </summary>
        private static void syncchild()
        {
            // Nothing is positioned or shown unless both a current control and a keypad window
            // exist.
            if (_CurrentControl != null && _InstanceObject != null)
            {
                // The primary screen size in pixels over the primary screen size in DIPs gives the
                // scale factor; dividing by it turns screen pixels into window units. At 1920
                // pixels over 1280 units the factor is 1.5, so pixel X 900 becomes 600.
                double sWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                double sHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                double desWidth = System.Windows.SystemParameters.VirtualScreenWidth;
                double desHeight = System.Windows.SystemParameters.VirtualScreenHeight;

                // The anchor point is 3 units below the control's bottom-left corner.
                Point lParentPoint = new Point(0, _CurrentControl.ActualHeight + 3);
                Point lPoint = _CurrentControl.PointToScreen(lParentPoint);
                Point camera_location = new Point(lPoint.X / (sWidth / System.Windows.SystemParameters.PrimaryScreenWidth), lPoint.Y / (sHeight / System.Windows.SystemParameters.PrimaryScreenHeight));

                // If the keypad would run past the virtual screen width, it is shifted left by the
                // overflow. For example, width 230, X 1800 and screen 1920 give an overflow of
                // 110, so Left is 1690. Otherwise Left is at least 1.
                if (WidthTouchKeyboard + camera_location.X > desWidth)
                {
                    double width_is_gt = (WidthTouchKeyboard + camera_location.X) - desWidth;
                    _InstanceObject.Left = camera_location.X - width_is_gt;
                }
                else if (camera_location.X <= 1)
                {
                    _InstanceObject.Left = 1;
                }
                else _InstanceObject.Left = camera_location.X;

                // If the keypad does not fit below the control, it goes above the anchor with a
                // 30-unit gap. For example, Y 900 on a 1080 screen gives Top 900 - 306 - 30 = 564.
                if (HeightTouchKeyboard + camera_location.Y > desHeight)
                {
                    _InstanceObject.Top = camera_location.Y - HeightTouchKeyboard - 30;
                }
                else
                {
                    _InstanceObject.Top = camera_location.Y;
                }
                // Shown modeless, so the edited window stays usable.
                _InstanceObject.Show();
            }
        }
        #region PlusOrMinusKeyboardSwitch
        /// <summary>
        /// Attached boolean, false by default. Each change rewires the focus handlers through the
        /// callback.
        /// </summary>
        public static readonly DependencyProperty PlusOrMinusKeyboardSwitchProperty =
            DependencyProperty.RegisterAttached("PlusOrMinusKeyboardSwitch", typeof(bool), typeof(PlusOrMinusKeyboard), new UIPropertyMetadata(false,
                new PropertyChangedCallback(PlusOrMinusKeyboardSwitchPropertyChanged)));

        /// <summary>
        /// 获取PlusOrMinusKeyboardSwitch属性值
        /// </summary>
        public static bool GetPlusOrMinusKeyboardSwitch(DependencyObject obj)
        {
            return (bool)obj.GetValue(PlusOrMinusKeyboardSwitchProperty);
        }

        /// <summary>
        /// 设置PlusOrMinusKeyboardSwitch 属性值
        /// </summary>
        public static void SetPlusOrMinusKeyboardSwitch(DependencyObject obj, bool value)
        {
            obj.SetValue(PlusOrMinusKeyboardSwitchProperty, value);
        }

        /// <summary>
        /// Handlers are added when the value becomes true and removed when it becomes false.
        /// </summary>
        private static void PlusOrMinusKeyboardSwitchPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                // Handlers are always removed first, so setting true twice never subscribes them
                // twice.
                element.GotFocus -= OnGotFocus;
                element.LostFocus -= OnLostFocus;
                if ((bool)e.NewValue)
                {
                    element.GotFocus += OnGotFocus;
                    element.LostFocus += OnLostFocus;
                }
            }
        }

        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Control control = sender as System.Windows.Controls.Control;
            // A control that IsStartable rejects is neither highlighted nor given a keypad.
            if (!IsStartable(control as Visual))
            {
                return;
            }
            System.Windows.Controls.Control tb = sender as System.Windows.Controls.Control;
            _PreviousTextBoxBackgroundBrush = tb.Background;
            _PreviousTextBoxBorderBrush = tb.BorderBrush;
            _PreviousTextBoxBorderThickness = tb.BorderThickness;
            tb.Background = Brushes.Yellow;
            tb.BorderBrush = Brushes.Red;
            tb.BorderThickness = new Thickness(1);
            _CurrentControl = tb;
            // A new keypad is built only when none is open.
            if (_InstanceObject == null)
            {
                FrameworkElement frameCtrl = tb;
                // Walks up to the enclosing Window and subscribes to its location and activation
                // events.
                while (true)
                {
                    if (frameCtrl is Window)
                    {
                        ((Window)frameCtrl).LocationChanged += PlusOrMinusKeyboard_LocationChanged;
                        ((Window)frameCtrl).Activated += PlusOrMinusKeyboard_Activated;
                        ((Window)frameCtrl).Deactivated += PlusOrMinusKeyboard_Deactivated;
                        break;
                    }
                    else if (GetParent(frameCtrl) != null)
                    {
                        frameCtrl = (FrameworkElement)GetParent(frameCtrl);
                    }
                    else
                    {
                        break;
                    }
                }
                // The template part is looked up only after syncchild has shown the window, since
                // FindName needs the applied template.
                _InstanceObject = new PlusOrMinusKeyboard();
                _InstanceObject.AllowsTransparency = true;
                _InstanceObject.WindowStyle = WindowStyle.None;
                _InstanceObject.ShowInTaskbar = false;
                _InstanceObject.Topmost = true;
                syncchild();
                _TextBuffBox = (TextBox)_InstanceObject.Template.FindName("TextBuff", _InstanceObject);
                // The control's text is read once, when the keypad opens.
                string value = TouchScreenText;
                Buff = value;
                _TextBuffBox.TextWrapping = TextWrapping.Wrap;
                // Same limit of 40 that RunCommand checks.
                _TextBuffBox.MaxLength = 40;
                if (value != null) _TextBuffBox.SelectionStart = value.Length;
                _TextBuffBox.Focus();
                bool isTimeControl = false;
                if (_CurrentControl is TimePicker || _CurrentControl is DateTimeUpDown)
                {
                    isTimeControl = true;
                }
                // Outside time controls all text starts selected, so the first key replaces it.
                if (!isTimeControl)
                {
                    _TextBuffBox.SelectAll();
                }
                else
                {
                    // In time controls the last two characters, the last time part, start
                    // selected; a shorter value starts with nothing selected.
                    if (value != null && value.Length >= 2) _TextBuffBox.Select(value.Length - 2, 2);
                    // In time controls, a click or tap in the box selects the time part under the
                    // caret.
                    _TextBuffBox.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
                    _TextBuffBox.PreviewTouchUp += OnTouchUp;
                }
            }
        }
        private static void OnMouseLeftButtonUp(object sender, EventArgs e)
        {
            SelectTimeSection();
        }
        private static void OnTouchUp(object sender, EventArgs e)
        {
            SelectTimeSection();
        }
        /// <summary>
        /// Selects the colon-separated part that holds the caret. In "08:30:15", caret 4 lies
        /// within 2..5 and selects "30", caret 7 falls through and selects "15", and caret 2
        /// selects "08". Without a colon, every caret lies in the first part, so vals[1] is never
        /// read.
        /// </summary>
        private static void SelectTimeSection()
        {
            string buff = Buff;
            int c = _TextBuffBox.SelectionStart;
            string[] vals = buff.Split(':');
            int secCount = vals.Length;
            bool sec = false;
            if (c >= 0 && c <= vals[0].Length)
            {
                _TextBuffBox.Select(0, vals[0].Length);
                sec = true;
            }
            else if (c > vals[0].Length && c <= vals[1].Length + vals[0].Length + 1)
            {
                _TextBuffBox.Select(vals[0].Length + 1, vals[1].Length);
                sec = true;
            }
            if (secCount == 3 && !sec)
            {
                _TextBuffBox.Select(buff.Length - vals[2].Length, vals[2].Length);
            }
        }

        /// <summary>
        /// The keypad stops being topmost while its host window is inactive and becomes topmost
        /// again when the host is activated.
        /// </summary>
        private static void PlusOrMinusKeyboard_Deactivated(object sender, EventArgs e)
        {
            if (_InstanceObject != null)
            {
                _InstanceObject.Topmost = false;
            }
        }
        private static void PlusOrMinusKeyboard_Activated(object sender, EventArgs e)
        {
            if (_InstanceObject != null)
            {
                _InstanceObject.Topmost = true;
            }
        }
        private static void PlusOrMinusKeyboard_LocationChanged(object sender, EventArgs e)
        {
        }
        private static void tb_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clears the pending focus target, restores the saved look and closes the keypad. An error
        /// while closing is logged, not passed on.
        /// </summary>
        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            NextFocusElement = null;
            System.Windows.Controls.Control tb = sender as System.Windows.Controls.Control;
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
