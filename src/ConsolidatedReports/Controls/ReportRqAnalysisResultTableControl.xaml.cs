/*
 * Shows one page of Rq analysis result rows for report paging. Setting ExperimentViewModel fills
 * the result table and keeps a copy of its rows in _allItems. The pager then uses GetTotalCount
 * and UpdateView to load one slice at a time into the table's live collection.
 */
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using Microsoft.Windows.Controls;
using System.Windows.Media;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{    
    public partial class ReportRqAnalysisResultTableControl : IReportPagingControl
    {
        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set
            {
                _experimentViewModel = value;
                ctrlRqTable.RqResult = new RqResultViewModel(this.ExperimentViewModel.Experiment);
                // The copy is taken as soon as the table fills, because UpdateView clears
                // ResultItems and would otherwise lose the rows that are not on the current page.
                _allItems = ctrlRqTable.ResultItems.ToArray();
            }
        }

        private RqAnalysisResultTableViewModel[] _allItems;

        public ReportRqAnalysisResultTableControl()
        {
            InitializeComponent();
            ctrlRqTable.dgRqResult.HeadersVisibility = DataGridHeadersVisibility.Column;
            ctrlRqTable.dgRqResult.VerticalGridLinesBrush = Brushes.LightGray;
            ctrlRqTable.dgRqResult.HorizontalGridLinesBrush = Brushes.LightGray;
        }

        public void SetDataGridMinWidth(int minWidth)
        {
            ctrlRqTable.MinWidth = minWidth;
        } 

        /// <summary>
        /// Copies _allItems[index] through _allItems[index + count - 1]; for example, index 10 and
        /// count 5 show items 10 to 14.
        /// </summary>
        public void UpdateView(int index, int count)
        {
            ctrlRqTable.ResultItems.Clear();
            for (int i = 0; i < count; i++)
                ctrlRqTable.ResultItems.Add(_allItems[index + i]);
        }

        public int GetTotalCount()
        {
            return _allItems.Length;
        }

        public double GetHeaderHeight()
        {
            return 20;
        }
    }
}
