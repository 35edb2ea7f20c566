/*
 * Dialog for choosing between scanning all rows or only selected rows of a ScanMethod that the
 * caller must assign before the window loads. On load it builds one lettered check item per row
 * from the current settings. On save it writes the choice back into that same ScanMethod object
 * and closes with DialogResult true.
 */
using Microsoft.Windows.Controls;
using System.Collections.Generic;
using System.Windows;


namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// 扫描方式窗体
    /// </summary>
    public partial class ScanMethod_W : Window
    {
        /// <summary>
        /// 扫描方式
        /// </summary>
        public Models.ScanMethod ScanMethod { get; set; }

        /// <summary>
        /// 行是否可以编辑
        /// </summary>
        public bool IsCanEdit { get; set; }

        public int RowCount { get; set; }

        public ScanMethod_W()
        {
            InitializeComponent();

            RowCount = 8;

            // The row list starts disabled and then follows the scan-rows radio button, enabled
            // while it is checked and disabled otherwise.
            chkRows.IsEnabled = false;

            rdoScanRow.Checked += (sender, e) =>
            {
                chkRows.IsEnabled = true;
            };
            rdoScanRow.Unchecked += (sender, e) =>
            {
                chkRows.IsEnabled = false;
            };
        }

        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            ScanMethod.IsScanAll = rdoScanAll.IsChecked.GetValueOrDefault();
            // In scan-all mode the per-row flags in ScanMethod are left untouched.
            if (!ScanMethod.IsScanAll)
            {
                // The cast holds because Window_Loaded set ItemsSource to this list type, and
                // index i in the list is row i of the ScanMethod.
                var checkedRows = (List<ScanRow>)chkRows.ItemsSource;
                for (int i = 0; i < checkedRows.Count; i++)
                {
                    ScanMethod.SetScanLine(i, checkedRows[i].IsSelected);
                }
            }
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            rdoScanAll.IsChecked = ScanMethod.IsScanAll;
            rdoScanRow.IsChecked = !ScanMethod.IsScanAll;

            var listSource = new List<ScanRow>();
            for (int i = 0; i < RowCount; i++)
            {
                // Labels rows from A upward, so with RowCount 8 the indices 0 to 7 become A to H.
                char label = (char)(65 + i);
                listSource.Add(new ScanRow
                {
                    Text = label.ToString(),
                    IsSelected = ScanMethod.IsScanAll || ScanMethod.IsScanLine(i)
                });
            }
            chkRows.ItemsSource = listSource;
        }

        private class ScanRow
        {
            public string Text { get; set; }

            public bool IsSelected { get; set; }
        }
    }
}
