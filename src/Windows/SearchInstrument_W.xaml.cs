/*
 * Finds instruments on serial ports and lets the user pick one to connect to. Loading the window
 * starts a BackgroundWorker whose DoWork enumerates instruments through
 * PcrInstrument.EnumInstrument. Each hit is reported as progress and added, once per port name, to
 * the collection bound to lvResult. On completion the window shows the count and selects the first
 * row. A CancelEventArgs shared by the worker and the stop button carries cancellation: the search
 * creates it and clears it when enumeration returns, and the stop handler sets its flag and then
 * waits for it to be cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// SearchInstrument_W.xaml 的交互逻辑
    /// </summary>
    public partial class SearchInstrument_W : Window
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();

        #region Vars
        /// <summary>
        /// Null until the Loaded handler creates it; Closing checks for that before reading IsBusy.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Set when DoWork starts and cleared when EnumInstrument returns, so a non-null value
        /// tells the stop handler that a search is still running.
        /// </summary>
        private CancelEventArgs _cancelSearch;
        /// <summary>
        /// Rows keyed by port name, with the serial number as the value. Each new search clears
        /// this same instance rather than replacing it, so the list view binding never changes.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, string>> _availableInstruments=new ObservableCollection<KeyValuePair<string, string>>();
		#endregion

        #region Event Handler
        public SearchInstrument_W()
        {
            InitializeComponent();

            this.Closing += new System.ComponentModel.CancelEventHandler(SearchInstrumentWindow_Closing);
            this.Loaded += new RoutedEventHandler(SearchInstrumentWindow_Loaded);
        }

        void SearchInstrumentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {            
			// Only a search that is still running asks for confirmation. Yes lets the window
			// close, while No or Cancel set e.Cancel and keep it open.
			if (this._worker != null && this._worker.IsBusy)
			{
                MsgBoxResult ret = PellaRa.BridaRa.View.UI.MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SearchInstrumentWindow.ConfirmStopSearchThenQuit"));
				if (ret != MsgBoxResult.Yes)
					e.Cancel = true;
			}
        }

        void SearchInstrumentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this._worker = new BackgroundWorker();
            this._worker.WorkerReportsProgress = true;
            this._worker.DoWork += new System.ComponentModel.DoWorkEventHandler(_worker_DoWork);
            this._worker.ProgressChanged += new ProgressChangedEventHandler(_worker_ProgressChanged);
            this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            
            // Clears and binds the list before the worker starts, so the first progress report
            // lands in the bound collection.
            this.initDataSource();

            this._worker.RunWorkerAsync();
        }

        private void initDataSource()
        {
            this._availableInstruments.Clear();

            if (this.lvResult.ItemsSource == null)
            {
                this.lvResult.ItemsSource = this._availableInstruments;
            }
        }
        
		private void _worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
            // DoWork runs off the UI thread, so the panel switch is posted to the dispatcher
            // instead of touching the controls here.
            Action refreshDisplay = delegate
			{
				spSearchPanel.Visibility = Visibility.Visible;
				txbSearchCmp.Visibility = Visibility.Collapsed;
			};
			this.Dispatcher.BeginInvoke(refreshDisplay, DispatcherPriority.Normal, null);

            // A fresh token per run, so a cancel from an earlier search cannot stop this one.
            this._cancelSearch = new CancelEventArgs();
			this.doSearch();
        }

        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker was started from the UI thread, so RunWorkerCompleted is raised there and
            // the controls can be updated directly.
            spSearchPanel.Visibility = Visibility.Collapsed;
            txbSearchCmp.Visibility = Visibility.Visible;

            txbSearchResult.Text = I18nHelper.GetMessage("SearchInstrumentWindow.SearchFinishedA", this._availableInstruments.Count);
            if (lvResult.Items.Count > 0) 
            {
                lvResult.SelectedIndex = 0;
            }
        }

        void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is the array built in doSearch: index 0 is the port name and index 1 the
            // serial number. A port already listed is skipped, so two reports for COM3 leave one
            // row.
            var values = (string[])e.UserState;
            lock (this._availableInstruments)
            {
                if(!this._availableInstruments.Any(x=> x.Key == values[0]) )
                    this._availableInstruments.Add(new KeyValuePair<string,string>(values[0], values[1]));
            }
        }
        #endregion

        #region Vars
        public string SelectedPortName { get; private set; }
        #endregion

        #region Private methods
        /// <summary>
        /// 执行搜索
        /// 使用平台的所有串口来进行搜索
        /// </summary>
        private void doSearch()
        {
            PcrInstrument.EnumInstrument((serialNo, portName) =>
            {
                // The percentage argument is just the current row count, and the handler ignores
                // it. The port name goes first in the array so it becomes the row key.
                this._worker.ReportProgress(this._availableInstruments.Count(), new string[] { portName, serialNo });
            }, _cancelSearch);
            // Clearing the token releases the stop handler's wait loop.
            this._cancelSearch = null;
        }

        private void doConnect()
        {
            // With no row selected nothing happens and the dialog stays open. Otherwise the row
            // key, which is the port name, becomes SelectedPortName.
            if (this.lvResult.SelectedIndex > -1) 
            {
                var item = (KeyValuePair<string, string>)this.lvResult.SelectedItem;
                this.SelectedPortName = item.Key;
                this.DialogResult = true;
            }
        }
        #endregion

        #region Event handlers
        private void BtnConnectClick(object sender, RoutedEventArgs e)
        {
            this.doConnect();
        }

        private void btnStopSearch_Click(object sender, RoutedEventArgs e)
        {
            // Blocks the UI thread until doSearch clears the token, that is until enumeration has
            // seen the cancel flag and returned. A search that has already ended has no token.
            var cancel = this._cancelSearch;
            if (cancel == null) return;
            cancel.Cancel = true;
            while (this._cancelSearch != null) System.Threading.Thread.Sleep(10);
        }

        private void btnReSearch_Click(object sender, RoutedEventArgs e)
        {
            // A click during a running search is ignored; otherwise the list is emptied and the
            // same worker is started again.
            if (!this._worker.IsBusy)
            {
                this.initDataSource();
                this._worker.RunWorkerAsync();
            }
        }

        private void lvResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.doConnect();
        }

        #region 标题栏事件
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 标题栏移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        #endregion
        #endregion
    }
}
