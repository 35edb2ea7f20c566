/*
 * Delegate for a selection change, passing the selected value as a string.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    public delegate void SelectionChanged(string value);
}
