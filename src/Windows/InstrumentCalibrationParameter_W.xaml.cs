/*
 * Lists the instrument serial numbers from the calibration config service and shows the key/value
 * configuration of the selected one in a grid. Selecting the first number in the constructor loads
 * its data at once through the selection handler. If loading fails, the error is logged and the
 * selection goes back to the previous number.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Microsoft.Win32;
using System;
using System.CodeDom;

namespace PellaRa.BridaRa.View.UI.Windows
{
  /// <summary>
  /// InstrumentCalibrationParameter_W.xaml 的交互逻辑
  /// </summary>
  public partial class InstrumentCalibrationParameter_W : Window
  {

    /// <summary>
    /// Fetched once when the window is created and used for both the serial list and the per-serial
    /// lookups.
    /// </summary>
    IInstrumentCalibrationConfigService service = ServiceHelper.GetInstrumentCalibrationConfigService();
    public InstrumentCalibrationParameter_W()
    {
      InitializeComponent();
      this.Owner = Application.Current.MainWindow;
      this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

      cmbSerialNo.ItemsSource = service.GetSerialNos();
      if (cmbSerialNo.Items.Count > 0)
      {
        // Raises ComboBox_SelectionChanged, which fills the grid for this first entry.
        cmbSerialNo.SelectedIndex = 0;
      }
    }

    

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.AddedItems.Count > 0)
      {
        string serialNo = e.AddedItems[0] as string;

        try
        {
          IEnumerable<KeyValuePair<string, string>> item = service.GetConfigInfos(serialNo);
          dgInfo.ItemsSource = item;
        }
        catch(Exception ex)
        {
          AppHelper.Logger.Error(ex);

          // Putting the previous item back raises this handler again and reloads that item's data;
          // on the first selection there is nothing to go back to.
          if (e.RemovedItems.Count > 0)
          {
            cmbSerialNo.SelectedItem = e.RemovedItems[0];
          }
        }
      }
    }


    private void Button_Click(object sender, RoutedEventArgs e)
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

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
    #endregion
  }
}
