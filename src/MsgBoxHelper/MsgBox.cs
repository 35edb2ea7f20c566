/*
 * Routes every message-box call to one IMsgBox, whichever of the three MsgBox classes the caller
 * names. The two outer classes pass each call on unchanged to the inner class. The inner class
 * reads Instance through Box on every call, so Instance must be assigned before the first message
 * is shown. Results come back as the single PellaRa.BridaRa.MsgBoxResult enum, so values from any
 * entry point compare equal.
 */
using System;
using PellaRa.BridaRa;

// The code reaches the message box through three namespaces named MsgBoxHelper; all forward to the one IMsgBox set at start.
namespace PellaRa.BridaRa.MsgBoxHelper
{
    public static class MsgBox
    {
        /// <summary>The message box behind every MsgBox call (set by the App at start).</summary>
        public static IMsgBox Instance { get; set; }

        /// <summary>
        /// Read fresh on each call rather than cached. Replacing Instance takes effect on the next
        /// call, and setting it back to null makes every later call throw.
        /// </summary>
        internal static IMsgBox Box => Instance ?? throw new InvalidOperationException("No message box has been set.");

        public static void ShowError(string message) => Box.ShowError(message);
        public static void ShowWarning(string message) => Box.ShowWarning(message);
        public static void ShowInformation(string message) => Box.ShowInformation(message);
        public static MsgBoxResult ShowYesNo(string message) => Box.ShowYesNo(message);
        public static MsgBoxResult ShowYesNoCancel(string message) => Box.ShowYesNoCancel(message);
        public static MsgBoxResult ShowOkCancel(string message) => Box.ShowOkCancel(message);
        /// <summary>
        /// The flag goes through as a plain object; only the IMsgBox implementation gives it
        /// meaning.
        /// </summary>
        public static void ShowOther(string message, object flag) => Box.ShowOther(message, flag);
    }
}

namespace PellaRa.BridaRa.View.UI.MsgBoxHelper
{
    using Target = PellaRa.BridaRa.MsgBoxHelper.MsgBox;

    /// <summary>
    /// Inside this namespace the name MsgBox means this class itself, so the Target alias is what
    /// reaches the inner class.
    /// </summary>
    public static class MsgBox
    {
        public static void ShowError(string message) => Target.ShowError(message);
        public static void ShowWarning(string message) => Target.ShowWarning(message);
        public static void ShowInformation(string message) => Target.ShowInformation(message);
        public static PellaRa.BridaRa.MsgBoxResult ShowYesNo(string message) => Target.ShowYesNo(message);
        public static PellaRa.BridaRa.MsgBoxResult ShowYesNoCancel(string message) => Target.ShowYesNoCancel(message);
        public static PellaRa.BridaRa.MsgBoxResult ShowOkCancel(string message) => Target.ShowOkCancel(message);
        public static void ShowOther(string message, object flag) => Target.ShowOther(message, flag);
    }

    /// <summary>For code that writes MsgBoxHelper.MsgBoxResult.X: the values of the one MsgBoxResult enum.</summary>
    public static class MsgBoxResult
    {
        /// <summary>
        /// Enum members are compile-time constants, so these can be const and used in switch cases;
        /// each equals the enum member of the same name.
        /// </summary>
        public const PellaRa.BridaRa.MsgBoxResult Yes = PellaRa.BridaRa.MsgBoxResult.Yes;
        public const PellaRa.BridaRa.MsgBoxResult No = PellaRa.BridaRa.MsgBoxResult.No;
        public const PellaRa.BridaRa.MsgBoxResult Cancel = PellaRa.BridaRa.MsgBoxResult.Cancel;
        public const PellaRa.BridaRa.MsgBoxResult OK = PellaRa.BridaRa.MsgBoxResult.OK;
    }
}

namespace MsgBoxHelper
{
    using PellaRa.BridaRa;
    using Target = PellaRa.BridaRa.MsgBoxHelper.MsgBox;

    public static class MsgBox
    {
        public static void ShowError(string message) => Target.ShowError(message);
        public static void ShowWarning(string message) => Target.ShowWarning(message);
        public static void ShowInformation(string message) => Target.ShowInformation(message);
        /// <summary>
        /// MsgBoxResult resolves to PellaRa.BridaRa.MsgBoxResult through the using directive inside
        /// this namespace.
        /// </summary>
        public static MsgBoxResult ShowYesNo(string message) => Target.ShowYesNo(message);
        public static MsgBoxResult ShowYesNoCancel(string message) => Target.ShowYesNoCancel(message);
        public static MsgBoxResult ShowOkCancel(string message) => Target.ShowOkCancel(message);
        public static void ShowOther(string message, object flag) => Target.ShowOther(message, flag);
    }
}
