/*
 * Renders one page of sample rows for a paged report. Each UpdateView call rebuilds the grid's
 * columns from the experiment's sample column settings, using a colour template for the color
 * column and a text column bound to ValueAsString for every other column. It then binds the grid
 * to a table copy that holds only the requested row slice. ExperimentViewModel must be set before
 * any paging member is used.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;
using PellaRa.BridaRa.View.Models.Models;
using System.Data;
using System.Collections;
using PellaRa.BridaRa.View.UI.Common;
using System.Collections.Generic;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportSampleControl.xaml
    /// </summary>
    public partial class ReportSampleControl : IReportPagingControl
    {
        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set { _experimentViewModel = value; }
        }

        public ReportSampleControl()
        {
            InitializeComponent();
        }
        #region IReportPagingControl Members

        public double GetHeaderHeight()
        {
            return 20;
        }

        public int GetTotalCount()
        {
            // The total comes from Sample_Collection, while UpdateView slices the rows of
            // SampleInfoViewModel.SampleTable.
            return ExperimentViewModel.Experiment.Sample_Collection.Count;
        }

        public void UpdateView(int index, int count)
        {
            initDataSource(index, count);
        } 

        public void SetDataGridMinWidth(int minWidth)
        {
            DataGrid_Sample.MinWidth = minWidth;
        } 

        #endregion
        private void initDataSource(int sampleIndex, int sampleCount)
        {
            BuildGrid2TableColumns();
            InitGridDataSource(sampleIndex, sampleCount);
        }

        private void BuildGrid2TableColumns()
        {
            // Columns are cleared first so that repeated page updates do not append duplicate
            // columns.
            DataGrid_Sample.Columns.Clear();

            foreach (ColumnDef sc in ExperimentViewModel.Experiment.ColumnSetting.GetSampleColumns())
            {
                if (sc.Name == KnownColumns.Color)
                {
                    DataGrid_Sample.Columns.Add(CreateColorColumn(sc));
                }
                else
                {
                    // The binding path is the column name plus .ValueAsString, so each cell shows
                    // that column's value as text.
                    var col = DataGridColumnHelper.CreateTextColumn(sc.Name + ".ValueAsString", sc.GetLocalizedName());
                    DataGrid_Sample.Columns.Add(col);
                }
            }
        }

        private void InitGridDataSource(int sampleIndex, int sampleCount)
        {
            IEnumerable<DataRow> allRows = this.ExperimentViewModel.SampleInfoViewModel.SampleTable.Rows.Cast<DataRow>();

            // Clone copies the table's schema but none of its rows, so the slice keeps the column
            // names the bindings rely on.
            DataTable tmp = ExperimentViewModel.SampleInfoViewModel.SampleTable.Clone();

            // Skip and Take stop at the end of the rows: with 25 rows, index 20 and count 10 yield
            // rows 20 to 24.
            foreach (DataRow dr in allRows.Skip(sampleIndex).Take(sampleCount))
                tmp.Rows.Add(dr.ItemArray);
            
            DataGrid_Sample.ItemsSource = tmp.AsDataView();
        }

        private DataGridCustomTemplateColumn CreateColorColumn(ColumnDef sc)
        {
            DataGridCustomTemplateColumn column = new DataGridCustomTemplateColumn();
            // TryFindResource returns null when colorDataTemplate is not found, which leaves the
            // cell template unset.
            var dataTemplateFromResource = (DataTemplate)TryFindResource("colorDataTemplate");
            column.CellTemplate = dataTemplateFromResource;
            column.MinWidth = 30;
            column.Width = 45;
            var binding = new Binding
            {
                Path = new PropertyPath(KnownColumns.Color + ".Value")
            };
            column.Binding = binding;
            column.Header = sc.GetLocalizedName();
            return column;
        }
    }
}
