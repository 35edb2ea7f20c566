/*
 * Provides a borderless window that searches operator logs by user name and date range, shows the
 * results in a grid and exports them to a spreadsheet file. The window frame is handled in code.
 * Resize grips named "Resize..." map to ResizeDirection values and send a system command to the
 * native handle captured at SourceInitialized. The title bar drags the window, and maximize and
 * restore size it against the work area, keeping the earlier bounds in rcnormal. Query_Click
 * builds the condition object on the UI thread, runs the query in the background, then returns to
 * the dispatcher to bind appLogModels, which export also reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.ViewModels;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// LogQuery_W.xaml 的交互逻辑
    /// </summary>
    public partial class LogQuery_W : Window
    {
        /// <summary>
        /// Composite format applied to DateTime.Now in CreateFileName, giving a sortable
        /// year-month-day_hour-minute-second prefix.
        /// </summary>
        public static readonly string DefaultNameTimeFormat = "{0:yyyyMMdd_HHmmss}";
        /// <summary>
        /// Native window source, null until SourceInitialized fires; ResizeWindow needs its Handle,
        /// so resizing only works after that event.
        /// </summary>
        private HwndSource _HwndSource;
        private const int WM_SYSCOMMAND = 0x112;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Last successful query result; the grid and export both read this list, and it is
        /// replaced only when a query finishes without an exception.
        /// </summary>
        private List<AppLogModel> appLogModels = new List<AppLogModel>();

        /// <summary>
        /// Bounds saved just before maximizing so BtnNormal_Click can put the window back.
        /// </summary>
        private Rect rcnormal;
        /// <summary>
        /// Cursor shown over each resize grip; opposite edges and opposite corners share the same
        /// double-arrow cursor.
        /// </summary>
        private Dictionary<ResizeDirection, Cursor> cursors = new Dictionary<ResizeDirection, Cursor>
        {
            {ResizeDirection.Top,Cursors.SizeNS},
            {ResizeDirection.Bottom,Cursors.SizeNS},
            {ResizeDirection.Left,Cursors.SizeWE},
            {ResizeDirection.Right,Cursors.SizeWE},
            {ResizeDirection.TopLeft,Cursors.SizeNWSE},
            {ResizeDirection.BottomRight,Cursors.SizeNWSE},
            {ResizeDirection.TopRight,Cursors.SizeNESW},
            {ResizeDirection.BottomLeft,Cursors.SizeNESW},
        };

        public LogQuery_W()
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The native handle exists only once the presentation source is created, so it is
            // captured here rather than in the constructor.
            this.SourceInitialized += (s, e) =>
            {
                _HwndSource = PresentationSource.FromVisual((Visual)s) as HwndSource;
            };

            MouseMove += Window_MouseMove;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Applies only while no drag is in progress: leaving a grip resets the cursor, but
            // elements whose name contains "Resize" keep the cursor ResizePressed set.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                FrameworkElement element = e.OriginalSource as FrameworkElement;
                if (element != null && !element.Name.Contains("Resize"))
                    Cursor = Cursors.Arrow;
            }
        }

        private void ResizePressed(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // The sender's name with "Resize" removed must be a ResizeDirection name, e.g.
            // "ResizeTopLeft" gives TopLeft; any other name makes Enum.Parse throw.
            ResizeDirection direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection),
                element.Name.Replace("Resize", ""));
            Cursor = cursors[direction];
            if (e.LeftButton == MouseButtonState.Pressed)
                ResizeWindow(direction);
        }

        private void ResizeWindow(ResizeDirection direction)
        {
            // The command value is 61440 plus the direction's integer value, so the enum's numeric
            // values decide which edge or corner the system command acts on.
            SendMessage(_HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // A width equal to the work area is treated as maximized, so a double click
                // restores it; any other width maximizes.
                if (this.ActualWidth == SystemParameters.WorkArea.Width)
                {
                    BtnNormal_Click(null, null);
                }
                else
                {
                    BtnMaximize_Click(null, null);
                }
            }
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current bounds first; maximizing here means filling the work area from its
            // origin rather than changing WindowState.
            rcnormal = new Rect(this.Left, this.Top, this.Width, this.Height);
            this.Left = 0;
            this.Top = 0;
            Rect rc = SystemParameters.WorkArea;
            this.Width = rc.Width;
            this.Height = rc.Height;
            btnMaximize.Visibility = Visibility.Collapsed;
            btnNormal.Visibility = Visibility.Visible;
        }

        private void BtnNormal_Click(object sender, RoutedEventArgs e)
        {
            this.Left = rcnormal.Left;
            this.Top = rcnormal.Top;
            this.Width = rcnormal.Width;
            this.Height = rcnormal.Height;
            btnMaximize.Visibility = Visibility.Visible;
            btnNormal.Visibility = Visibility.Collapsed;
        }

        private void BtnMinimum_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If the window grows beyond the work area, it is returned to Normal state and refit
            // to the work area through the maximize path.
            if (this.ActualHeight > SystemParameters.WorkArea.Height ||
                this.ActualWidth > SystemParameters.WorkArea.Width)
            {
                this.WindowState = WindowState.Normal;
                this.BtnMaximize_Click(null, null);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Query_Click(object sender, RoutedEventArgs e)
        {
            ThisBusyIndicator.BusyContent = I18nHelper.GetMessage("DataQueryWindow.Searching");
            ThisBusyIndicator.IsBusy = true;
            bool hasError = false;
            // When all three fields are empty, condQuery stays null and is passed to QueryLog as
            // null.
            bool hasCondition = GetQueryConds();
            OperatorLogCondQuery condQuery = null;
            if (hasCondition)
            {
                condQuery = new OperatorLogCondQuery();
                condQuery.HasCondition = true;
                condQuery.UserName = txtUserName.Text;
                // EndTime first receives the raw text; it is overwritten below only when the text
                // is non-empty, so an empty field leaves an empty string.
                condQuery.EndTime = txtEndDtPk.Text;
                if (!string.IsNullOrEmpty(txtStartDtPk.Text))
                    condQuery.StartTime = DateTime.Parse(txtStartDtPk.Text).ToString("yyyy-MM-dd HH:mm:ss");
                if (!string.IsNullOrEmpty(txtEndDtPk.Text))
                    condQuery.EndTime = DateTime.Parse(txtEndDtPk.Text).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
            }

            // Runs off the UI thread and touches only the captured condQuery and appLogModels;
            // errors are logged and shown through the dispatcher, and hasError tells the
            // completion callback not to bind.
            Action action = delegate()
            {
                try
                {
                    using (PerformanceHelper.Start(this, "Query"))
                    {
                        var logs = OperatorLogManager.Instance.QueryLog(condQuery);
                        appLogModels = logs.Select(x => new AppLogModel(x)).ToList();
                    }
                }
                catch (Exception ex)
                {
                    hasError = true;
                    AppHelper.Logger.Error(ex);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MsgBoxHelper.MsgBox.ShowError(ex.Message);
                    }));
                }
            };

            // The callback runs once action has finished, on a background thread, so UI work goes
            // through the application dispatcher; the finally clears the busy indicator even if
            // binding throws.
            action.BeginInvoke(ar =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (!hasError)
                        {
                            // Clearing the source first makes the grid rebind even when the same
                            // reference is assigned again.
                            dgResult.ItemsSource = null;
                            dgResult.ItemsSource = appLogModels;
                            // Export is enabled only when the query returned rows.
                            btnExport.IsEnabled = appLogModels.Count > 0;
                        }
                    }
                    finally
                    {
                        ThisBusyIndicator.IsBusy = false;
                    }
                }));
            }, null);
        }

        bool GetQueryConds()
        {
            string userName = txtUserName.Text;
            string startDt = txtStartDtPk.Text;
            string endDt = txtEndDtPk.Text;
            // True when at least one of the three fields is non-empty.
            return !(string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(startDt) &&
                   string.IsNullOrEmpty(endDt));
        }

        private void ClearQueryCond_Click(object sender, RoutedEventArgs e)
        {
            txtEndDtPk.Text = "";
            txtStartDtPk.Text = "";
            txtUserName.Text = "";
        }

        private void ExportData_Click(object sender, RoutedEventArgs e)
        {
            // There is nothing to export without results; a cancelled save dialog, which gives an
            // empty file name, also stops here.
            if (appLogModels.Count == 0)
                return;
            var fileName = CreateFileName();
            var outputName = FileDlgHelper.Save(I18nHelper.GetMessage("XlsFileFilter"), x =>
            {
                x.DefaultFileName = fileName;
            }).GetFilename();     
            if (string.IsNullOrEmpty(outputName))
                return;
            DefaultLogExcelServiceImpl server = new DefaultLogExcelServiceImpl();
            server.ExportCommonLogData(appLogModels, outputName);
        }

        private string CreateFileName()
        {
            // Result is the timestamp prefix, an underscore, then the localized table name.
            return string.Format(DefaultNameTimeFormat, DateTime.Now) + "_" + I18nHelper.GetMessage("LogQueryWindow.QueryResult.TableName");
        }

    }

}
