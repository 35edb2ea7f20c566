/*
 * Shows a custom report for an experiment as an editable WPF grid with one row per report sample,
 * where the user marks rows to print, picks a template and previews printing. On load the
 * experiment's Custom1 print setting is created if missing. Reload then prepares the sample
 * reports, builds a DataTable whose columns follow the SampleReportEditor's column definitions,
 * fills one row per sample, binds the table's DefaultView to the grid, and fills the template
 * combo box. Editable cells hold EditableCellWrap objects that read and write the underlying
 * ExperReportItem directly, so grid edits change experiment data with no separate save step. The
 * settings dialogs can rebuild the grid afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.CustomReport201604;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using Microsoft.Windows.Controls;
using MsgBoxHelper;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;

namespace PellaRa.BridaRa.View.UI.Views
{
    public partial class Custom1Report_P : UserControl, IPcrSubPage
    {
        /// <summary>
        /// Wraps one field of one report item so that a grid column bound to "Name.Value" reads and
        /// writes that item. The IsSelected column maps to IsPrinted, and every other column is
        /// converted through its ColumnDef's Parse and AsString.
        /// </summary>
        private class EditableCellWrap : ViewModelBase
        {
            private readonly ExperReportItem Item;
            private readonly ColumnDef FieldDef;
            private readonly string Name;

            public ExperReportItem ReportSampleDetectorItem
            {
                get { return Item; }
            }

            public EditableCellWrap(ExperReportItem item, string name, ColumnDef fieldDef)
            {
                this.Item = item;
                this.FieldDef = fieldDef;
                this.Name = name;
            }

            public object Value
            {
                get
                {
                    // The print mark lives on IsPrinted rather than in Properties, so FieldDef is
                    // not consulted for this column.
                    if (this.Name == ColName_IsSelected)
                        return Item.IsPrinted;

                    return this.FieldDef.Parse(Item.Properties.Get(Name));
                }
                set
                {
                    bool isChanged = false;
                    if (this.Name == ColName_IsSelected)
                    {
                        isChanged = Item.IsPrinted != (bool?)value;
                        Item.IsPrinted = (bool?)value;
                    }
                    else
                    {
                        string strValue = this.FieldDef.AsString(value);
                        // Compares the stored string forms. If the stored text is "5" and AsString
                        // also yields "5", isChanged stays false and no notification is raised.
                        isChanged = Item.Properties.Get(Name) != strValue;
                        Item.Properties.Set(Name, strValue);
                    }

                    if (isChanged)
                    {
                        // Notification is raised, under the column name, only when the stored
                        // value really differed.
                        this.OnPropertyChanged(Name);
                    }
                }
            }
        }

        /// <summary>
        /// Holds one kit's name and genotype for the hidden "Kits" column of a row. No grid column
        /// is created for it.
        /// </summary>
        private class KitInfo
        {
            public string KitName { get; set; }
            public string GeneType { get; set; }
        }

        /// <summary>
        /// Used as the DataTable column name, as the prefix of the print column's binding path
        /// "IsSelected.Value", and as the wrap's special case, so all three must keep the same
        /// text.
        /// </summary>
        private const string ColName_IsSelected = "IsSelected";
        /// <summary>
        /// Rebuilt from scratch on every ReloadReportContent. Its DefaultView is the grid's
        /// ItemsSource.
        /// </summary>
        DataTable source = null;
        SampleReportEditor editor;
        private IPcrMainPage _MainPage;

        public Custom1Report_P()
        {

            InitializeComponent();
            initDataGrid();

            // Stores the chosen template in the experiment's print setting, so the next
            // initTemplateCmb can restore it as the current name.
            this.cmbTemplate.SelectionChanged += (sender, e) =>
            {
                // 更改后记录模板
                if (this.Exper != null && this.Exper.Report.Custom1Setting != null)
                {
                    PrintSetting.DefaultTemplateName = this.SelectedTemplate;
                }
            };
        }

        public Experiment Exper
        {
            get
            {
                // MainPage must be assigned before anything reads Exper. The constructor itself
                // never touches it.
                return this.MainPage.BaseDocument.Experiment;
            }
        }

        ReportPrintSetting PrintSetting
        {
            get
            {
                return this.Exper.Report.Custom1Setting;
            }
        }

        string SelectedTemplate
        {
            get
            {
                // Yields null both when nothing is selected and when the selected item is not a
                // string.
                if (cmbTemplate.SelectedIndex > -1)
                {
                    return cmbTemplate.SelectedItem as string;
                }

                return null;
            }
        }
        private void initDataGrid()
        {
            this.dgReport.RowStyle = null;
            var rowBackBrush = (Brush)this.FindResource("AlternateRowBackgroundBrush");
            if (rowBackBrush != null)
            {
                dgReport.AlternatingRowBackground = rowBackBrush;
            }
        }

        private void initTemplateCmb()
        {
            string currentTemplateName = null;
            // PrintSetting dereferences Exper.Report.Custom1Setting without a null check;
            // Page_Loaded creates it before the first Reload.
            if (this.Exper != null && this.PrintSetting.DefaultTemplateName != null)
            {
                currentTemplateName = this.PrintSetting.DefaultTemplateName;
            }

            // The saved name is passed by ref, so GetTemplateNames can replace it. Whatever name
            // comes back is the one the combo box selects.
            var templateNames = Custom1ReportHelper.GetTemplateNames(this.Exper, ref currentTemplateName);
            this.cmbTemplate.ItemsSource = templateNames;
            this.cmbTemplate.SelectedItem = currentTemplateName;
        }

        private bool? IsRowPrintSelected(DataRow row)
        {
            // Reads through the wrap. A null result means IsPrinted has no value.
            return (row[ColName_IsSelected] as EditableCellWrap).Value as bool?;
        }

        private void SetRowPrintSelected(DataRow row, bool? isPrint)
        {
            var wrap = row[ColName_IsSelected] as EditableCellWrap;
            wrap.Value = isPrint;
            // Assigns the changed wrap back through the DataRow setter, so row-level change
            // handling runs as well as the wrap's own notification.
            row[ColName_IsSelected] = wrap;
        }

        /// <summary>
        /// Returns true only when every selected grid row is marked for printing. A null mark
        /// counts as unmarked, and an empty selection returns true.
        /// </summary>
        private bool HasPrintSelectedInSelectedRows()
        {
            var items = (this.dgReport as System.Windows.Controls.Primitives.MultiSelector).SelectedItems;
            foreach (DataRowView rowView in items)
            {
                if (!IsRowPrintSelected(rowView.Row).HasValue || !IsRowPrintSelected(rowView.Row).Value)
                    return false;
            }
            return true;
        }

        private void SetSelectedRowsPrintSelected(bool isSelected)
        {
            var items = (this.dgReport as System.Windows.Controls.Primitives.MultiSelector).SelectedItems;
            foreach (DataRowView rowView in items)
            {
                SetRowPrintSelected(rowView.Row, isSelected);
            }
        }

        private void setAllRowsSelected(bool isSelected)
        {
            foreach (DataRowView rowView in dgReport.Items)
            {
                SetRowPrintSelected(rowView.Row, isSelected);
            }
        }

        /// <summary>
        /// Table columns come in this order: IsSelected, Kits, then each editor column except
        /// TestItem and assay columns. Input columns hold wraps, and the grid binds to their
        /// ".Value" for two-way editing. The others hold plain values and are read-only. The grid
        /// gets the print column plus one column per kept field, and none for Kits.
        /// </summary>
        private void BuildGrid2TableColumns()
        {
            source = new DataTable();
            dgReport.Columns.Clear();

            var isPrintColumn = CreateCheckBoxGridColumn("IsSelected.Value", I18nHelper.GetMessage("InspectionView.Print"));
            isPrintColumn.Width = 48;
            isPrintColumn.IsReadOnly = false;
            dgReport.Columns.Add(isPrintColumn);

            source.Columns.Add(ColName_IsSelected, typeof(EditableCellWrap));
            source.Columns.Add("Kits", typeof(KitInfo[]));

            DataGridColumn col = null;
            var columns = editor.Columns.Where(x => x.Name != KnownColumns.TestItem).ToArray();

            foreach (var fieldDef in columns)
            {
                if (editor.IsAassayColumn(fieldDef.Name))
                {
                    continue;
                }

                if (editor.CanInput(fieldDef.Name))
                {
                    col = DataGridColumnHelper.CreateCustomTextColumn(fieldDef.Name + ".Value", fieldDef.GetLocalizedName(null));
                    col.IsReadOnly = false;
                    source.Columns.Add(fieldDef.Name, typeof(EditableCellWrap));
                }
                else
                {
                    col = DataGridColumnHelper.CreateTextColumn(fieldDef.Name, fieldDef.GetLocalizedName(null));
                    col.IsReadOnly = true;
                    // Added without a type, so the column defaults to string.
                    source.Columns.Add(fieldDef.Name);
                }

                dgReport.Columns.Add(col);
            }
        }

        private DataGridColumn CreateCheckBoxGridColumn(string path, string header)
        {
            var temp = (DataTemplate)this.TryFindResource("IsPrintDt");
            return DataGridColumnHelper.CreateCheckBoxColumn(path, header, temp);
        }

        private void FillTableThenBindToGrid()
        {
            DataRow row = null;
            // Rows follow the order in which the editor returns the report samples.
            var items = editor.GetReportSamples(ReportType.Custom12016_Report);
            foreach (var item in items)
            {
                row = source.NewRow();

                // Kit results come from a cache keyed by experiment and sample id. When there are
                // none, the Kits cell stays DBNull.
                var kitResults = Custom1ReportKitResultHelper.GetCachedSampleKitResults(Exper, item.Report.SampleId);
                if (kitResults != null && kitResults.Count() > 0)
                {
                    // A kit with no result, or with a result that has no genotype, is shown as
                    // "FALSE".
                    row["Kits"] = kitResults.Select(x => new KitInfo()
                    {
                        KitName = x.KitName,
                        GeneType = x.Result == null || x.Result.GeneType == null ? "FALSE" : x.Result.GeneType
                    }).ToArray();
                }

                foreach (DataColumn dc in source.Columns)
                {
                    if (dc.ColumnName == "Kits")
                        continue;

                    // Can be null, for example for IsSelected when no editor column has that name.
                    // The wrap ignores FieldDef for that column.
                    var columnDef = editor.Columns.FirstOrDefault(x => x.Name == dc.ColumnName);
                    if (dc.DataType == typeof(EditableCellWrap))
                    {
                        EditableCellWrap wrap = new EditableCellWrap(item.Report, dc.ColumnName, columnDef);
                        row[dc] = wrap;
                    }
                    else
                    {
                        // Read-only cells are formatted through their ColumnDef when one exists,
                        // otherwise the raw value is stored.
                        if (columnDef != null)
                            row[dc] = columnDef.Format(item.GetValue(dc.ColumnName));
                        else
                            row[dc] = item.GetValue(dc.ColumnName);
                    }
                }

                source.Rows.Add(row);
            }

            // Binds only after every row has been added.
            this.dgReport.ItemsSource = source.DefaultView;
        }

        /// <summary>
        /// Scans the rows for the first one whose SampleId cell equals sampleId, and returns null
        /// if none matches. Equals is called on sampleId, so it must not be null, and a DBNull cell
        /// never matches.
        /// </summary>
        private DataRow getDataRow(string sampleId)
        {
            DataRow row = null;

            foreach (DataRow r in source.Rows)
            {
                if (sampleId.Equals(r[KnownColumns.SampleId]))
                {
                    row = r;
                    break;
                }
            }
            return row;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AppHelper.IsMeltReport = false;
            // Creates the setting before Reload, because initTemplateCmb reads PrintSetting
            // without a null check.
            if (PrintSetting == null)
                Exper.Report.Custom1Setting = ReportConfigHelper.LoadSetting(ReportType.Custom12016_Report, true);
            this.Reload();
        }

        public void Reload()
        {
            // Rebuilds the grid content first, then repopulates the template list.
            ReloadReportContent();
            this.initTemplateCmb();
        }

        public void ReloadReportContent()
        {
            // Prepares the sample reports before the editor is built, so that the editor and the
            // grid see the prepared reports.
            ExperimentEditHelpers.ExperimentEditor.PrepareSampleCustom1Reports(this.Exper);
            editor = new SampleReportEditor(Exper);
            this.BuildGrid2TableColumns();
            this.FillTableThenBindToGrid();
            this.dgReport.CanUserReorderColumns = false;
            this.dgReport.CanUserSortColumns = false;
        }

        private void btnSelect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // If two of three selected rows are checked, the result is false and all three get
            // checked. A second click finds all three checked and clears them.
            if (HasPrintSelectedInSelectedRows())
            {
                SetSelectedRowsPrintSelected(false);
            }
            else
            {
                SetSelectedRowsPrintSelected(true);
            }
        }

        private void btnSelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            setAllRowsSelected(true);
        }

        private void btnUnselectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            setAllRowsSelected(false);
        }

        private void btnPrintSetting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReportPrintSetting_W window = new ReportPrintSetting_W();
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.ReportType = ReportType.Custom12016_Report;
            // If no setting exists yet, loads one and stores it on the experiment first, so the
            // dialog receives the same object the experiment holds.
            window.ExpReportPrintSetting = PrintSetting ?? (MainPage.BaseDocument.Experiment.Report.Custom1Setting = ReportConfigHelper.LoadSetting(ReportType.Custom12016_Report, true));

            var dialogResult = window.ShowDialog();

            // Rebuilds only when the dialog is confirmed and the reference concentration changed.
            // Other setting edits leave the grid as it is.
            if (dialogResult.GetValueOrDefault(false) && window.IsReferenceConcentrationChanged)
            {
                Reload(); // setting changed, so reload data again.
            }
        }

        /// <summary>
        /// 打印预览
        /// </summary>
        private void btnPreviewPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blocks printing while analysis settings have changed but have not been analyzed
                // again.
                if (MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("CannotPrintReportBecauseOfNeedAnayzeAgain"));
                    return;
                }
                // With no template selected, the click does nothing and shows no message.
                if (!string.IsNullOrEmpty(SelectedTemplate))
                {
                    Custom1ReportHelper.Print(this.Exper, this.SelectedTemplate, true);
                }
            }
            catch (System.Drawing.Printing.InvalidPrinterException)
            {
                // A printer problem gets a localized warning. Any other failure is logged and its
                // message shown.
                MsgBox.ShowWarning(I18nHelper.GetMessage("InvalidPrinter"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// 修改阴性判断设置
        /// </summary>
        private void btnNegativeJudgeSetting_Click(object sender, RoutedEventArgs e)
        {
            var win = new NegativeJudgementSetting_W(this.Exper.Detector_Collection);
            win.Owner = System.Windows.Application.Current.MainWindow;
            win.Detectors = this.Exper.Detector_Collection; // 所有检测项

            // Creates a default negative-judgement setting lazily, so the dialog always receives a
            // non-null setting.
            if (this.Exper.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
                this.Exper.AnalysisSetting2.DefaultNegativeJudgementSetting = NegativeJudgementHelper.GetDefaultSetting();

            win.DefaultJudgementSetting = this.Exper.AnalysisSetting2.DefaultNegativeJudgementSetting;

            if (win.ShowDialog().GetValueOrDefault())
            {
                // 保存设置并重载报告
                this.Exper.AnalysisSetting2.DefaultNegativeJudgementSetting = win.DefaultJudgementSetting;
                // Only the grid content is rebuilt. The template list and its selection are kept.
                this.ReloadReportContent();
            }
        }

        #region IPcrSubPage 成员

        public PellaRa.BridaRa.View.Models.Models.IPcrMainPage MainPage
        {
            get { return _MainPage; }
            set { _MainPage = value; }
        }
        public object Data_Context
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
        public void PageNavigated()
        {

        }
        /// <summary>
        /// Leaving this page is always allowed.
        /// </summary>
        public bool RequireNavigateOut()
        {
            return true;
        }
        /// <summary>
        /// The page can be entered only once the experiment has results.
        /// </summary>
        public bool RequireNavigateIn()
        {
            PellaRa.BridaRa.Models.Experiment exper = MainPage.BaseDocument.Experiment;
            if (!exper.HasResult())
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
