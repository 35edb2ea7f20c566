/*
 * Binds a control's touch-screen-keyboard switch to the IsShowKeyboard property of the model from
 * AppCommon.tkm. The Binding is created once and shared by every later call, so all bound controls
 * follow the model captured on the first call, even if the configuration changes afterwards.
 */
using System.Windows;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.UI
{
    public class TouchScreenKeyboardHelper
    {
        private static Binding binding;

        /// <summary>
        /// Always returns true; BindTouchScreenKeyboard does not read it.
        /// </summary>
        public static bool IsShowKeyboard
        {
            get
            {
                return true;
            }
        }

        public static void BindTouchScreenKeyboard(DependencyObject dobj)
        {
            // A null target is ignored and nothing is created.
            if (dobj == null) return;

            if (binding == null)
            {
                binding = new Binding();
                binding.Source = AppCommon.tkm;
                binding.Path = new PropertyPath("IsShowKeyboard");
            }

            BindingOperations.SetBinding(dobj, TouchScreenKeyboard.TouchScreenKeyboardSwitchProperty, binding);
        }
    }
}
