/*
 * Delegate that yields a drag-drop point for a given input element.
 */
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public delegate Point GetDragDropPosition (IInputElement theElement);
}
