/*
 * Hosts two query windows as tabs inside one borderless window that draws its own title bar,
 * resize handles and minimize, maximize and restore buttons. Window_Loaded builds a
 * DataQueryScope_W and a DataQuery_W, links the scope to the query through its ds field, and moves
 * each window's content into a new tab. Resizing goes through the native window handle captured at
 * SourceInitialized: a resize element's name picks the direction, and a WM_SYSCOMMAND message
 * makes Windows run the size drag. Maximize and restore are done by hand, saving the normal bounds
 * in rcnormal and swapping which of the two buttons is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// DataQueryBatch_W.xaml 的交互逻辑
    /// </summary>
    public partial class DataQueryBatch_W : Window
    {
        // SendMessage Unmanaged API to send Window messages
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Set in SourceInitialized; ResizeWindow needs it, so a resize only works after the native
        /// window exists.
        /// </summary>
        private HwndSource _HwndSource = null;
        private const int WM_SYSCOMMAND = 0x112;

        /// <summary>
        /// The two hosted windows are created in Window_Loaded and never shown, so they stay null
        /// until then.
        /// </summary>
        private DataQueryScope_W ds;
        private DataQuery_W dq;

        //ResizeDirection contains all directions that the window should be able to resize
        private System.Collections.Generic.Dictionary<ResizeDirection, Cursor> cursors = new System.Collections.Generic.Dictionary<ResizeDirection, Cursor>()
        {
            { ResizeDirection.Top, Cursors.SizeNS},
            { ResizeDirection.Bottom,Cursors.SizeNS},
            { ResizeDirection.Left,Cursors.SizeWE},
            { ResizeDirection.Right,Cursors.SizeWE},
            { ResizeDirection.TopLeft,Cursors.SizeNWSE},
            { ResizeDirection.BottomRight,Cursors.SizeNWSE},
            { ResizeDirection.TopRight,Cursors.SizeNESW},
            { ResizeDirection.BottomLeft,Cursors.SizeNESW}
       };
        public DataQueryBatch_W()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // The HwndSource exists only once the native window has been created, so it is fetched
            // here rather than in the constructor.
            this.SourceInitialized += (sender, e) =>
            {
                _HwndSource = PresentationSource.FromVisual(sender as Visual) as HwndSource;
            };

            this.MouseMove += Window_MouseMove;
        }

        /// <summary>
        /// While no button is held, puts the arrow cursor back whenever the pointer is over a named
        /// element that is not a resize handle, undoing the sizing cursor set by ResizePressed.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                //剔除调整窗口大小时的鼠标样式修改
                FrameworkElement fe = e.OriginalSource as FrameworkElement;
                if (fe != null && !fe.Name.Contains("Resize"))
                    this.Cursor = Cursors.Arrow;
            }

        }

        /// <summary>
        /// Resize elements are named "Resize" plus a ResizeDirection member, so "ResizeTopLeft"
        /// becomes "TopLeft" and is parsed; Enum.Parse throws for a name that does not match a
        /// member.
        /// </summary>
        private void ResizePressed(object sender, MouseEventArgs e)
        {
            FrameworkElement senderRect = sender as FrameworkElement;
            ResizeDirection dir = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), senderRect.Name.Replace("Resize", ""));
            //Stellt den Cursor abhaengig der ResizeDirection ein
            this.Cursor = cursors[dir];
            if (e.LeftButton == MouseButtonState.Pressed) ResizeWindow(dir);
        }

        /// <summary>
        /// Ruft den internen Resize auf
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            // 61440 is SC_SIZE; adding the ResizeDirection value makes its number select the edge
            // or corner Windows drags.
            SendMessage(_HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ds = new DataQueryScope_W();
            TabItem tab = AddQueryControl(ds, I18nHelper.GetMessage("SelectColumnWindow.QueryScope"));
            tab.IsSelected = true;

            dq = new DataQuery_W();
            // dq is never shown, so its Loaded handler would never run; it is called here by hand,
            // with null arguments, before dq receives the scope window.
            dq.Window_Loaded(null, null);
            dq.ds = ds;
            AddQueryControl(dq, I18nHelper.GetMessage("DataQueryWindow.Title"));
        }

        /// <summary>
        /// Moves a window's content into a new tab on ctrlTab and returns the tab; the window keeps
        /// running its handlers for the moved controls.
        /// </summary>
        private TabItem AddQueryControl(Window dq, string title)
        {
            TabItem tab = new TabItem();
            tab.Header = title;
            dq.Margin = new Thickness(10);
            // Only the window's content moves into the tab (detached from the window first). The
            // Window objects stay alive as code-behind and are closed in BtnClose_Click.
            var content = dq.Content;
            dq.Content = null;
            tab.Content = content;
            ctrlTab.Items.Add(tab);

            return tab;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 缓存最小化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMinimum_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //缓存窗口尺寸还原按钮
        private Rect rcnormal;
        /// <summary>
        /// 窗口最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current bounds so BtnNormal_Click can restore them later.
            this.rcnormal = new Rect(this.Left, this.Top, this.Width, this.Height);
            this.Left = 0;
            this.Top = 0;
            // Uses the work area, not the whole screen, so the maximized window leaves the taskbar
            // visible.
            Rect rc = SystemParameters.WorkArea;
            this.Width = rc.Width;
            this.Height = rc.Height;
            this.btnMaximize.Visibility = Visibility.Collapsed;
            this.btnNormal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 窗口尺寸
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNormal_Click(object sender, RoutedEventArgs e)
        {
            this.Left = rcnormal.Left;
            this.Top = rcnormal.Top;
            this.Width = rcnormal.Width;
            this.Height = rcnormal.Height;
            this.btnMaximize.Visibility = Visibility.Visible;
            this.btnNormal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Because maximizing is done by hand, a double-click detects the maximized state by
        /// checking whether the width equals the work area width.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //双击,窗体缩放
            if (e.ClickCount == 2)
            {
                //最大化 与缩放
                if (this.ActualWidth == System.Windows.SystemParameters.WorkArea.Width)
                {
                    BtnNormal_Click(null, null);
                }
                else
                {
                    BtnMaximize_Click(null, null);
                }
            }
        }

        /// <summary>
        /// 窗体拖动，缩放判断
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">窗体大小</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If the system grows the window past the work area, for example through a native
            // maximize, the state is set back to Normal and the hand-made maximize is applied, so
            // the window fills only the work area.
            if (this.ActualHeight > SystemParameters.WorkArea.Height || this.ActualWidth > SystemParameters.WorkArea.Width)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                BtnMaximize_Click(null, null);
            }

        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // ds and dq are assigned in Window_Loaded.
            ds.Close();
            dq.Close();
            this.Close();
        }

    }
}
