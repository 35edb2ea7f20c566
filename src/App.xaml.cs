using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public partial class App : Application
    {
    }
}
