/*
 * Identifies one popup button, including Custom and None.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    public enum PopupButtons
    {
        OK,
        Cancel,
        Yes,
        No,
        None,
        Close,
        Custom
    }
}
