/*
 * Plot minimum intensity menu contexts: run, analysis quan plot, analysis melt plot.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    public enum MenuPlotMinIntensityKind
    {
        Run = 0,
        AnalysisQuanPlot = 1,
        AnalysisMeltPlot = 2
    }
}
