/*
 * Edits one report print setting in a WPF dialog and adds small view-model classes for column
 * lists. On load the window either fetches the stored default setting for its report type or keeps
 * a setting assigned through ExpReportPrintSetting. It then loads the selectable-column lists and
 * builds up to four edit rows from the report's column definitions, filling each row with the
 * setting's stored value. On OK, entered values are added to their column's choice list and saved,
 * then copied back into the setting together with the curve-discrimination choice. The setting is
 * persisted only in default mode, and the reference-concentration value is compared with the
 * loaded one. ExpReportPrintSetting must be assigned before the window loads, because assigning it
 * switches off default mode.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Drawing.Printing;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public class SelectItems
    {
        public SelectItems(string nm, string im)
        {
            name = nm;
            itemName = im;
        }
        public string name
        {
            get;set;    
        }

        public string itemName
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Wraps a SelectableColumn and exposes its choice list as newline-separated text, so the whole
    /// list can be edited in one text box.
    /// </summary>
    public class SelectableColumnModel
    {
        private SelectableColumn column;
        public List<SelectItems> selectLists;
        public SelectableColumn Column
        {
            get { return column; }
        }

        public SelectableColumnModel(SelectableColumn col)
        {
            column = col;
        }

        public string Name
        {
            get { return column.ColumnName; }
        }

        public string DisplayName
        {
            // The localized name comes first and the column name goes in parentheses, e.g. column
            // "Conc" with localized name "Concentration" gives "Concentration(Conc)".
            get { return String.Format("{1}({0})", column.ColumnName, column.LocalizedName); }
        }

        public string SelectedText
        {
            get
            {
                var ss = String.Join(Environment.NewLine, column.SelectItems);
                return ss;
            }
            set
            {
                // Null leaves the list untouched, but an empty string clears it, because splitting
                // it yields no items to add back.
                if (value == null) return;
                column.SelectItems.Clear();
                // Blank lines are dropped and only the first copy of a repeated line is kept, so
                // the lines "A", "", "B", "A" become the list A, B.
                var items = value.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    if (!column.SelectItems.Contains(item)) column.SelectItems.Add(item);
                }
            }
        }

    }
    /// <summary>
    /// 項目表示変更ウィンドウ。
    /// </summary>
    public class CustomizeColumnViewModel : ViewModelBase
    {
        private string name;
        public Type dataType;

        /// <summary>
        /// タイトル。
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // A title longer than 15 characters is silently rejected: the old name stays and
                // no change notification is raised. Null is accepted.
                if ((value != null) && (value.Length > 15))
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Both constructors write the backing field directly, so neither the length check nor the
        /// notification applies here.
        /// </summary>
        public CustomizeColumnViewModel(string nm)
        {
            name = nm;
        }
        public CustomizeColumnViewModel(string nm,Type dataType)
        {
            name = nm;
            this.dataType = dataType;
        }
    }

    public class ColumnDefViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<DataFieldDefinitionDisplayModel> colList = new System.Collections.ObjectModel.ObservableCollection<DataFieldDefinitionDisplayModel>();

        public System.Collections.ObjectModel.ObservableCollection<DataFieldDefinitionDisplayModel> ColList
        {
            get { return colList; }
            set { colList = value; }
        }

        public string CategoryName { get; set; }
        public string CategoryNameDisplay { get; set; }
        
    }

    [Serializable]
    public class DataFieldDefinitionDisplayModel
    {
        private ColumnDef dataFieldDefinition;
        public ColumnDef ColumnDef
        {
            get { return dataFieldDefinition; }
        }
        /// <summary>
        /// IsRequired and IsOptional are looked up for this category; a null or empty category
        /// makes both false without touching the definition.
        /// </summary>
        public string CategoryName { get; private set; }
        
        public DataFieldDefinitionDisplayModel(string cName, ColumnDef dfd)
        {
            this.CategoryName = cName;
            this.dataFieldDefinition = dfd;
           
        }

        /// <summary>
        /// No column definition is stored by this constructor, so only CategoryName and the flags
        /// carry values on such an instance.
        /// </summary>
        public DataFieldDefinitionDisplayModel(string cName)
        {
            this.CategoryName = cName;
        }

        public bool IsChecked { get; set; }
        public bool IsEditable { get; set; }
        public bool IsSelectable { get; set; }

        public bool IsCustom
        {
            get { return ColumnDef.IsCustom(); }
        }

        public bool IsRequired
        {
            get
            {
                if (String.IsNullOrEmpty(CategoryName)) return false;
                return ColumnDef.IsRequired(CategoryName);
            }
        }

        public bool IsOptional
        {
            get
            {
                if (String.IsNullOrEmpty(CategoryName)) return false;
                return ColumnDef.IsOptional(CategoryName);
            }
        }

        public string Name
        {
            get { return dataFieldDefinition.Name; }
        }

        public string Displayname
        {
            get
            {
                // Only the localized name is used, because the format string ignores argument 0. A
                // required column gets a single "(*)" prefix, e.g. "Sample" becomes "(*)Sample",
                // and a name already containing "(*)" is left as is.
                string str = string.Format("{1}", dataFieldDefinition.Name, dataFieldDefinition.GetLocalizedName());
                if (IsRequired && !str.Contains("(*)"))
                {
                    str = "(*)" + str;
                }
                return str;
            }
        }
    }

    /// <summary>
    /// Interaction logic for ReportPrintSetting_W.xaml
    /// </summary>
    public partial class ReportPrintSetting_W : Window
    {
        /// <summary>
        /// The setting edited in place: rows read their values from it, and the OK handler writes
        /// them back into the same object.
        /// </summary>
        private ReportPrintSetting _setting;

        /// <summary>
        /// レポート出力設定。ユーザーが「OK」ボタンをクリックして、ウィンドウが閉じた時に利用可能になります。
        /// </summary>
        public ReportPrintSetting ExpReportPrintSetting
        {
            get { return _setting; }
            set
            {
                _setting = value;
                // Assigning a setting leaves default mode, so Window_Load keeps this object
                // instead of loading the stored default, and OK does not persist it.
                IsDefaultSettings = false;
            }

        }

        public ReportType ReportType { get; set; }

        /// <summary>
        /// Becomes true only after OK, when the reference-concentration row differs from its loaded
        /// value; the caller reads it after the dialog closes.
        /// </summary>
        private bool _isReferenceConcentrationChanged = false;

        public bool IsReferenceConcentrationChanged
        {
            get { return _isReferenceConcentrationChanged; }
            private set { _isReferenceConcentrationChanged = value; }
        }

        /// <summary>
        /// Filled in Window_Load before the rows are built; both setAutoInputProperty and
        /// saveSelecteAbleItems search it by column name.
        /// </summary>
        IList<SelectableColumn> SelectableColumnList;
        private IEnumerable<ColumnDef> ColumnSetting
        {
            get
            {
               // Only Snapshot uses the snapshot column set; every other report type, Rotor_gene
               // included, uses the absolute column set.
               if (ReportType==ReportType.Snapshot)
                   return ColumnSettingExtension.GetSnpReportSettingColumns(ColumnHelper.ColumnSetting);
                else
                   return ColumnSettingExtension.GetAbsoluteReportSettingColumns(ColumnHelper.ColumnSetting);
            }
        }

        /// <summary>
        /// The reference concentration as loaded, after normalization by the row's Value setter; it
        /// stays null if that column is not among the rows shown.
        /// </summary>
        string refernceLoaded = null;

        private List<ColumnDefEditViewModel> sourceList = new List<ColumnDefEditViewModel>();
        bool IsDefaultSettings = true;

        public ReportPrintSetting_W()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        private void createDataSource()
        {
            // Both steps read _setting, so Window_Load must have a setting in place first.
            setDetail();
            setSelectItems();
        }

        void setDetail()
        {
            IEnumerable<ColumnDef> source = ColumnSetting;

            sourceList.Clear();
            int row = 0;
            int col = 0;
            // Rows fill a two-column grid and stop after two rows: items 1 and 2 go to row 0,
            // items 3 and 4 go to row 1, and after the fourth item row reaches 2, so at most four
            // columns are shown.
            foreach (var item in source)
            {
                var vm = new ColumnDefEditViewModel(item);
                // The stored text passes through the Value setter, which normalizes it with
                // ColumnDef.Parse. If parsing fails, the row's value stays null.
                vm.Value = this._setting.Properties.Get(item.Name);

                if (vm.Name == KnownColumns.ReferenceConcentration)
                {
                    refernceLoaded = vm.Value;
                }

                setAutoInputProperty(vm);
                vm.ColumnIndex = col;
                vm.RowIndex = row;
                col++;
                if (col == 2)//選択済み列数
                {
                    col = 0;
                    row++;
                }
                sourceList.Add(vm);
                if (row == 2)//選択済み行数
                {
                    break;
                }
            }
            // Clearing first makes the ItemsControl rebuild, because the same list instance is
            // assigned again.
            icSetting.ItemsSource = null;
            icSetting.ItemsSource = sourceList;
        }

        // 自動入力なら、ComboBoxのItemsSourceを設定し、自動入力フラグを立てる。
        private void setAutoInputProperty(ColumnDefEditViewModel sdevm)
        {
            // A row counts as auto-input when a selectable list exists with the same column name;
            // its choices become the combo box items.
            var col = SelectableColumnList.FirstOrDefault(c => c.ColumnName == sdevm.Name);
            if (col != null)
            {
                sdevm.IsAutoInput = true;
                sdevm.ItemsSource = col.SelectItems;
            }
            else
            {
                sdevm.IsAutoInput = false;
            }
        }

        private void setSelectItems()
        {
            // Only the exact text "Style" selects line style; any other value, null included,
            // selects line color.
            rdbLineStyle.IsChecked = _setting.PcrCurveDiscrimination == "Style";
            rdbLineColor.IsChecked = !(rdbLineStyle.IsChecked == true);
        }

        #region 出力設定の入力をオブジェクトに反映する
        /// <summary>
        /// Copies every shown row's value into the setting under its column name, then stores the
        /// radio choice as "Style" or "Color".
        /// </summary>
        private void setToSetting()
        {
            foreach (var item in sourceList)
            {
                _setting.Properties.Set(item.Name, item.Value);
            }
            _setting.PcrCurveDiscrimination = rdbLineStyle.IsChecked == true ? "Style" : "Color";
        }
        #endregion

        #region 出力設定のオブジェクトをフィールドに反映する
        /// <summary>
        /// Replaces all properties and printer fields with those of another setting. In default
        /// mode the current template name is kept.
        /// </summary>
        private void setToSetting(ReportPrintSetting set)
        {
            _setting.Properties.Clear();
            foreach (var item in set.Properties)
            {
                _setting.Properties.Set(item.Key, item.Value);
            }
            _setting.PaperName = set.PaperName;
            _setting.IsDefaultPrinterUsed = set.IsDefaultPrinterUsed;
            _setting.PrinterName = set.PrinterName;
            if (!IsDefaultSettings)
                _setting.DefaultTemplateName = set.DefaultTemplateName;

            _setting.PcrCurveDiscrimination = set.PcrCurveDiscrimination;
        }
        #endregion

        /// <summary>
        /// Adds each entered value to its column's choice list unless it is already there, then
        /// saves all lists, including those of columns not shown.
        /// </summary>
        private void saveSelecteAbleItems()
        {
            foreach (var item in sourceList)
            {
                var sel = SelectableColumnList.FirstOrDefault(c => c.ColumnName == item.Name);
                if (sel != null)
                {
                    if (!sel.SelectItems.Contains(item.Value)) sel.SelectItems.Add(item.Value);
                }
            }
            SelectableColumnHelper.Save(SelectableColumnList);
        }

        #region プリンタ一覧取得
        private List<string> GetPrinters()
        {
            List<string> printers = new List<string>();
            // Any exception during enumeration sets DialogResult to false and shows the spooler
            // warning. The returned list holds whatever printers were collected before the
            // failure.
            try
            {

                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    printers.Add(printer);
                }
            }
            catch (Exception)
            {
                this.DialogResult = false;
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("ReportPrintSettingWindow.StartUpPrintSpooler"));
            }

            return printers;
        }

        #endregion

        /// <summary>
        /// 「OK」ボタンがクリックされた際の処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            // Choice lists are saved before the values are copied into the setting; the setting is
            // persisted only in default mode, and the reference check runs last, before the dialog
            // closes with true.
            saveSelecteAbleItems();
            setToSetting();
            if (IsDefaultSettings)
            {
                ReportConfigHelper.SaveSettting(ReportType, _setting);
            }
            checkReferenceConcentrationChanged();
            this.DialogResult = true;
            this.Close();
        }

        private void checkReferenceConcentrationChanged()
        {
            foreach (var item in sourceList)
            {
                // Plain string comparison, so two null values count as unchanged. The flag is only
                // ever raised, never reset.
                if (item.Name == KnownColumns.ReferenceConcentration)
                {
                    if (item.Value != refernceLoaded)
                    {
                        IsReferenceConcentrationChanged = true;
                        break;
                    }
                }
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// フォームロード時の処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Load(object sender, RoutedEventArgs e)
        {
            // For Rotor_gene the curve-type group is hidden, but OK still writes the radio choice
            // into the setting.
            if (ReportType == ReportType.Rotor_gene)
            {
                gbCurveType.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (IsDefaultSettings)
            {
                _setting = ReportConfigHelper.LoadSetting(ReportType, true);
                // The message key combines the report type name with ".Default"; outside default
                // mode the same key is used without the suffix.
                this.Title = I18nHelper.GetMessage("ReportPrintSettingWindow.Title." + ReportType.ToString()+".Default");
                txtTitle.Text = I18nHelper.GetMessage("ReportPrintSettingWindow.Title." + ReportType.ToString() + ".Default");

            }
            else
            {
                this.Title = I18nHelper.GetMessage("ReportPrintSettingWindow.Title." + ReportType.ToString());
                txtTitle.Text = I18nHelper.GetMessage("ReportPrintSettingWindow.Title." + ReportType.ToString());
            }
            // Must be loaded before createDataSource, which looks rows up in this list.
            SelectableColumnList = SelectableColumnHelper.Load();
            createDataSource();

        }




        /// <summary>
        /// タイトルバー移動処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is down, because WPF throws otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult and without saving anything.
            this.Close();
        }
    }

    /// <summary>
    /// One editable row of the dialog: the value is kept as text that ColumnDef.Parse has
    /// normalized, and the row's grid position is set by setDetail.
    /// </summary>
    public class ColumnDefEditViewModel : ViewModelBase
    {
        string _value;

        private ColumnDef ColumnDef { get; set; }
        public ColumnDefEditViewModel(ColumnDef columnDef)
        {
            this.ColumnDef = columnDef;
        }

        public ColumnDataType DataType { get { return ColumnDef.DataType; } }

        public bool IsAutoInput { get; set; }
        public string Name { get { return ColumnDef.Name; } }
        public string DisplayName { get { return ColumnDef.GetLocalizedName(); } }
        public IEnumerable ItemsSource { get; set; }
        public string Value
        {
            get
            {
                if (_value == null) return null;
                // The stored text is parsed again on every read, so the row always shows the
                // definition's own formatting.
                return ColumnDef.Parse(_value).ToString();
            }
            set
            {
                // Non-empty input is parsed and stored in normalized form. A parse failure is
                // swallowed and the previous value kept, while null or empty input clears the
                // value.
                if ((value != null) && (value.Length > 0))
                    try
                    {
                        string str = ColumnDef.Parse(value).ToString();
                        _value = str;
                    }
                    catch
                    {
                    }
                else
                    this._value = null;
            }
        }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        
    }
}
