/*
 * Holds the amplification graph type chosen for reports, defaulting to cycle, as both the enum and
 * an int for numeric bindings.
 */
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;




namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    public class AmpCurveSettingViewModel : ViewModelBase
    {
        private AmpGraphType _graphType = AmpGraphType.cycle;
        public AmpGraphType GraphType
        {
            get { return _graphType; }
            // Both forms are raised, so bindings to either refresh whenever the enum changes.
            set { _graphType = value;OnPropertyChanged("GraphType");OnPropertyChanged("GraphTypeAsInt"); }
        }
        public int GraphTypeAsInt {
            get{ return (int)_graphType; }
            set {
                // Routes through GraphType so both notifications fire; the cast accepts any int,
                // even one that is not a defined member.
                GraphType = (AmpGraphType)value;
            }
        }
    }

}
