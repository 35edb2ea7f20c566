/*
 * Shows a modal dialog, centered on the application's main window, that lists the caller's
 * PMTInfoCollection in the dgPmt grid through a PMTInfosViewModel and either saves edits back or
 * shows them read-only. The caller sets PMTInfoCollection and CanEdit before showing the window,
 * and both are read only once content has rendered, when the view model is built and the grid's
 * read-only state is chosen. OK and Cancel consult the view model's HasChanged and Save and report
 * the outcome through DialogResult. The constructor also binds the Up and Down keys to class-wide
 * commands that step DoubleUpDown controls by 1, or by 0.1 for three named ones.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// PMTSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class PMTSetting_W : Window
    {
        public PMTInfoCollection _pMTInfoCollection;

        /// <summary>
        /// 放大倍数和高压值信息收集器
        /// </summary>
        public PMTInfoCollection PMTInfoCollection
        {
            get { return _pMTInfoCollection; }
            set
            {
                _pMTInfoCollection = value;
            }
        }

        /// <summary>
        /// 可编辑与否
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// PMT视图模型
        /// </summary>
        private PMTInfosViewModel PMTInfosViewModel;
        /// <summary>
        /// 构造函数
        /// </summary>
        public PMTSetting_W()
        {
            InitializeComponent();
            // Setup that needs PMTInfoCollection and CanEdit is deferred to ContentRendered,
            // because a caller can only assign them after this constructor returns.
            ContentRendered += PMTSettingWindow_ContentRendered;
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // These bindings are registered on the DoubleUpDown class rather than on this window,
            // so the Up and Down keys run the handlers below for every DoubleUpDown control, and
            // the static command fields are assigned again each time a window is constructed.
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(Microsoft.Windows.Controls.DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown), new CommandBinding(m_IncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown), new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));

            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(Microsoft.Windows.Controls.DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown), new CommandBinding(m_DecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown), new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));

        }

        /// <summary>
        /// PMTSetting窗口内容渲染
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PMTSettingWindow_ContentRendered(object sender, EventArgs e)
        {
            setDataContext();
            // In read-only mode the grid rejects edits and Cancel is hidden, which leaves OK, and
            // OK then skips saving.
            dgPmt.IsReadOnly = !CanEdit;
            if (!CanEdit)
            {
                btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 设置数据上下文
        /// </summary>
        private void setDataContext()
        {
            // A new view model is built from the collection each time content renders; HasChanged
            // and Save in the button handlers work against this instance.
            PMTInfosViewModel = new PMTInfosViewModel(this.PMTInfoCollection);
            this.dgPmt.ItemsSource = this.PMTInfosViewModel;

        }

        /// <summary>
        /// 用户点击了取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no changes Cancel just closes; with changes the prompt decides.
            if (!this.PMTInfosViewModel.HasChanged())
            {
                this.DialogResult = false;
            }
            else
            {
                // Yes saves and closes with true, and No discards the edits and closes with false;
                // any other answer leaves the dialog open with the edits intact.
                var result = MsgBoxHelper.MsgBox.ShowYesNoCancel(
                    I18nHelper.GetMessage("SaveItBeforeClose"));
                if (result == MsgBoxResult.Yes)
                {
                    this.PMTInfosViewModel.Save();
                    this.DialogResult = true;
                    this.Close();
                }
                else if (result == MsgBoxResult.No)
                {
                    this.DialogResult = false;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// 用户点击了确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // OK always ends with DialogResult true, but it saves only when editing is allowed and
            // the view model reports a change.
            if (this.CanEdit)
            {
                if (this.PMTInfosViewModel.HasChanged())
                {
                    this.PMTInfosViewModel.Save();
                }
            }

            this.DialogResult = true;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private static RoutedCommand m_IncreaseCommand;
        private static RoutedCommand m_DecreaseCommand;
        public static RoutedCommand IncreaseCommand
        {
            get
            {
                return m_IncreaseCommand;
            }
        }
        public static RoutedCommand DecreaseCommand
        {
            get
            {
                return m_DecreaseCommand;
            }
        }

        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var dud = sender as Microsoft.Windows.Controls.DoubleUpDown;
            if (dud != null)
            {
                // A null Value is set to 0 first, since adding to a null nullable double would
                // stay null; pressing Up on an empty box therefore gives 1.
                if (dud.Value == null)
                    dud.Value = 0;
                // The three named controls step by 0.1, so 2.3 becomes 2.4; every other
                // DoubleUpDown steps by 1.
                if (dud.Name == "duGradVisible1" || dud.Name== "duGradVisible2"|| dud.Name == "duGradVisible3")
                    dud.Value = dud.Value + 0.1;
                else
                    dud.Value = dud.Value + 1;
            }
        }
        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var dud = sender as Microsoft.Windows.Controls.DoubleUpDown;
            if (dud != null)
            {
                // Mirrors OnIncreaseCommand: null becomes 0, so Down on an empty box gives -1, or
                // -0.1 for the three named controls.
                if (dud.Value == null)
                    dud.Value = 0;
                if (dud.Name == "duGradVisible1" || dud.Name == "duGradVisible2" || dud.Name == "duGradVisible3")
                    dud.Value = dud.Value - 0.1;
                else
                    dud.Value = dud.Value - 1;
            }
        }
    }
}
