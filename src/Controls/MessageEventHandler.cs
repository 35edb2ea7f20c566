/*
 * Delegate for handlers notified when a popup message closes, given its event args.
 */
using PellaRa.BridaRa.View.Models.Events;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public delegate void PopupMessageCloseEventHandler(PopupMessageCloseEventArgs e);
}
