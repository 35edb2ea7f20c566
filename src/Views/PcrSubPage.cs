using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Base of the document pages: the navigator sets MainPage and Data_Context, calls PageNavigated each time the page is
    /// shown (the page then reloads from the document), and the page reloads again after each analysis while it is shown.
    /// </summary>
    public abstract class PcrSubPage : UserControl, IPcrSubPage
    {
        private IPcrMainPage mainPage;

        public IPcrMainPage MainPage
        {
            get { return mainPage; }
            set
            {
                mainPage = value;
                if (ExperimentViewModel != null)
                    ExperimentViewModel.AnalysisSuccess += (s, e) => { if (IsLoaded) Reload(); };
            }
        }

        public object Data_Context
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        protected PcrDocument Document => MainPage?.BaseDocument;
        protected ExperimentViewModel ExperimentViewModel => Document?.ExperimentViewModel;
        protected Experiment Experiment => Document?.Experiment;

        public void PageNavigated()
        {
            Reload();
        }

        public virtual bool RequireNavigateIn() => true;

        /// <summary>Pages with edits in progress push them into the experiment before another page is shown.</summary>
        public virtual bool RequireNavigateOut() => true;

        public abstract void Reload();
    }
}
