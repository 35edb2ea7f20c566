/*
 * A WPF page that shows the melt or SNP report as an editable DataGrid backed by a DataTable. When
 * the page loads, it makes sure a melt report setting exists and then reloads. Reloading prepares
 * the sample melt reports, creates a SampleReportEditor, builds the table and grid columns from
 * the editor's column definitions, and then fills one row per report sample. Editable cells and
 * the print checkbox hold EditableCellWrap objects, so the grid binds to their Value. The row
 * checkbox and the per-assay IsPrinted flags update each other through two PropertyChanged
 * handlers, and null marks a row whose assays disagree. The template combo and the
 * assay-per-report checkbox write straight into the experiment's MeltSetting.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

using PellaRa.BridaRa.View.UI.Common;
using System.IO.Packaging;
using System.Windows.Media;
using System.Drawing.Printing;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;

namespace PellaRa.BridaRa.View.UI.Views
{
    public partial class MeltCurveReport_P : UserControl, IPcrSubPage
    {
        /// <summary>
        /// Wraps one report item and one column so that a DataTable cell can be edited through
        /// Value and can raise change notifications. The print column reads and writes the item's
        /// IsPrinted flag. Every other column reads and writes a string property, converted through
        /// the ColumnDef.
        /// </summary>
        class EditableCellWrap : ViewModelBase
        {
            readonly ExperReportItem Item;
            public ExperReportItem ReportSampleDetectorItem { get { return this.Item; } }
            readonly ColumnDef FieldDef;
            readonly string Name;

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
                    if (Name == ColName_IsSelected)
                        return Item.IsPrinted;

                    // Stored values are strings, and FieldDef.Parse turns them into the value the
                    // grid shows.
                    return FieldDef.Parse(Item.Properties.Get(Name));
                }
                set
                {
                    // PropertyChanged is raised only when the value actually differs, and it is
                    // raised under the column name. That is why ecw_PropertyChanged can tell the
                    // print column apart by comparing against ColName_IsSelected.
                    bool isChanged = false;
                    if (Name == ColName_IsSelected)
                    {
                        isChanged = Item.IsPrinted != (bool?)value;
                        Item.IsPrinted = (bool?)value;
                    }
                    else
                    {
                        var newValue = FieldDef.AsString(value);
                        isChanged = Item.Properties.Get(Name) != newValue;
                        Item.Properties.Set(Name, newValue);
                    }

                    if (isChanged)
                        OnPropertyChanged(Name);
                }
            }
        }

        /// <summary>
        /// Goes through Experiment to MainPage, so it can only be read after MainPage has been
        /// assigned.
        /// </summary>
        private bool IsSnp { get { return this.Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP; } }
        
        private const string ColName_IsSelected = "IsSelected";

        private DataTable source = null;
        private SampleReportEditor editor;
        public MeltCurveReport_P()
        {
            this.InitializeComponent();

            // One handler serves both Checked and Unchecked and copies the checkbox state into
            // MeltSetting. Setting IsChecked in code, as Reload does, fires it as well.
            RoutedEventHandler handler = (ss, ee) =>
                {
                    this.IsPrintOneAssayPerReport = this.chkAssayPerReport.IsChecked.GetValueOrDefault();
                };
            this.chkAssayPerReport.Checked += handler;
            this.chkAssayPerReport.Unchecked += handler;

            // Setting ItemsSource or SelectedItem in initTemplateCmb also fires this handler, so
            // the chosen template is written back as the default template name.
            cmbTemplate.SelectionChanged += (sender, e) =>
                {
                    if (Experiment != null && Experiment.Report.MeltSetting != null)
                    {
                        Experiment.Report.MeltSetting.DefaultTemplateName = SelectedTemplate;
                    }
                };
        }

        public Experiment Experiment
        {
            get
            {
                return this.MainPage.BaseDocument.Experiment;
            }
        }

        private bool IsPrintOneAssayPerReport
        {
            get
            {
                // This reads false when there is no melt setting. The setter below does not check
                // MeltSetting for null; Page_Loaded creates it before the checkbox can be toggled.
                if (Experiment == null || Experiment.Report.MeltSetting == null) return false;

                return Experiment.Report.MeltSetting.IsPrintOneAssayPerReport;
            }
            set
            {
                if (Experiment != null)
                {
                    Experiment.Report.MeltSetting.IsPrintOneAssayPerReport = value;
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, and the print button then does nothing.
        /// </summary>
        private string SelectedTemplate
        {
            get
            {
                if (this.cmbTemplate.SelectedIndex > -1)
                {
                    return this.cmbTemplate.SelectedItem as string;
                }

                return null;
            }
        }

        private void initForSnp()
        {
            if (IsSnp)
            {
                // Hidden, unlike Collapsed, keeps the layout space of the checkbox and its label.
                chkAssayPerReport.Visibility = Visibility.Hidden;
                txbAssayPerReport.Visibility = Visibility.Hidden;
            }
        }

        private void initTemplateCmb()
        {
            string defaultName = null;
            if (Experiment != null && Experiment.Report.MeltSetting != null && Experiment.Report.MeltSetting.DefaultTemplateName != null)
            {
                defaultName = Experiment.Report.MeltSetting.DefaultTemplateName;
            }

            // defaultName is passed by ref, so GetTemplateNames may replace the stored default
            // before it becomes the selected item.
            var templates = ReportConfigHelper.GetTemplateNames(ReportType.SnpReport, ref defaultName);
            this.cmbTemplate.ItemsSource = templates;

            this.cmbTemplate.SelectedItem = defaultName;
        }

        /// <summary>
        /// Assumes the cell holds an EditableCellWrap, which BuildGrid2TableColumns guarantees for
        /// the print column.
        /// </summary>
        bool? IsRowPrintSelected(DataRow row)
        {
            return (bool?)((EditableCellWrap)row[ColName_IsSelected]).Value;
        }

        void SetRowPrintSelected(DataRow row, bool? isPrint)
        {
            // Setting Value goes through the wrapper's setter, so a real change raises
            // PropertyChanged and reaches ecw_PropertyChanged.
            var ecw = row[ColName_IsSelected] as EditableCellWrap;
            ecw.Value = isPrint;
            row[ColName_IsSelected] = ecw;
        }

        /// <summary>
        /// True only if every selected row is marked true; a null or false row makes it false. With
        /// no rows selected, it returns true.
        /// </summary>
        bool HasPrintSelectedInSelectedRows() 
        {
            var selectedRows = this.dgReport.SelectedItems;
            foreach (DataRowView rv in selectedRows)
            {
                if (IsRowPrintSelected(rv.Row) == null || IsRowPrintSelected(rv.Row) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Also changes only the grid's currently selected rows, not the whole table.
        /// </summary>
        void SetSelectedRowsPrintSelected(bool isSelected)
        {
            var selectedRows = this.dgReport.SelectedItems;
            foreach (DataRowView rv in selectedRows)
                SetRowPrintSelected(rv.Row, isSelected);
        }

        void setAllRowsSelected(bool isSelected)
        {
            foreach (DataRowView item in this.dgReport.Items)
            {
                SetRowPrintSelected(item.Row, isSelected); 
	        }
        }

        /// <summary>
        /// Rebuilds the DataTable schema and the grid columns together, so the column names used as
        /// binding paths match the table columns. This must run before FillTableThenBindToGrid,
        /// which walks source.Columns, and it needs editor to be set already.
        /// </summary>
        private void BuildGrid2TableColumns()
        {
            source = new DataTable();

            dgReport.Columns.Clear();

            //1. 加入Checkbox列，用于确定是否打印
            var column = CreateCheckBoxGridColumn("IsSelected.Value", I18nHelper.GetMessage("InspectionView.Print"));
            // The binding path "IsSelected.Value" reaches into the wrapper stored in the
            // IsSelected column.
            column.Width = 48;
            column.IsReadOnly = false;
            dgReport.Columns.Add(column);
            // The Assays table column holds each row's assay array for the print sync. No grid
            // column is added for it, so it is never displayed.
            source.Columns.Add(ColName_IsSelected, typeof(EditableCellWrap));

            //3 优先加入配置列
            source.Columns.Add("Assays", typeof(AqReportAssayModel[]));
            foreach (var field in editor.Columns)
            {
                // Assay columns are left out of both the table and the grid.
                if (this.editor.IsAassayColumn(field.Name)) continue;

                // Columns that accept input store a wrapper and bind to Name.Value. The others
                // store formatted text, are read-only and bind to the column name directly.
                if (this.editor.CanInput(field.Name))
                {
                    column = DataGridColumnHelper.CreateCustomTextColumn(field.Name + ".Value", field.GetLocalizedName());
                    column.IsReadOnly = false;

                    source.Columns.Add(field.Name, typeof(EditableCellWrap));
                }
                else
                {
                    column = DataGridColumnHelper.CreateTextColumn(field.Name, field.GetLocalizedName());
                    column.IsReadOnly = true;
                    source.Columns.Add(field.Name);
                }
                column.Width = 120.4;

                dgReport.Columns.Add(column);
            }
        }

        private DataGridColumn CreateCheckBoxGridColumn(string path, string header)
        {
            DataTemplate columnDataTemplate = (DataTemplate)TryFindResource("IsPrintDt");
            return DataGridColumnHelper.CreateCheckBoxColumn(path, header, columnDataTemplate);
        }

        private void FillTableThenBindToGrid()
        {
            DataRow dataRow = null;
            // Produces one table row per report sample, in the order the editor returns them.
            var reportSamples = editor.GetReportSamples(ReportType.SnpReport);
            foreach (var item in reportSamples)
            {
                dataRow = source.NewRow();

                //只有当有AqResult才有AssayInfo
                if (item.AqTestItems != null)
                {
                    // Each assay is subscribed here, so a change to its IsPrinted flag can update
                    // this row's checkbox.
                    dataRow["Assays"] = item.AqTestItems;
                    foreach (var assay in item.AqTestItems)
                    {
                        assay.PropertyChanged += new PropertyChangedEventHandler(assay_PropertyChanged);
                    }
                }

                foreach (DataColumn dc in source.Columns)
                {
                    if (dc.ColumnName == "Assays") continue;

                    ColumnDef field = this.editor.Columns.FirstOrDefault(x => x.Name == dc.ColumnName);

                    if (dc.DataType == typeof(EditableCellWrap))
                    {
                        // For the print column no ColumnDef may match, and field can be null. The
                        // wrapper's Value never uses FieldDef for that column.
                        var ecw = new EditableCellWrap(item.Report, dc.ColumnName, field);
                        ecw.PropertyChanged += new PropertyChangedEventHandler(ecw_PropertyChanged);
                        dataRow[dc] = ecw;
                    }
                    else
                    {
                        if (dc.ColumnName == KnownColumns.Genotype)
                        {
                            // Genotype comes from the SNP well results, matched on well index and
                            // detector name. When no result matches, the cell is left unset.
                            var fr = Experiment.Analysis.Result.SnpResult.WdResults.FirstOrDefault(x => x.WellIndex == item.Report.WellIndex && x.DetectorName == item.Report.DetectorName);
                            if (fr != null)
                                dataRow[dc] = I18nHelper.GetEnumText(fr.Genotype);
                        }
                        else if (this.editor.Columns.FirstOrDefault(x => x.Name == dc.ColumnName) != null)
                        {
                            dataRow[dc] = this.editor.Columns.FirstOrDefault(x => x.Name == dc.ColumnName).Format(item.GetValue(dc.ColumnName));
                        }
                        else
                            dataRow[dc] = item.GetValue(dc.ColumnName);
                    }
                }

                source.Rows.Add(dataRow);
            }

            // Binding the DefaultView last means the grid sees the fully filled table.
            this.dgReport.ItemsSource = source.DefaultView;
        }

        void assay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ai = sender as AqReportAssayModel;
            if (e.PropertyName == "IsPrinted")
            {
                var isPrint = ai.IsPrinted;
                var sr = ai.SampleReport;
                var row = this.getDataRow(sr.Report.SampleId, sr.Report.DetectorName);
                // If all of the sample's assays share the new state, the row takes that state. If
                // they differ, the row is set to null, which the grid checkbox shows as mixed.
                var isAllSameStatus = sr.AqTestItems.All(it => it.IsPrinted == isPrint);
                //判断该行所有测试项目是否状态相同，若是则把check box变为行的选中状态
                if (isAllSameStatus)
                {
                    if (row != null)
                    {
                        SetRowPrintSelected(row, isPrint);
                    }
                }
                else if (row != null) //反之取消选中状态
                    SetRowPrintSelected(row, null);
            }
        }

        void ecw_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as EditableCellWrap;
            if (e.PropertyName == ColName_IsSelected)
            {
                // A null value is only ever set by assay_PropertyChanged for mixed assays, so the
                // early return stops it from being pushed back down to the assays.
                var isPrint = (bool?)item.Value;

                //若此时的状态为null，则说明此时系统自身改变状态，不做出反应
                if (isPrint == null) return;

                var row = this.getDataRow(item.ReportSampleDetectorItem.SampleId, item.ReportSampleDetectorItem.DetectorName);

                if (row != null)
                {
                    // Copies the row's true or false choice to every assay in the row. Each assay
                    // change then re-enters assay_PropertyChanged, which finds all assays equal.
                    var ars = row["Assays"] as AqReportAssayModel[];

                    if (ars != null)
                    foreach (var ar in ars)
                    {
                        ar.IsPrinted = isPrint.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the rows in order and returns the first one whose TestItem matches detectorName
        /// and whose SampleId matches sampleId. It returns null if there is no match or the table
        /// has no rows.
        /// </summary>
        private DataRow getDataRow(string sampleId, string detectorName)
        {
            DataRow ret = null;
            foreach (DataRow dr in source.Rows)
            {
                if (detectorName.Equals(dr[KnownColumns.TestItem]) && sampleId.Equals(dr[KnownColumns.SampleId]))
                {
                    ret = dr;
                    break;
                }
            }
            return ret;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The setting is created before Reload so that the checkbox handler's setter finds a
            // MeltSetting to write to.
            AppHelper.IsMeltReport = true;
            if (Experiment.Report.MeltSetting == null)
                Experiment.Report.MeltSetting = ReportConfigHelper.LoadSetting(ReportType.SnpReport, true);

            this.Reload();
        }

        #region IPcrSubPage members
        public void Reload()
        {
            ReloadReportContent();

            this.initTemplateCmb();
            // Runs after initTemplateCmb and copies the stored flag into the checkbox, which fires
            // the checkbox handler with the same value.
            this.chkAssayPerReport.IsChecked = this.IsPrintOneAssayPerReport;
        }

        public void ReloadReportContent()
        {
            // A fresh editor is built after the sample melt reports are prepared, and the column
            // builder and row filler both read it.
            ExperimentEditHelpers.ExperimentEditor.PrepareSampleMeltReports(Experiment);
            editor = new SampleReportEditor(Experiment);

            BuildGrid2TableColumns();
            FillTableThenBindToGrid();

            dgReport.CanUserReorderColumns = false;
            dgReport.CanUserSortColumns = false;
        }

        #endregion

        #region UI Event Handlers

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle. If every selected row is already marked for printing, all of them
            // are cleared. Otherwise, for example with one true row and one null row, all of them
            // are marked true.
            if (HasPrintSelectedInSelectedRows())
            {
                SetSelectedRowsPrintSelected(false);
            }
            else
            {
                SetSelectedRowsPrintSelected(true);
            }
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            setAllRowsSelected(true);
        }

        private void btnUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            setAllRowsSelected(false);
        }

        private void btnPrintSetting_Click(object sender, RoutedEventArgs e)
        {
            var setting_w = new Windows.MeltReportPrintSetting_W();

            setting_w.Owner = Application.Current.MainWindow;
            setting_w.ExperimentType = this.Experiment.Experiment_Property.ExperimentType;

            var setting = MainPage.BaseDocument.Experiment.Report.MeltSetting;
            if (setting == null)
            {
                setting = MainPage.BaseDocument.Experiment.Report.MeltSetting = ReportConfigHelper.LoadSetting(ReportType.SnpReport, true);
            }

            setting_w.ExpReportPrintSetting = setting;
            var isSetResult = setting_w.ShowDialog();
            // The report is rebuilt only when the dialog returns true and the reference
            // concentration changed. Other edits made in the dialog do not trigger a reload.
            if (isSetResult.GetValueOrDefault() && setting_w.IsReferenceConcentrationChanged)
            {
                Reload();
            }
        }

        private void btnPreviewPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing is refused while analysis settings have changed since the last
                // analysis, so the report is not built from stale results.
                if (MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotPrintReportBecauseOfNeedAnayzeAgain"));
                    return;
                }

                if (!string.IsNullOrEmpty(SelectedTemplate))
                {
                    InspectionSheetHelper.Print(Experiment, SelectedTemplate, true, ReportType.SnpReport);
                }
            }
            catch (System.Drawing.Printing.InvalidPrinterException)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("InvalidPrinter"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        #endregion

        #region IPcrSubPage Members

        public IPcrMainPage MainPage
        {
            get
            {
                return this._MainPage;
            }
            set
            {
                // _MainPage is assigned first because IsSnp reads the experiment through MainPage.
                // For SNP experiments, both the positive/negative button and the assay-per-report
                // option are hidden.
                this._MainPage = value;

                if (IsSnp)
                {
                    this.btnPositiveNegativeSetting.Visibility = Visibility.Hidden;
                }
                initForSnp();
            }
        }

        IPcrMainPage _MainPage;

        public object Data_Context
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public void PageNavigated()
        {
        }

        public bool RequireNavigateOut()
        {
            return true;
        }

        /// <summary>
        /// Navigation into the report is allowed only when the experiment already has a result.
        /// </summary>
        public bool RequireNavigateIn()
        {
            if (!MainPage.BaseDocument.Experiment.HasResult())
            {
                return false;
            }
            return true;
        }

        #endregion IPcrSubPage Members

        private void btnPositiveNegativeSetting_Click(object sender, RoutedEventArgs e)
        {
            var win = new PellaRa.BridaRa.View.UI.Windows.PositiveJudgementSetting_W();
            win.Owner = Application.Current.MainWindow;
            win.Detectors = this.Experiment.Detector_Collection;

            // A default negative-judgement setting is created before the dialog opens if none
            // exists. The dialog's return value is ignored.
            if (Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
                Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting = NegativeJudgementHelper.GetDefaultSetting();
            win.ShowDialog();
        }
    }
}
