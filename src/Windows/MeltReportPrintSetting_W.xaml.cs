/*
 * Edits melt report print settings in a dialog. Each report column becomes an editable row in a
 * two-column grid, with values read from and written back to the ReportPrintSetting's Properties,
 * and a radio pair chooses whether PCR curves are told apart by style or by color. If the caller
 * assigns ExpReportPrintSetting before the window loads, that object is edited and not saved as
 * the default; otherwise Window_Load loads the default melt settings and Save writes them back.
 * Window_Load loads SelectableColumnList before building rows, because each row's suggestion list
 * comes from it. On save, newly typed values join their column's suggestion list, and
 * IsReferenceConcentrationChanged reports whether the reference concentration differs from its
 * loaded value.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// MeltReportPrintSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class MeltReportPrintSetting_W : Window
    {
        private ReportPrintSetting _setting;
        public ReportPrintSetting ExpReportPrintSetting
        {
            get { return _setting; }
            // Assigning a setting switches the dialog out of default mode, so Window_Load keeps
            // this object and Save does not write it to the default configuration; it must be
            // assigned before the window loads.
            set { _setting = value; IsDefaultSettings = false; }
        }
        private bool _isReferenceConcentrationChanged = false;
        /// <summary>
        /// Set only by checkReferenceConcentrationChanged during save and never reset to false, so
        /// it is meaningful after the dialog closes.
        /// </summary>
        public bool IsReferenceConcentrationChanged
        {
            get
            {
                return _isReferenceConcentrationChanged;
            }
            private set
            {
                _isReferenceConcentrationChanged = value;
            }
        }
        /// <summary>
        /// Reference concentration value as loaded in setDetail, kept for comparison when saving.
        /// </summary>
        private string refernceLoaded = null;
        private ExperimentType _experType;
        public ExperimentType ExperimentType
        {
            get { return _experType; }
            // SNP experiments hide the curve-type group; the setter touches gbCurveType, so it
            // relies on InitializeComponent having run, which the constructor ensures.
            set
            {
                _experType = value;
                if (IsSnp)
                {
                    gbCurveType.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gbCurveType.Visibility = Visibility.Visible;
                }
            }
        }
        bool IsSnp
        {
            get
            {
                return ExperimentType == ExperimentType.Snp;
            }
        }
        private IEnumerable<ColumnDef> ColumnSetting
        {
            get
            {
                return ColumnHelper.ColumnSetting.GetMeltReportSettingColumns();
            }
        }
        /// <summary>
        /// Loaded in Window_Load; setDetail and saving both look up columns here by name, so it
        /// must be set before either runs.
        /// </summary>
        IList<SelectableColumn> SelectableColumnList;
        List<MeltColumnDefEditViewModel> sourceList = new List<MeltColumnDefEditViewModel>();
        private bool IsDefaultSettings = true;

        public MeltReportPrintSetting_W()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        private void createDataSource()
        {
            setDetail();
            setSelectItems();
        }

        private void setDetail()
        {
            // Rows are placed two per grid row in column order: five columns give (row, col) pairs
            // (0,0), (0,1), (1,0), (1,1), (2,0).
            IEnumerable<ColumnDef> columns = ColumnSetting;
            sourceList.Clear();
            int intRow = 0;
            int intCol = 0;
            foreach (ColumnDef col in columns)
            {
                MeltColumnDefEditViewModel viewModel = new MeltColumnDefEditViewModel(col);
                // The Value setter normalizes the stored text through ColumnDef.Parse; text that
                // fails to parse leaves the row empty.
                viewModel.Value = _setting.Properties.Get(col.Name);
                if (viewModel.Name == KnownColumns.ReferenceConcentration)
                    refernceLoaded = viewModel.Value;
                setAutoInputProperty(viewModel);
                viewModel.ColumnIndex = intCol;
                viewModel.RowIndex = intRow;

                intCol++;
                if (intCol == 2)
                {
                    intCol = 0;
                    intRow++;
                }
                sourceList.Add(viewModel);
            }
            // Cleared first so the items control rebinds the reused list.
            icSetting.ItemsSource = null;
            icSetting.ItemsSource = sourceList;
        }

        private void setAutoInputProperty(MeltColumnDefEditViewModel sdevm)
        {
            // A column with a saved suggestion list becomes an auto-input row bound to those
            // items; every other column is plain input.
            var item = SelectableColumnList.FirstOrDefault(c => c.ColumnName == sdevm.Name);
            if (item != null)
            {
                sdevm.IsAutoInput = true;
                sdevm.ItemsSource = item.SelectItems;
            }
            else
                sdevm.IsAutoInput = false;
        }

        private void setSelectItems()
        {
            // Only the exact text "Style" selects line style; any other value, including null,
            // selects color.
            rdbLineStyle.IsChecked = (_setting.PcrCurveDiscrimination == "Style");
            rdbLineColor.IsChecked = !(rdbLineStyle.IsChecked == true);
        }
        /// <summary>
        /// 将 sourceList 的值加载到 _Setting 中
        /// </summary>
        private void setToSetting()
        {
            foreach (MeltColumnDefEditViewModel sdevm in sourceList)
            {
                _setting.Properties.Set(sdevm.Name, sdevm.Value);
            }
            // Writes every row back by name, overwriting existing properties with the same key.
            _setting.PcrCurveDiscrimination = rdbLineStyle.IsChecked == true ? "Style" : "Color";
        }
        /// <summary>
        /// 将 set 的值加载到 _Setting 中
        /// </summary>
        private void setToSetting(ReportPrintSetting set)
        {
            // Replaces all properties rather than merging, so keys absent from set are dropped.
            _setting.Properties.Clear();
            foreach (KeyValuePair<string, string> pairs in set.Properties)
            {
                _setting.Properties.Set(pairs.Key, pairs.Value);
            }
            _setting.PaperName = set.PaperName;
            _setting.IsDefaultPrinterUsed = set.IsDefaultPrinterUsed;
            _setting.PrinterName = set.PrinterName;
            //默认设置不更改模板名称
            if (!IsDefaultSettings)
            {
                _setting.DefaultTemplateName = set.DefaultTemplateName;
            }
            _setting.PcrCurveDiscrimination = set.PcrCurveDiscrimination;
        }

        private void saveSelecteAbleItems()
        {
            foreach (var item in sourceList)
            {
                var sc = SelectableColumnList.FirstOrDefault(c => c.ColumnName == item.Name);
                // Adds only values not already in the column's list; the whole list is then
                // persisted.
                if (sc != null && !sc.SelectItems.Contains(item.Value))
                {
                    sc.SelectItems.Add(item.Value);
                }
            }
            SelectableColumnHelper.Save(SelectableColumnList);
        }

        List<string> GetPrinters()
        {
            List<string> printerNames = new List<string>();
            try
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    printerNames.Add(printer);
                }
            }
            catch (Exception)
            {
                // If enumerating installed printers throws, the dialog result is set to false and
                // a print spooler warning is shown; the returned list may then be empty or
                // partial.
                this.DialogResult = false;
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ReportPrintSettingWindow.StartUpPrintSpooler"));
            }
            return printerNames;
        }
        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            //数据项自动补充
            saveSelecteAbleItems();
            //保存参数
            setToSetting();
            // Only default mode persists here; a setting supplied by the caller is changed in
            // place and left for the caller to use.
            if (IsDefaultSettings)
            {
                //保存到默认设置
                ReportConfigHelper.SaveSettting(ReportType.MeltReport, _setting);
            }
            //参考浓度发生变化
            checkReferenceConcentrationChanged();

            // Set last so a caller reading DialogResult sees true only after the settings and the
            // reference check have been updated.
            DialogResult = true;
            Close();
        }

        private void checkReferenceConcentrationChanged()
        {
            // The loop variable is named var; the loop stops at the first reference row whose
            // value differs from refernceLoaded.
            foreach (MeltColumnDefEditViewModel var in sourceList)
            {
                if (var.Name == KnownColumns.ReferenceConcentration)
                {
                    if (var.Value != refernceLoaded)
                    {
                        IsReferenceConcentrationChanged = true;
                        break;
                    }
                }
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Load(object sender, RoutedEventArgs e)
        {
            if (IsDefaultSettings)
            {
                // Default mode loads the stored melt report settings; otherwise the caller's
                // object is used as it is.
                _setting = ReportConfigHelper.LoadSetting(ReportType.MeltReport, true);
            }
            SelectableColumnList = SelectableColumnHelper.Load();

            createDataSource();
        }

        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// <summary>
    /// Row view model for one report column: name, data type and localized name come from the
    /// wrapped ColumnDef, while ItemsSource and IsAutoInput drive the suggestion list.
    /// </summary>
    public class MeltColumnDefEditViewModel : ViewModelBase
    {
        private string _value;

        private ColumnDef ColumnDef
        {
            get;
            set;
        }
        public MeltColumnDefEditViewModel(ColumnDef columnDef)
        {
            this.ColumnDef = columnDef;
        }

        public ColumnDataType DataType
        {
            get
            {
                return ColumnDef.DataType;
            }
        }

        public bool IsAutoInput
        {
            get;
            set;
        }

        public string Name
        {
            get
            {
                return ColumnDef.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return ColumnDef.GetLocalizedName();
            }
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get;
            set;
        }


        public string Value
        {
            get
            {
                // Stored text is reparsed on each read, so Parse must accept its own ToString
                // output.
                if (_value == null)
                {
                    return null;
                }
                return ColumnDef.Parse(_value).ToString();
            }
            set
            {
                // Non-empty input is kept only in parsed and reformatted form; if Parse throws,
                // the exception is swallowed and the previous value stays, while null or empty
                // input clears the value.
                if (value != null && value.Length > 0)
                    try
                    {
                        string v = ColumnDef.Parse(value).ToString();
                        _value = v;
                    }
                    catch
                    {
                    }
                else
                {
                    _value = null;
                }
            }
        }

        /// <summary>
        /// Grid placement assigned by setDetail, two items per row.
        /// </summary>
        public int RowIndex
        {
            get;
            set;
        }

        public int ColumnIndex
        {
            get;
            set;
        }
    }
}
