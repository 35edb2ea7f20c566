using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI
{
    /// <summary>The Text of the control a keypad edits (TextBox, ComboBox, toolkit up-downs): read when the keypad opens, written back by OK.</summary>
    internal static class KeypadText
    {
        public static string Get(Control control)
        {
            return control?.GetType().GetProperty("Text", typeof(string))?.GetValue(control, null) as string;
        }

        public static void Set(Control control, string text)
        {
            var property = control?.GetType().GetProperty("Text", typeof(string));
            if (property != null && property.CanWrite) property.SetValue(control, text, null);
        }
    }
}
