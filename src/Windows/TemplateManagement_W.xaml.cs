/*
 * Lists stored templates in a grid and lets the user delete one or save a copy of its file
 * elsewhere. Records come from TemplateService, and Refresh copies them into a private row type
 * with a preformatted creation time before binding them to gridProducts1. Delete removes the
 * database record first and removes the file only when the service reports success, then reloads
 * the grid. The title bar handlers provide dragging, minimize and close. They also provide a
 * hand-made maximize that keeps the previous bounds in rcnormal so they can be restored.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.View.Commons.Util;

using PellaRa.BridaRa.Algorithms;

using Microsoft.Win32;
using System.IO;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// TemplateManagement_W.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateManagement_W : Window
    {
        /// <summary>
        /// Written by BtnMaximize_Click and read back by BtnNormal_Click. Only BtnMaximize_Click
        /// makes btnNormal visible, so a restore follows a maximize.
        /// </summary>
        private Rect rcnormal;
        private Dictionary<int, string> Transform = new Dictionary<int, string>() ;

        public TemplateManagement_W()
        {
            InitializeComponent();

            // Owned by the main window, which BtnClose_Click activates again before this window
            // closes.
            Owner = Application.Current.MainWindow;

            List<TemplateInfo> TemplateInfos = new List<TemplateInfo>() ;
            TemplateInfos= new TemplateService().GetTemplateDatas();
            Refresh(TemplateInfos);
        }
        
        private void Refresh(List<TemplateInfo> templateInfos)
        {
            // The rows use their own class so the grid can show CreateTime as a fixed string
            // instead of a DateTime.
            IList<MyTemplateInfo> templateList = new List<MyTemplateInfo>();

            foreach (TemplateInfo info in templateInfos)
            {
                MyTemplateInfo minfo = new MyTemplateInfo();
                minfo.TemplateID = info.TemplateID;
                minfo.TemplateCategory = info.TemplateCategory;
                minfo.TemplateName = info.TemplateName;
                minfo.TemplateFullPath = info.TemplateFullPath;
                // Four-digit year, two-digit month and day, and a 24-hour clock, so afternoon
                // times show as 14, not 02.
                minfo.CreateTime = info.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                templateList.Add(minfo);
            }

            gridProducts1.ItemsSource = templateList;
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when no row is chosen, which leads to the SelectLine warning at
            // the end.
            MyTemplateInfo myTemplateInfo = gridProducts1.SelectedItem as MyTemplateInfo;
            if (myTemplateInfo != null) {
                var msg = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("TemplateManagementWindow.DeleteTemplate"));
                if (msg != MsgBoxResult.Yes) {
                    return;
                }
                var service = new TemplateService();
                // Only a return value of 1 counts as success. Any other value leaves the file and
                // the grid untouched and shows DeleteFail.
                var e1 = service.DeleteTemplateData(myTemplateInfo.TemplateID);
                if (e1 == 1) {
                    // A file that is already missing is skipped rather than reported, because the
                    // record is already gone.
                    if (File.Exists(myTemplateInfo.TemplateFullPath))
                    {
                        FileHelper.Delete(myTemplateInfo.TemplateFullPath);
                    }
                    // The grid is rebuilt from a fresh query instead of removing the single row.
                    List<TemplateInfo> TemplateInfos = service.GetTemplateDatas();
                    Refresh(TemplateInfos);
                }
                else {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("TemplateManagementWindow.DeleteFail"));
                }
            }
            else { 
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("TemplateManagementWindow.SelectLine"));
            }
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            MyTemplateInfo myTemplateInfo = gridProducts1.SelectedItem as MyTemplateInfo;
            if (myTemplateInfo != null) {

                string strFilePath = myTemplateInfo.TemplateFullPath;
                byte[] fs= new byte[0];

                // A missing file stops the download with a warning before any save dialog opens.
                if (File.Exists(strFilePath))
                {
                    fs = File.ReadAllBytes(strFilePath);

                }
                else {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("MainWindow.FileNotExist"));

                    return;
                }

                if (fs != null)
                {
                    string p = 
                    FileNameGetter.GetSaveFileName(I18nHelper.GetMessage("PcrFileFilter.Template"), x => x.DefaultFileName = strFilePath);
                    if (p != null && p != string.Empty)
                    {
                        File.WriteAllBytes(p, fs);
                    }
                }
                else {
                    MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("TemplateManagementWindow.DownloadFail"));
                }
            }
            else
            {
                MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("TemplateManagementWindow.SelectLine"));
            }
        }

        private class MyTemplateInfo
        {
            public int TemplateID { get; set; }
            public string TemplateCategory { get; set; }
            public string TemplateName { get; set; }
            public string TemplateFullPath { get; set; }
            public string CreateTime { get; set; }
            public string UpdateTime { get; set; }
        }

        #region 标题栏事件

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnMinimum_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Maximizing is done by hand. The current bounds go into rcnormal, then the window
            // moves to the top-left corner and takes the size of SystemParameters.WorkArea, the
            // screen area outside the taskbar. WindowState itself is left unchanged.
            this.rcnormal = new Rect(this.Left, this.Top, this.Width, this.Height);
            this.Left = 0;
            this.Top = 0;
            Rect rect = SystemParameters.WorkArea;
            this.Width = rect.Width;
            this.Height = rect.Height;
            this.btnMaximize.Visibility = Visibility.Collapsed;
            this.btnNormal.Visibility = Visibility.Visible;
        }

        private void BtnNormal_Click(object sender, RoutedEventArgs e)
        {
            // Puts back the bounds saved at maximize and swaps the two buttons again.
            this.Left = this.rcnormal.Left;
            this.Top = this.rcnormal.Top;
            this.Width = this.rcnormal.Width;
            this.Height = this.rcnormal.Height;
            this.btnMaximize.Visibility = Visibility.Visible;
            this.btnNormal.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The main window is activated before closing so that focus returns to it.
            Application.Current.MainWindow.Activate();
            this.Close();
        }
        #endregion
    }
}
