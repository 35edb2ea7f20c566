using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// PositiveJudgementSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class PositiveJudgementSetting_W : Window
    {
        public PositiveJudgementSetting_W()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selection is set before ItemsSource is assigned.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            this.dgAssays.SelectedIndex = 0;
            var datas = this.Detectors
                .SelectMany(x => x.Assays)
                .Select(x => new _AssayViewModel(x))
                .ToList();
            this.dgAssays.ItemsSource = datas;
            // The loaded list is kept as the baseline, both to spot edits and to restore the
            // assays when changes are discarded.
            this.oldAssayViewModel = datas;

            // The column at index 1, Assay, is hidden unless AppHelper.IsDiagnosisVersion is set.
            if (!AppHelper.IsDiagnosisVersion)
                dgAssays.Columns[1].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Any accepted edit replaces ItemsSource with a new list, so a different reference counts
        /// as a change even when the values are identical.
        /// </summary>
        private bool IsChanged()
        {
            var list = (List<_AssayViewModel>)this.dgAssays.ItemsSource;
            if (!ReferenceEquals(list, this.oldAssayViewModel))
            {
                return true;
            }
            return false;
        }

        private void This_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult != true && this.IsChanged())
            {
                // Closing is cancelled unless the user answers Yes.
                e.Cancel = MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("NegativeJudgementSettingWindow.ConfirmDiscardChange")) != MsgBoxResult.Yes;
                if (!e.Cancel)
                {
                    // Puts back the quality range and positive pairs held in the baseline view
                    // models, rebuilding "alias-temp;..." by index from their two ';' lists. Both
                    // lists come from the same split, so their lengths match.
                    foreach (var assayViewModel in this.oldAssayViewModel)
                    {
                        assayViewModel.Assay.QualityTemp = assayViewModel.QualityTemp;
                        String _temp = string.Empty;
                        if (assayViewModel.PositiveTemp != null && assayViewModel.MeltAlias != null)
                        {
                            var _tempList = assayViewModel.PositiveTemp.Split(';').ToList();
                            var _geneList = assayViewModel.MeltAlias.Split(';').ToList();
                            for (int i = 0; i < _tempList.Count; i++)
                            {
                                if (i == _tempList.Count - 1)
                                    _temp = _temp + _geneList[i] + "-" + _tempList[i];
                                else
                                    _temp = _temp + _geneList[i] + "-" + _tempList[i] + ";";
                            }
                        }
                        assayViewModel.Assay.PositiveTemp = _temp;
                    }
                    this.dgAssays.ItemsSource = this.oldAssayViewModel;
                }
            }
        }

        public IEnumerable<Detector> Detectors { get; set; }

        /// <summary>
        /// Splits the assay's "alias-temp;alias-temp" text into two parallel ';' lists, so
        /// "A-80;B-85" gives MeltAlias "A;B" and PositiveTemp "80;85". An empty value leaves both
        /// null.
        /// </summary>
        class _AssayViewModel
        {
            public readonly Assay Assay;

            public _AssayViewModel(Assay assay)
            {
                this.Assay = assay;
                this.QualityTemp = assay.QualityTemp;

                if (!string.IsNullOrEmpty(assay.PositiveTemp))
                {
                    string _geneTemp = string.Empty;
                    string _positive = string.Empty;
                    int j = 0;
                    List<string> _result = assay.PositiveTemp.Split(';').ToList();
                    foreach (var item in _result)
                    {
                        if (j == _result.Count - 1)
                        {
                            _geneTemp = _geneTemp + item.Split('-').First();
                            _positive = _positive + item.Split('-').Last();
                        }
                        else
                        {
                            _geneTemp = _geneTemp + item.Split('-').First() + ";";
                            _positive = _positive + item.Split('-').Last() + ";";
                        }
                        j++;
                    }
                    this.MeltAlias = _geneTemp;
                    this.PositiveTemp = _positive;
                }
            }

            public string TargetName { get { return this.Assay.Detector.Name; } }
            public string AssayName { get { return this.Assay.Name; } }
            public string DyeName { get { return this.Assay.DyeName; } }
            public string MeltAlias { get; set; }
            public string QualityTemp { get; set; }
            public string PositiveTemp { get; set; }
        }

        private List<_AssayViewModel> oldAssayViewModel { get; set; }

        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            DataGridEdit();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void dgAssays_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridEdit();
        }

        private void DataGridEdit()
        {
            int _selectIndex = dgAssays.SelectedIndex;
            var selectValue = dgAssays.SelectedItem as _AssayViewModel;
            if (selectValue == null)
                return;

            // Fresh view models are built from the current assay values, because the displayed
            // rows may be out of date.
            var _dataGrid = this.Detectors
                .SelectMany(x => x.Assays)
                .Select(x => new _AssayViewModel(x))
                .ToList();

            PositiveEdit_W positiveEdit_W = new PositiveEdit_W();

            // Finds the matching assay by target and dye name, and takes the first when more than
            // one matches.
            _AssayViewModel assayViewModel = _dataGrid.Where(x => x.TargetName == selectValue.TargetName && x.DyeName == selectValue.DyeName).FirstOrDefault();

            // Existing values are passed to the edit dialog; PositiveTemp only when it is non-null.
            if (assayViewModel != null)
            {
                positiveEdit_W.QualityTemp = assayViewModel.Assay.QualityTemp;
                if (assayViewModel.Assay.PositiveTemp != null)
                    positiveEdit_W.PositiveTemp = assayViewModel.Assay.PositiveTemp;
            }

            if (positiveEdit_W.ShowDialog() == true)
            {
                selectValue.Assay.PositiveTemp = positiveEdit_W.PositiveTemp;
                // An edited range that comes back as a lone "," is stored as empty.
                if (positiveEdit_W.QualityTemp == ",")
                    selectValue.Assay.QualityTemp = string.Empty;
                else
                    selectValue.Assay.QualityTemp = positiveEdit_W.QualityTemp;
                // The grid is rebuilt as a new list so that IsChanged sees the edit.
                _dataGrid = this.Detectors
                    .SelectMany(x => x.Assays)
                    .Select(x => new _AssayViewModel(x))
                    .ToList();
                this.dgAssays.ItemsSource = _dataGrid;
            }

            // The earlier selection index is restored after the grid is refreshed.
            dgAssays.SelectedIndex = _selectIndex;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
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
}
