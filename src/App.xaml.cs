/*
 * Starts the WPF program. If the single-copy check hands the file to a running copy, this one
 * shuts down. Otherwise it sets the thread culture and sends unhandled dispatcher exceptions to
 * one processor. It then installs the program's message box and wait box and registers factories
 * for the home page, the sub-window page and the auto-gain well window with ControlCreator. Last,
 * it shows the main window.
 */
using System.Collections.Generic;
using System.Windows;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Views;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A second start with a file hands the file to the running copy and ends here.
            if (!FileAssociationHelper.ProcessBeforeStartup())
            {
                Shutdown();
                // Shutdown does not end this method, so the return keeps the closing copy from
                // running the rest of the startup.
                return;
            }
            AppStartupService.SetCurrentThreadCulture();
            DispatcherUnhandledException += (s, args) => UnhandledExceptionProcessor.ProcessException(args);

            PellaRa.BridaRa.MsgBoxHelper.MsgBox.Instance = new CustomizeMsgBox();
            WaitBoxHelper.WaitBox.Creator = () => new WaitBox_W();

            ControlCreator.RegistryCreator<IHomePage>(() => new Home_P());
            // The factory gets untyped arguments and casts them, so a caller must pass a
            // collection of PageGroup and a PcrDocument.
            ControlCreator.RegistryCreator<ISubMainWindowPage>((groups, doc) => new SubMainWindowPage((ICollection<PageGroup>)groups, (PcrDocument)doc));
            ControlCreator.RegistryCreator<ISelectAutoGainWellWindow>(() => new SelectAutoGainWell_W());

            var window = new MainWindow();
            MainWindow = window;
            window.Show();
        }
    }
}
