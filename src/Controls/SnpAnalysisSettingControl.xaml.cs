/*
 * SNP analysis settings page. Initialize wraps each detector setting from the experiment in a view
 * model, which the grid displays. A single combo box sets the data kind for all detectors at once.
 * IsChanged asks each view model whether it changed, and AcceptChange saves each one. Experiment
 * must be set before Initialize is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// SnpAnalysisSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class SnpAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        public SnpAnalysisSettingControl()
        {
            InitializeComponent();

            // Only two data kinds are offered. The handler casts SelectedValue to
            // SnpAnalysisDataKind, so the combo box must yield enum values.
            var dataSource = new List<KeyValuePair<SnpAnalysisDataKind, string>>();
            dataSource.Add(new KeyValuePair<SnpAnalysisDataKind, string>(SnpAnalysisDataKind.Relative, EnumHelper.GetLocalizationString(SnpAnalysisDataKind.Relative)));
            dataSource.Add(new KeyValuePair<SnpAnalysisDataKind, string>(SnpAnalysisDataKind.Bind, EnumHelper.GetLocalizationString(SnpAnalysisDataKind.Bind)));

            cmbAnalysisDataKind.ItemsSource = dataSource;
            
        }

        public Experiment Experiment { get; set; }

        private void cmbAnalysisDataKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, and returning keeps the cast below from
            // failing.
            if (cmbAnalysisDataKind.SelectedIndex == -1) return;
            var v = (SnpAnalysisDataKind)cmbAnalysisDataKind.SelectedValue;
            // Overwrites every detector's kind, so any per-detector differences are lost once the
            // user picks a value.
            foreach (var item in snpDetectorAnalysisSettingList)
            {
                item.DataKind = v;
            }
        }

        /// <summary>
        /// Initialize appends to this list without clearing it. A second call would list each
        /// detector twice and add another SelectionChanged subscription.
        /// </summary>
        private ObservableCollection<SnpDetectorAnalysisSettingViewModel> snpDetectorAnalysisSettingList = new ObservableCollection<SnpDetectorAnalysisSettingViewModel>();

        private void dg_Snp_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dg_Snp.SelectedItems.Count <= 0) return;
            
        }

        #region IAnalysisSettingControl Members

        public void Initialize()
        {
            AnalysisSetting analysisSetting = Experiment.Analysis.Setting;
            //工作表只保存一份, viewModel一份,二者通过引用关系.
            foreach (var item in analysisSetting.SnpSetting.DetectorSettings)
            {
                var vm = new SnpDetectorAnalysisSettingViewModel(item);
                this.snpDetectorAnalysisSettingList.Add(vm);
            }

            // The first detector's kind is shown as the value for all, and First throws when there
            // are no detectors. The handler is attached only after this line, so setting the
            // initial selection does not overwrite each detector's kind.
            this.cmbAnalysisDataKind.SelectedValue = analysisSetting.SnpSetting.DetectorSettings.First().DataKind;
            //event
            this.cmbAnalysisDataKind.SelectionChanged += cmbAnalysisDataKind_SelectionChanged;

            dg_Snp.ItemsSource = snpDetectorAnalysisSettingList;
        }

        public bool IsChanged()
        {
            // Stops at the first view model that reports a change.
            return snpDetectorAnalysisSettingList.Any(s => s.HasChanged());
        }

        public void AcceptChange()
        {
            foreach (var item in snpDetectorAnalysisSettingList)
            {
                // Saves every view model, including unchanged ones.
                item.Save();
            }
        }

        public bool ValidateBeforeSave()
        {
            return true;
        }

        public AnalysisSettingCategory SettingCategory { get { return AnalysisSettingCategory.Snp; } }
        #endregion
    }



}
