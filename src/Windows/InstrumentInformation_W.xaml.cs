/*
 * Shows read-only facts about one instrument: running state, port, serial number, firmware version
 * and total run time. The text fields are filled as soon as InstrumentInfo is assigned.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using PellaRa.BridaRa.View.Models;
using System;

namespace PellaRa.BridaRa.View.UI.Windows
{
  /// <summary>
  /// InstrumentInformation_W.xaml 的交互逻辑
  /// </summary>
  public partial class InstrumentInformation_W : Window
  {
    public InstrumentInformation_W()
    {
      InitializeComponent();
      this.Owner = Application.Current.MainWindow;
      this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
    }

    private InstrumentInfo _InstrumentInfo;
    public InstrumentInfo InstrumentInfo
    {
      get
      {
        return _InstrumentInfo;
      }
      set
      {
        _InstrumentInfo = value;
        // The controls exist after the constructor, so assigning here updates the display at once;
        // a null value is not handled.
        initCtrlDisplay();
      }
    }

    private void initCtrlDisplay()
    {

      if (_InstrumentInfo.IsRunning)
      {
        txbIsRunning.Text = I18nHelper.GetMessage("Yes");
      }
      else
      {
        txbIsRunning.Text = I18nHelper.GetMessage("No");
      }
      txbPortName.Text = _InstrumentInfo.PortName;
      // Splits total minutes into whole hours and the remaining minutes: 125 minutes gives 2 hours
      // and 5 minutes.
      TimeSpan ts = TimeSpan.FromMinutes(_InstrumentInfo.RunMinutes);
      txbRunMinutes.Text = I18nHelper.GetMessage("InstrumentInformationWindow.HasRunTimeFormat", (int)ts.TotalHours, (ts.Minutes));
      txbSerialNo.Text = _InstrumentInfo.SerialNo;
      txbFirmwareVersion.Text = _InstrumentInfo.FirmwareVersion;
    }


    private void Button_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    #region   Custom Command

    private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
      {
        this.DragMove();
      }
    }

    #endregion
  }
}
