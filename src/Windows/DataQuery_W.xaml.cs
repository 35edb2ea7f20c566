/*
 * Runs user-defined searches against a chosen data file and shows the hits in a grid.
 * Window_Loaded must run first: it fills the six condition controls with operators suited to each
 * column type, and it builds the grid columns alongside a matching DataTable, kept in _columns and
 * _sourceTable. Query_Click checks the file path taken from the ds window and gathers the
 * filled-in conditions. It then runs DataAccessor.Query on a background delegate and hands the
 * rows back to the UI thread for ShowQueryResult, which refills the shared table. ExportData_Click
 * writes whatever the grid currently holds to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.DataQuery;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// DataQuery_W.xaml 的交互逻辑
    /// </summary>
    public partial class DataQuery_W : System.Windows.Window
    {
        /// <summary>
        /// Name of the extra row-number column; it is used both as the grid binding path and as the
        /// DataTable column name, so the two stay matched.
        /// </summary>
        private const string ColName_SeqNo = "_SeqNo";
        /// <summary>
        /// Scope window that supplies the data file path; Query_Click reads its text box, so it
        /// must be assigned before a query is run.
        /// </summary>
        public DataQueryScope_W ds = null;
        private IEnumerable<ColumnDef> _columns;
        private DataTable _sourceTable;
        /// <summary>
        /// The six condition rows, in the order their conditions are collected into the query.
        /// </summary>
        private QueryCondControl[] _allCondCtrls;

        public DataQuery_W()
        {
            InitializeComponent();
            _allCondCtrls = new QueryCondControl[] { qc1, qc2, qc3, qc4, qc5, qc6 };
            // Without the export permission, the export button stays disabled for the life of the
            // window.
            if(!UserManager.Instance.HasPermission(PermissionItems.导出结果数据))
            {
                btn_ExportData.IsEnabled = false;
            }
        }
        public void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InitializeQueryConds();
            InitializeQueryResultGrid2Table();
        }

        private void Query_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string dbPath = ds.txbDataFilePath.Text.Trim();

            if (string.IsNullOrEmpty(dbPath))
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("DataQueryWindow.PleaseInputDataFilePath"));
                return;
            }

            // Both path checks run on the UI thread before any background work starts, so a bad
            // path only shows a warning.
            if (!System.IO.File.Exists(dbPath))
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("DataQueryWindow.DataFilePathNotExists"));
                return;
            }

            List<QueryCond> conds = new List<QueryCond>();
            if (!GetQueryConds(conds))
                return;

            ThisBusyIndicator.BusyContent = I18nHelper.GetMessage("DataQueryWindow.Searching");
            ThisBusyIndicator.IsBusy = true;
            // queryResult and hasError are captured by the worker and read back in the completion
            // callback, which runs only after the worker delegate has returned.
            IEnumerable<Dictionary<string, string>> queryResult = null;
            bool hasError = false;
            Action action = new Action(() =>
            {
                try
                {
                    using (PerformanceHelper.Start(this, "Query"))
                    {
                        DataAccessor dataQuery = new DataAccessor(dbPath);
                        queryResult = dataQuery.Query(conds);
                    }
                }
                catch (Exception ex)
                {
                    hasError = true;
                    AppHelper.Logger.Error(ex);
                    // The error box is shown through the dispatcher because this block runs on a
                    // thread-pool thread, not the UI thread.
                    this.Dispatcher.Invoke((Action)(() => MsgBox.ShowError(ex.Message)));
                }
            });
            // BeginInvoke runs the action asynchronously, and the callback fires on a worker
            // thread when the action ends, so the grid update is marshalled back with
            // Dispatcher.Invoke.
            action.BeginInvoke((ar) => {
                this.Dispatcher.Invoke((Action)(() => {
                    try
                    {
                        if(!hasError) ShowQueryResult(queryResult);
                    }
                    finally
                    {
                        // Clearing the busy indicator in finally means it goes away even after an
                        // error, or if showing the result throws.
                        ThisBusyIndicator.IsBusy = false;
                    }
                }));
            }, null);
        }

        private void InitializeQueryConds()
        {
            var queryColumns = ColumnHelper.ColumnSetting.GetQueryCondColumns();
            List<QueryCondControl.QueryCondItem> condItems = new List<QueryCondControl.QueryCondItem>();
            foreach (var col in queryColumns)
            {
                List<string> operators = new List<string>();
                operators.Add("=");
                // Example: a String column offers like and =, with like first; a numeric or
                // DateTime column offers =, >, >=, <, <=; any other type, such as Enum, offers
                // only =.
                if (col.DataType == ColumnDataType.String)
                {
                    operators.Insert(0, "like");
                }
                else if (col.DataType == ColumnDataType.DateTime
                    || col.DataType == ColumnDataType.Double
                    || col.DataType == ColumnDataType.Int
                    || col.DataType == ColumnDataType.Long)
                {
                    operators.Add(">");
                    operators.Add(">=");
                    operators.Add("<");
                    operators.Add("<=");
                }
                condItems.Add(new QueryCondControl.QueryCondItem(col, operators.ToArray()));
            }
            // All six controls share the same item list instance.
            foreach (var ctrl in _allCondCtrls) ctrl.CondItems = condItems;
        }

        private void InitializeQueryResultGrid2Table()
        {
            _columns = ColumnHelper.ColumnSetting.GetQueryColumns();
            _sourceTable = new DataTable();

            // The leading row-number column is bound to ColName_SeqNo and right-aligned.
            ExtendedTextBoxColumn col = new ExtendedTextBoxColumn
            {
                MinWidth = 20,
                Width = DataGridLength.Auto,
                Binding = new System.Windows.Data.Binding(ColName_SeqNo),
                Header = "#",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            dgResult.Columns.Add(col);
            _sourceTable.Columns.Add(ColName_SeqNo, typeof(int));

            foreach (var colDef in _columns)
            {
                col = new ExtendedTextBoxColumn
                {
                    MinWidth = 40,
                    MaxWidth = 300,
                    Width = DataGridLength.Auto,
                    Binding = new System.Windows.Data.Binding(colDef.Name),
                    Header = colDef.GetLocalizedName()
                };

                // Only Double and Int values are right-aligned; Long and DateTime keep the default
                // alignment.
                if (colDef.DataType == ColumnDataType.Double || colDef.DataType == ColumnDataType.Int)
                    col.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

                dgResult.Columns.Add(col);
                // Each grid column binds by the column's Name, so the DataTable column must carry
                // the same name; because it is added without a type, it holds strings.
                DataColumn dataCol = _sourceTable.Columns.Add(colDef.Name);
            }
        }

        private bool GetQueryConds(IList<QueryCond> conds)
        {
            foreach (var ctrl in _allCondCtrls)
            {
                QueryCond cond = ctrl.GetQueryCond();
                // Rows with no column, no operator or an empty value are skipped rather than
                // rejected, so a blank control simply adds no condition.
                if (cond == null || string.IsNullOrEmpty(cond.Name) || string.IsNullOrEmpty(cond.Operator) || cond.Value == null || cond.Value.ToString() == string.Empty) continue;
                // Enum cells show as their text ("DataQuery_W." + stored name), so a value typed as shown is turned back into the stored name.
                if (ColumnHelper.ColumnSetting.GetQueryCondColumns().Any(c => c.Name == cond.Name && c.DataType == ColumnDataType.Enum))
                    cond.Value = Enum.GetNames(typeof(AssayTaskType)).Concat(Enum.GetNames(typeof(SnpGenotype)))
                        .FirstOrDefault(n => I18nHelper.GetMessage($"{this.GetType().Name}.{n}") == cond.Value.ToString()) ?? cond.Value;
                // By now an enum value is the first AssayTaskType or SnpGenotype name whose
                // localized text equals what was typed, or the typed text itself if nothing
                // matched.
                conds.Add(cond);
            }
            return true;
        }

        private void ShowQueryResult(IEnumerable<Dictionary<string, string>> results)
        {
            using (PerformanceHelper.Start(this, "ShowQueryResult"))
            {
                dgResult.ItemsSource = null;
                _sourceTable.Clear();

                if (results != null)
                {
                    int index = 0;
                    foreach (var result in results)
                    {
                        DataRow row = _sourceTable.NewRow();
                        // Row numbers start at 1 and follow the order in which the results are
                        // enumerated.
                        row[ColName_SeqNo] = ++index;
                        foreach (var colDef in _columns)
                        {
                            // A column missing from a result leaves that cell as DBNull instead of
                            // failing.
                            if (result.ContainsKey(colDef.Name))
                            {
                                // Enum values are shown as the localized text for the key
                                // DataQuery_W.<value>, which GetQueryConds maps back when a user
                                // types it as a condition; all other types go through the column's
                                // Format.
                                if (colDef.DataType == ColumnDataType.Enum)
                                    row[colDef.Name] = I18nHelper.GetMessage($"{this.GetType().Name}.{result[colDef.Name]}");
                                else
                                    row[colDef.Name] = colDef.Format(result[colDef.Name]);
                            }
                        }
                        _sourceTable.Rows.Add(row);
                    }
                }
                // Items can only be cleared while ItemsSource is null, which the start of this
                // method ensures; rebinding DefaultView then shows the refilled table.
                dgResult.Items.Clear();
                dgResult.ItemsSource = _sourceTable.DefaultView;
            }
        }

        private void ClearQueryCond_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClearQueryConds();
        }

        private void ClearQueryConds()
        {
            // Only the condition rows are reset; the grid keeps the last result.
            foreach (var ctrl in _allCondCtrls) ctrl.ClearQueryCond();
        }

        private void ExportData_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            string filter = I18nHelper.GetMessage("DataCsvFileFilter");
            string filePath = FileDlgHelper.Save(filter).GetFilename();
            // A null or empty file name ends the export with nothing written.
            if (string.IsNullOrEmpty(filePath)) return;

            try
            {
                List<string> columns = new List<string>();
                foreach (var col in dgResult.Columns)
                {
                    // The header list follows grid column order, starting with the # row-number
                    // column.
                    columns.Add((string)col.Header);
                }
                // The rows are read on the UI thread; the wait box writes the file on a worker.
                var rows = dgResult.ItemsSource;
                WaitBoxHelper.WaitBox.Process((x) =>
                {
                    SampleHelper.ExportQueryToCsv(rows, filePath, columns);
                }, I18nHelper.GetMessage("DataQueryWindow.Export"));
            }
            catch (Exception ex)
            {
                // Errors raised while collecting the headers or starting the export are logged and
                // shown here.
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }

        }
    }
}
