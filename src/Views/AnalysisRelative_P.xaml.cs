/*
 * Shows the relative quantification of the current experiment. Each Reload builds one
 * RqResultViewModel and gives it to both the chart and the table. Rows picked in the table decide
 * which bars the chart shows. When there are no SD results, the message says which of the
 * reference sample or the endogenous control is missing.
 */
using System.Linq;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Relative quantification: the RQ chart and the RQ table; rows picked in the table are the bars shown.</summary>
    public partial class AnalysisRelative_P : PcrSubPage
    {
        public AnalysisRelative_P()
        {
            InitializeComponent();
            var zoomer = new GridCellZoomer(new GridCellZoomer.ZoomCellPosition(mainGrid, 1, 0));
            relative.OnZoomIn += (s, e) => zoomer.ZoomIn();
            relative.OnZoomOut += (s, e) => zoomer.ZoomOut();
            // Null entries in the table's selection are dropped before the chart gets the list.
            table.ReslutSelectChanged += (s, e) => relative.ShowHiddenBarChart(e.Selected.Where(i => i != null).ToList());
        }

        public override bool RequireNavigateIn() => Experiment.HasQuanResult();

        public override void Reload()
        {
            var rq = new RqResultViewModel(Experiment);
            relative.RqResult = rq;
            table.RqResult = rq;
            // An empty message means there are results. Without results, a missing reference
            // sample id is reported first; otherwise the endogenous control is named.
            txtMessage.Text = rq.Result.SdResults.Count > 0 ? ""
                : string.IsNullOrEmpty(rq.Setting?.ReferenceSampleId) ? I18nHelper.GetMessage("Analysis.NoReferenceSample")
                : I18nHelper.GetMessage("Analysis.NoEndogenousControl");
        }
    }
}
