/*
 * Shows a well tile with its name and, when set, its sample ID, taken from the bound
 * AnalysisResultWellViewModel. Setting WellDetail refreshes the texts. The first Loaded event that
 * finds a well subscribes to the well view model's PropertyChanged, so later sample ID edits
 * update the tile. After that first load, each change of WellDetail moves the subscription from
 * the old well to the new one.
 */
using PellaRa.BridaRa.View.Models.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Interaction logic for PadWellNew.xaml
    /// </summary>
    public partial class PadWellNew : UserControl
    {
        public static readonly DependencyProperty WellDependency =
            DependencyProperty.Register("WellDetail", typeof(AnalysisResultWellViewModel), typeof(PadWellNew)
            , new PropertyMetadata(null, ContentChangedCallback)
            , null);
        /// <summary>
        /// Stays true until Loaded has subscribed once; before that, WellDetail changes only
        /// refresh the texts and leave subscribing to Border_Loaded.
        /// </summary>
        private bool _isFristLoad = true;
        public PadWellNew()
        {
            InitializeComponent();
        }

        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the tile re-enters the visual tree; the flag keeps the
            // handler from being attached a second time.
            if (!_isFristLoad) 
                return;
            // With no well yet, the flag stays true so a later Loaded can still subscribe.
            if (WellDetail == null)
            {
                return;
            }
            RegEvetns();
            _isFristLoad = !_isFristLoad;
        }

        public AnalysisResultWellViewModel WellDetail
        {
            get { return (AnalysisResultWellViewModel)GetValue(WellDependency); }
            set { SetValue(WellDependency, value); }
        }

        private static void ContentChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            // Once the handler is attached it moves with the bound well, and a null well leaves
            // the tile as it is.
            var control = (PadWellNew)property;
            if (!control._isFristLoad)
            {
                var oldWell = args.OldValue as AnalysisResultWellViewModel;
                if (oldWell != null)
                    oldWell.WellViewModel.PropertyChanged -= control.WellDetail_PropertyChanged;
                if (control.WellDetail != null)
                    control.RegEvetns();
            }
            if (control.WellDetail == null)
                return;
            control.setDataContext();
        }

        private void setDataContext()
        {
            txbWellName.Text = WellDetail.WellViewModel.WellName;
            
            // The sample panel is shown for a well with a sample ID and hidden otherwise.
            if (WellDetail.WellViewModel.SampleId != string.Empty && WellDetail.WellViewModel.SampleId != null)
            {
                txbSampleId.Text = WellDetail.WellViewModel.SampleId;
                stackPanelSample.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanelSample.Visibility = Visibility.Collapsed;
            }
        }

        private void RegEvetns()
        {
            //重新绑定sample更改事件
            WellDetail.WellViewModel.PropertyChanged += WellDetail_PropertyChanged;
        }

        private void WellDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change rechecks only the sample ID; the well name text is not refreshed
            // here.
            if (WellDetail.WellViewModel.SampleId != string.Empty && WellDetail.WellViewModel.SampleId != null)
            {
                txbSampleId.Text = WellDetail.WellViewModel.SampleId;
                stackPanelSample.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanelSample.Visibility = Visibility.Collapsed;
            }
        }
    }
}
