/*
 * Shows a palette window with one radio-button swatch per color from ColorTables.WellColors.
 * Checking a swatch records SelectColor, writes a new brush to the target element's Background
 * through reflection and closes the window. SetupColor rebuilds the swatches from ColorSource and
 * the current sizing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// ColorSelect.xaml 的交互逻辑
    /// </summary>
    public partial class ColorSelect_W : Window
    {
        /// <summary>
        /// As a dependency property, TargetCtrl can also be set from XAML or a binding. While it is
        /// null, checking a swatch does nothing and the window stays open.
        /// </summary>
        public static readonly DependencyProperty TargetCtrlProperty =
            DependencyProperty.Register("TargetCtrl", typeof(FrameworkElement), typeof(ColorSelect_W),
                                        new UIPropertyMetadata(null, new PropertyChangedCallback(TargetCtrlChangedCallback)));

        /// <summary>
        /// Holds the Background of TargetCtrl as it was when the sizing constructor ran.
        /// </summary>
        Brush TargetColorBackUp = null;
        private static void TargetCtrlChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            ColorSelect_W cs = (ColorSelect_W)property;
        }

        /// <summary>
        /// 被设置的控件 如果colorSelect 是通过鼠标弹出的话，请设置此参数 比如 背景色时 要先将ColorSelect 的弹出做到 Mouse DOwn 事件中
        /// </summary>
        public FrameworkElement TargetCtrl
        {
            get { return (FrameworkElement)GetValue(TargetCtrlProperty); }
            set { SetValue(TargetCtrlProperty, value); }
        }

        private double colorOff = 2;
        private bool colorSelected = false;
        private Color _selectColor;
        private List<Color> colorSource;
        /// <summary>
        /// 选中的颜色
        /// </summary>
        public Color SelectColor
        {
            // Returns the stored color, which keeps its default value until a swatch is checked.
            get
            {
                if (_selectColor == null)
                    return new Color();
                else return _selectColor;
            }
            private set
            {
                _selectColor = value;
            }
        }
        /// <summary>
        /// 颜色资源
        /// </summary>
        public List<Color> ColorSource
        {
            get
            {
                return colorSource;
            }
            set
            {
                // Replacing the list rebuilds the swatches at once; adding to the returned list in
                // place does not.
                colorSource = value;
                SetupColor();
            }
        }



        /// <summary>
        /// Only SetupColor reads this value. Changing it or ColorAeraWidth later does not rebuild
        /// the swatches until SetupColor runs again, as the sizing constructor does.
        /// </summary>
        int _colorCountPerRow = 12;
        /// <summary>
        /// /一行多少个颜色
        /// </summary>
        public int ColorCountPerRow
        {
            get { return _colorCountPerRow; }
            set { _colorCountPerRow = value; }
        }
        double _colorAeraWidth = 420;

        public double ColorAeraWidth
        {
            get { return _colorAeraWidth; }
            set { _colorAeraWidth = value; }
        }
        public ColorSelect_W()
        {
            InitializeComponent();
            colorSource = new List<Color>();
            // Each System.Drawing color is converted because WPF brushes take System.Windows.Media
            // colors.
            foreach (System.Drawing.Color c in PellaRa.BridaRa.Services.ColorTables.WellColors) {
                colorSource.Add(ColorHelper.DrawingColor2MediaColor(c));
            }
            SetupColor();
        }

        public ColorSelect_W(FrameworkElement targetCtrl, int colorCountPerRow = 12, int colorAeraWidth = 420)
            : this()
        {
            this.TargetCtrl = targetCtrl;
            {
                // Reflection lets any element with a Background property of exact type Brush be a
                // target, and its current brush is kept in TargetColorBackUp.
                PropertyInfo pi = TargetCtrl.GetType().GetProperty("Background");
                if (pi != null && pi.PropertyType == typeof(Brush)) {
                    TargetColorBackUp = (Brush)pi.GetValue(TargetCtrl, null);
                }
            }


            this.ColorAeraWidth = colorAeraWidth;
            ColorCountPerRow = colorCountPerRow;
            // Adds 40 pixels of window width around the swatch area, so an area of 420 gives a
            // window width of 460.
            this.Width = this.ColorAeraWidth + 40;
            SetupColor();
        }

        private void SetupColor()
        {
            WrapPanel wp = new WrapPanel();
            // For example, 420 / (12 + 2) = 30 per swatch, so twelve swatches take 360 of the 420
            // width.
            double rbwidth = ColorAeraWidth / (ColorCountPerRow + colorOff);
            for (int i = 0; i < ColorSource.Count; i++) {
                RadioButton rb = new RadioButton();
                rb.Width = rbwidth;
                rb.Background = new SolidColorBrush(ColorSource[i]);
                // A shared group name makes the swatches mutually exclusive within the window.
                rb.GroupName = "color";
                rb.Checked += new RoutedEventHandler(rb_Checked);
                rb.MouseEnter += rb_MouseEnter;
                rb.MouseLeave += rb_MouseLeave;
                wp.Children.Add(rb);
            }
            wp.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            ColorContent.Content = wp;
        }

        private void rb_MouseEnter(object sender, MouseEventArgs e)
        {
            if (colorSelected == false && TargetColorBackUp != null) {
            }
        }

        private void rb_MouseLeave(object sender, MouseEventArgs e)
        {
            if (colorSelected == false && TargetColorBackUp != null) {
            }
        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            if (TargetCtrl == null) return;
            colorSelected = true;
            // The swatch's own background holds its color, so no index into ColorSource is needed.
            Brush b = (SolidColorBrush)((RadioButton)sender).Background;

            SelectColor = (Color)b.GetValue(SolidColorBrush.ColorProperty);

            // A fresh brush goes onto the target rather than the swatch's own, and the swatch is
            // then unchecked so that none stays marked.
            SetBackground(new SolidColorBrush(SelectColor));

            ((RadioButton)sender).IsChecked = false;

            Close();
        }
        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        /// <summary>
        /// 设置控件 background 属性
        /// </summary>
        /// <param name="b"></param>
        private void SetBackground(Brush b)
        {
            // Targets without a Background property of exact type Brush are left unchanged.
            PropertyInfo pi = TargetCtrl.GetType().GetProperty("Background");
            if (pi != null && pi.PropertyType == typeof(Brush)) {
                pi.SetValue(TargetCtrl, b, null);
            }
        }

        #region 窗口拖动功能
        //窗口拖动 
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // 窗体拖动
            if (e.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }

        // 关闭Window
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
