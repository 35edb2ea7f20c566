/*
 * Renders an experiment's run program as a vertical list, one block per stage. UpdateView wraps
 * each program stage in a RunStageViewModel and picks a data template by stage type. It creates an
 * instance with LoadContent, binds the stage as its DataContext and appends it to spMain.
 * Templates are fetched from resources on first use and cached in the backing fields. Stage types
 * without a case are skipped, and each call adds blocks after any already present.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportRunProgramControl.xaml
    /// </summary>
    public partial class ReportRunProgramControl : UserControl
    {
        /// <summary>
        /// Backing fields for the lazily resolved templates; null means the resource has not been
        /// looked up yet.
        /// </summary>
        DataTemplate _holdingDt = null;
        DataTemplate _cycleDt = null;
        DataTemplate _cycleNoGradDt = null;
        DataTemplate _meltingDt = null;
        DataTemplate _infiniteDt = null;

        /// <summary>
        /// Resolves the resource once and reuses it, so each stage block is a fresh LoadContent
        /// copy of the same template.
        /// </summary>
        private DataTemplate holdingDt
        {
            get
            {
                if (_holdingDt == null)
                    _holdingDt = (DataTemplate)this.FindResource("holdingDt");
                return _holdingDt;
            }
        }

        private DataTemplate cycleDt
        {
            get
            {
                if (_cycleDt == null)
                    _cycleDt = (DataTemplate)this.FindResource("cycleDt");
                return _cycleDt;
            }
        }

        private DataTemplate cycleNoGradDt
        {
            get
            {
                if (_cycleNoGradDt == null)
                    _cycleNoGradDt = (DataTemplate)this.FindResource("cycleNoGradDt");
                return _cycleNoGradDt;
            }
        }

        private DataTemplate meltingDt
        {
            get
            {
                if (_meltingDt == null)
                    _meltingDt = (DataTemplate)this.FindResource("meltingDt");
                return _meltingDt;
            }
        }

        private DataTemplate infiniteDt
        {
            get
            {
                if (_infiniteDt == null)
                    _infiniteDt = (DataTemplate)this.FindResource("infiniteDt");
                return _infiniteDt;
            }
        }

        public ReportRunProgramControl()
        {
            InitializeComponent();
        }

        public void UpdateView(ExperimentViewModel experModel)
        {
            RunStageViewModel[] stages = experModel.RunMonitorViewModel.RunInfoViewModel.Program.Stages.Select(x => new RunStageViewModel(x)).ToArray();
            foreach (RunStageViewModel rsvm in stages)
            {
                // Blocks keep program order, since each builder appends to spMain in loop order.
                switch (rsvm.StageType)
                { 
                    case  RunStageType.Holding:
                        createHoldingData(rsvm); break;
                    case RunStageType.Cycling:
                        createCycData(rsvm); break;
                    case RunStageType.Melting:
                        createMeltingData(rsvm); break;
                    case RunStageType.Infinite:
                        createInfiniteData(rsvm); break;
                }
            }
            // Only the first block loses its margin, so the list starts flush with the top while
            // later blocks keep their spacing.
            if (spMain.Children.Count > 0)
                (spMain.Children[0] as FrameworkElement).Margin = new Thickness(0);
        }

        private void createCycData(RunStageViewModel rsvm)
        {
            FrameworkElement ctrlCycleDt;
            // A 48-well plate uses the template named cycleDt; every other plate type uses
            // cycleNoGradDt.
            if (AppCommon.PlateType == PlateType.Pt48)
                ctrlCycleDt = cycleDt.LoadContent() as FrameworkElement;
            else
                ctrlCycleDt = cycleNoGradDt.LoadContent() as FrameworkElement;
            ctrlCycleDt.DataContext = rsvm;
            spMain.Children.Add(ctrlCycleDt);
        }

        /// <summary>
        /// Holding, melting and infinite stages follow the same load, bind and append steps,
        /// without a plate check.
        /// </summary>
        private void createHoldingData(RunStageViewModel rsvm)
        {
            FrameworkElement ctrlDt = holdingDt.LoadContent() as FrameworkElement;
            ctrlDt.DataContext = rsvm;
            spMain.Children.Add(ctrlDt);
        }

        private void createMeltingData(RunStageViewModel rsvm)
        {
            FrameworkElement ctrlMeltingDt = meltingDt.LoadContent() as FrameworkElement;
            ctrlMeltingDt.DataContext = rsvm;
            spMain.Children.Add(ctrlMeltingDt);
        }

        private void createInfiniteData(RunStageViewModel rsvm)
        {
            FrameworkElement ctrlDt = infiniteDt.LoadContent() as FrameworkElement;
            ctrlDt.DataContext = rsvm;
            spMain.Children.Add(ctrlDt);
        }
    }
}
