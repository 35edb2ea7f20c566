/*
 * Builds the main window around the shared list of open documents: the tab control shows
 * AppCommon.PcrDocuments, a home document is added first, and the bindings from BindCommands act
 * on the selected one. Once loaded, a login layer covers the window, and a 20-second timer
 * compares the time of the last mouse-button, wheel or key input with the user's logout time,
 * bringing the login back when that time has passed. Changes of MessageManager's message are
 * queued onto the dispatcher and shown in a popup host whose buttons clear the message. Tab
 * changes and opens call ResetDocumentPath to keep the window title and path bar in step with the
 * document in front.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI
{
    /// <summary>
    /// The program's window: menu, toolbar, one tab per open document (the home page always first), status bar with the
    /// instrument icon, the popup of MessageManager, and the login layer over everything.
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        /// <summary>
        /// _layer and _login are created in MainWindow_Loaded; ShowLogin uses both, so it works
        /// only after the window has loaded.
        /// </summary>
        private JLayer _layer;
        private UserLoginWindow_W _login;
        private InstrumentStatusController _statusController;
        /// <summary>
        /// Ticks every 20 seconds, so a logout lands up to 20 seconds after the limit passes.
        /// </summary>
        private readonly DispatcherTimer _logoutTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        /// <summary>
        /// Updated by the input hook set up in MainWindow_Loaded; mouse movement alone does not
        /// count.
        /// </summary>
        private DateTime _lastInput = DateTime.Now;

        public MainWindow()
        {
            InitializeComponent();
            Title = AppHelper.Config.Setting.AppTitle;
            foreach (var kind in NewExperimentKinds)
            {
                // The menu and the toolbar drop-down each get their own item per kind, carrying
                // the kind as the parameter NewDocument reads.
                miNew.Items.Add(new MenuItem { Header = kind.Text, Command = ManagedDocumentCommands.NewDocument, CommandParameter = kind });
                tbNew.Items.Add(new MenuItem { Header = kind.Text, Command = ManagedDocumentCommands.NewDocument, CommandParameter = kind });
            }
            // A click on any item inside the toolbar drop-down closes it.
            tbNew.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => tbNew.IsSubmenuOpen = false));
            BindCommands();

            tabDocuments.ItemsSource = AppCommon.PcrDocuments;
            // The home document is added before any other, which SelectHome relies on.
            var home = DocumentCreator.CreateDocument();
            home.Title = I18nHelper.GetMessage("MainWindow.Home");
            AppCommon.PcrDocuments.Add(home);
            home.IsSelected = true;

            // BeginInvoke queues ShowMessage on this window's dispatcher, so it runs on the UI
            // thread whatever thread changes the message.
            MessageManager.Instance.MessageChanged += (s, e) => Dispatcher.BeginInvoke(new Action(ShowMessage));
            // Passes the running document's title, or null without a document; a completed run
            // clears it.
            RunExperimentManager.Instance.OnRunStarted += doc => CommunicateWithMetroUIHelper.SetRunningExperInfo(doc?.Title);
            RunExperimentManager.Instance.OnRunCompleted += doc => CommunicateWithMetroUIHelper.SetRunningExperInfo(null);
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Files handed over by a second start of the program.
            new FileAssociationHelper().Registry(this, path => Dispatcher.BeginInvoke(new Action(() => OpenFile(path))));
            // The status icon starts as disconnected.
            _statusController = new InstrumentStatusController(this);
            _statusController.SetInstrumentStatus(InstrumentStatus.Disconnect);

            _layer = new JLayer(root);
            _login = new UserLoginWindow_W(_layer);
            _login.IsVisibleChanged += (s, args) => txtUser.Text = UserManager.Instance.LoginUser?.UserName ?? "";
            _layer.Add(_login);
            // The login layer shows on every start, before a file from the command line is opened
            // behind it.
            ShowLogin();

            InputManager.Current.PreProcessInput += (s, args) =>
            {
                var input = args.StagingItem.Input;
                // Only mouse buttons, the wheel and keys count as activity.
                if (input is MouseButtonEventArgs || input is MouseWheelEventArgs || input is KeyEventArgs)
                {
                    _lastInput = DateTime.Now;
                }
            };
            _logoutTimer.Tick += LogoutTimer_Tick;
            _logoutTimer.Start();

            var file = FileAssociationHelper.GetFilePathFromCommandLine();
            if (file != null)
            {
                OpenFile(file);
            }
        }

        private void ShowLogin()
        {
            _login.InitDataSource();
            _layer.Show(_login.LayerName);
            Dispatcher.BeginInvoke(new Action(() => _login.txtPassword.Focus()), DispatcherPriority.Input);
        }

        // Logs the user out after UserManager's logout time (minutes, 0 = never) without mouse or key input; the dialogs it owns close.
        private void LogoutTimer_Tick(object sender, EventArgs e)
        {
            // With nobody logged in there is nothing to log out.
            if (UserManager.Instance.LoginUser == null)
            {
                return;
            }
            var minutes = UserManager.Instance.LogoutTime();
            // A logout time of 0 or less never logs out. Example: 5 minutes with the last input at
            // 10:00:00 logs out at the first tick from 10:05:00 on.
            if (minutes > 0 && DateTime.Now - _lastInput >= TimeSpan.FromMinutes(minutes))
            {
                // Dialogs owned by this window, which ShowDialog sets up, close before the login
                // layer returns.
                foreach (Window window in OwnedWindows) window.Close();
                UserManager.Instance.Logout();
                ShowLogin();
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // ToList takes a copy because documents are removed from the list inside the loop;
            // documents that are not closeable are skipped.
            foreach (var doc in AppCommon.PcrDocuments.Where(d => d.CloseAble).ToList())
            {
                if (!doc.Close())
                {
                    // The first document refusing to close cancels the window close; documents
                    // closed before it stay closed and removed.
                    e.Cancel = true;
                    return;
                }
                AppCommon.PcrDocuments.Remove(doc);
            }
        }

        private PcrDocument CurrentDocument => AppCommon.PcrDocuments.Current;

        private void TabDocuments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tab content; only the tab
            // control's own changes go on.
            if (e.OriginalSource != tabDocuments)
            {
                return;
            }
            // The plate of the document in front is the one the run-stage views draw.
            var doc = tabDocuments.SelectedItem as PcrDocument;
            if (doc?.Experiment != null)
            {
                AppCommon.PlateType = doc.Experiment.Plate.PlateType;
            }
            // The analysis-changed note in the status bar follows the document in front.
            if (doc?.ExperimentViewModel?.AnalysisSettingInfoModel.IsSettingChanged() == true)
            {
                SetAnalysisSettingChangedMsg();
            }
            else
            {
                ClearAnalysisSettingChangedMsg();
            }
            ResetDocumentPath();
        }

        #region IMainWindow

        public Panel StatusPanel => statusPanel;

        public void ResetDocumentPath()
        {
            var doc = tabDocuments.SelectedItem as PcrDocument;
            // A save can rename the experiment (Save as takes the file name).
            if (doc?.Experiment != null)
            {
                doc.Title = doc.Experiment.Experiment_Property.Name;
            }
            else if (doc?.StudyViewModel != null)
            {
                doc.Title = doc.StudyViewModel.StudyName;
            }
            var path = doc?.FilePath;
            // The path bar shows a path only when that file exists on disk.
            txtPath.Text = !string.IsNullOrEmpty(path) && File.Exists(path) ? path : "";
            // With no selection or the home tab the title is just the application title; other
            // tabs append their title after a dash.
            Title = doc == null || doc.DocumentType == PcrDocumentType.Home
                ? AppHelper.Config.Setting.AppTitle
                : AppHelper.Config.Setting.AppTitle + " - " + doc.Title;
        }

        public void SetAnalysisSettingChangedMsg()
        {
            txtAnalysisSettingChanged.Text = I18nHelper.GetMessage("MainWindow.AnalysisSettingChanged");
        }

        public void ClearAnalysisSettingChangedMsg()
        {
            txtAnalysisSettingChanged.Text = "";
        }

        public void setImgLabelDoubleClickHandler(MouseButtonEventHandler handler)
        {
            imgLabel.MouseDoubleClick += handler;
        }

        public void ShowInstrumentInformation()
        {
            var instrument = PcrInstrument.Current;
            // A disconnected instrument gives a warning instead of the window.
            if (!instrument.IsConnected)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("MainWindow.DisConnected"));
                return;
            }
            // The window gets a snapshot of the instrument values read now.
            ShowDialog(new InstrumentInformation_W
            {
                InstrumentInfo = new InstrumentInfo
                {
                    IsRunning = instrument.IsBusy,
                    PortName = instrument.PortName,
                    RunMinutes = instrument.RunMinutes,
                    SerialNo = instrument.SerialNo,
                    FirmwareVersion = instrument.FirmwareVersion
                }
            });
        }

        public void setImgStatusInfo(string toolTip, ImageSource source)
        {
            imgStatus.Source = source;
            imgLabel.ToolTip = toolTip;
        }

        #endregion

        // Shows MessageManager's message in the popup (a new control per message); a click or the X clears it.
        private void ShowMessage()
        {
            // The old popup is dropped first, so a null message just leaves the host hidden.
            popupHost.Child = null;
            popupHost.Visibility = Visibility.Collapsed;
            var context = MessageManager.Instance.Message;
            if (context == null)
            {
                return;
            }
            var popup = new PopupMessageControl { CloseAble = context.CloseAble, MessageString = context.Message };
            popup.txbHeader.Text = context.HeaderString;
            popup.brdHeader.Visibility = string.IsNullOrEmpty(context.HeaderString) ? Visibility.Collapsed : Visibility.Visible;
            popup.txbFoot.Text = context.FootString;
            popup.brdFoot.Visibility = string.IsNullOrEmpty(context.FootString) ? Visibility.Collapsed : Visibility.Visible;
            // answered makes finish act once, whether a button click or the close arrives first or
            // both arrive.
            var answered = false;
            Action<PopupButtons> finish = button =>
            {
                if (answered)
                {
                    return;
                }
                answered = true;
                // A newer message set meanwhile is not cleared; setting null raises MessageChanged
                // again, which queues ShowMessage and so hides this popup.
                if (MessageManager.Instance.Message == context)
                {
                    MessageManager.Instance.Message = null;
                }
                // The default-button callback gets the clicked button first, then the general
                // action runs.
                context.DefaultButtons?.OnButtonClicked?.Invoke(button);
                context.OnButtonClickAction?.Invoke();
            };
            popup.ButtonClickAction = finish;
            popup.OnClose = args => finish(args.ClickButton);
            // Custom buttons replace the default set; a custom button without an action does
            // nothing when clicked.
            if (context.CustomButtons != null && context.CustomButtons.Count > 0)
            {
                foreach (var button in context.CustomButtons)
                {
                    popup.AddButton(button.Content, button.ClickAction ?? (b => { }));
                }
            }
            else if (context.DefaultButtons != null)
            {
                popup.AddButton(context.DefaultButtons.DefaultButtons);
            }
            popupHost.Child = popup;
            popupHost.Visibility = Visibility.Visible;
        }

        private void ToolbarMenu_HeaderClick(object sender, RoutedEventArgs e)
        {
            // The toolbar button opens and closes its drop-down; choosing an item closes it.
            var menu = (ToolbarMenu)sender;
            // A menu without items never opens.
            menu.IsSubmenuOpen = menu.HasItems && !menu.IsSubmenuOpen;
        }
    }
}
