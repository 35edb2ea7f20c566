/*
 * Selection modes: rectangular selection or custom selection.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
	public enum SelectionMode
	{
		RectSelect,
		CustomSelect
	}
}
