/*
 * Lets the user view and change the experiment archive folder in a modal dialog. The text box
 * starts with the configured folder, and the browse button can replace it with a folder picked in
 * a folder browser. OK saves a non-empty value to user configuration and closes with a true
 * result. Cancel closes with false and saves nothing.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// ExperimentArchivedDirectory_W.xaml 的交互逻辑
    /// </summary>
    public partial class ExperimentArchivedDirectory_W : Window
    {
        public ExperimentArchivedDirectory_W()
        {
            InitializeComponent();

            // Uses the main window as owner so that CenterOwner has a window to center on.
            if (Owner == null) Owner = System.Windows.Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            txtArchivedDirectory.Text = AppHelper.UserConfig.ExperimentArchivedDirectory;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // An empty box leaves the stored folder unchanged, but the dialog still reports true.
            if (!string.IsNullOrEmpty(txtArchivedDirectory.Text))
                AppHelper.UserConfig.Set("experiment_archived_directory", txtArchivedDirectory.Text);
            this.Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void btnChangeArchivedDirectory_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens at the folder currently in the box and writes back only when it
            // returns OK.
            using (var dialog = new FolderBrowserDialog
            {
                SelectedPath = txtArchivedDirectory.Text,
                ShowNewFolderButton = true,
                Description = I18nHelper.GetMessage("ExperimentArchivedDirectoryWindow.BrowserDialogDescription")
            })
            {
                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtArchivedDirectory.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
