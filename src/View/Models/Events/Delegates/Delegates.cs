namespace PellaRa.BridaRa.View.Models.Events.Delegates
{
    public delegate void NoArgDelegate();
    public delegate void OneArgDelegate<T>(T arg);
    public delegate void TwoArgDelegate<T1, T2>(T1 arg1, T2 arg2);
}

namespace PellaRa.BridaRa.View
{
    /// <summary>
    /// The same delegates reached as <c>Delegates.X</c> from files that import only the parent
    /// namespaces (a class here, since the namespace form cannot be reached from there).
    /// </summary>
    public static class Delegates
    {
        public delegate void NoArgDelegate();
        public delegate void OneArgDelegate<T>(T arg);
        public delegate void TwoArgDelegate<T1, T2>(T1 arg1, T2 arg2);
    }
}
