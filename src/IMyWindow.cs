/*
 * Minimal window contract: an owner and a modal ShowDialog, named like WPF Window's members.
 */
using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public interface IMyWindow
    {
        Window Owner { get; set; }
        bool? ShowDialog();
    }
}
