namespace PellaRa.BridaRa.WaitBoxHelper
{
    /// <summary>The value work done behind a busy indicator produced, as an asynchronous result's state carries it.</summary>
    public class BusyExecReslut<T>
    {
        public T Result { get; set; }
    }
}
