/*
 * Lets the user choose which experiment parts to export as text and where they go: one file per
 * part inside a folder, or one single file. Window_Loaded fills the grid with the parts this
 * experiment can supply and gives each a default file name. It also proposes a folder and a file
 * path under the documents folder. The radio buttons decide whether ExportPath holds the folder or
 * the single file path. Every check, file-name or path change goes through SetOkButtonState, and
 * after OK the caller reads ExportItems and ExportPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PellaRa.BridaRa.Components;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// 导出Experiment为文本窗口
    /// </summary>
    public partial class ExperExportText_W
    {
        /// <summary>
        /// 实验
        /// </summary>
        public Experiment Experiment { get; set; }
        /// <summary>
        /// 导出目录
        /// </summary>
        public string ExportPath { get; set; }
        /// <summary>
        /// 导出项
        /// </summary>
        public IEnumerable<ExperExportSelectItem> ExportItems { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        public ExperExportText_W()
        {
            InitializeComponent();
            // Experiment cannot be set before the constructor has run, so the grid and paths are
            // built in Window_Loaded instead.
            Loaded += Window_Loaded;
        }
        private void clbExportItems_CheckedChanged(object sender, Microsoft.Windows.Controls.CheckListBoxCheckedChangedEventArgs e)
        {
            SetOkButtonState();
        }
        /// <summary>
        /// OK is enabled when at least one item is checked and ExportPath is not empty. In
        /// one-file-per-item mode each checked item also needs a non-blank file name. For example,
        /// two checked items where one is named "  " disable OK in that mode but not in single-file
        /// mode.
        /// </summary>
        private void SetOkButtonState()
        {
            var items = (IEnumerable<ExperExportSelectItem>)gridExportItems.ItemsSource;
            var checkedItems = items.Where(x => x.IsSelected).ToArray();
            if (rdoOneFilePerExportItem.IsChecked.GetValueOrDefault())
                btnOk.IsEnabled = checkedItems.Count() > 0 && !string.IsNullOrEmpty(ExportPath) && !checkedItems.Any(x => string.IsNullOrEmpty(x.FileName.Trim()));
            else
                btnOk.IsEnabled = checkedItems.Count() > 0 && !string.IsNullOrEmpty(ExportPath);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region 列显示项

            var allItems = ExperExportHelper.GetAllExportItems();
            var exportableItems = ExperExportHelper.GetAvailableExportTextItems(Experiment);

            // Keeps only items whose flag is set in the experiment's exportable set, so the grid
            // offers nothing the experiment cannot supply.
            allItems = allItems.Where(x => exportableItems.HasFlag(x)).ToArray();
            var fileNameExperChar = FileHelper.AsFileName(Experiment.Experiment_Property.Name);
            var displayItems = allItems.Select(x => new ExperExportSelectItem(x, I18nHelper.GetMessage("ExperExportItems." + x.ToString()), true)).ToArray();
            foreach (var item in displayItems)
            {
                item.IsSelected = true;
                // With a usable experiment-name prefix the default name is prefix + " " + item
                // text; otherwise it is the item text alone.
                if (string.IsNullOrEmpty(fileNameExperChar))
                    item.FileName = ExperExportToTextService.SR(item.Item);
                else
                    item.FileName = fileNameExperChar + " " + ExperExportToTextService.SR(item.Item);

                // Checking an item or editing its file name re-evaluates the OK button.
                item.PropertyChanged += OnExperExportSelectItemPropertyChanged;
            }
            gridExportItems.ItemsSource = displayItems;

            #endregion
            // The default folder and file names fall back to a yyyyMMddHHmmss timestamp when the
            // experiment name gives no prefix.
            if (string.IsNullOrEmpty(fileNameExperChar))
                fileNameExperChar = DateTime.Now.ToString("yyyyMMddHHmmss");
            //文本文件存储路径
            var rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // 48- and 16-well plates get their own localized subfolder under the documents folder;
            // other plate types export straight into the documents folder.
            if (Experiment.Plate.PlateType.AreEqual(PlateType.Pt48))
            {
                rootPath = Path.Combine(rootPath, I18nHelper.GetMessage("AnalysisResultExportFolder48"));
            }
            else if (Experiment.Plate.PlateType.AreEqual(PlateType.Pt16))
            {
                rootPath = Path.Combine(rootPath, I18nHelper.GetMessage("AnalysisResultExportFolder16"));
            }
            // Only the root is created here; the per-experiment folder shown in txtDir is created
            // later by btnOk_Click.
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);
            txtDir.Text = Path.Combine(rootPath, fileNameExperChar);
            txtFilePath.Text = FileHelper.GetNotExistsFilePath(Path.Combine(rootPath, fileNameExperChar + ".txt"));

            // One-file-per-item is the starting mode, so ExportPath starts as the folder path.
            rdoOneFilePerExportItem.IsChecked = true;
            ExportPath = txtDir.Text;
            btnOk.IsEnabled = true;
        }

        /// <summary>
        /// 确定
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var items = (IEnumerable<ExperExportSelectItem>)gridExportItems.ItemsSource;
            // ExportItems keeps only the checked items. In single-file mode ExportPath is a file
            // path, so no folder is created for it.
            ExportItems = items.Where(x => x.IsSelected).ToArray();

            // 如果不存在目录，则新建目录
            if (rdoOneFilePerExportItem.IsChecked.GetValueOrDefault() && !Directory.Exists(ExportPath))
                Directory.CreateDirectory(ExportPath);

            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
        private void btnDir_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = I18nHelper.GetMessage("ExperExportTextWindow.ExportToTextFolderPath")
            };
            // The default folder may not exist yet, so the picker then opens at its parent, which
            // is the root path from Window_Loaded.
            if (Directory.Exists(txtDir.Text))
                dlg.SelectedPath = txtDir.Text;
            else
                dlg.SelectedPath = Path.GetDirectoryName(txtDir.Text);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ExportPath = dlg.SelectedPath;
                txtDir.Text = dlg.SelectedPath;
                SetOkButtonState();
            }
        }
        private void btnFilePath_Click(object sender, RoutedEventArgs e)
        {
            var path = FileDlgHelper.Save(I18nHelper.GetMessage("ExportToTextFileFilter"), x => { x.DefaultFileName = txtFilePath.Text; }).GetFilename();

            // An empty result, as after cancelling the save dialog, leaves the path unchanged.
            if (!String.IsNullOrEmpty(path))
            {
                ExportPath = path;
                txtFilePath.Text = path;
                SetOkButtonState();
            }
        }

        private void rdo_Checked(object sender, RoutedEventArgs e)
        {
            // ExportPath switches to the path of the active mode. The second grid column and the
            // column headers show only in one-file-per-item mode.
            if (rdoOneFilePerExportItem.IsChecked.GetValueOrDefault())
            {
                ExportPath = txtDir.Text;
                gridExportItems.Columns[1].Visibility = Visibility.Visible;
                gridExportItems.HeadersVisibility = Microsoft.Windows.Controls.DataGridHeadersVisibility.Column;
            }
            else
            {
                ExportPath = txtFilePath.Text;
                gridExportItems.Columns[1].Visibility = Visibility.Collapsed;
                gridExportItems.HeadersVisibility = Microsoft.Windows.Controls.DataGridHeadersVisibility.None;
            }

            SetOkButtonState();
        }

        private void OnExperExportSelectItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetOkButtonState();
        }

        //标题栏移动
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
