/*
 * Shows a relative graph in a consolidated report: the constructor strips the plotter's built-in
 * controls and wraps the plotter in a RelativeGraphHelper, and UpdateView redraws it from the
 * experiment using the chosen plot and graph types, then fills the legend.
 */
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportRelativeControl.xaml
    /// </summary>
    public partial class ReportRelativeControl
    {
        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set { _experimentViewModel = value; }
        }

        private RelativeGraphHelper _graphHelper = null;
        public ReportRelativeControl()
        {
            InitializeComponent();
            Helper.RemoveSysControlsFromGraph(this.plotter);
            _graphHelper = new RelativeGraphHelper(plotter);
        }

        public void UpdateView(RqCurveSettingViewModel viewSetting)
        {
            // ExperimentViewModel must be set before this call; Reset runs before Initialize so
            // each update starts from a cleared helper.
            _graphHelper.Reset();
            _graphHelper.Initialize(new RqResultViewModel(this.ExperimentViewModel.Experiment), viewSetting.PlotType, viewSetting.GraphType);
            _graphHelper.ShowGraphLegend(ctrlLegend);
        }
    }
}
