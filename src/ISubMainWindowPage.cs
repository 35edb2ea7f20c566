/*
 * Contract for a page host exposing its current page and navigation to the run page.
 */
using PellaRa.BridaRa.View.Models.Models;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI
{
    public interface ISubMainWindowPage
    {
        void NavigateToRun(PcrDocument pcrDoc);

        UserControl CurrentPage { get; }
    }
}
