/*
 * Holds two report curve settings: a graph type defaulting to cycle and a plot type defaulting to
 * standard. Each is exposed as its enum and as an int for numeric bindings.
 */
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;




namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    public class RqCurveSettingViewModel : ViewModelBase
    {
        private RqGraphType _graphType = RqGraphType.cycle;
        public RqGraphType GraphType
        {
            get { return _graphType; }
            // Both names are raised so bindings to the enum or its int form refresh together;
            // PlotType does the same for its pair.
            set { _graphType = value;OnPropertyChanged("GraphType");OnPropertyChanged("GraphTypeAsInt"); }
        }
        public int GraphTypeAsInt
        {
            get
            {
                return (int)_graphType;
            }
            set
            {
                GraphType = (RqGraphType)value;
            }
        }

        private RqPlotType _plotType = RqPlotType.standard;
        public RqPlotType PlotType {
            get { return _plotType; }
            set { _plotType = value; OnPropertyChanged("PlotType"); OnPropertyChanged("PlotTypeAsInt"); }
        }
        public int PlotTypeAsInt {
            get {
                return (int)_plotType;
            }
            set {
                PlotType = (RqPlotType)value;
            }
        }
    }
}
