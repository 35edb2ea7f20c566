/*
 * Preset button sets for a popup message, from a single OK through combinations to none, close or
 * custom.
 */
using PellaRa.BridaRa.View.Models.Events;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public enum DefaultPopupButtonType
    {
        OK = 0,
        OKCancel = 1,
        Yes = 2,
        YesNo = 3,
        YesNoCanel = 4,
        None = 5,
        Close = 6,
        Custom = 7
    }
}
