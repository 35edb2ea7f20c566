/*
 * Fills the report's target table from the experiment's detectors and adapts its columns to the
 * experiment type. UpdateView builds display rows through DetectorSetupHelper and then adjusts
 * them for the mode: SNP rows get allele labels and relative-mode rows are marked as endogenous
 * controls. It binds the rows to DataGrid_Target, shows or hides the allele and endogenous-control
 * columns, and appends the assay columns. The Is* properties are read on every call, so
 * ExperimentViewModel and its Experiment must be set first.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportDetectorControl.xaml
    /// </summary>
    public partial class ReportDetectorControl : UserControl
    {
        public ReportDetectorControl()
        {
            this.InitializeComponent();
        }

        public bool IsSNP { get { return ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == ExperimentType.SnpGenotyping; } }
        public bool IsRelative { get { return ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == ExperimentType.RelativeStandards; } }
        public bool IsAbsolute { get { return ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == ExperimentType.AbsoluteQuantification; } }

        public ExperimentViewModel ExperimentViewModel { get; set; }

        /// <summary>
        /// Column positions in DataGrid_Target as laid out by the XAML; the visibility changes
        /// below index Columns with them.
        /// </summary>
        const int ColIndexTarget = 0;
        const int ColIndexAllele = 1;
        const int ColIndexEndogenousControl = 2;
        const int ColIndexDye = 3;
        const int ColIndexColor = 4;

        /// <summary>
        /// Rows currently bound to the grid; they are kept as they were when BaseInfoViewModel is
        /// null.
        /// </summary>
        List<DetectorDisplayViewModels> sourceList = null;

        public void UpdateView()
        {
            initDataSource(); 
        }

        private void initDataSource()
        {
            initBaseInfoViewModel(ExperimentViewModel.BaseInfoViewModel);

            initOther();
        }

        private void initBaseInfoViewModel(BaseInfoViewModel bivm)
        {
            // With no base info nothing is rebuilt, so the grid keeps any earlier rows and
            // ItemsSource.
            if(bivm != null)
            {
                DetectorSetupHelper helper = new DetectorSetupHelper(bivm.Detectors);
                this.sourceList = helper.GetDataSource().ToList();
                this.InitTargetSourceList(sourceList);
                this.DataGrid_Target.ItemsSource = this.sourceList;
            }
        }

        private void initOther()
        {
            // At most one of these acts, since the experiment has a single type; for any other
            // type both columns keep their XAML visibility.
            InitAbsolute();
            InitSNP();
            InitRelative();

            // 初始化Assay 的列。
            var dg = this.DataGrid_Target;
            // Column count before AssayColumnInitializer appends its columns, used to find where
            // the new ones begin.
            int start = dg.Columns.Count;
            AssayColumnInitializer.Initialize(dg);

            // 初始化Assay 的Column的宽度属性。
            for (int index = start - 1; index < dg.Columns.Count; index++)
            {
                // The loop starts at start - 1, so the last column that existed before the assay
                // columns also gets Auto width and a 50 minimum.
                dg.Columns[index].Width = Microsoft.Windows.Controls.DataGridLength.Auto;
                dg.Columns[index].MinWidth = 50;
            }
        }

        public void InitSNP()
        {
            if (this.IsSNP)
            {
                this.DataGrid_Target.Columns[ColIndexAllele].Visibility = Visibility.Visible;
                this.DataGrid_Target.Columns[ColIndexEndogenousControl].Visibility = Visibility.Collapsed;
            }
        }

        private void InitAbsolute()
        {
            if (this.IsAbsolute)
            {
                // Absolute quantification hides both the allele and the endogenous-control column.
                this.DataGrid_Target.Columns[ColIndexAllele].Visibility = Visibility.Collapsed;
                this.DataGrid_Target.Columns[ColIndexEndogenousControl].Visibility = Visibility.Collapsed;
            }
        }

        public void InitRelative()
        {
            if (this.IsRelative)
            {
                this.DataGrid_Target.Columns[ColIndexAllele].Visibility = Visibility.Collapsed;
                this.DataGrid_Target.Columns[ColIndexEndogenousControl].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 初始化目标源表。
        /// </summary>
        /// <param name="sourceList">目标源表。</param>
        private void InitTargetSourceList(List<DetectorDisplayViewModels> sourceList)
        {
            if (this.IsSNP)
            {
                InitSnpTargetSourceList(sourceList);
            }
            else if (this.IsRelative)
            {
                InitRelativeTargetSourceList(sourceList);
            }
        }

        /// <summary>
        /// 初始化目标源表为SNP模式。
        /// </summary>
        /// <param name="sourceList">目标源表。</param>
        private void InitSnpTargetSourceList(List<DetectorDisplayViewModels> sourceList)
        {
            // The guard repeats the caller's check, so a direct call in another mode leaves the
            // rows untouched.
            if (!this.IsSNP) { return; }

            foreach (var item in sourceList)
            {
                // Only rows with Index 0 or 1 get a label, from the localized Allele1 and Allele2
                // messages; other rows keep their AlleleDspName.
                if (item.Index == 0)
                {
                    item.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele1");
                }
                else if (item.Index == 1)
                {
                    item.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele2");
                }
            }
        }

        /// <summary>
        /// 初始化目标源表为相对模式。
        /// </summary>
        /// <param name="sourceList">目标源表。</param>
        private void InitRelativeTargetSourceList(List<DetectorDisplayViewModels> sourceList)
        {
            if (!this.IsRelative) { return; }
            foreach (var item in sourceList)
            {
                // Every row is flagged whenever the experiment is relative, regardless of its
                // detector.
                item.IsEndogenousControlByAnalysisSetting = true;
            }
        }
    }
}
