/*
 * Shows read-only details of an Experiment. Assigning the Experiment property fills the text
 * blocks with its localized type, its run serial number, and whether crosstalk and FlrProportion
 * calibration are enabled. The buttons close the window, and the title bar drags it.
 */
using System.Windows;
using System.Windows.Controls;

using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Interaction logic for FileInfo_W.xaml
    /// </summary>
    public partial class FileInfo_W : Window
    {
        Experiment _exp;
        public Experiment Experiment
        {
            set
            {
                _exp = value;
                // The text blocks are filled only on assignment, so the Experiment must be set
                // after construction, and later changes to its fields are not shown.
                setValues();
            }
            get { return _exp; }
        }

        public FileInfo_W()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        private void setValues()
        {
            this.txbFileType.Text = EnumHelper.GetLocalizationString(Experiment.Experiment_Property.ExperimentType);
            this.txbSerialNo.Text = Experiment.RunInfo.SerialNo;

            // Each calibration flag maps to the localized Have or None text.
            if (Experiment.Calibration.CrosstalkEnabled) this.txbCrosstalk.Text = I18nHelper.GetMessage("Yw.Have");
            else this.txbCrosstalk.Text = I18nHelper.GetMessage("Yw.None");

            if (Experiment.Calibration.FlrProportionEnabled) this.txbFlrProportion.Text = I18nHelper.GetMessage("Yw.Have");
            else this.txbFlrProportion.Text = I18nHelper.GetMessage("Yw.None");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
