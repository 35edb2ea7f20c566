/*
 * Navigation behavior choices: the default behavior, or select.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    public enum NavigationBehavior
    {
        Default,
        Select
    }
}
