/*
 * Starts a PCR run for one document and handles what happens when it finishes. StartRun returns
 * early if the experiment already has a result or a run is active, registers a new controller with
 * RunExperimentManager, and calls connect. connect either connects under a wait box or goes
 * straight on to tryDoDryAndRun. That method either offers a dry step through doDry, which hands a
 * continuation to SendDry, or validates and confirms the run, uploads the experiment in Android
 * mode, and starts the BackgroundWorker. When the worker completes, the result is analysed and
 * saved, and a completion message built by CreateMessage is posted. The static CheckIsRunEnable
 * and GetStartRunCheckErrorMsg let callers test, before starting, whether a run may begin.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.WaitBoxHelper;

namespace PellaRa.BridaRa.View.UI.Common {
    public class PcrRunHelper {
        public PcrDocument Document { get; set; }

        /// <summary>
        /// Read from the manager on every access, so once StartRun has called NewController, every
        /// later use here refers to the new controller.
        /// </summary>
        private RunExperimentController RunExperimentController {
            get { return RunExperimentManager.Instance.RunExperimentController; }
        }

        /// <summary>
        /// Null when Document is null or its MainPage does not implement IPcrMainPage.
        /// </summary>
        private IPcrMainPage MainPage {
            get {
                if (Document != null) {
                    return Document.MainPage as IPcrMainPage;
                }
                return null;
            }
        }

        /// <summary>
        /// One worker per helper, reused for every run; the IsBusy checks below keep a second
        /// RunWorkerAsync from starting while a run is in progress.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// The worker handlers are attached once here, so each RunWorkerAsync reuses them.
        /// </summary>
        public PcrRunHelper(PcrDocument doc) {
            if (doc == null) {
                throw new ArgumentNullException("PcrRunHelper-PcrDocument");
            }
            this.Document = doc;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        }

        /// <summary>
        /// The early returns and the busy check return silently; failedCallback is only invoked
        /// from connect when connecting fails.
        /// </summary>
        public void StartRun(Action failedCallback) {
            if (Document.Experiment.HasResult()) {
                return;
            }
            if (RunExperimentManager.Instance.IsRunning) {
                return;
            }

            RunExperimentManager.Instance.NewController(new RunExperimentController(Document.Experiment), Document);

            // While IsRunRequired is set, CheckIsRunEnable reports IsRunRequired; the flag is
            // cleared in the finally block of connect's inner lambda.
            if (!RunExperimentController.IsConnected) {
                RunExperimentManager.Instance.IsRunRequired = true;
                RunExperimentManager.Instance.FireOnRunRequired();
            }

            // When the new controller reports busy, the method returns without connecting and
            // without calling failedCallback.
            if (RunExperimentController.IsBusy) return;
            connect(failedCallback);
        }

        private void connect(Action failedCallback = null) {
            if (!RunExperimentController.IsConnected) {
                try {
                    // Any exception from Connect is turned into false; the finally block posts the
                    // reset of IsRunRequired to the dispatcher, so the flag is cleared whether
                    // connecting succeeded, returned false or threw.
                    Func<bool> connect = () => {
                        bool b;
                        try {
                            b = RunExperimentController.Connect();
                            return b;
                        }
                        catch {
                            b = false;
                            return b;

                        }
                        finally {
                            Action action = () => {
                                RunExperimentManager.Instance.IsRunRequired = false;
                            };
                            Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                        }
                    };
                    bool connected = false;

                    // The lambda writes the captured connected flag, which is read once
                    // WaitBox.Process returns.
                    WaitBox.Process(x => {
                        connected = connect();
                    }, I18nHelper.GetMessage("ConnectingInstrument"));

                    if (connected) {
                        // Posted with BeginInvoke rather than called directly, so the dry and run
                        // step runs on the UI dispatcher as a separate work item.
                        Delegates.NoArgDelegate action = () => {
                            tryDoDryAndRun();
                        };
                        Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                    }
                    else {
                        MsgBox.ShowError(I18nHelper.GetMessage("FailedToConnect"));
                        AppHelper.Logger.Error(I18nHelper.GetMessage("FailedToConnect"));
                        // The failure message is both shown and logged, and the callback is
                        // invoked synchronously through the dispatcher.
                        if (failedCallback != null) Application.Current.Dispatcher.Invoke(failedCallback);
                        return;
                    }
                }
                catch (Exception ex) {
                    // Exceptions outside the inner lambda, such as from WaitBox.Process or the
                    // dispatcher calls, end the same way as a failed connect: they are logged,
                    // shown and reported through failedCallback.
                    AppHelper.Logger.Error(ex);
                    MsgBox.ShowError(ex.Message);
                    if (failedCallback != null) Application.Current.Dispatcher.Invoke(failedCallback);
                }
            }
            else {
                tryDoDryAndRun();
            }
        }

        /// <summary>
        /// Builds a callback that treats a BusyExecReslut&lt;bool&gt; async state whose Result is
        /// false as a failed connection and shows an error; in every other completed case (null
        /// state, another type, or true) it posts tryDoDryAndRun to the dispatcher.
        /// </summary>
        private AsyncCallback getConnectCallBack() {
            var ac = new AsyncCallback((IAsyncResult iar) => {
                if (iar.IsCompleted) {
                    if (iar.AsyncState != null) {
                        var r = iar.AsyncState as BusyExecReslut<bool>;
                        if (r != null) {
                            if (!(r.Result)) {
                                MsgBox.ShowError(I18nHelper.GetMessage("FailedToConnect"));
                                return;
                            }
                        }
                    }
                    Delegates.NoArgDelegate action = () => {
                        tryDoDryAndRun();
                    };
                    Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                }
            });
            return ac;
        }

        private void tryDoDryAndRun() {
            try {
                // If the instrument needs drying, the user is asked first; answering No ends here
                // without running.
                if (RunExperimentController.IsNeedDry) {
                    MsgBoxResult r = MsgBox.ShowYesNo(I18nHelper.GetMessage("InstrumentNeedDryDoIt"));
                    if (r == MsgBoxResult.Yes) {
                        // The busy state started here is ended by the continuation in doDry, or by
                        // doDry's catch block if SendDry throws.
                        MainPage.StartBusy(I18nHelper.GetMessage("Drying"));
                        doDry();
                    }
                }
                else {
                    try {
                        var runRes = ExperimentEditor.PrepareRunAndValidate(Document.Experiment, RunExperimentController.RunExperimentContext.Instrument);
                        // A numeric ID is incremented as text, for example "7" becomes "8"; a
                        // non-numeric ID makes Convert.ToInt32 throw, which the general catch
                        // below shows as an error. This happens before the CanRun check.
                        if (Document.Experiment.Experiment_Property.ExperID != null)
                        {
                            Document.Experiment.Experiment_Property.ExperID =
                                (Convert.ToInt32(Document.Experiment.Experiment_Property.ExperID) +1).ToString();
                        }
                        if (!runRes.CanRun) {
                            // Only the first validation message is shown when the run is refused.
                            MsgBox.ShowError(runRes.Messages[0]);
                            return;
                        }

                        // The confirm dialog appears only for non single-file runs and only when
                        // the ShowGainWin setting equals "TRUE" after upper-casing; a missing
                        // setting gives null from the ?. call and so counts as off. A false or
                        // null dialog result cancels the run.
                        if (!RunFromXmlFileHelper.IsSingleFile && "True".ToUpper().Equals(AppHelper.Config.Setting.Properties.Get("ShowGainWin")?.ToUpper()))
                        {
                            UI.Windows.RunConfirm_W confirmWin = new Windows.RunConfirm_W();
                            confirmWin.Messages = runRes.Messages;
                            confirmWin.ExperimentViewModel = this.Document.ExperimentViewModel;

                            if (!confirmWin.ShowDialog().GetValueOrDefault()) {
                                return;
                            }
                        }
                        // With the gain window off, the gain is forced to AutoCalculate, since the
                        // user had no dialog in which to set it.
                        if (!"True".ToUpper().Equals(AppHelper.Config.Setting.Properties.Get("ShowGainWin")?.ToUpper()))
                        {
                            Document.ExperimentViewModel.Experiment.Calibration.Gain.GainType = GainType.AutoCalculate;
                        }
                    }
                    catch (ApplicationException ex) {
                        MsgBox.ShowInformation(ex.Message);
                        return;
                    }
                    catch (Exception ex) {
                        MsgBox.ShowError(ex.Message);
                        return;
                    }


                    // If the worker is already busy, nothing further happens and no message is
                    // shown.
                    if (!bw.IsBusy) {
                        if (AppConsts.IsUseAndroid) {
                            var entity = RunExperimentController.LoginUser();
                            // Busy, network damage and a plate type mismatch each stop the run
                            // with their own message; any other login result goes on to upload.
                            if (entity == UpperLoginResult.BBusy) {
                                MsgBox.ShowInformation(I18nHelper.GetMessage("RunSettingControl.StartRunCheckResult.InstrumentIsBusy"));
                                return;
                            }
                            else if (entity == UpperLoginResult.CNetworkDamaged) {
                                MsgBox.ShowError(I18nHelper.GetMessage("MainWindow.ConnectedFail"));
                                return;
                            }
                            else if (entity == UpperLoginResult.DDifferentPlateType) {
                                MsgBox.ShowInformation(I18nHelper.GetMessage("MainWindow.PlateTypeNotSame"));
                                return;
                            }

                            // An existing .abfq document is sent as it is (the extension test is
                            // case-sensitive); in every other case the DeepClone result is saved
                            // under the temp directory with the name from GetSaveFileName, and
                            // that file is sent.
                            string fileName = ExperimentFileHelper.GetSaveFileName(Document.Experiment);
                            string tempDir = AppHelper.Config.GetTempDir();
                            string savePath = Path.Combine(tempDir, fileName);
                            Experiment copyExp = Document.Experiment.DeepClone();
                            if (!string.IsNullOrEmpty(Document.FilePath)) {
                                string extension = Path.GetExtension(Document.FilePath);
                                if (extension == ".abfq") {
                                    RunExperimentController.SendExperiment(Document.FilePath);
                                }
                                else {
                                    ExperimentFileHelper.SaveAndroidExperiment(savePath, copyExp);
                                    RunExperimentController.SendExperiment(savePath);
                                }
                            }
                            else {
                                ExperimentFileHelper.SaveAndroidExperiment(savePath, copyExp);
                                RunExperimentController.SendExperiment(savePath);
                            }
                        }

                        // The worker start is posted to the dispatcher, while the operator log
                        // entry is written at once, before the worker has started.
                        Delegates.NoArgDelegate action = () => {
                            bw.RunWorkerAsync();
                        };
                        Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);

                        OperatorLogManager.Instance.AddPrcRunLog(Document.Title);
                    }
                }
            }
            catch (Exception ex) {
                // Catches failures from the Android login, the file save and the send, which are
                // not covered by the inner try.
                MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The action is the continuation passed to SendDry; when it runs is up to the controller,
        /// so it posts its UI work through the dispatcher.
        /// </summary>
        private void doDry() {
            Action action = () => {
                // Ends the busy state that tryDoDryAndRun started before calling doDry.
                Delegates.NoArgDelegate stopProcessDry = () => {
                    MainPage.StopBusy();
                };
                Application.Current.Dispatcher.BeginInvoke(stopProcessDry, DispatcherPriority.Normal);

                // If the instrument disconnected during drying, the user is only told that drying
                // finished and no run is offered.
                if (!RunExperimentController.IsConnected) {
                    MsgBox.ShowInformation(I18nHelper.GetMessage("DryCompelete"));
                    return;
                }

                MsgBoxResult r = MsgBox.ShowYesNo(I18nHelper.GetMessage("DryCompeletRunIt"));
                if (r == MsgBoxResult.Yes) {
                    try {
                        // Unlike tryDoDryAndRun, this path neither increments ExperID nor checks
                        // for a single-file run.
                        var runRes = ExperimentEditor.PrepareRunAndValidate(Document.Experiment, RunExperimentController.RunExperimentContext.Instrument);
                        if (!runRes.CanRun) {
                            MsgBox.ShowError(runRes.Messages[0]);
                            return;
                        }

                        Delegates.NoArgDelegate showConfirWindow = () => {
                            UI.Windows.RunConfirm_W confirmWin = new Windows.RunConfirm_W();
                            confirmWin.Messages = runRes.Messages;
                            confirmWin.ExperimentViewModel = this.Document.ExperimentViewModel;

                            // The empty branch is the cancelled case: the setting is on and the
                            // dialog returned false or null. When the setting is off, the dialog
                            // is never shown and the run goes ahead.
                            if ("True".ToUpper().Equals(AppHelper.Config.Setting.Properties.Get("ShowGainWin")?.ToUpper()) && !confirmWin.ShowDialog().GetValueOrDefault()) {
                            }
                            else {
                                if (!bw.IsBusy) {
                                    if (AppConsts.IsUseAndroid) {
                                        var le = RunExperimentController.LoginUser();
                                        if (le == UpperLoginResult.BBusy) {
                                            MsgBox.ShowInformation(I18nHelper.GetMessage("RunSettingControl.StartRunCheckResult.InstrumentIsBusy"));
                                            return;
                                        }
                                        else if (le == UpperLoginResult.CNetworkDamaged) {
                                            MsgBox.ShowError(I18nHelper.GetMessage("MainWindow.ConnectedFail"));
                                            return;
                                        }
                                        else if (le == UpperLoginResult.DDifferentPlateType) {
                                            MsgBox.ShowInformation(I18nHelper.GetMessage("MainWindow.PlateTypeNotSame"));
                                            return;
                                        }

                                        string fileName = ExperimentFileHelper.GetSaveFileName(Document.Experiment);
                                        string tempDir = AppHelper.Config.GetTempDir();
                                        string savePath = Path.Combine(tempDir, fileName);
                                        Experiment copyExp = Document.Experiment.DeepClone();
                                        if (!string.IsNullOrEmpty(Document.FilePath)) {
                                            string extension = Path.GetExtension(Document.FilePath);
                                            if (extension == ".abfq") {
                                                RunExperimentController.SendExperiment(Document.FilePath);
                                            }
                                            else {
                                                ExperimentFileHelper.SaveAndroidExperiment(savePath, copyExp);
                                                RunExperimentController.SendExperiment(savePath);
                                            }
                                        }
                                        else {
                                            ExperimentFileHelper.SaveAndroidExperiment(savePath, copyExp);
                                            RunExperimentController.SendExperiment(savePath);
                                        }
                                    }

                                    // Called directly here, since showConfirWindow itself already
                                    // runs on the dispatcher.
                                    bw.RunWorkerAsync();
                                    OperatorLogManager.Instance.AddPrcRunLog(Document.Title);
                                }
                            }
                        };
                        // Set unconditionally, before the dialog is shown, whether or not the gain
                        // window is enabled.
                        Document.ExperimentViewModel.Experiment.Calibration.Gain.GainType = GainType.AutoCalculate;
                        // The upload and run only happen inside showConfirWindow, which shows the
                        // dialog only when ShowGainWin is on.
                        Application.Current.Dispatcher.BeginInvoke(showConfirWindow, DispatcherPriority.Normal);
                    }
                    catch (ApplicationException ex) {
                        MsgBox.ShowInformation(ex.Message);
                        return;
                    }
                    catch (Exception ex) {
                        MsgBox.ShowError(ex.Message);
                    }
                }
            };

            try {
                // Exceptions thrown by SendDry itself end the busy state and are shown; exceptions
                // inside the continuation are handled by its own try.
                RunExperimentController.SendDry(action);
            }
            catch (Exception ex) {
                MainPage.StopBusy();
                MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread and uses the manager's current controller; RunWorkerCompleted is
        /// raised once Run returns or throws.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e) {
            RunExperimentManager.Instance.RunExperimentController.Run();
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // After an exception stop, or when the document has no page navigator, nothing is
            // analysed, saved or reported.
            if (RunExperimentController.RunExperimentContext.StopReason == ExperimentStopReason.Exception || Document.PcrPageNavigator == null) {
                return;
            }

            var exp = Document.Experiment;
            RunExperimentManager.Instance.FireOnRunCompleted();
            var group = Document.PcrPageNavigator.GetPageGroup(UIConsts.GroupName_Analysis);
            if (group != null) {
                var c = group.AnalysisSettingButton;
            }
            var hasResult = exp.HasResult();
            // Automatic analysis and the switch to result pages happen only for normal experiments
            // that produced a result.
            if (ExperimentPurpose.IsNormalExperiment(exp) && hasResult) {
                var mainPage = Document.MainPage as IPcrMainPage;
                var analysisService = ServiceHelper.GetAnalysisService();
                analysisService.AutoAnalyze(exp);
                Document.ExperimentViewModel.FireAnalysisSuccessEvent();
                PcrNavigateController.ShowPagesWhenRunCompelete(Document);

            }
            // Sample reports are prepared for DNAQuantitation and OutTimesRun experiments whether
            // or not analysis ran above.
            if (exp.Experiment_Property.ExperimentType == ExperimentType.DNAQuantitation || exp.Experiment_Property.ExperimentType == ExperimentType.OutTimesRun)
                ExperimentEditor.PrepareSampleReports(exp);
            // A single-file run saves the current document while busy is shown and posts no
            // completion message.
            if (RunFromXmlFileHelper.IsSingleFile) {
                MainPage.StartBusy("");
                PellaRa.BridaRa.View.UI.AppCommon.PcrDocuments.Current.Save(true);
                MainPage.StopBusy();
            }
            else {
                // A document with a path is saved here, .abfq files through SaveAndroidExperiment
                // and others through Save; an unsaved document is left for the Yes button in the
                // completion message.
                if (!string.IsNullOrEmpty(Document.FilePath)) {
                    string extension = Path.GetExtension(Document.FilePath);
                    if (extension == ".abfq") {
                        ExperimentFileHelper.SaveAndroidExperiment(Document.FilePath, Document.Experiment);
                    }
                    else {
                        Document.Save(true);
                    }
                }
                SendCompeletMessage();
            }
        }

        /// <summary>
        /// StartBusy is paired with the StopBusy inside the button handler, so the page stays busy
        /// until the user answers the message.
        /// </summary>
        private void SendCompeletMessage() {
            MainPage.StartBusy("");

            var msg = CreateMessage(Document.ExperimentViewModel);
            MessageButtonContext MBC = new MessageButtonContext(Document, msg);
            MBC.CloseAble = false;
            DefaultButtonModel dbm = new DefaultButtonModel();
            // A document without a file path gets Yes/No so that Yes can save it; a document that
            // already has a path only gets Close.
            if (string.IsNullOrEmpty(Document.FilePath))
                dbm.DefaultButtons = Controls.DefaultPopupButtonType.YesNo;
            else
                dbm.DefaultButtons = Controls.DefaultPopupButtonType.Close;
            dbm.OnButtonClicked = (btn) => {
                if (btn == Controls.PopupButtons.Yes) {
                    Document.Save(true);
                }
                // Whichever button is clicked, the analysis pages are shown for normal experiments
                // that have a result.
                if (Document.ExperimentViewModel.Experiment.HasResult()) {
                    if (ExperimentPurpose.IsNormalExperiment(Document.Experiment)) {
                        PcrNavigateController.ShowAnalysispages(Document);
                    }
                }
                MainPage.StopBusy();
            };
            MBC.DefaultButtons = dbm;
            MessageManager.Instance.Message = MBC;
        }

        /// <summary>
        /// Builds the message text from the name, start time and end time, one line each; a time
        /// still equal to DateTime.MinValue is treated as unset and left blank rather than
        /// formatted.
        /// </summary>
        private string CreateMessage(ExperimentViewModel ri) {
            var sb = new System.Text.StringBuilder(300);

            sb.AppendFormat(I18nHelper.GetMessage("RunNotify.ExperimentNameA"), ri.BaseInfoViewModel.ExperimentName).AppendLine();

            var txtExperimentStartTime = "";
            if (ri.RunMonitorViewModel.RunInfoViewModel.StartTime != DateTime.MinValue) {
                txtExperimentStartTime = ri.RunMonitorViewModel.RunInfoViewModel.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            sb.AppendFormat(I18nHelper.GetMessage("RunNotify.ExperimentStartTimeA"), txtExperimentStartTime).AppendLine();

            var txtExperimentEndTime = "";
            if (ri.RunMonitorViewModel.RunInfoViewModel.EndTime != DateTime.MinValue) {
                txtExperimentEndTime = ri.RunMonitorViewModel.RunInfoViewModel.EndTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            sb.AppendFormat(I18nHelper.GetMessage("RunNotify.ExperimentEndTimeA"), txtExperimentEndTime).AppendLine();

            // The run message, when present, is set off by a blank line before and after it.
            if (!string.IsNullOrEmpty(ri.RunMonitorViewModel.RunInfoViewModel.Message)) {
                sb.AppendLine();
                sb.AppendLine(ri.RunMonitorViewModel.RunInfoViewModel.Message);
                sb.AppendLine();
            }
            // The save prompt receives the localized "Yes" text as its argument, so it can name
            // the button the user should click.
            if (string.IsNullOrEmpty(Document.FilePath))
                sb.AppendLine(I18nHelper.GetMessage("ExpertimentIsOverClickOkToSave", I18nHelper.GetMessage("Yes")));
            else
                sb.AppendLine(I18nHelper.GetMessage("ExpertimentIsOver"));
            return sb.ToString();
        }

        /// <summary>
        /// The checks run in order and the first one that fails decides the result;
        /// SetMustUpdateState is only called once the earlier checks have passed, just before the
        /// busy test.
        /// </summary>
        public static StartRunCheckResult CheckIsRunEnable(PcrDocument Document) {
            if (AppHelper.IsDiagnosisVersion && (Document.Experiment.Experiment_Property.ExperimentType == ExperimentType.DNAQuantitation ||
                Document.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNPsAnalysis)) {
                return StartRunCheckResult.NoEffective;
            }
            if (Document.Experiment.HasResult()) {
                return StartRunCheckResult.HasResult;
            }
            if (RunExperimentManager.Instance.IsRunRequired) {
                return StartRunCheckResult.IsRunRequired;
            }

            PcrInstrument.Current.SetMustUpdateState();

            if (PcrInstrument.Current.IsBusy) {
                return StartRunCheckResult.InstrumentIsBusy;
            }

            return StartRunCheckResult.CanRun;
        }

        public static string GetStartRunCheckErrorMsg(StartRunCheckResult result) {
            // The key is built from the enum name, for example InstrumentIsBusy gives
            // "RunSettingControl.StartRunCheckResult.InstrumentIsBusy", and that text is then
            // wrapped in the CanNotRun message.
            var txt = I18nHelper.GetMessage("RunSettingControl.StartRunCheckResult." + result.ToString());
            txt = I18nHelper.GetMessage("RunSettingControl.CanNotRun", txt);
            return txt;
        }
    }
}
