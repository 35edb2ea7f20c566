/*
 * Shows and edits a calibration gain setting in a dialog: Reference, Auto or Custom, plus one gain
 * value per channel for Custom. The caller assigns Gain, exper and CanEditGain before the content
 * renders, because Init runs on ContentRendered and reads all three. Ticking a radio button swaps
 * the grid's source: a one-row DataTable whose columns F1..Fn match the grid's binding paths. On
 * OK or Cancel the dialog builds a new CaliGain from the radios and the table, and compares it
 * with the stored one. When they differ it copies the type and values into the existing Gain
 * object, so the caller sees the change through its own reference.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Microsoft.Win32;

using PellaRa.BridaRa.Commons;

using Microsoft.Windows.Controls;

using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.Services;
using MsgBoxHelper;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
  /// <summary>
  /// GainSetting_W.xaml 的交互逻辑
  /// </summary>
  public partial class GainSetting_W : Window
  {
    /// <summary>
    /// Number of channel columns shown. If it is still 0 when Gain is assigned, it takes
    /// Gain.Gains.Length, so a caller wanting fewer columns sets it first.
    /// </summary>
    public int ValidChannelCount { get; set; }


    /// <summary>
    /// Backing table of the Custom grid; edits in the grid land here through its DefaultView, and
    /// getResultCaliGain reads it back.
    /// </summary>
    DataTable customDataTable =null;

    /// <summary>
    /// Makes createCols add the grid columns once, whichever of Init or a Checked handler calls it
    /// first.
    /// </summary>
    bool colCreated = false;

    private CaliGain _gain;
    public CaliGain Gain 
    {
      get { return _gain; }
      set 
      {
        _gain = value;
        if (ValidChannelCount == 0)
          ValidChannelCount = _gain.Gains.Length;
      }
    }

    public Experiment exper { get; set; }

    #region Public Members

    private bool _canEdit;
    public bool CanEditGain
    {
      get { return _canEdit; }
      set { _canEdit = value; }
    }
    #endregion


    #region Initialization
    private void Init()
    {
      // Ticking a radio raises its Checked handler, so the grid is filled here, before the edit
      // state is applied below.
      checkRadioInit(Gain.GainType);

      gridType.IsEnabled = CanEditGain;
      controlDisplay(CanEditGain);

      createCols();
      // These static commands give every IntegerUpDown class-level Up/Down key bindings that step
      // its Value by 1.
      m_IntIncreaseCommand = new RoutedCommand("IntIncreaseCommand", typeof(IntegerUpDown));
      CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown), new CommandBinding(m_IntIncreaseCommand, OnIncreaseCommandInt));
      CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown), new InputBinding(m_IntIncreaseCommand, new KeyGesture(Key.Up)));

      m_IntDecreaseCommand = new RoutedCommand("IntDecreaseCommand", typeof(IntegerUpDown));
      CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown), new CommandBinding(m_IntDecreaseCommand, OnDecreaseCommandInt));
      CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown), new InputBinding(m_IntDecreaseCommand, new KeyGesture(Key.Down)));
    }

    private void controlDisplay(bool canEdit)
    {
      if (canEdit)
      {
      }
      else
      {
        // In read-only mode the type cannot be switched and Cancel is hidden, leaving OK as the
        // only exit.
        rdbCustom.IsEnabled = false;
        rdbReference.IsEnabled = false;
        rdbAuto.IsEnabled = false;
        btnCancel.Visibility = Visibility.Collapsed;
      }

      // When ThemeHelper.IsCalvetix() is true, Reference stays disabled even while editing.
      if (ThemeHelper.IsCalvetix())
      {
        rdbReference.IsEnabled = false;
      }

      // Only ever turns read-only on here; read-only already set elsewhere is kept.
      dgGain.IsReadOnly = dgGain.IsReadOnly || (!canEdit);
    }

    #endregion
    public GainSetting_W()
    {
      InitializeComponent();
      this.Owner = Application.Current.MainWindow;
      this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

      this.ContentRendered += GainSettingWindow_ContentRendered; ;

    }

    private void GainSettingWindow_ContentRendered(object sender, System.EventArgs e)
    {
      this.Init();
    }

    #region Method
    /// <summary>
    /// Builds a fresh CaliGain from the ticked radio; only Custom carries gain values, read from
    /// customDataTable.
    /// </summary>
    private CaliGain getResultCaliGain()
    {
      CaliGain gain = new CaliGain();
      if (rdbReference.IsChecked == true)
      {
        gain.GainType = GainType.Reference;
      }
      else if (rdbCustom.IsChecked == true)
      {
        gain.GainType = GainType.Custom;
        gain.Gains = convertTable2Array(customDataTable);
      }
      else if (rdbAuto.IsChecked == true)
      {
        gain.GainType = GainType.Auto;
      }
      return gain;
    }

    /// <summary>
    /// Result length follows Gain.Gains, but only the first ValidChannelCount entries are read from
    /// the row, so the rest stay 0. A cell that does not parse as a byte gives 0: "12" gives 12,
    /// "300" and "abc" give 0. A missing table, or one without exactly one row, yields all zeros.
    /// </summary>
    private byte[] convertTable2Array(DataTable dt)
    {
      byte[] gains = new byte[Gain.Gains.Length];
      if (dt == null || dt.Rows.Count != 1)
      {
        for (int i = 0; i < gains.Length; i++)
        {
          gains[i] = 0;
        }
        return gains;
      }

      DataRow dr = dt.Rows[0];
      for (int i = 0; i < ValidChannelCount; i++)
      {
        gains[i] = tryParseByte(dr[getTitle(i)].ToString());
      }
      return gains;
    }

    /// <summary>
    /// Builds the one-row table that shows the given gains, with the same F-column names the grid
    /// binds to.
    /// </summary>
    private DataTable createDataTable(byte[] gains)
    {
      createCols();
      DataTable dataTable = new DataTable();
      for (int i = 0; i < ValidChannelCount; i++)
      {
        dataTable.Columns.Add(getTitle(i));
      }

      DataRow dataRow = dataTable.NewRow();
      for (int i = 0; i < ValidChannelCount; i++)
      {
        string value = "";
        if (gains[i] >= 0)
        {
          value = gains[i].ToString();
        }
        dataRow[getTitle(i)] = value;
      }
      dataTable.Rows.Add(dataRow);

      return dataTable;
    }

    private void checkRadioInit(GainType gt)
    {
      switch (gt)
      {
        case GainType.Reference:
          rdbReference.IsChecked = true;
          break;
        case GainType.Auto:
          rdbAuto.IsChecked = true;
          break;
        case GainType.Custom:
          rdbCustom.IsChecked = true;
          break;
      }
    }

    private void createCols()
    {
      if (colCreated)
        return;

      colCreated = true;
      // Column count is fixed at first call, so ValidChannelCount must be final by then.
      for (int i = 0; i < ValidChannelCount; i++)
      {
        Microsoft.Windows.Controls.DataGridTextColumn dataColumn = createIntColumn(getTitle(i));
        dgGain.Columns.Add(dataColumn);
      }
    }

    private Microsoft.Windows.Controls.DataGridTextColumn createIntColumn(string header)
    {
      IntTextBoxColumn column = new IntTextBoxColumn();

      column.HorizontalAlignment = HorizontalAlignment.Right;
      
      // Entry is limited to 1 and up; an upper limit of GainSettingConfig.MaxGainNum applies only
      // when the experiment is not in the Settings state.
      column.MinValue = 1;

      if (exper.RunState != RunStatus.Settings)
        column.MaxValue = GainSettingConfig.MaxGainNum;

      column.MinWidth = 60;
      column.Width = 60;
      var binding = new Binding();
      binding.Path = new System.Windows.PropertyPath(header);

      column.Binding = binding;
      column.Header = header;

      return column;
    }

    private string getTitle(int idx)
    {
      // Zero-based index to a one-based column name: 0 gives "F1", 7 gives "F8".
      return "F" + (idx + 1).ToString();
    }

    private byte tryParseByte(string str)
    {
      byte b = 0;
      byte.TryParse(str, out b);
      return b;
    }

    #endregion

    #region Event handler

    /// <summary>
    /// Reports whether g differs from the stored Gain. This is always false in read-only mode, and
    /// true when the type changed. For Auto and Reference with an unchanged type it is false. For
    /// Custom it compares the stored gains, rebuilt into a table, with the grid's current table
    /// cell by cell as integers.
    /// </summary>
    private bool changed(CaliGain g)
    {
      if (!CanEditGain)
      {
        return false;
      }

      if (g.GainType != Gain.GainType)
        return true;

      if (g.GainType == GainType.Auto || g.GainType == GainType.Reference)
      {
        return false;
      }

      DataTable marginTable = createDataTable(Gain.Gains);
      DataTable changeTable = ((DataView)dgGain.ItemsSource).Table;

      return !ArrayHelper.AreEqual(marginTable.Rows[0].ItemArray.Select(x => int.Parse(x.ToString())).ToArray(),
        changeTable.Rows[0].ItemArray.Select(x => int.Parse(x.ToString())).ToArray());

    }

    /// <summary>
    /// Used when Custom is picked while the stored type is something else, so the grid starts from
    /// GainHelper's default custom gains rather than the stored values.
    /// </summary>
    private DataTable createCustomDataTable()
    {
      createCols();
      DataTable dataTable = new DataTable();
      for (int i = 0; i < ValidChannelCount; i++)
      {
        dataTable.Columns.Add(getTitle(i));
      }

      DataRow dataRow = dataTable.NewRow();
      byte[] defaultGains = GainHelper.GetDefaultCustomGains();
      for (int i = 0; i < ValidChannelCount; i++)
      {
        dataRow[getTitle(i)] = defaultGains[i];
      }
      dataTable.Rows.Add(dataRow);

      return dataTable;
    }

    private void rdbReference_Checked(object sender, RoutedEventArgs e)
    {

      if (CanEditGain)
      {
        // While editing, Reference shows no per-channel values; read-only mode still shows the
        // stored gains.
        dgGain.ItemsSource = null;
      }
      else
      {
        dgGain.ItemsSource = createDataTable(Gain.Gains).DefaultView;

      }
     
    }

    private void rdbAuto_Checked(object sender, RoutedEventArgs e)
    {
      if (CanEditGain)
      {
        dgGain.ItemsSource = null;
      }
      else
      {
        dgGain.ItemsSource = createDataTable(Gain.Gains).DefaultView;
      }
      
    }

    private void rdbCustom_Checked(object sender, RoutedEventArgs e)
    {
      dgGain.IsReadOnly = false;

      // Keeps the stored values if the gain already was Custom; otherwise starts from defaults.
      if (Gain.GainType == GainType.Custom)
      {
        customDataTable = createDataTable(Gain.Gains);
      }
      else
      {
        customDataTable = createCustomDataTable();
      }

      dgGain.ItemsSource = customDataTable.DefaultView;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      if (CanEditGain)
      {
        // Saves only when editing is allowed and something differs, but OK always closes with
        // DialogResult true.
        CaliGain gain = getResultCaliGain();

        if (changed(gain))
        {
          saveGain(gain);
        }
      }

      this.DialogResult = true;
      this.Close();
    }

    private void saveGain(CaliGain g)
    {
      // Writes into the existing Gain object instead of replacing it.
      this.Gain.GainType = g.GainType;
      this.Gain.Gains = g.Gains;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      CaliGain gain = getResultCaliGain();
      if (changed(gain))
      {
        // Yes saves and closes as accepted, No discards and closes as cancelled, and any other
        // answer leaves the dialog open.
        MsgBoxResult result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SaveItBeforeClose"));
        if (result == MsgBoxHelper.MsgBoxResult.Yes)
        {
          saveGain(gain);
          this.DialogResult = true;
          this.Close();
        }
        else if (result == MsgBoxHelper.MsgBoxResult.No)
        {
          this.DialogResult = false;
          this.Close();
        }
      }
      else
      {
        this.DialogResult = false;
        this.Close();
      }
    }

    #endregion

    #region Event handler

    private void This_Loaded(object sender, RoutedEventArgs e)
    {
      // Loaded fires before ContentRendered, so this runs before Init builds the columns.
      if (exper.RunState != RunStatus.Settings)
      {
        GainSettingConfig.SetDefaultGain();
      }
    }

    #endregion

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

    #region Custom Control

    private static RoutedCommand m_IntIncreaseCommand;
    public static RoutedCommand IntIncreaseCommand { get { return m_IntIncreaseCommand; } }


    private static RoutedCommand m_IntDecreaseCommand;
    public static RoutedCommand IntDecreaseCommand { get { return m_IntDecreaseCommand; } }

    /// IntegerUpDown Extension
    private static void OnIncreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
    {
      IntegerUpDown upDown = sender as IntegerUpDown;
      if (upDown != null)
      {
        upDown.Value = upDown.Value + 1;
      }
    }
    private static void OnDecreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
    {
      IntegerUpDown upDown = sender as IntegerUpDown;
      if (upDown != null)
      {
        upDown.Value = upDown.Value - 1;
      }
    }
    #endregion
  }

}
