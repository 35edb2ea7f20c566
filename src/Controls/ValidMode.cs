/*
 * Validation timing (property change or lost focus) and how an invalid value is reset.
 */
namespace PellaRa.BridaRa.View.UI.Controls
{
    public enum ValidTrigger
    {
        propertyChanged,
        lostFocus
    }

    public enum ValidValueResetMode
    {
        MinOrMaxValue,
        LastValidValue
    }
}
