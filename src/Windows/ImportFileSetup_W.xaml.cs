/*
 * Import dialog that turns its check boxes into ImportFileSetupOptions flags, which the caller
 * reads from ImportSetupOptions once DialogResult is true. Ticking the plate-setting box also
 * ticks target and sample, and unticking either of those clears it, so it is only on when both
 * are.
 */
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// ImportFileSetup_W.xaml 的交互逻辑
    /// </summary>
    public partial class ImportFileSetup_W : Window
    {
        public ImportFileSetupOptions ImportSetupOptions { get; private set; }

        public ImportFileSetup_W()
        {
            InitializeComponent();
            // The main window owns the dialog, so the dialog stays above it.
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// 导入方案文件时，自动选中基本信息
        /// </summary>
        private void cbPlateSetting_Checked(object sender, RoutedEventArgs e)
        {
            cbTarget.IsChecked = true;
            cbSample.IsChecked = true;
        }

        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            if (cbPlateSetting.IsChecked ?? false)
            {
                // Plate setting maps straight to All; target and sample are only looked at
                // otherwise.
                ImportSetupOptions = ImportFileSetupOptions.All;
            }
            else
            {
                if (cbTarget.IsChecked ?? false)
                {
                    ImportSetupOptions = ImportFileSetupOptions.Target;
                }

                if (cbSample.IsChecked ?? false)
                {
                    // Sample is OR-ed onto whatever the Target step left, so ticking both gives
                    // Target | Sample.
                    ImportSetupOptions |= ImportFileSetupOptions.Sample;
                }
            }

            if (cbRunmethod.IsChecked ?? false)
            {
                // Runmethod does not depend on the other boxes and is added to whichever result
                // was built above.
                ImportSetupOptions |= ImportFileSetupOptions.Runmethod;
            }
            
            DialogResult = true;
        }

        private void cbSample_Unchecked(object sender, RoutedEventArgs e)
        {
            cbPlateSetting.IsChecked = false;
        }

        private void cbTarget_Unchecked(object sender, RoutedEventArgs e)
        {
            cbPlateSetting.IsChecked = false;
        }
    }
}
