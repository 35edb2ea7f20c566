/*
 * Shows the experiment's per-sample report rows in an editable grid, lets the user choose which
 * rows and assays get printed, and prints through a chosen template. On load or reload the page
 * prepares the sample reports, builds grid columns and a matching DataTable from the editor's
 * column list, then fills one row per report sample. Editable cells are wrapped so that edits
 * write straight into the report items. Two PropertyChanged handlers keep a row's print checkbox
 * and its assays' IsPrinted flags in step: outside SNP, checking a row pushes the value down to
 * its assays, and assay changes set the row to true, false or null (mixed). All experiment state
 * is read through MainPage, so it must be assigned before the page is used.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using Microsoft.Windows.Controls;
using MsgBoxHelper;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Inspection_P.xaml 的交互逻辑
    /// </summary>
    public partial class Inspection_P : IPcrSubPage
    {
        /// <summary>
        /// Serves both as the DataTable column name of the print checkbox and as the marker that
        /// makes EditableCellWrap map Value onto the item's IsPrinted flag instead of a named
        /// property.
        /// </summary>
        const string ColName_IsSelected = "IsSelected";
        /// <summary>
        /// Stored in DataTable cells so the grid binds to Value through paths like "Name.Value" and
        /// reads and writes the underlying report item directly.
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
                Item = item;
                FieldDef = fieldDef;
                Name = name;
            }

            public object Value
            {
                get
                {
                    if (Name == Inspection_P.ColName_IsSelected)
                        return Item.IsPrinted;

                    // Other columns keep their values as strings in the item's property bag, and
                    // FieldDef converts them to typed values, so a wrapper for a non-print column
                    // needs a non-null FieldDef.
                    return FieldDef.Parse(Item.Properties.Get(Name));
                }
                set
                {
                    bool isChanged = false;

                    if (Name == Inspection_P.ColName_IsSelected)
                    {
                        // The cast accepts only a bool or null. Comparing before writing means
                        // that setting the current value raises no event, which lets the row and
                        // assay handlers settle instead of re-triggering each other.
                        isChanged = (Item.IsPrinted != (bool?)value);
                        Item.IsPrinted = (bool?)value;
                    }
                    else
                    {
                        // The new value is compared in string form, so a value that formats to the
                        // stored string counts as unchanged.
                        string valueToSet = FieldDef.AsString(value);
                        isChanged = Item.Properties.Get(Name) != valueToSet ;
                        Item.Properties.Set(Name, valueToSet);
                    }

                    if (isChanged)
                    {
                        // The raised property name is the column name (for example "IsSelected"),
                        // not "Value"; ecw_PropertyChanged tests it against ColName_IsSelected.
                        OnPropertyChanged(Name);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt by BuildGrid2TableColumns on every reload; getDataRow searches its rows, so it
        /// always matches the grid currently shown.
        /// </summary>
        private DataTable source = null;
        /// <summary>
        /// Recreated in ReloadReportContent; it supplies the column definitions and the report
        /// samples, and it must exist before the columns are built.
        /// </summary>
        private SampleReportEditor editor;

        public Inspection_P()
        {
            InitializeComponent();

            // Checking or unchecking writes straight into the report setting. When Reload changes
            // IsChecked, the change also passes through here and writes the same value back.
            var checkedHandler = new RoutedEventHandler((arg1, arg2) =>
            {
                IsPrintOneAssayPerReport = chkAssayPerReport.IsChecked.GetValueOrDefault();
            });
            chkAssayPerReport.Checked += checkedHandler;
            chkAssayPerReport.Unchecked += checkedHandler;

            // The chosen template becomes the experiment's default, so initTemplateCmb preselects
            // it next time; the SelectedItem assignment there also comes back through this
            // handler.
            cmbTemplate.SelectionChanged += (sender, e) =>
            {
                if (null != this.Experiment
                    && null != this.Experiment.Report.Setting)
                {
                    this.Experiment.Report.Setting.DefaultTemplateName = SelectedTemplate;
                }
            };
        }

        private bool IsSnp
        {
            get { return Experiment.Experiment_Property.ExperimentType == ExperimentType.SNP; }
        }

        public Experiment Experiment
        {
            // Read live from the main page on each access, so MainPage must be set before any
            // member that touches the experiment runs.
            get { return MainPage.BaseDocument.Experiment; }
        }

        private bool IsPrintOneAssayPerReport
        {
            get
            {
                // Returns false when there is no experiment or no setting yet, as before
                // Page_Loaded loads one.
                if (Experiment == null || Experiment.Report.Setting == null)
                    return false;

                return Experiment.Report.Setting.IsPrintOneAssayPerReport;
            }
            set
            {
                if (Experiment != null)
                {
                    Experiment.Report.Setting.IsPrintOneAssayPerReport = value;
                }
            }
        }

        private string SelectedTemplate
        {
            get
            {
                // Null when nothing is selected; preview printing then does nothing.
                if (cmbTemplate.SelectedIndex > -1)
                {
                    return cmbTemplate.SelectedItem as string;
                }
                return null;
            }
        }

        /// <summary>
        /// Runs from the MainPage setter. For SNP experiments it hides the one-assay-per-report
        /// option and the negative-judgement button; nothing is made visible again for other types.
        /// </summary>
        private void initForSnp()
        {
            if (IsSnp)
            {
                chkAssayPerReport.Visibility = Visibility.Collapsed;
                txbAssayPerReport.Visibility = Visibility.Collapsed;
                btnNegativeJudgeSetting.Visibility = Visibility.Collapsed;
            }
        }

        private void initTemplateCmb()
        {
            // tplName starts as the saved default (or null) and is passed by ref, so
            // GetTemplateNames can replace it; the combo then selects whatever name comes back.
            string tplName = null;
            if (Experiment != null && Experiment.Report.Setting.DefaultTemplateName != null)
            {
                tplName = Experiment.Report.Setting.DefaultTemplateName;
            }
            var names = ReportConfigHelper.GetTemplateNames(ReportConfigHelper.SnpOrAbsoluteReportType(Experiment.Experiment_Property.ExperimentType), ref tplName);
            cmbTemplate.ItemsSource = names;
            cmbTemplate.SelectedItem = tplName;
        }

        private bool? IsRowPrintSelected(DataRow row)
        {
            // Returns true, false, or null when the row's assays disagree.
            return ((EditableCellWrap)row[Inspection_P.ColName_IsSelected]).Value as bool?;
        }

        private void SetRowPrintSelected(DataRow row, bool? isPrint)
        {
            var wrap = row[Inspection_P.ColName_IsSelected] as EditableCellWrap;
            wrap.Value = isPrint;
            row[Inspection_P.ColName_IsSelected] = wrap;
        }

        /// <summary>
        /// True only when every selected row is marked for printing. A row that is null (mixed) or
        /// false gives false, and an empty selection gives true.
        /// </summary>
        private bool HasPrintSelectedInSelectedRows()
        {
            IList drvs = dgReport.SelectedItems;
            foreach (DataRowView drv in drvs)
            {
                if (!IsRowPrintSelected(drv.Row).HasValue || !IsRowPrintSelected(drv.Row).Value)
                    return false;
            }
            return true;
        }

        private void SetSelectedRowsPrintSelected(bool isSelected)
        {
            IList drvs = dgReport.SelectedItems;

            foreach (DataRowView drv in drvs)
                SetRowPrintSelected(drv.Row, isSelected);
        }

        private void setAllRowsSelected(bool isSelected)
        {
            // Marks every row in the grid's view; outside SNP, ecw_PropertyChanged then also sets
            // each row's assays.
            foreach (DataRowView dr in this.dgReport.Items)
            {

                SetRowPrintSelected(dr.Row, isSelected);
            }
        }

        /// <summary>
        /// Builds the grid columns and the DataTable schema together. FillTableThenBindToGrid fills
        /// cells by walking source.Columns, so this must run first and editor must already exist.
        /// </summary>
        private void BuildGrid2TableColumns()
        {
            source = new DataTable();
            dgReport.Columns.Clear();

            //添加“是否打印”列
            DataGridColumn dgc = CreateCheckBoxGridColumn("IsSelected.Value", I18nHelper.GetMessage("InspectionView.Print"));
            dgc.Width = 48;
            dgc.IsReadOnly = false;

            dgReport.Columns.Add(dgc);

            // The print column comes first. "Assays" holds each row's assay array for the handlers
            // and has no grid column.
            source.Columns.Add(ColName_IsSelected, typeof(EditableCellWrap));
            source.Columns.Add("Assays", typeof(AqReportAssayModel[]));

            DataGridColumn tpc = null;
            //得到报告字段列
            foreach (var col in editor.Columns)
            {
                // Assay columns are left out of the grid; per-assay print flags are reached
                // through the Assays array instead.
                if (editor.IsAassayColumn(col.Name))
                    continue;

                // Editable fields get a wrapper column bound to "Name.Value" so that edits reach
                // the report item; the other fields are plain string columns bound by name and are
                // read-only.
                if (editor.CanInput(col.Name))
                {
                    tpc = DataGridColumnHelper.CreateCustomTextColumn(col.Name + ".Value", col.GetLocalizedName());
                    tpc.IsReadOnly = false;

                    source.Columns.Add(col.Name, typeof(EditableCellWrap));
                }
                else
                {
                    tpc = DataGridColumnHelper.CreateTextColumn(col.Name, col.GetLocalizedName());
                    tpc.IsReadOnly = true;
                    source.Columns.Add(col.Name);
                }

                tpc.MinWidth = 80;
                tpc.Width = DataGridLength.Auto;

                dgReport.Columns.Add(tpc);
            }
        }

        private DataGridColumn CreateCheckBoxGridColumn(string path, string header)
        {
            // TryFindResource returns null if "IsPrintDt" is missing, and the cast then passes
            // null on.
            var dataTemplate = (DataTemplate)TryFindResource("IsPrintDt");
            return DataGridColumnHelper.CreateCheckBoxColumn(path,
                    header, dataTemplate);
        }

        /// <summary>
        /// Adds one row per report sample from the editor, then binds the table's default view to
        /// the grid, replacing the previous source.
        /// </summary>
        private void FillTableThenBindToGrid()
        {
            //创建数据行
            DataRow dr = null;

            //拿到sampleReport数据
            var items = editor.GetReportSamples(ReportConfigHelper.SnpOrAbsoluteReportType(Experiment.Experiment_Property.ExperimentType));

            foreach (var item in items)
            {
                dr = source.NewRow();
                if (item.AqTestItems != null)
                {
                    dr["Assays"] = item.AqTestItems;
                    foreach (var assay in item.AqTestItems)
                    {
                        // Each assay is watched so that changes to its IsPrinted flag update the
                        // row's checkbox; these subscriptions are added again on every reload.
                        assay.PropertyChanged += assay_PropertyChanged;
                    }
                }

                foreach (DataColumn dc in source.Columns)
                {
                    if (dc.ColumnName == "Assays")
                        continue;

                    // Null when no editor definition has this name. The print column's wrapper
                    // does not use FieldDef, because Value handles that name first.
                    ColumnDef fd = editor.Columns.FirstOrDefault(x => x.Name == dc.ColumnName);

                    if (dc.DataType == typeof(EditableCellWrap))
                    {
                        // Every wrapper in a row, the print column's included, points at the same
                        // report item, so edits in different cells update one object.
                        EditableCellWrap ecw = new EditableCellWrap(item.Report, dc.ColumnName, fd);
                        ecw.PropertyChanged += ecw_PropertyChanged;

                        dr[dc] = ecw;
                    }
                    else
                    {
                        // Genotype is not read from the item but looked up in the SNP analysis
                        // results by well index and detector name; with no match the cell stays
                        // DBNull.
                        if (dc.ColumnName == KnownColumns.Genotype)
                        {
                            var wrs = Experiment.Analysis.Result.SnpResult.WdResults;
                            var wr = wrs.FirstOrDefault(x =>
                                x.WellIndex == item.Report.WellIndex
                                && x.DetectorName == item.Report.DetectorName);
                            if (wr != null)
                                dr[dc] = I18nHelper.GetEnumText(wr.Genotype);
                        }
                        else if (fd != null)
                            dr[dc] = fd.Format(item.GetValue(dc.ColumnName));
                        else
                            dr[dc] = item.GetValue(dc.ColumnName);
                    }
                }
                //将数据行放到DataTable中
                source.Rows.Add(dr);
            }
            //绑定检查单数据
            dgReport.ItemsSource = source.DefaultView;
        }

        /// <summary>
        /// When an assay's print flag changes, the row checkbox follows: it takes the shared value
        /// when all the row's assays agree, and null to show a mixed state otherwise. Example:
        /// assays set to true and false give null; setting the second one to true as well gives
        /// true.
        /// </summary>
        private void assay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var assay = sender as AqReportAssayModel;
            if (e.PropertyName == "IsPrinted")
            {
                var isPrint = assay.IsPrinted;
                var sampleReport = assay.SampleReport;
                var data = getDataRow(sampleReport.Report.SampleId, sampleReport.Report.DetectorName);
                if (sampleReport.AqTestItems.All(it => it.IsPrinted == isPrint))
                {
                    if (data != null)
                    {
                        SetRowPrintSelected(data, isPrint);
                    }
                }
                else
                {
                    SetRowPrintSelected(data, null);
                }
            }
        }

        /// <summary>
        /// Pushes a definite row check down to every assay of the matching row. It is skipped for
        /// SNP experiments and for null, so the mixed state set by assay_PropertyChanged is not
        /// pushed back down.
        /// </summary>
        private void ecw_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsSnp)
                return;

            EditableCellWrap ecw = sender as EditableCellWrap;

            if (e.PropertyName == Inspection_P.ColName_IsSelected)
            {
                bool? v = ecw.Value as bool?;
                if (v == null)
                    return;

                // The row is found again by sample and detector, because the wrapper holds only
                // the report item and not its row.
                var data = getDataRow(ecw.ReportSampleDetectorItem.SampleId, ecw.ReportSampleDetectorItem.DetectorName);
                if (data != null)
                {
                    AqReportAssayModel[] assays = data["Assays"] as AqReportAssayModel[];
                    foreach (AqReportAssayModel assay in assays ?? new AqReportAssayModel[0])
                    {
                        assay.IsPrinted = (bool)v;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the table in order and returns the first row whose TestItem and SampleId cells
        /// equal the arguments, or null when none match. Both arguments must be non-null, since
        /// Equals is called on them.
        /// </summary>
        DataRow getDataRow(string sampleId, string detectorName)
        {
            //根据当前单元格的孔和项目得到对应的Item
            DataRow result = null;
            foreach (DataRow dr in source.Rows)
            {
                if (detectorName.Equals(dr[KnownColumns.TestItem]) &&
                    sampleId.Equals(dr[KnownColumns.SampleId]))
                {
                    result = dr;
                    break;
                }
            }

            return result;
        }

        #region GUI事件处理
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AppHelper.IsMeltReport = false;

            #region 如果报告打印没有初始化过，则从XML中初始化一下
            // The settings window is created here only to get the report type for this experiment;
            // it is not shown.
            var setting = new ReportPrintSetting_W();
            setting.Owner = Application.Current.MainWindow;
            setting.ReportType = ReportConfigHelper.SnpOrAbsoluteReportType(Experiment.Experiment_Property.ExperimentType);

            // A missing setting is loaded before Reload, because initTemplateCmb and the assay
            // checkbox read from it.
            if (MainPage.BaseDocument.Experiment.Report.Setting == null)
            {
                MainPage.BaseDocument.Experiment.Report.Setting = ReportConfigHelper.LoadSetting(setting.ReportType, true);
            }
            #endregion
            Reload();
        }

        public void Reload()
        {
            // Order matters: the report content and grid come first, then the template list, then
            // the checkbox from the current setting.
            ReloadReportContent();
            initTemplateCmb();
            chkAssayPerReport.IsChecked = IsPrintOneAssayPerReport;
        }

        public void ReloadReportContent()
        {
            // Sample reports are prepared on the experiment before the editor is built from it,
            // and columns are rebuilt before rows are filled.
            ExperimentEditor.PrepareSampleReports(Experiment);
            editor = new SampleReportEditor(Experiment);
            BuildGrid2TableColumns();
            FillTableThenBindToGrid();

            dgReport.CanUserReorderColumns = false;
            dgReport.CanUserSortColumns = false;
        }

        //选择全部/全部取消
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle over the selected rows: if all of them are already marked, all are
            // cleared; otherwise all are marked.
            if (HasPrintSelectedInSelectedRows())
            {
                SetSelectedRowsPrintSelected(false);
            }
            else
            {
                SetSelectedRowsPrintSelected(true);
            }
        }

        //全选
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            setAllRowsSelected(true);
        }

        //全不选
        private void btnUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            setAllRowsSelected(false);
        }

        private void btnPrintSetting_Click(object sender, RoutedEventArgs e)
        {
            var rpv = new ReportPrintSetting_W();
            rpv.Owner = Application.Current.MainWindow;
            rpv.ReportType = ReportConfigHelper.SnpOrAbsoluteReportType(Experiment.Experiment_Property.ExperimentType);
            // The dialog edits the experiment's own setting object, and defaults are loaded first
            // if none exist.
            ReportPrintSetting exp = MainPage.BaseDocument.Experiment.Report.Setting;
            if (exp == null)
            {
                exp = MainPage.BaseDocument.Experiment.Report.Setting = ReportConfigHelper.LoadSetting(rpv.ReportType, true);
            }
            rpv.ExpReportPrintSetting = exp;
            if (rpv.ShowDialog().GetValueOrDefault())
            {
                // Only a changed reference concentration rebuilds the page; other accepted changes
                // trigger no reload here.
                if (rpv.IsReferenceConcentrationChanged)
                {
                    Reload();
                }
            }
        }

        private void btnPreviewPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing is refused while the analysis settings report a change.
                if (MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("CannotPrintReportBecauseOfNeedAnayzeAgain"));
                    return;
                }
                // With no template selected, nothing is printed and no message is shown.
                if (!string.IsNullOrEmpty(SelectedTemplate))
                {
                    InspectionSheetHelper.Print(this.Experiment, SelectedTemplate, true, ReportConfigHelper.SnpOrAbsoluteReportType(Experiment.Experiment_Property.ExperimentType));
                }
            }
            catch (InvalidPrinterException)
            {
                // A printer problem gets its own warning; any other error is logged and its
                // message is shown.
                MsgBox.ShowWarning(I18nHelper.GetMessage("InvalidPrinter"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        #endregion

        #region IPcrSubPage 接口
        public IPcrMainPage MainPage
        {
            get
            {
                return _MainPage;
            }
            set
            {
                _MainPage = value;
                // Assigning the main page also applies the SNP-specific hiding, so the experiment
                // must already be reachable through it.
                initForSnp();
            }
        }
        private IPcrMainPage _MainPage;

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

        public bool RequireNavigateIn()
        {
            // The page can be entered only when the experiment has results.
            if (!MainPage.BaseDocument.Experiment.HasResult())
            {
                return false;
            }
            return true;
        }

        #endregion
        #region 阴性判定阈值

        //阴性判定
        private void btnNegativeJudgeSetting_Click(object sender, RoutedEventArgs e)
        {
            var win = new NegativeJudgementSetting_W(Experiment.Detector_Collection);
            win.Owner = Application.Current.MainWindow;
            win.Detectors = Experiment.Detector_Collection;
            // A default negative-judgement setting is created on first use, so the dialog always
            // has one to edit.
            if (Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
                Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting = NegativeJudgementHelper.GetDefaultSetting();

            win.DefaultJudgementSetting = Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting;
            if (win.ShowDialog().GetValueOrDefault())
            {
                // On OK the returned setting replaces the stored one, and only the report content
                // is rebuilt; the template list and checkbox are left as they are.
                Experiment.AnalysisSetting2.DefaultNegativeJudgementSetting = win.DefaultJudgementSetting;

                ReloadReportContent();
            }
        }
        #endregion
    }
}
