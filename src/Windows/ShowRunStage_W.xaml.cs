/*
 * Shows a list of run stages as panels in spMain, one per stage, each built from a XAML data
 * template chosen by the stage's type. The constructor hands the stage collection to showGrid,
 * which sends each stage to a create method. That method loads a fresh copy of the template
 * through a lazily cached property, binds it to the stage view model and appends it to spMain. The
 * cycle templates also depend on AppCommon.PlateType.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;


namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class ShowRunStage_W : Window
    {
        /// <summary>
        /// Replaced by the caller's collection in the constructor, so this initial empty collection
        /// is never iterated.
        /// </summary>
        private ObservableCollection<RunStageViewModel> runStages = new ObservableCollection<RunStageViewModel>();

        /// <summary>
        /// Lazy cache for the holding-stage template: FindResource runs only on first use and its
        /// result is kept in _holdingDt; FindResource throws if no resource with that key is in
        /// scope.
        /// </summary>
        private DataTemplate holdingDt
        {
            get
            {
                if (this._holdingDt == null)
                {
                    this._holdingDt = (DataTemplate)this.FindResource("holdingDt");
                }
                return this._holdingDt;
            }
        }
        /// <summary>
        /// Picks the 48-plate or 96-plate cycle template by AppCommon.PlateType at first use; the
        /// choice is then cached, so a later change of plate type does not affect this window.
        /// </summary>
        private DataTemplate cycleDt
        {
            get
            {
                if (this._cycleDt == null)
                {
                    if (AppCommon.PlateType== PlateType.Pt48)
                        this._cycleDt = (DataTemplate)this.FindResource("cycleDt48");
                    else
                        this._cycleDt = (DataTemplate)this.FindResource("cycleDt96");
                }
                return this._cycleDt;
            }
        }
        private DataTemplate cycleNoGradDt
        {
            get
            {
                if (this._cycleNoGradDt == null)
                {
                        this._cycleNoGradDt = (DataTemplate)this.FindResource("cycleNoGradDt");
                }
                return this._cycleNoGradDt;
            }
        }
        private DataTemplate meltingDt
        {
            get
            {
                if (this._meltingDt == null)
                {
                    this._meltingDt = (DataTemplate)this.FindResource("meltingDt");
                }
                return this._meltingDt;
            }
        }
        private DataTemplate infiniteDt
        {
            get
            {
                if (this._infiniteDt == null)
                    this._infiniteDt = (DataTemplate)this.FindResource("infiniteDt");
                return this._infiniteDt;
            }
        }

        private DataTemplate _holdingDt = null;
        private DataTemplate _cycleDt = null;
        private DataTemplate _cycleNoGradDt = null;
        private DataTemplate _meltingDt = null;
        private DataTemplate _infiniteDt = null;

        public bool IsEditable = false;

        public ShowRunStage_W(ObservableCollection<RunStageViewModel> rs)
        {
            this.InitializeComponent();
            this.runStages = rs;
            // The stages are read once here; adding or removing stages in the collection
            // afterwards does not add or remove panels.
            this.showGrid();
        }
        private void showGrid()
        {
            foreach (var item in runStages)
            {
                switch (item.StageType)
                {
                    // None and any unlisted stage type add no panel.
                    case RunStageType.None:
                        break;
                    case RunStageType.Cycle:
                        createCycData(item);
                        break;
                    case RunStageType.Holding:
                        createHoldingData(item);
                        break;
                    case RunStageType.Melting:
                        createMeltingData(item);
                        break;
                    case RunStageType.Infinity:
                        createInfiniteData(item);
                        break;
                    default:
                        break;
                }
            }
        }
        private void createCycData(RunStageViewModel rsvm)
        {
            FrameworkElement fe;
            // On 48-well plates the cycleDt property resolves to the cycleDt48 template; on every
            // other plate type the cycleNoGradDt template is used instead, so cycleDt96 is not
            // loaded by this path.
            if (AppCommon.PlateType == PlateType.Pt48)
            {
                fe = cycleDt.LoadContent() as FrameworkElement;
            }
            else
            {
                fe = cycleNoGradDt.LoadContent() as FrameworkElement;
            }
            // LoadContent builds a new element tree on each call, so every stage gets its own
            // panel, and setting DataContext lets the template's bindings read this stage's view
            // model.
            fe.DataContext = rsvm;
            this.spMain.Children.Add(fe);
        }
        private void createHoldingData(RunStageViewModel rsvm)
        {
            FrameworkElement fe = holdingDt.LoadContent() as FrameworkElement;
            fe.DataContext = rsvm;
            this.spMain.Children.Add(fe);
        }
        private void createMeltingData(RunStageViewModel rsvm)
        {
            FrameworkElement fe = meltingDt.LoadContent() as FrameworkElement;
            fe.DataContext = rsvm;
            this.spMain.Children.Add(fe);
        }
        private void createInfiniteData(RunStageViewModel rsvm)
        {
            FrameworkElement fe = infiniteDt.LoadContent() as FrameworkElement;
            fe.DataContext = rsvm;
            this.spMain.Children.Add(fe);
        }
    }
}
