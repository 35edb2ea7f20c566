/*
 * Builds a three-row panel with a header strip, a body and a footer strip, and each dependency
 * property pushes its value into one of those parts. Init runs in the constructor and creates the
 * grid and three borders before any property can change. This ordering matters because every
 * change callback writes straight into _header, _foot, _contentWindowBorder or topGrid. The
 * borders take their starting values by reading the current property values as they are built,
 * since default values fire no callback. Header and Foot replace whole grid rows.
 * HeaderContent/HeaderString and FootContent/FootString share their border's single Child, so
 * whichever was set last is shown. Brushes come from application resources by key, with built-in
 * fallbacks.
 */
using PellaRa.BridaRa.View.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// 一个row代表整体所占用的行，第二个row代表主体内容占用的行
    /// </summary>
    public class HeaderedControl : DockPanel
    {
        /// <summary>
        /// The default Content is one static StackPanel; Init gives each instance a panel of its own.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(HeaderedControl), new
                UIPropertyMetadata(contentSp, new PropertyChangedCallback(ContentChangedCallback)));

        /// <summary>
        /// 工具面板的中间部分
        /// </summary>
        public FrameworkElement Content
        {
            get
            {
                return (FrameworkElement)GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        /// <summary>
        /// The new element becomes the single child of the body border in row 1 and replaces the
        /// previous one; a null value leaves the body empty. This callback needs
        /// _contentWindowBorder to exist already, which is why Init creates that border before it
        /// assigns Content.
        /// </summary>
        private static void ContentChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._contentWindowBorder.Child = (UIElement)args.NewValue;
        }

        private Border _contentWindowBorder;//工具面板内容面板

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(FrameworkElement), typeof(HeaderedControl), new
                UIPropertyMetadata(null, new PropertyChangedCallback(HeaderChangedCallback)));

        /// <summary>
        /// 工具面板的头部
        /// </summary>
        public FrameworkElement Header
        {
            get
            {
                return (FrameworkElement)GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        /// <summary>
        /// Removes children whose row is 0, which includes the built-in _header border, and puts
        /// the new element in row 0. After this, HeaderContent, HeaderString and HeaderBrush still
        /// update _header, but that border is no longer in the grid.
        /// </summary>
        private static void HeaderChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            // The check guards calls made before Init has built the grid.
            if (toolp.topGrid == null) return;
            for (int i = 0; i < toolp.topGrid.Children.Count; i++)
            {
                var item = toolp.topGrid.Children[i];
                if (Grid.GetRow(item) == 0)
                {
                    toolp.topGrid.Children.Remove(item);
                }
            }
            // A null or non-UIElement value leaves row 0 with no child.
            UIElement uie = args.NewValue as UIElement;
            if (uie != null)
            {
                Grid.SetRow(uie, 0);
                toolp.topGrid.Children.Add(uie);
            }
        }

        public static readonly DependencyProperty HeaderContentProperty =
       DependencyProperty.Register("HeaderContent", typeof(FrameworkElement), typeof(HeaderedControl), new
           UIPropertyMetadata(null, new PropertyChangedCallback(HeaderContentChangedCallback)));

        /// <summary>
        /// 工具面板头部的内容
        /// </summary>
        public FrameworkElement HeaderContent
        {
            get
            {
                return (FrameworkElement)GetValue(HeaderContentProperty);
            }
            set
            {
                SetValue(HeaderContentProperty, value);
            }
        }

        /// <summary>
        /// This callback shares _header.Child with HeaderStringChangedCallback, so whichever of the
        /// two properties was set last decides what the header shows.
        /// </summary>
        private static void HeaderContentChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._header.Child = (UIElement)args.NewValue;
        }

        public static readonly DependencyProperty HeaderStringProperty =
            DependencyProperty.Register("HeaderString", typeof(object), typeof(HeaderedControl), new
                UIPropertyMetadata("", new PropertyChangedCallback(HeaderStringChangedCallback)));
        /// <summary>
        /// 工具面板的标题，只显示字符串文本形式的标题
        /// </summary>
        public object HeaderString
        {
            get
            {
                return GetValue(HeaderStringProperty);
            }
            set
            {
                SetValue(HeaderStringProperty, value);
            }
        }

        /// <summary>
        /// Each change builds a new TextBlock that replaces any HeaderContent. The value must be a
        /// string or null for the cast to work, even though the property type is object. The
        /// default "" fires no callback, so no text block exists until the property is first set.
        /// </summary>
        private static void HeaderStringChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl headedControl = (HeaderedControl)property;

            System.Windows.Controls.TextBlock t = new System.Windows.Controls.TextBlock();
            t.FontSize = 15;
            t.Foreground =(Brush)GetResourceFromDefalutDictionary("HeaderFontColor");
            t.Margin=new Thickness(10,5,0,0);
            t.Text = (string)args.NewValue;
            headedControl._header.Child = t;
        }
        public static readonly DependencyProperty HeaderBrushProperty =
            DependencyProperty.Register("HeaderBrush", typeof(Brush), typeof(HeaderedControl), new
                UIPropertyMetadata(DefultHeadBursh, new PropertyChangedCallback(HeaderBrushChangedCallback)));

        /// <summary>
        /// 头部背景色
        /// </summary>
        public Brush HeaderBrush
        {
            get
            {
                return (Brush)GetValue(HeaderBrushProperty);
            }
            set
            {
                SetValue(HeaderBrushProperty, value);
            }
        }

        private static void HeaderBrushChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._header.Background = (Brush)args.NewValue;
        }
        //属性HeaderHeight的默认值
        public static double HeaderDefualtHeight = 24;
        /// <summary>
        /// The default is read from HeaderDefualtHeight when the static fields initialize, so that
        /// field must stay declared above this one. Assigning HeaderDefualtHeight later does not
        /// change the registered default of 24.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(object), typeof(HeaderedControl), new
                UIPropertyMetadata(HeaderDefualtHeight, new PropertyChangedCallback(HeaderHeightChangedCallback)));

        /// <summary>
        /// 头部的高度
        /// </summary>
        public double HeaderHeight
        {
            get
            {
                return (double)GetValue(HeaderHeightProperty);
            }
            set
            {
                SetValue(HeaderHeightProperty, value);
            }
        }

        /// <summary>
        /// Row 0 starts with a fixed height equal to the HeaderHeight at build time. This callback
        /// switches row 0 to Auto so the row follows the border; for example, HeaderHeight = 30
        /// gives a 30-high border and a row of the same height.
        /// </summary>
        private static void HeaderHeightChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._header.Height = (double)args.NewValue;
            toolp.topGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
        }



        public static readonly DependencyProperty FootContentProperty =
            DependencyProperty.Register("FootContent", typeof(FrameworkElement), typeof(HeaderedControl), new
                UIPropertyMetadata(null, new PropertyChangedCallback(FootContentChangedCallback)));

        /// <summary>
        /// 工具面板脚注的内容
        /// </summary>
        public FrameworkElement FootContent
        {
            get
            {
                return (FrameworkElement)GetValue(FootContentProperty);
            }
            set
            {
                SetValue(FootContentProperty, value);
            }
        }

        /// <summary>
        /// This callback shares _foot.Child with FootStringChangedCallback, and the later one set
        /// wins.
        /// </summary>
        private static void FootContentChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._foot.Child = (UIElement)args.NewValue;
        }
        public static readonly DependencyProperty FootProperty =
          DependencyProperty.Register("Foot", typeof(FrameworkElement), typeof(HeaderedControl), new
              UIPropertyMetadata(null, FootChangedCallback));

        /// <summary>
        /// 工具面板的脚注
        /// </summary>
        public FrameworkElement Foot
        {
            get
            {
                return (FrameworkElement)GetValue(FootProperty);
            }
            set
            {
                SetValue(FootProperty, value);
            }
        }

        /// <summary>
        /// Works the same way as HeaderChangedCallback, but for row 2, and can remove the built-in
        /// _foot border.
        /// </summary>
        private static void FootChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            if (toolp.topGrid == null) return;
            for (int i = 0; i < toolp.topGrid.Children.Count; i++)
            {
                var item = toolp.topGrid.Children[i];
                if (Grid.GetRow(item) == 2)
                {
                    toolp.topGrid.Children.Remove(item);
                }
            }
            UIElement uie = args.NewValue as UIElement;
            if (uie != null)
            {
                Grid.SetRow(uie, 2);
                toolp.topGrid.Children.Add(uie);
            }
        }

        public static readonly DependencyProperty FootStringProperty =
            DependencyProperty.Register("FootString", typeof(object), typeof(HeaderedControl), new
                UIPropertyMetadata("", new PropertyChangedCallback(FootStringChangedCallback)));
        /// <summary>
        /// 工具面板的脚注，只显示字符串文本形式的脚注
        /// </summary>
        public object FootString
        {
            get
            {
                return GetValue(FootStringProperty);
            }
            set
            {
                SetValue(FootStringProperty, value);
            }
        }

        /// <summary>
        /// Unlike the header text, no font size or foreground is set here, so the TextBlock
        /// inherits them. The value must be a string or null.
        /// </summary>
        private static void FootStringChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;

            System.Windows.Controls.TextBlock t = new System.Windows.Controls.TextBlock();
            t.Margin = new Thickness(10, 0, 0, 5);
            t.Text = (string)args.NewValue;
            toolp._foot.Child = t;
        }

        /// <summary>
        /// With the default of 0, both the footer border and grid row 2 have zero height. The
        /// footer shows only after FootHeight is set to a different value, which fires the callback
        /// below. Setting 0 again fires nothing.
        /// </summary>
        public static readonly DependencyProperty FootHeightProperty =
            DependencyProperty.Register("FootHeight", typeof(object), typeof(HeaderedControl), new
                UIPropertyMetadata((double)0, new PropertyChangedCallback(FootHeightChangedCallback)));

        /// <summary>
        /// 小工具面板脚注的高度
        /// </summary>
        public double FootHeight
        {
            get
            {
                return (double)GetValue(FootHeightProperty);
            }
            set
            {
                SetValue(FootHeightProperty, value);
            }
        }

        /// <summary>
        /// Switches row 2 from its fixed build-time height to Auto, so the row follows the new
        /// border height.
        /// </summary>
        private static void FootHeightChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._foot.Height = (double)args.NewValue;
            toolp.topGrid.RowDefinitions[2].Height = new GridLength(1,GridUnitType.Auto);
        }

        public static readonly DependencyProperty FootBrushProperty =
            DependencyProperty.Register("FootBrush", typeof(Brush), typeof(HeaderedControl), new
                UIPropertyMetadata(DefultFootBursh, new PropertyChangedCallback(FootBrushChangedCallback)));

        public Brush FootBrush
        {
            get
            {
                return (Brush)GetValue(FootBrushProperty);
            }
            set
            {
                SetValue(FootBrushProperty, value);
            }
        }

        private static void FootBrushChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            HeaderedControl toolp = (HeaderedControl)property;
            toolp._foot.Background = (Brush)args.NewValue;
        }

        /// <summary>
        /// A brush from the HeadCtrlHeadBrush resource takes priority. Otherwise this builds a
        /// gradient from the bottom (0,1) to the top (0,0). Two stops share offset 0.5, which gives
        /// a hard split at mid-height instead of a blend. Freezing makes the brush read-only so it
        /// can serve as a shared property default. Each call builds a new brush, and the
        /// registration reads it once.
        /// </summary>
        public static Brush DefultHeadBursh
        {
            get
            {
                Brush outBrush = (Brush)GetResourceFromDefalutDictionary("HeadCtrlHeadBrush");
                if (outBrush != null) return outBrush;
                GradientStop gs1 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFFCF2"), 0);
                GradientStop gs2 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFEDBA"), 0.5);
                GradientStop gs3 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFE8A6"), 0.5);
                GradientStop gs4 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFE8A6"), 1);
                GradientStopCollection gsc = new GradientStopCollection { gs1, gs2, gs3, gs4 };

                LinearGradientBrush lgb = new LinearGradientBrush(gsc, new Point(0, 1), new Point(0, 0));
                lgb.Freeze();
                return lgb;
            }
        }

        /// <summary>
        /// Uses the same stops as the header brush but runs from top to bottom, so the footer is
        /// its mirror image; the HeadCtrlFootBrush resource takes priority.
        /// </summary>
        public static Brush DefultFootBursh
        {
            get
            {
                Brush outBrush = (Brush)GetResourceFromDefalutDictionary("HeadCtrlFootBrush");
                if (outBrush != null) return outBrush;
                GradientStop gs1 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFFCF2"), 0);
                GradientStop gs2 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFEDBA"), 0.5);
                GradientStop gs3 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFE8A6"), 0.5);
                GradientStop gs4 = new GradientStop((Color)ColorConverter.ConvertFromString("#FFE8A6"), 1);
                GradientStopCollection gsc = new GradientStopCollection { gs1, gs2, gs3, gs4 };

                LinearGradientBrush lgb = new LinearGradientBrush(gsc, new Point(0, 0), new Point(0, 1));
                lgb.Freeze();
                return lgb;
            }
        }
        /// <summary>
        /// 从应用程序资源中获取指定键的资源
        /// </summary>
        /// <returns></returns>
        private static object GetResourceFromDefalutDictionary(string key)
        {
            // TryFindResource returns null when the key is missing, and every caller checks for or
            // accepts that null.
            Object outObject = Application.Current.TryFindResource(key);
            return outObject;
        }



        /// <summary>
        /// All three are assigned only in Init; the change callbacks use them without checks other
        /// than the topGrid check in Header and Foot.
        /// </summary>
        private Grid topGrid = null;//顶层面板
        private Border _header = null;
        private Border _foot = null;

        public HeaderedControl()
        {
            Name = "This";
            Init();
        }

        /// <summary>
        /// Order matters here. The body border must exist before Content is assigned, the grid
        /// before the borders are added, and the borders are built while every property still holds
        /// its default.
        /// </summary>
        private void Init()
        {

            #region 1.创建内容变化层

            //创建中间内容区域
            _contentWindowBorder = new Border();
            _contentWindowBorder.Margin = new Thickness(0.5, 0, 0.5, 0);
            _contentWindowBorder.Background =(Brush)GetResourceFromDefalutDictionary("PageBackPrimaryBackBrush");
            // Replaces the shared static default panel with a panel owned by this instance, and
            // the change callback puts it into the body border.
            Content = new StackPanel();

            //创建添加了标题与脚注的外网格
            topGrid = CreateConentGrid();

            Binding b = new Binding();
            b.Path = new PropertyPath("ActualHeight");
            b.Source = this;
            b.Mode = BindingMode.OneWay;

            // These definitions go at indices 3 to 5, after the three from CreateConentGrid. No
            // child is placed in them. Indices 0 and 2, used by the height callbacks, are the
            // header and footer rows from CreateConentGrid.
            RowDefinition rd0 = new RowDefinition();
            rd0.Height = new GridLength(0, GridUnitType.Auto);
            topGrid.RowDefinitions.Add(rd0);
            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(0, GridUnitType.Star);
            topGrid.RowDefinitions.Add(rd1);
            RowDefinition rd2 = new RowDefinition();
            rd2.Height = new GridLength(0, GridUnitType.Auto);
            topGrid.RowDefinitions.Add(rd2);

            // The borders read HeaderBrush, HeaderHeight, FootBrush and FootHeight now. That gives
            // a 24-high header, a zero-high footer and the default brushes.
            _header = CreateHeaderBorder();
            _foot = CreateFooterBorder();
            Grid.SetRow(_header, 0);
            Grid.SetRow(_contentWindowBorder, 1);
            Grid.SetRow(_foot, 2);
            topGrid.Children.Add(_header);
            topGrid.Children.Add(_contentWindowBorder);
            topGrid.Children.Add(_foot);
            // The grid is the DockPanel's only child, so as its last child it fills the whole
            // panel.
            Children.Add(topGrid);
    
            #endregion
        }

        /// <summary>
        /// Reads the HeadCtrlBoderBrush resource each time a border is built, and uses black when
        /// that resource is missing.
        /// </summary>
        private Brush BorderBrush{get{
            Brush outBursh = (Brush)GetResourceFromDefalutDictionary("HeadCtrlBoderBrush");
            if (outBursh == null) outBursh = Brushes.Black;
            return outBursh;
            }}
        /// <summary>
        /// 创建上部 标题Borde
        /// </summary>
        /// <returns>Border.</returns>
        private Border CreateHeaderBorder()
        {
            Border _header = new Border();
            // The bottom edge has no border line, so the header joins the body below it.
            _header.BorderThickness = new Thickness(1, 1, 1, 0);
            _header.BorderBrush = BorderBrush;
            _header.Background = HeaderBrush;
            // The header loses its rounded top corners when ThemeHelper.IsTelmerex() is true; the
            // footer always keeps its rounded bottom corners.
            if (ThemeHelper.IsTelmerex())
            {
                _header.CornerRadius = new CornerRadius(0, 0, 0, 0);
            }
            else
            {
                _header.CornerRadius = new CornerRadius( 4, 4, 0, 0);
            }
            // The border height is set once here; later changes go through
            // HeaderHeightChangedCallback.
            _header.Height = HeaderHeight;
            return _header;
        }

        /// <summary>
        /// 创建下部 脚注Borde
        /// </summary>
        /// <returns>Border.</returns>
        private Border CreateFooterBorder()
        {
            Border _foot = new Border();
            // The top edge has no border line, so the footer joins the body above it; its bottom
            // corners are always rounded.
            _foot.BorderThickness = new Thickness(1, 0, 1, 1); ;
            _foot.BorderBrush = BorderBrush;
            _foot.CornerRadius = new CornerRadius( 0, 0, 4, 4);
            _foot.Background = FootBrush;
            _foot.Height = FootHeight;
            return _foot;
        }

        /// <summary>
        /// 创建包含标题、内容、脚注三行的网格
        /// </summary>
        private Grid CreateConentGrid()
        {
            // Rows are added as header, body, footer, so index 0 is the fixed header height, index
            // 1 is the star-sized body and index 2 is the fixed footer height. With the defaults,
            // that gives 24, then *, then 0.
            Grid tempGrid = new Grid();
            //网格行
            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(HeaderHeight);
            RowDefinition rd2 = new RowDefinition();
            rd2.Height = new GridLength(FootHeight);
            RowDefinition rd3 = new RowDefinition();
            rd3.Height = new GridLength(1, GridUnitType.Star);

            tempGrid.RowDefinitions.Add(rd1);
            tempGrid.RowDefinitions.Add(rd3);
            tempGrid.RowDefinitions.Add(rd2);
            return tempGrid;
        }
        /// <summary>
        /// The property's default value only; no instance shows it.
        /// </summary>
        private static StackPanel contentSp = new StackPanel();

    }
}
