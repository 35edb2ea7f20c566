/*
 * Contract for a paged report control: view update, total count and header height.
 */
namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    public interface IReportPagingControl
    {
        void UpdateView(int index, int count);
        int GetTotalCount();
        double GetHeaderHeight();
    }
}
