using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>The home page, always the first document: new experiments of each kind, open a file.</summary>
    public partial class Home_P : UserControl, IHomePage
    {
        public Home_P()
        {
            InitializeComponent();
            foreach (var kind in MainWindow.NewExperimentKinds)
            {
                panelNew.Children.Add(new Button { Content = kind.Text, Command = ManagedDocumentCommands.NewDocument, CommandParameter = kind });
            }
        }
    }
}
