namespace PellaRa.BridaRa
{
    public enum MsgBoxResult
    {
        Yes,
        No,
        Cancel,
        OK
    }

    /// <summary>The message box behind the MsgBox façades (the program sets a WPF dialog).</summary>
    public interface IMsgBox
    {
        void ShowError(string message);
        void ShowWarning(string message);
        void ShowInformation(string message);
        MsgBoxResult ShowYesNo(string message);
        MsgBoxResult ShowYesNoCancel(string message);
        MsgBoxResult ShowOkCancel(string message);
        void ShowOther(string message, object flag);
    }
}
