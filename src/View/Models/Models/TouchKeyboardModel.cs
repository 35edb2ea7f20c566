namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>Whether the on-screen keypads are shown.</summary>
    public class TouchKeyboardModel
    {
        public TouchKeyboardModel(bool isShowKeyboard)
        {
            IsShowKeyboard = isShowKeyboard;
        }

        public bool IsShowKeyboard { get; }
    }
}
