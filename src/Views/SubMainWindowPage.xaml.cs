/*
 * Hosts one document's pages. Changing the navigator's CurrentPage shows a page. Pages are built
 * on first request from a URI-to-type table and cached per URI. Each new page gets this host and a
 * data context chosen by key. A page shown again is the cached instance, and PageNavigated makes
 * it reload. A busy counter lets nested StartBusy and StopBusy pairs share one indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// The navigator of a document: its page groups on the left, the checked page on the right. Pages are created on first
    /// show from their URI and keep their state; the page state itself lives in the document's PcrPageNavigator.
    /// </summary>
    public partial class SubMainWindowPage : UserControl, ISubMainWindowPage, IPcrMainPage
    {
        /// <summary>
        /// Maps each page URI to the page class built for it. A URI missing here gives no page, so
        /// Show leaves the current page in place.
        /// </summary>
        private static readonly Dictionary<string, Type> PageTypes = new Dictionary<string, Type>
        {
            { UIConsts.Uri_Setup_BaseInfoPage, typeof(SetupBaseInfo_P) },
            { UIConsts.Uri_Setup_SampleInfoPage, typeof(SetupSampleInfo_P) },
            { UIConsts.Uri_Setup_PlateSettingPage, typeof(SetupPlateSetting_P) },
            { UIConsts.Uri_Setup_RunMethodPage, typeof(SetupRunMethod_P) },
            { UIConsts.Uri_RunFlrGraphPage, typeof(RunFlrGraph_P) },
            { UIConsts.Uri_RunTemperaturePage, typeof(RunTemperature_P) },
            { UIConsts.Uri_RunRunMethodPage, typeof(RunRunning_P) },
            { UIConsts.Uri_Analysis_CtCurvePage, typeof(AnalysisCtCurve_P) },
            { UIConsts.Uri_Analysis_StandardCurvePage, typeof(AnalysisStandardCurve_P) },
            { UIConsts.Uri_Analysis_MeltCurvePage, typeof(AnalysisMeltCurve_P) },
            { UIConsts.Uri_Analysis_HighMeltCurvePage, typeof(AnalysisHighMeltCurve_P) },
            { UIConsts.Uri_Analysis_AnalysisSnpPage, typeof(AnalysisSnp_P) },
            { UIConsts.Uri_Analysis_AnalysisRelativePage, typeof(AnalysisRelative_P) },
            { UIConsts.Uri_Report_ReportDesignPage, typeof(Inspection_P) },
            { UIConsts.Uri_Report_QcSummaryReportPage, typeof(QcSummaryReport_P) },
            { UIConsts.Uri_Report_MeltCurveReportPage, typeof(MeltCurveReport_P) },
            { UIConsts.Uri_Report_Custom1Page, typeof(Custom1Report_P) },
            { UIConsts.Uri_GeneStudy_SetupPage, typeof(GeneStudySetup_P) },
            { UIConsts.Uri_GeneStudy_AnalysisPage, typeof(GeneStudyAnalysis_P) },
        };

        /// <summary>
        /// Pages already built, keyed by URI. They live as long as this host, so a page keeps its
        /// state between visits.
        /// </summary>
        private readonly Dictionary<string, UserControl> pages = new Dictionary<string, UserControl>();
        private readonly PcrPageNavigator navigator;
        /// <summary>
        /// StartBusy calls not yet matched by StopBusy. The indicator stays up until this is back
        /// to zero.
        /// </summary>
        private int busyCount;

        public SubMainWindowPage(ICollection<PageGroup> pageGroups, PcrDocument document)
        {
            InitializeComponent();
            BaseDocument = document;
            navigator = new PcrPageNavigator(pageGroups);
            // The document gets the navigator and this host before any page exists, because pages
            // reach the document through MainPage.BaseDocument.
            document.PcrPageNavigator = navigator;
            document.MainPage = this;
            DataContext = navigator;
            navigator.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(PcrPageNavigator.CurrentPage)) Show(navigator.CurrentPage);
            };
            // Shows the first page on Loaded if no CurrentPage change has shown one yet. Later
            // Loaded events do nothing once a page is shown.
            Loaded += (s, e) => { if (CurrentPage == null) Show(navigator.CurrentPage); };
        }

        public PcrDocument BaseDocument { get; }

        public UserControl CurrentPage { get; private set; }

        /// <summary>Brings the document forward on its run pages.</summary>
        public void NavigateToRun(PcrDocument pcrDoc)
        {
            navigator.NavigateToOtherDocument(pcrDoc, UIConsts.GroupName_ProgramRunning, UIConsts.Uri_RunFlrGraphPage);
        }

        public void StartBusy(string message)
        {
            busyCount++;
            busy.BusyContent = string.IsNullOrEmpty(message) ? I18nHelper.GetMessage("WaitBox.PleaseWait") : message;
            busy.IsBusy = true;
        }

        public void StopBusy()
        {
            // Clamped at zero. For example, Stop, Start, Start, Stop gives 0, 1, 2, 1, so the
            // indicator stays shown. Unclamped it would give -1, 0, 1, 0 and hide the indicator
            // while a StartBusy is still open.
            busyCount = Math.Max(0, busyCount - 1);
            busy.IsBusy = busyCount > 0;
        }

        private void Page_Click(object sender, RoutedEventArgs e)
        {
            var page = (PageInfo)((FrameworkElement)sender).DataContext;
            if (page == navigator.CurrentPage) return;
            // Either page can veto the switch: the page now shown, for instance to push its edits,
            // and the target. GetPage builds the target here if it was never shown, so the
            // target's check runs on a page with its host and data context set.
            if (CurrentPage is IPcrSubPage current && !current.RequireNavigateOut()) return;
            if (GetPage(page) is IPcrSubPage target && !target.RequireNavigateIn()) return;
            navigator.CheckPage(page);
        }

        private void Show(PageInfo info)
        {
            var page = info == null ? null : GetPage(info);
            // Asking for the page already shown does nothing, so that page does not reload.
            if (page == null || page == CurrentPage) return;
            CurrentPage = page;
            pageHost.Content = page;
            (page as IPcrSubPage)?.PageNavigated();
        }

        private UserControl GetPage(PageInfo info)
        {
            if (pages.TryGetValue(info.PageUri, out var page)) return page;
            if (!PageTypes.TryGetValue(info.PageUri, out var type)) return null;
            // Every page type in the table needs a public parameterless constructor.
            page = (UserControl)Activator.CreateInstance(type);
            if (page is IPcrSubPage sub)
            {
                // MainPage is set first: the page reaches its document through it, and
                // PcrSubPage's setter subscribes to AnalysisSuccess at that moment.
                sub.MainPage = this;
                sub.Data_Context = GetDataContext(info.DataContextKey);
            }
            // Only pages from the table are cached, so an unknown URI is looked up again on every
            // call.
            pages[info.PageUri] = page;
            return page;
        }

        /// <summary>The page view model named by the key (its type's full name); the experiment (or study) view model without one.</summary>
        private object GetDataContext(string key)
        {
            var evm = BaseDocument.ExperimentViewModel;
            // A document without an experiment view model gives its study view model to every
            // page.
            if (evm == null) return BaseDocument.StudyViewModel;
            // The key is compared with the full type name of these five view models. A key equal
            // to the plate setting view model's type name gives that model, and a null or
            // unmatched key gives the experiment view model.
            var models = new object[] { evm.BaseInfoViewModel, evm.SampleInfoViewModel, evm.PlateSettingViewModel, evm.RunMethodViewModel, evm.RunInitViewModel };
            return models.FirstOrDefault(m => m.GetType().ToString() == key) ?? evm;
        }
    }
}
