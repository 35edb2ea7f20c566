/*
 * Wires each menu and toolbar command of the main window to its action and its enable check, and
 * does the document and instrument work those actions need. BindCommands registers the routed
 * commands through Bind, which turns a parameterless check into the CanExecute answer. Most checks
 * read the document in front through CurrentDocument and CurrentExperiment, or the shared
 * PcrInstrument.Current and RunExperimentManager state, so what is enabled depends on the selected
 * tab and the instrument at the moment WPF asks. New and opened documents pass through Open, which
 * sets the file path and refreshes title and path bar. Instrument exchanges run inside Instrument,
 * so their I/O and invalid-operation errors end in a message box instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.ConsolidatedReports;
using PellaRa.BridaRa.View.UI.Windows;
using Cmd = PellaRa.BridaRa.View.UI.Common.ManagedDocumentCommands;

namespace PellaRa.BridaRa.View.UI
{
    /// <summary>A kind of new experiment the New menus and the home page offer.</summary>
    public class NewExperimentKind
    {
        /// <summary>
        /// Purpose defaults to Normal; in NewExperimentKinds only the crosstalk entry passes
        /// another one.
        /// </summary>
        public NewExperimentKind(ExperimentType type, string text, string purpose = ExperimentPurpose.Normal)
        {
            Type = type;
            Text = text;
            Purpose = purpose;
        }

        public ExperimentType Type { get; }
        public string Text { get; }
        public string Purpose { get; }
    }

    public partial class MainWindow
    {
        /// <summary>
        /// The constructor turns each entry, in this order, into one item of both New menus, with
        /// the entry as command parameter. The crosstalk entry is an Absolute experiment told apart
        /// only by its Purpose, and the crosstalk command finds it by that Purpose with First,
        /// which throws if no entry carries it.
        /// </summary>
        public static readonly NewExperimentKind[] NewExperimentKinds =
        {
            new NewExperimentKind(ExperimentType.Absolute, I18nHelper.GetMessage("ExperimentType.Absolute")),
            new NewExperimentKind(ExperimentType.Relative, I18nHelper.GetMessage("ExperimentType.Relative")),
            new NewExperimentKind(ExperimentType.SNP, I18nHelper.GetMessage("ExperimentType.SNP")),
            new NewExperimentKind(ExperimentType.HighResolution, I18nHelper.GetMessage("ExperimentType.HighResolution")),
            new NewExperimentKind(ExperimentType.Absolute, I18nHelper.GetMessage("CrosstalkCorrectionParameterMeasurement.Experiment.Name"),
                ExperimentPurpose.CrosstalkCorrectionParameterMeasurement),
        };

        /// <summary>
        /// Registers the command bindings on this window; the constructor calls it once, after the
        /// New menus are filled.
        /// </summary>
        private void BindCommands()
        {
            // Files
            Bind(Cmd.NewDocument, p => { if (p is NewExperimentKind kind) NewDocument(kind); else SelectHome(); });
            Bind(Cmd.NewDocumentWithFile, p => NewDocumentWithFile());
            // A gene study gets a timestamp name and, like a new experiment, opens with no file
            // path.
            Bind(Cmd.NewGeneStudy, p => Open(PcrDocumentHelper.OpenPcrDocument(new GeneStudyInfo { StudyName = NewName() }), null));
            Bind(Cmd.Open, p => OpenFiles(OpenFilter()));
            // Android experiment files are offered next to the desktop experiment files; the two
            // filter strings are joined with a bar into one dialog filter.
            Bind(Cmd.OpenExperiment, p => OpenFiles(I18nHelper.GetMessage("PcrFileFilter.Experiment") + "|" + I18nHelper.GetMessage("PcrFileFilter.Android")));
            Bind(Cmd.OpenTemplate, p => OpenFiles(I18nHelper.GetMessage("PcrFileFilter.Template")));
            // Enabled for an experiment or a gene study; the save helpers need one of the two view
            // models.
            Bind(Cmd.SaveCurrent, p => CurrentDocument.Save(), HasFileDocument);
            // DefaultFileName picks the experiment or the study name helper, depending on which
            // view model the document has.
            Bind(Cmd.SaveAs, p => CurrentDocument.SaveAs(DefaultFileName(CurrentDocument)), HasFileDocument);
            // The Android export and both template saves need an experiment; a gene study leaves
            // them disabled.
            Bind(Cmd.SaveAsAndroid, p => CurrentDocument.SaveAsAndroid(DefaultFileName(CurrentDocument)), HasExperiment);
            Bind(Cmd.SaveAsTemplate, p => ShowDialog(new SaveTemplate_W(CurrentExperiment, false)), HasExperiment);
            Bind(Cmd.SaveAsAndroidTemplate, p => ShowDialog(new SaveTemplate_W(CurrentExperiment, true)), HasExperiment);
            // A tab's close button names its document; the menu item closes the document in front.
            CommandBindings.Add(new CommandBinding(Cmd.CloseTabCommand, (s, e) => CloseDocument(e.Parameter as PcrDocument ?? CurrentDocument),
                (s, e) => e.CanExecute = (e.Parameter as PcrDocument ?? CurrentDocument)?.CloseAble == true));
            Bind(Cmd.Exit, p => Close());
            Bind(Cmd.FileInfo, p => ShowDialog(new FileInfo_W { Experiment = CurrentExperiment }), HasExperiment);
            Bind(Cmd.ImportFileSetting, p => ImportFileSetting());
            Bind(Cmd.ExportToExcelCommand, p => ExperExportHandler.ExportToExcel(CurrentExperiment), HasExperiment);
            Bind(Cmd.ExportToTextCommand, p => ExperExportHandler.ExportToText(CurrentExperiment), HasExperiment);
            // Same as choosing the crosstalk entry of the New menu: the kind is looked up by its
            // Purpose.
            Bind(Cmd.CrosstalkCorrectionParameterMeasurement, p => NewDocument(NewExperimentKinds.First(k => k.Purpose == ExperimentPurpose.CrosstalkCorrectionParameterMeasurement)));
            Bind(Cmd.ExpManagement, p => ShowDialog(new ExperManagement_W(false)));
            Bind(Cmd.ExpManagementDeleted, p => ShowDialog(new ExperManagement_W(true)));
            Bind(Cmd.TemplateManagement, p => ShowDialog(new TemplateManagement_W()));

            // Instrument
            Bind(Cmd.Connect, p => { if (p is string port) ConnectInstrumentHelper.ConnectInstrument(port); else SearchAndConnect(); }, IsIdle);
            // Enabled only while the instrument is not busy and no run is going.
            Bind(Cmd.SearchInstrument, p => SearchAndConnect(), IsIdle);
            // Enabled only when the instrument is connected and not busy.
            Bind(Cmd.Disconnect, p => PcrInstrument.Current.Disconnect(), () => PcrInstrument.Current.IsConnected && !PcrInstrument.Current.IsBusy);
            Bind(Cmd.InstrumentInformation, p => ShowInstrumentInformation(), IsConnected);
            // The result delegate hands back the setting object the window was given, so whatever
            // the window changed in it is written to the instrument on OK.
            Bind(Cmd.BuzzerAlarmSetting, p => EditSetting<BuzzerAlarmSetting>(s => new InstrumentAlarmSetting_W { AlarmSetting = s }, (s, w) => s), IsConnected);
            // The dialog and the write run inside Instrument, so an IOException or
            // InvalidOperationException from the write becomes an error message.
            Bind(Cmd.SerialNo, p => Instrument(() =>
            {
                var window = new SerialNo_W { SerialNo = PcrInstrument.Current.SerialNo };
                if (ShowDialog(window) == true)
                {
                    // Written only when the dialog returns true; Cancel leaves the instrument
                    // unchanged.
                    PcrInstrument.Current.WriteSerialNo(window.SerialNo);
                }
            }), IsConnected);
            Bind(Cmd.ScanMethod, p => EditSetting<View.Models.ScanMethod>(s => new ScanMethod_W { ScanMethod = s }, (s, w) => s), IsConnected);
            // These four windows get no result delegate, so EditSetting writes nothing after OK;
            // CanEdit turns on editing in them.
            Bind(Cmd.PMTInfo, p => EditSetting<PMTInfoCollection>(s => new PMTSetting_W { PMTInfoCollection = s, CanEdit = true }), IsConnected);
            Bind(Cmd.CurrentInfo, p => EditSetting<CurrentCollection>(s => new CurrentSetting_W { CurrentCollection = s, CanEdit = true }), IsConnected);
            Bind(Cmd.InnerStationAdjust, p => EditSetting<InnerStationCollection>(s => new InnerStationSetting_W { CurrentCollection = s, CanEdit = true }), IsConnected);
            Bind(Cmd.ProportionSet, p => EditSetting<ProportionCollection>(s => new ProportionSetting_W { ProportionCollection = s, CanEdit = true }), IsConnected);
            // The instrument's own (reference) gains, edited in place by the default gain window.
            Bind(Cmd.ReferenceGainMeasurement, p => EditSetting<InstrumentGainSetting>(s => new DefaultPMTGain { DefaultCoff = s.Gains }, (s, w) => s), IsConnected);
            // The gain can be edited only while the experiment has no result.
            Bind(Cmd.GainSetting, p => ShowDialog(new GainSetting_W { exper = CurrentExperiment, Gain = CurrentExperiment.Calibration.Gain, CanEditGain = !CurrentExperiment.HasResult() }), HasExperiment);
            Bind(Cmd.InstrumentCalibrationParameter, p => ShowDialog(new InstrumentCalibrationParameter_W()));
            Bind(Cmd.WellDiffMeasurement, p => ShowDialog(new WellDiffAdjust_W()));
            Bind(Cmd.FirmwareUpgrade, p => ShowDialog(new FirmwareUpgrade_W()), IsIdle);
            // Sends the channels chosen in the window only on OK; a failed exchange is shown by
            // Instrument.
            Bind(Cmd.AdjustXAxis, p => Instrument(() => { var window = new AdjustXAxis_W(); if (ShowDialog(window) == true) PcrInstrument.Current.AdjustXAxis(window.SelectedChannels); }), IsConnected);
            Bind(Cmd.SystemMaintain, p =>
            {
                var password = AppHelper.Config.Setting.Properties.Get("SystemMaintainPassword") ?? "";
                // The entered text must equal the configured maintenance password exactly; only
                // then are the maintenance menu items shown.
                if (ShowDialog(new Password_W { VerifyPassword = x => x == password }) == true)
                {
                    menuControl.ShowSystemMaintainChildren();
                }
            });

            // Setup
            Bind(Cmd.TargetLibrary, p => ShowTargetLibrary(CurrentExperiment?.Experiment_Property.ExperimentType ?? ExperimentType.Absolute));
            Bind(Cmd.AbsoluteTargetLibrary, p => ShowTargetLibrary(ExperimentType.Absolute));
            Bind(Cmd.RelativeTargetLibrary, p => ShowTargetLibrary(ExperimentType.Relative));
            Bind(Cmd.SnpTargetLibrary, p => ShowTargetLibrary(ExperimentType.SNP));
            Bind(Cmd.HRMTargetLibrary, p => ShowTargetLibrary(ExperimentType.HighResolution));
            Bind(Cmd.CustomizeDye, p => ShowDialog(new CustomizeDye_W { DyeColumns = DyeHelper.UsedDyes }));
            Bind(Cmd.SampleColumnSet, p => ShowDialog(new SampleColumnSet_W()));
            // The sample column window both adds custom columns and picks the columns shown.
            Bind(Cmd.CustomizeColumn, p => ShowDialog(new SampleColumnSet_W()));
            Bind(Cmd.SelectColumn, p => ShowDialog(new SampleColumnSet_W()));

            // Analysis and reports
            // Not while the document runs: the run thread is still adding the readings the analysis reads.
            Bind(Cmd.AnalysisSettings, p => ShowAnalysisSettings(), () => (CurrentDocument?.ExperimentViewModel != null || CurrentDocument?.StudyViewModel != null) && CurrentDocument?.IsRunning != true);
            // Needs a result to analyse; CurrentDocument cannot be null in the second part, since
            // CurrentExperiment was reached through it.
            Bind(Cmd.Analyze, p => UIAnalysisHelper.Analyze(CurrentDocument, null, false), () => CurrentExperiment?.HasResult() == true && !CurrentDocument.IsRunning);
            // The report type follows the experiment in front, Absolute when there is none.
            Bind(Cmd.ReportPrintSetting, p => ShowDialog(new ReportPrintSetting_W
            {
                ReportType = ReportConfigHelper.SnpOrAbsoluteReportType(CurrentExperiment?.Experiment_Property.ExperimentType ?? ExperimentType.Absolute)
            }));
            Bind(Cmd.NegativeJudgementSetting, p => NegativeJudgementSetting(), HasExperiment);
            // Also hands over the file path, which Open leaves null for a new or template-based
            // experiment.
            Bind(Cmd.ConsolidatedReports, p => ShowDialog(new ConsolidatedReport_W(CurrentDocument.ExperimentViewModel, CurrentDocument.FilePath)), HasExperiment);
            Bind(Cmd.DefaultNegativeJudgementSetting, p => ShowDialog(new DefaultNegativeJudgementSetting_W()));
            // Enabled only when the document in front has that page available in its report group.
            BindReportPage(Cmd.QcSummary, UIConsts.Uri_Report_QcSummaryReportPage);
            BindReportPage(Cmd.ReportTemplateDesign, UIConsts.Uri_Report_ReportDesignPage);

            // Data, users, tools
            Bind(Cmd.DataQueryBatch, p => ShowDialog(new DataQueryBatch_W()));
            // The batch window holds the sample-result query and its CSV export.
            Bind(Cmd.DataQuery, p => ShowDialog(new DataQueryBatch_W()));
            Bind(Cmd.SampleResultQuery, p => ShowDialog(new DataQueryBatch_W()));
            Bind(Cmd.ExportSampleResultToCsv, p => ShowDialog(new DataQueryBatch_W()));
            Bind(Cmd.ExportSampleResultToDb, p => ShowDialog(new DataQueryScope_W { Title = I18nHelper.GetMessage("SelectColumnWindow.QueryScope") }));
            Bind(Cmd.Log, p => ShowDialog(new LogQuery_W()));
            // Both user commands open the same window and are limited to administrators by
            // IsAdministrator.
            Bind(Cmd.UserManager, p => ShowDialog(new UserManager_W()), IsAdministrator);
            Bind(Cmd.UserManagement, p => ShowDialog(new UserManager_W()), IsAdministrator);
            // Any logged-in user can change their own password.
            Bind(Cmd.UserEditPsw, p => ShowDialog(new UserManager_Edit_W { AppUser = UserManager.Instance.LoginUser }), () => UserManager.Instance.LoginUser != null);
            Bind(Cmd.UserAutoTimeSet, p => ShowDialog(new UserManager_LogoutTime_W()), IsAdministrator);
            Bind(Cmd.UserSwitch, p =>
            {
                // Logs out first, then shows the login layer over the window.
                UserManager.Instance.Logout();
                ShowLogin();
            });
            Bind(Cmd.TaCalculator, p => ShowDialog(new TaCalculator_W()));
            Bind(Cmd.About, p => ShowDialog(new About_W(AppHelper.Config.GetValidChannelCount())));
        }

        /// <summary>
        /// Each binding calls execute with the command parameter; the check runs whenever WPF asks
        /// CanExecute, and a null check means always enabled.
        /// </summary>
        private void Bind(RoutedUICommand command, Action<object> execute, Func<bool> canExecute = null)
        {
            CommandBindings.Add(new CommandBinding(command, (s, e) => execute(e.Parameter), (s, e) => e.CanExecute = canExecute == null || canExecute()));
        }

        // Shows a page of the report group of the document in front, where that document offers it.
        private void BindReportPage(RoutedUICommand command, string pageUri)
        {
            // The page is looked up afresh on every check and every run, so it follows the
            // document in front; a missing document or navigator gives null, which disables the
            // command.
            Func<PageInfo> page = () => CurrentDocument?.PcrPageNavigator?.GetPage(UIConsts.GroupName_Report, pageUri);
            // CanExecute requires an available page, so a run from an enabled menu item finds the
            // document and navigator present.
            Bind(command, p => CurrentDocument.PcrPageNavigator.CheckPage(page()), () => page()?.IsAvailable == true);
        }

        /// <summary>
        /// Makes this window the owner unless the caller set one, so the dialog stays above the
        /// main window and is among the OwnedWindows the inactivity logout closes. Returns the
        /// dialog's result.
        /// </summary>
        private bool? ShowDialog(Window window)
        {
            if (window.Owner == null)
            {
                window.Owner = this;
            }
            return window.ShowDialog();
        }

        /// <summary>
        /// Null when no tab is selected, and when the document in front holds no experiment view
        /// model, as with a gene study.
        /// </summary>
        private Experiment CurrentExperiment => CurrentDocument?.ExperimentViewModel?.Experiment;

        private bool HasExperiment() => CurrentExperiment != null;

        private bool HasFileDocument() => CurrentDocument?.ExperimentViewModel != null || CurrentDocument?.StudyViewModel != null;

        // User management is for administrators (the user list shows an administrator the operators to manage).
        private static bool IsAdministrator()
        {
            // The type is null with nobody logged in, and null matches neither value, so the check
            // is false then.
            var type = UserManager.Instance.LoginUser?.UserType;
            return type == (int)UserType.Admin || type == (int)UserType.Stator;
        }

        private bool IsConnected() => PcrInstrument.Current.IsConnected;

        /// <summary>
        /// Both the instrument and the run manager must be idle.
        /// </summary>
        private bool IsIdle() => !PcrInstrument.Current.IsBusy && !RunExperimentManager.Instance.IsRunning;

        /// <summary>
        /// Local time to the second: year, month and day, a dash, then hours, minutes and seconds;
        /// two names made in the same second are equal.
        /// </summary>
        private static string NewName() => DateTime.Now.ToString("yyyyMMdd-HHmmss");

        private void SelectHome()
        {
            // The constructor adds the home document first, so First selects it.
            AppCommon.PcrDocuments.First().IsSelected = true;
        }

        #region Documents

        /// <summary>
        /// Each new experiment gets a timestamp name and the logged-in user's name, null when
        /// nobody is logged in.
        /// </summary>
        private Experiment NewExperiment(ExperimentType type, string purpose)
        {
            var exp = new Experiment();
            exp.Experiment_Property.ExperimentType = type;
            exp.Experiment_Property.Purpose = purpose;
            exp.Experiment_Property.Name = NewName();
            exp.Experiment_Property.UserName = UserManager.Instance.LoginUser?.UserName;
            return exp;
        }

        private void NewDocument(NewExperimentKind kind)
        {
            Open(PcrDocumentHelper.OpenPcrDocument(NewExperiment(kind.Type, kind.Purpose)), null);
        }

        // A new experiment with the parts of an experiment or template file that the import setup chose (default: all).
        private void NewDocumentWithFile()
        {
            var path = FileNameGetter.GetOpenFileName(I18nHelper.GetMessage("PcrFileFilter.Template") + "|" + I18nHelper.GetMessage("PcrFileFilter.Experiment"));
            // A null or empty path, as from a cancelled dialog, ends here without opening
            // anything.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            var source = ExperimentFileHelper.Load(path);
            var options = ImportOptions();
            // The source is only read; the new experiment takes over the chosen parts and keeps
            // its own name, user and Normal purpose.
            var exp = NewExperiment(source.Experiment_Property.ExperimentType, ExperimentPurpose.Normal);
            // Targets bring their dyes along, so the two collections are taken together.
            if (options.HasFlag(ImportFileSetupOptions.Target))
            {
                exp.Detector_Collection = source.Detector_Collection;
                exp.Dye_Collection = source.Dye_Collection;
            }
            if (options.HasFlag(ImportFileSetupOptions.Sample))
            {
                exp.Sample_Collection = source.Sample_Collection;
            }
            // HasFlag is true only when every bit of All is set, the same test that ticks the
            // plate box in ImportFileSetting.
            if (options.HasFlag(ImportFileSetupOptions.All))
            {
                exp.Plate = source.Plate;
            }
            if (options.HasFlag(ImportFileSetupOptions.Runmethod))
            {
                exp.Run_Program = source.Run_Program;
            }
            Open(PcrDocumentHelper.OpenPcrDocument(exp), null);
        }

        /// <summary>
        /// A missing or non-numeric stored value falls back to All; a stored number is cast
        /// straight to the flags.
        /// </summary>
        private static ImportFileSetupOptions ImportOptions()
        {
            return int.TryParse(AppHelper.UserConfig.GetValue("import_file_setup"), out var stored) ? (ImportFileSetupOptions)stored : ImportFileSetupOptions.All;
        }

        private void ImportFileSetting()
        {
            // The window opens with the parts chosen last time.
            var options = ImportOptions();
            var window = new ImportFileSetup_W();
            // The plate box stands for All, matching the test NewDocumentWithFile uses before
            // taking the plate.
            window.cbPlateSetting.IsChecked = options.HasFlag(ImportFileSetupOptions.All);
            window.cbTarget.IsChecked = options.HasFlag(ImportFileSetupOptions.Target);
            window.cbSample.IsChecked = options.HasFlag(ImportFileSetupOptions.Sample);
            window.cbRunmethod.IsChecked = options.HasFlag(ImportFileSetupOptions.Runmethod);
            if (ShowDialog(window) == true)
            {
                // Stored as the int of the window's flags, the form ImportOptions parses back;
                // Cancel keeps the old value.
                AppHelper.UserConfig.Set("import_file_setup", ((int)window.ImportSetupOptions).ToString());
            }
        }

        /// <summary>
        /// Joins the four filters with bars into one filter string, so the dialog lists experiment,
        /// Android, template and study files as separate choices.
        /// </summary>
        private static string OpenFilter()
        {
            return string.Join("|", new[]
            {
                I18nHelper.GetMessage("PcrFileFilter.Experiment"), I18nHelper.GetMessage("PcrFileFilter.Android"),
                I18nHelper.GetMessage("PcrFileFilter.Template"), I18nHelper.GetMessage("StudyFileFilter")
            });
        }

        /// <summary>
        /// Opens each chosen file in turn; OpenFile handles missing and already-open files one by
        /// one.
        /// </summary>
        private void OpenFiles(string filter)
        {
            foreach (var path in FileNameGetter.GetOpenFileNames(filter))
            {
                OpenFile(path);
            }
        }

        /// <summary>Opens an experiment, tablet, template or gene-study file as a document (a template as a new experiment).</summary>
        public void OpenFile(string path)
        {
            // A missing file is reported and nothing opens.
            if (!File.Exists(path))
            {
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("MainWindow.FileNotExist"));
                return;
            }
            // An open document with the same path, compared without case, is brought to front
            // instead of opened twice; the strings are compared as written, so a path spelled
            // differently does not match.
            var open = AppCommon.PcrDocuments.FirstOrDefault(d => string.Equals(d.FilePath, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                open.IsSelected = true;
                return;
            }
            var ext = Path.GetExtension(path);
            // The extension is matched without case against the localized study extension; a match
            // loads a gene study.
            if (ext.Equals(I18nHelper.GetMessage("PcrFileExt.Study"), StringComparison.OrdinalIgnoreCase))
            {
                Open(PcrDocumentHelper.OpenPcrDocument(GeneStudyFileHelper.Load(path)), path);
                return;
            }
            // Any extension other than the study one is loaded as an experiment file, then told
            // apart as template or experiment.
            var exp = ExperimentFileHelper.Load(path);
            if (ext.Equals(I18nHelper.GetMessage("PcrFileExt.Template"), StringComparison.OrdinalIgnoreCase)
                || ext.Equals(I18nHelper.GetMessage("PcrFileExt.AndroidTemplate"), StringComparison.OrdinalIgnoreCase))
            {
                // A template becomes a new unsaved experiment with no file name, a new timestamp
                // name and the current user. It opens with no path, so opening the same template
                // again is not caught by the already-open check above.
                exp.FileName = null;
                exp.Experiment_Property.Name = NewName();
                exp.Experiment_Property.UserName = UserManager.Instance.LoginUser?.UserName;
                Open(PcrDocumentHelper.OpenPcrDocument(exp), null);
                return;
            }
            Open(PcrDocumentHelper.OpenPcrDocument(exp), path);
        }

        private void Open(PcrDocument doc, string path)
        {
            if (doc == null)
            {
                // No document: too many are open, or the file's experiment type has no document.
                MsgBoxHelper.MsgBox.ShowWarning(AppCommon.PcrDocuments.Count > UIConsts.MaxAvailableDocuments
                    ? I18nHelper.GetMessage("MainWindow.TooManyDocumentsA", UIConsts.MaxAvailableDocuments)
                    : I18nHelper.GetMessage("MainWindow.UnsupportedExperimentType"));
                return;
            }
            // Set before ResetDocumentPath, which reads FilePath and the experiment or study name
            // of the tab in front to fill the title and the path bar.
            doc.FilePath = path;
            ResetDocumentPath();
        }

        /// <summary>
        /// Takes the experiment branch when an experiment view model exists, otherwise the study
        /// one; HasFileDocument keeps SaveAs disabled when neither exists.
        /// </summary>
        private static string DefaultFileName(PcrDocument doc)
        {
            return doc.ExperimentViewModel != null
                ? ExperimentFileHelper.GetSaveFileName(doc.Experiment)
                : GeneStudyFileHelper.GetSaveFileName(doc.StudyViewModel.StudyInfo);
        }

        private void CloseDocument(PcrDocument doc)
        {
            // Only a closeable document is asked to close; when Close returns false the tab stays
            // in place.
            if (doc != null && doc.CloseAble && doc.Close())
            {
                AppCommon.PcrDocuments.Remove(doc);
                // A popup about the closed document (e.g. "run over, save?") would act on it.
                if (MessageManager.Instance.Message?.OwerDocument == doc) MessageManager.Instance.Message = null;
            }
        }

        #endregion

        #region Instrument

        private void SearchAndConnect()
        {
            var window = new SearchInstrument_W();
            // Connects only when the search window returns true and a port name was selected.
            if (ShowDialog(window) == true && !string.IsNullOrEmpty(window.SelectedPortName))
            {
                ConnectInstrumentHelper.ConnectInstrument(window.SelectedPortName);
            }
        }

        // Reads a setting from the instrument and lets its window edit it; writes back what result gives (without result the window's
        // rows write the setting themselves).
        private void EditSetting<T>(Func<T, Window> createWindow, Func<T, Window, object> result = null) where T : new()
        {
            // The read runs inside Instrument too, so a failed read ends in the error message and
            // no window opens.
            Instrument(() =>
            {
                var setting = PcrInstrument.Current.ReadSetting<T>();
                var window = createWindow(setting);
                if (ShowDialog(window) == true && result != null)
                {
                    // result maps the edited setting and its window to the object to write; the
                    // bindings here return the setting itself.
                    PcrInstrument.Current.WriteSetting(result(setting, window));
                }
            });
        }

        // Runs an exchange with the instrument; a refused or broken exchange is shown, not thrown.
        private static void Instrument(Action exchange)
        {
            // Only InvalidOperationException and IOException are caught and shown; any other
            // exception reaches the caller.
            try
            {
                exchange();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        #endregion

        private void ShowTargetLibrary(ExperimentType type)
        {
            // The library editor is created for the given experiment type.
            ShowDialog(new TargetLibrary_W("menu") { TargetLibraryEditor = new TargetLibraryEditor(type) });
        }

        private void ShowAnalysisSettings()
        {
            var doc = CurrentDocument;
            // AnalysisSettings is enabled only with an experiment or study view model, so past the
            // study branch the document has an experiment.
            if (doc.StudyViewModel != null)
            {
                // On OK the study's current sub page reloads, when the main page and its current
                // page support that.
                if (ShowDialog(new GeneStudyAnalysisSetting_W { StudyInfoViewModel = doc.StudyViewModel }) == true)
                {
                    ((doc.MainPage as ISubMainWindowPage)?.CurrentPage as IPcrSubPage)?.Reload();
                }
            }
            else if (doc.Experiment.HasResult())
            {
                // Experiments with results and those without go to different settings windows.
                UIAnalysisHelper.ShowAnalysisSettings(doc);
            }
            else
            {
                UIAnalysisHelper.ShowAnalysisSettingsForNoResult(doc);
            }
        }

        // The negative judgement of the current experiment's assays, as the report pages edit it.
        private void NegativeJudgementSetting()
        {
            // HasExperiment keeps this command disabled whenever exp would be null.
            var exp = CurrentExperiment;
            var window = new NegativeJudgementSetting_W(exp.Detector_Collection) { Detectors = exp.Detector_Collection };
            // Falls back to the helper's default when the experiment stores none; on OK the
            // window's setting is stored on the experiment, even when it is still that default.
            window.DefaultJudgementSetting = exp.AnalysisSetting2.DefaultNegativeJudgementSetting ?? NegativeJudgementHelper.GetDefaultSetting();
            if (ShowDialog(window) == true)
            {
                exp.AnalysisSetting2.DefaultNegativeJudgementSetting = window.DefaultJudgementSetting;
            }
        }

        /// <summary>
        /// Opens the archive folder window with the main window as owner.
        /// </summary>
        private void ArchiveFolder_Click(object sender, RoutedEventArgs e)
        {
            ShowDialog(new ExperimentArchivedDirectory_W());
        }
    }
}
