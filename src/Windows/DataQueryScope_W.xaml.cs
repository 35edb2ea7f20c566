/*
 * Builds a list of experiment files that have quantitative results, shows it in a grid, and
 * exports it to an rdb database file or lets the user pick an existing data file. Each chosen path
 * ends up in txbDataFilePath. The export button is disabled for users without export permission.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.DataQuery;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// DataQueryScope_W.xaml 的交互逻辑
    /// </summary>
    public partial class DataQueryScope_W : Window
    {
        // 实验文件列表
        private ObservableCollection<Experiment> experList = new ObservableCollection<Experiment>();
        // 文件存放路径
        public string filePath = "";

        /// <summary>
        /// The permission is checked once here, so a change in permission while the window is open
        /// does not update the button.
        /// </summary>
        public DataQueryScope_W()
        {
            InitializeComponent();

            //只有专家账户可以导出rdb文件
            if (!UserManager.Instance.HasPermission(PermissionItems.PermissionExport))
            {
                btnExport.IsEnabled = false;
            }
        }

        private void btnChoose_Click(object sender, RoutedEventArgs e)
        {
            var fileName = FileNameGetter.GetOpenFileNames(I18nHelper.GetMessage("PcrFileFilter.Experiment"));

            using (ProcessWaiting.Start(this))
            {
                // An exception from any file ends the loop, but experiments added before it stay
                // in the list; the error is logged and shown.
                try
                {
                    // A file already in the list, matched by FileName, is skipped; a loaded
                    // experiment without a quantitative result is dropped without a message.
                    foreach (var filePath in fileName)
                    {
                        // 检查该实验文件是否已经添加到列表中了
                        if (experList.Where(c => c.FileName.Equals(filePath)).Count() > 0)
                            continue;

                        Experiment expe = ExperimentFileHelper.Load(filePath as string);
                        if (expe.HasQuanResult())
                        {
                            experList.Add(expe);
                        }
                    }

                    // Binds the grid to the same observable collection each time, so later adds
                    // and removes show up without rebinding.
                    dgExper.ItemsSource = experList;

                }
                catch (Exception ex)
                {
                    AppHelper.Logger.Error(ex);
                    MsgBoxHelper.MsgBox.ShowError(ex.Message);
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing items from experList
            // changes dgExper.SelectedItems during the loop.
            var selectExpers = dgExper.SelectedItems.OfType<Experiment>().ToList();
            if (selectExpers.Count() == 0)
                return;

            var result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("GeneStudySetupPage.ConfirmRemoveSelectedExperiments"));
            // Both No and Cancel leave the list unchanged.
            if (result != MsgBoxResult.Yes)
                return;

            foreach (var expe in selectExpers)
            {
                experList.Remove(expe);
            }
        }
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (experList.Count == 0)
                return;

            var result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("GeneStudySetupPage.ConfirmRemoveSelectedExperiments"));
            if (result != MsgBoxResult.Yes)
                return;

            experList.Clear();
        }

        private void DataFilePathBrowser_Click(object sender, RoutedEventArgs e)
        {
            string filePath = FileDlgHelper.Open(I18nHelper.GetMessage("DataQueryFileFilter"))
                            .GetFilename();

            if (string.IsNullOrEmpty(filePath))
                return;
            
            txbDataFilePath.Text = filePath;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Used only as the default file name offered by the save dialog.
            string dbPath = "default.rdb";

            //储存实验
            if (experList.Count > 0)
            {
                // Copies the observable list into a plain list, which is what the exporter
                // receives.
                List<Experiment> experList = new List<Experiment>();
                foreach (var fp in this.experList)
                {
                    experList.Add(fp);
                }

                // 另存为
                dbPath = FileDlgHelper.Save(I18nHelper.GetMessage("DataQueryFileFilter"), x => {
                        x.DefaultFileName = dbPath;
                        x.OverwritePrompt = true;
                    }).GetFilename();

                // An empty path means the save dialog was cancelled, so nothing is exported.
                if (string.IsNullOrEmpty(dbPath))
                    return;

                var exporter = new ExperToDbExporter(experList, new DataAccessor(dbPath));

                // The export runs inside a wait box that shows the export message while it runs.
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    exporter.BatchExecute();
                }, I18nHelper.GetMessage("SelectColumnWindow.ExportDb"));


                // Shows the exported database path in the same box that DataFilePathBrowser_Click
                // fills.
                this.txbDataFilePath.Text = dbPath;
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
