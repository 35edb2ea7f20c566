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
            // Only "GraphTypeAsInt" is raised here, so bindings to the int form refresh whenever
            // the enum changes through either property.
            set { _graphType = value;OnPropertyChanged("GraphTypeAsInt"); }
        }
        /// <summary>
        /// Integer view of GraphType; the setter casts without range checks, so any int becomes an
        /// AmpGraphType value.
        /// </summary>
        public int GraphTypeAsInt {
            get{ return (int)_graphType; }
            set {
                GraphType = (AmpGraphType)value;
            }
        }
    }

}
