/*
 * Lets the user search experiment records by up to three field, operator and value rows, show the
 * matches in a grid, and delete or export the selected one. Each row's field combo drives its
 * selection handler, which fills that row's operator list and shows either a text box or a date
 * picker. QueryCond turns the filled rows into conditions. Query_Click and Del_Click pass those
 * conditions, with the window's deleted-mode flag, to ExperService and hand the result to Refresh.
 * The Transform map, filled on load, links a combo index to a field name and is shared by the
 * handlers and QueryCond.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// ExperManagement_W.xaml 的交互逻辑
    /// </summary>
    public partial class ExperManagement_W : Window
    {
        /// <summary>
        /// Holds the window bounds saved by the last BtnMaximize_Click so that BtnNormal_Click can
        /// put the window back.
        /// </summary>
        private System.Windows.Rect rcnormal;//定义Rect全局变量

        //设置已删除的实验的窗口
        public bool isDeletedExper = false;

        /// <summary>
        /// Maps a field combo's SelectedIndex to the column name used in a condition: 0 is empty
        /// for no field, and 1 to 3 are ExperName, StartTime and EndTime. It stays empty until
        /// Page_Loaded runs, so the items in the field combos must be in this key order.
        /// </summary>
        private Dictionary<int, string> Transform = new Dictionary<int, string>();

        public ExperManagement_W(bool isDeleted)
        {
            // For the window's lifetime, this flag decides whether queries ask for deleted records
            // and which rows Refresh keeps.
            isDeletedExper = isDeleted;

            InitializeComponent();
            Owner = Application.Current.MainWindow;

            // Exporting a file is offered only for live experiments. Hidden, unlike Collapsed,
            // keeps the button's layout space.
            if(isDeletedExper)
            {
                btnDownload.Visibility = Visibility.Hidden;
            }
            else
            {
                btnDownload.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 构造查询条件
        /// </summary>
        /// <returns></returns>
        private List<QueryCond> QueryCond()
        {
            // A row yields a condition only when a field other than the blank entry is chosen and
            // the row has text or a date. Rows are checked from 1 to 3, so the list keeps that
            // order and is empty when no row qualifies.
            List<QueryCond> queryConds = new List<QueryCond>();
            if (CombProject1.SelectedIndex != 0 && (TextResult1.Text != string.Empty || dateResult1.SelectedDate.HasValue))
            {
                QueryCond queryCond = new QueryCond();

                // For example, field index 2 with operator '>=' and a picked date gives Name
                // StartTime, Operator '>=' and Value set to that nullable date.
                queryCond.Name = Transform[CombProject1.SelectedIndex];
                queryCond.Operator = CombSelect1.SelectedItem.ToString();
                // The text wins only when no date is picked. If both are set, the date is used,
                // although switching the field of a row clears the value of the other kind.
                if (TextResult1.Text != string.Empty && !dateResult1.SelectedDate.HasValue) queryCond.Value = TextResult1.Text;
                else queryCond.Value = dateResult1.SelectedDate;

                queryConds.Add(queryCond);
            }
            if (CombProject2.SelectedIndex != 0 && (TextResult2.Text != string.Empty || dateResult2.SelectedDate.HasValue))
            {
                QueryCond queryCond = new QueryCond();

                queryCond.Name = Transform[CombProject2.SelectedIndex];
                queryCond.Operator = CombSelect2.SelectedItem.ToString();
                if (TextResult2.Text != string.Empty && !dateResult2.SelectedDate.HasValue) queryCond.Value = TextResult2.Text;
                else queryCond.Value = dateResult2.SelectedDate;

                queryConds.Add(queryCond);
            }
            if (CombProject3.SelectedIndex != 0 && (TextResult3.Text != string.Empty || dateResult3.SelectedDate.HasValue))
            {
                QueryCond queryCond = new QueryCond();

                queryCond.Name = Transform[CombProject3.SelectedIndex];
                queryCond.Operator = CombSelect3.SelectedItem.ToString();
                if (TextResult3.Text != string.Empty && !dateResult3.SelectedDate.HasValue) queryCond.Value = TextResult3.Text;
                else queryCond.Value = dateResult3.SelectedDate;

                queryConds.Add(queryCond);
            }


            return queryConds;
        }

        /// <summary>
        /// Row model for the grid: a copy of ExperFileInfo with its times preformatted as text and
        /// its type replaced by a localized name, so the grid shows these strings as they are.
        /// </summary>
        private class MyExperFileInfo
        {
            public int ExperID { get; set; }
            public string ExperType { get; set; }
            public string ExperName { get; set; }
            public string ExperFullPath { get; set; }
            public string Notes { get; set; }
            public string SerialNo { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public bool Deleted { get; set; }
            public string CreateTime { get; set; }
            public string UpdateTime { get; set; }
        }

        /// <summary>
        /// Converts the service result into grid rows and replaces the grid's source. A null result
        /// gives an empty grid.
        /// </summary>
        private void Refresh(IEnumerable<ExperFileInfo> experFileInfos)
        {
            IList<MyExperFileInfo> list = new List<MyExperFileInfo>();
            if (experFileInfos != null)
            {
                //聚标模式的实验类型，为了界面显示，特殊处理：从配置文件上读
                foreach (var item in experFileInfos)
                {
                    MyExperFileInfo temp = new MyExperFileInfo();
                    temp.ExperID = item.ExperID;
                    // When Purpose is 'Normal', the name comes from an 'ExperimentType.' key built
                    // from ExperType. Any other purpose is named by its own
                    // '<Purpose>.Experiment.Name' key, and ExperType is then not used.
                    if (item.Purpose.Equals("Normal"))
                        temp.ExperType = I18nHelper.GetMessage("ExperimentType." + item.ExperType);
                    else
                        temp.ExperType = I18nHelper.GetMessage(item.Purpose + ".Experiment.Name");
                    temp.ExperName = item.ExperName;
                    temp.ExperFullPath = item.ExperFullPath;
                    temp.Notes = item.Notes;
                    temp.SerialNo = item.SerialNo;
                    temp.StartTime = item.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // An EndTime whose date part is 0001-01-01, the DateTime default, is treated
                    // as unset and shown blank. Comparing only the date text ignores any time of
                    // day.
                    if (item.EndTime.ToString("yyyy-MM-dd") == "0001-01-01")
                        temp.EndTime = string.Empty;
                    else
                        temp.EndTime = item.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                    temp.Deleted = item.Deleted;
                    temp.CreateTime = item.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    temp.UpdateTime = item.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // A row is kept only when its Deleted flag matches the window's mode, so a
                    // record in the other state is not shown even if the service returns it.
                    if (isDeletedExper)
                    {
                        if (item.Deleted) list.Add(temp);
                    }
                    else
                    {
                        if (!item.Deleted) list.Add(temp);
                    }
                }
            }
            gridProducts.ItemsSource = list;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the index-to-field map that every selection handler and QueryCond read.
            Transform.Add(0, string.Empty);
            Transform.Add(1, "ExperName");
            Transform.Add(2, "StartTime");
            Transform.Add(3, "EndTime");
        }

        /// <summary>
        /// Field-name constants that the selection handlers compare with Transform values. They
        /// must match the strings stored in Transform.
        /// </summary>
        private static class ProjectSelectionChanged
        {
            public static string StartTime { get { return "StartTime"; } }
            public static string EndTime { get { return "EndTime"; } }
            public static string ExperName { get { return "ExperName"; } }
        }

        private void CombProject1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sets up row 1 for the chosen field. The blank entry clears the operators and hides
            // both inputs. ExperName offers 'like' or '=' with a text box. Either time field
            // offers five comparisons with a date picker. Each non-blank branch selects the first
            // operator, so QueryCond finds one selected.
            if (Transform[CombProject1.SelectedIndex] == string.Empty)
            {
                CombSelect1.Items.Clear();
                TextResult1.Visibility = Visibility.Hidden;
                dateResult1.Visibility = Visibility.Hidden;
                TextResult1.Text = string.Empty;
            }
            else if (Transform[CombProject1.SelectedIndex] == ProjectSelectionChanged.ExperName)
            {
                CombSelect1.Items.Clear();
                CombSelect1.Items.Add("like");
                CombSelect1.Items.Add("=");
                CombSelect1.SelectedIndex = 0;
                TextResult1.Text = string.Empty;
                dateResult1.SelectedDate = null;
                TextResult1.Visibility = Visibility.Visible;
                dateResult1.Visibility = Visibility.Hidden;
            }
            else if (Transform[CombProject1.SelectedIndex] == ProjectSelectionChanged.StartTime
                || Transform[CombProject1.SelectedIndex] == ProjectSelectionChanged.EndTime)
            {
                CombSelect1.Items.Clear();
                CombSelect1.Items.Add("=");
                CombSelect1.Items.Add(">");
                CombSelect1.Items.Add(">=");
                CombSelect1.Items.Add("<=");
                CombSelect1.Items.Add("<");
                CombSelect1.SelectedIndex = 0;
                // Only the text is cleared here, not the date, so a date picked earlier in this
                // row stays selected when switching between StartTime and EndTime.
                TextResult1.Text = string.Empty;
                dateResult1.Visibility = Visibility.Visible;
                TextResult1.Visibility = Visibility.Hidden;
            }
        }

        private void CombProject2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same steps as the row 1 handler, applied to the second row's controls.
            if (Transform[CombProject2.SelectedIndex] == string.Empty)
            {
                CombSelect2.Items.Clear();
                TextResult2.Visibility = Visibility.Hidden;
                dateResult2.Visibility = Visibility.Hidden;
                TextResult2.Text = string.Empty;
            }
            else if (Transform[CombProject2.SelectedIndex] == ProjectSelectionChanged.ExperName)
            {
                CombSelect2.Items.Clear();
                CombSelect2.Items.Add("like");
                CombSelect2.Items.Add("=");
                CombSelect2.SelectedIndex = 0;
                TextResult2.Text = string.Empty;
                dateResult2.SelectedDate = null;
                TextResult2.Visibility = Visibility.Visible;
                dateResult2.Visibility = Visibility.Hidden;
            }
            else if (Transform[CombProject2.SelectedIndex] == ProjectSelectionChanged.StartTime
                || Transform[CombProject2.SelectedIndex] == ProjectSelectionChanged.EndTime)
            {
                CombSelect2.Items.Clear();
                CombSelect2.Items.Add("=");
                CombSelect2.Items.Add(">");
                CombSelect2.Items.Add(">=");
                CombSelect2.Items.Add("<=");
                CombSelect2.Items.Add("<");
                CombSelect2.SelectedIndex = 0;
                TextResult2.Text = string.Empty;
                dateResult2.Visibility = Visibility.Visible;
                TextResult2.Visibility = Visibility.Hidden;
            }
        }

        private void CombProject3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same steps as the row 1 handler, applied to the third row's controls.
            if (Transform[CombProject3.SelectedIndex] == string.Empty)
            {
                CombSelect3.Items.Clear();
                TextResult3.Visibility = Visibility.Hidden;
                dateResult3.Visibility = Visibility.Hidden;
                TextResult3.Text = string.Empty;
            }
            else if (Transform[CombProject3.SelectedIndex] == ProjectSelectionChanged.ExperName)
            {
                CombSelect3.Items.Clear();
                CombSelect3.Items.Add("like");
                CombSelect3.Items.Add("=");
                CombSelect3.SelectedIndex = 0;
                TextResult3.Text = string.Empty;
                dateResult3.SelectedDate = null;
                TextResult3.Visibility = Visibility.Visible;
                dateResult3.Visibility = Visibility.Hidden;
            }
            else if (Transform[CombProject3.SelectedIndex] == ProjectSelectionChanged.StartTime
                || Transform[CombProject3.SelectedIndex] == ProjectSelectionChanged.EndTime)
            {
                CombSelect3.Items.Clear();
                CombSelect3.Items.Add("=");
                CombSelect3.Items.Add(">");
                CombSelect3.Items.Add(">=");
                CombSelect3.Items.Add("<=");
                CombSelect3.Items.Add("<");
                CombSelect3.SelectedIndex = 0;
                TextResult3.Text = string.Empty;
                dateResult3.Visibility = Visibility.Visible;
                TextResult3.Visibility = Visibility.Hidden;
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Setting a field combo back to index 0 fires its SelectionChanged handler, which
            // empties and hides that row, so the next query has no conditions. The grid itself is
            // not refreshed here.
            CombProject1.SelectedIndex = 0;
            CombProject2.SelectedIndex = 0;
            CombProject3.SelectedIndex = 0;
        }

        private void Query_Click(object sender, RoutedEventArgs e)
        {
            // Runs the search: the conditions from the three rows and the window's deleted-mode
            // flag go to ExperService, and Refresh shows the result.
            List<QueryCond> queryConds = QueryCond();
            UpperExperQueryCond queryCond = new UpperExperQueryCond();
            queryCond.queryConds = queryConds;
            List<ExperFileInfo> experFileInfos;
            if (isDeletedExper)
            {
                queryCond.isDeleted = true;
                // 'as' gives null when the service result is not a List<ExperFileInfo>, and
                // Refresh then shows an empty grid.
                experFileInfos = new ExperService().GetAllExperData(queryCond) as List<ExperFileInfo>;
            }
            else
            {
                queryCond.isDeleted = false;
                experFileInfos = new ExperService().GetAllExperData(queryCond) as List<ExperFileInfo>;
            }

            Refresh(experFileInfos);
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            //删除，包括删除数据库记录和实验文件
            MyExperFileInfo selectItem = gridProducts.SelectedItem as MyExperFileInfo;
            if (selectItem != null)
            {
                // Nothing is deleted unless the user answers Yes.
                MsgBoxResult result = MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("ExperManagementWindow.IsDelete"));
                if (result == MsgBoxResult.Yes)
                {
                    int ret = -1;
                    ret = new ExperService().DeleteExperData(selectItem.ExperID, true);
                    // Only a return of 1 from the database delete counts as success. On any other
                    // value, the file and the grid are left as they were. On success, the file is
                    // removed and the grid is reloaded with the current search rows, so the same
                    // filter applies.
                    if (ret == 1)
                    {
                        FileHelper.Delete(selectItem.ExperFullPath);
                        //刷新表格
                        List<QueryCond> queryConds = QueryCond();
                        UpperExperQueryCond queryCond = new UpperExperQueryCond();
                        queryCond.queryConds = queryConds;
                        List<ExperFileInfo> experFileInfos;
                        if (isDeletedExper)
                        {
                            queryCond.isDeleted = true;
                            experFileInfos = new ExperService().GetAllExperData(queryCond) as List<ExperFileInfo>;
                        }
                        else
                        {
                            queryCond.isDeleted = false;
                            experFileInfos = new ExperService().GetAllExperData(queryCond) as List<ExperFileInfo>;
                        }

                        Refresh(experFileInfos);
                    }
                }
            }
            else
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ExperManagementWindow.SelectLine"));
                return;
            }
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            //下载选中的文件
            MyExperFileInfo selectItem = gridProducts.SelectedItem as MyExperFileInfo;
            if (selectItem != null)
            {
                string fileName = selectItem.ExperFullPath;

                byte[] fileData = null;
                // A missing file leaves fileData null, which leads to the download-failed warning
                // instead of a save dialog.
                if(File.Exists(fileName))
                {
                    fileData = File.ReadAllBytes(fileName);
                }

                if (fileData != null)
                {
                    //单个实验文件自定义格式
                    string pcrFileFilter = I18nHelper.GetMessage("PcrFileFilter." + "Experiment");
                    string pcrExt = I18nHelper.GetMessage("PcrFileExt." + "Experiment");
                    // The default save name is the experiment name plus the localized experiment
                    // extension, inside the configured experiment folder. For example, name 'Run1'
                    // with extension '.x' gives '<experiment dir>/Run1.x'.
                    string filePath = Path.Combine(AppHelper.Config.GetExperimentDir(), selectItem.ExperName.ToString() + pcrExt);  // 路径自定义

                    string FileName = FileNameGetter.GetSaveFileName(pcrFileFilter, x => x.DefaultFileName = filePath);
                    // A null or empty name means the dialog was cancelled, so nothing is written.
                    // Otherwise the bytes read above are written unchanged, replacing any existing
                    // file.
                    if (FileName == null || FileName == string.Empty)
                        return;
                    else
                        File.WriteAllBytes(FileName, fileData);
                }
                else
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ExperManagementWindow.DownloadFail"));
                }
            }
            else
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ExperManagementWindow.SelectLine"));
                return;
            }
        }

        /// <summary>
        /// 鼠标拖动标题栏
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

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMinimum_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // The current bounds are stored first so that BtnNormal_Click can restore them. The
            // window is then sized by hand to the work area, which excludes the taskbar, instead
            // of using WindowState.Maximized.
            rcnormal = new System.Windows.Rect(this.Left, this.Top, this.Width, this.Height);

            this.Left = 0;
            this.Top = 0;
            System.Windows.Rect rc = SystemParameters.WorkArea; //获取工作区大小
            this.Width = rc.Width;
            this.Height = rc.Height;

            // Swapping the two buttons means restore is offered after a maximize has stored
            // rcnormal.
            btnMaximize.Visibility = Visibility.Hidden;
            btnNormal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 还原窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNormal_Click(object sender, RoutedEventArgs e)
        {
            this.Left = rcnormal.Left;//Left还原到初始值
            this.Top = rcnormal.Top;//Top还原到初始值
            this.Width = rcnormal.Width;//Width还原到初始值
            this.Height = rcnormal.Height;//Height还原到初始值

            btnMaximize.Visibility = Visibility.Visible;
            btnNormal.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The main window is activated before this one closes so that focus returns to it.
            Application.Current.MainWindow.Activate();   //当前窗体关闭激活父窗体

            this.Close();
        }
    }
}
