/*
 * Edits the relative-quantification settings of the experiment's analysis: the algorithm, the
 * reference sample, which detectors act as endogenous controls, and either a confidence level or a
 * standard-deviation count. Initialize loads the stored values into the radio buttons, checkbox
 * list and combo boxes. It works on copies of the detectors, so ticking a checkbox does not touch
 * the experiment's own objects. IsChanged compares the controls with the stored RqSetting, and
 * AcceptChange writes them back, including the IsEndogenousControl flag on each real detector.
 * Initialize must run first, because the other methods read the lists it installs.
 */
using PellaRa.BridaRa.Commons;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// RqAnalysisSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class RqAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        public RqAnalysisSettingControl()
        {
            InitializeComponent();
        }

        public Experiment Experiment
        {
            get;
            set;
        }

        /// <summary>
        /// Choosing confidence level disables the standard-deviation choice and, if nothing is
        /// picked yet, preselects the first level, 95.
        /// </summary>
        private void rdoConfidenceLevel_Click(object sender, RoutedEventArgs e)
        {
            cmbConfidenceLevel.IsEnabled = true;
            cmbStandardDeviations.IsEnabled = false;
            if (cmbConfidenceLevel.SelectedIndex == -1) cmbConfidenceLevel.SelectedIndex = 0;
        }

        /// <summary>
        /// Same pattern for standard deviations, defaulting to the first item, 1.
        /// </summary>
        private void rdoStandardDeviations_Click(object sender, RoutedEventArgs e)
        {
            cmbConfidenceLevel.IsEnabled = false;
            cmbStandardDeviations.IsEnabled = true;
            if (cmbStandardDeviations.SelectedIndex == -1) cmbStandardDeviations.SelectedIndex = 0;
        }

        private string[] GetRqCheckedDetectorNames()
        {
            // Relies on Initialize having set ItemsSource to a List<Detector>; names come back in
            // that list's order, which follows Detector_Collection.
            var detectorList = (List<Detector>)chkEndogenousControls.ItemsSource;
            return detectorList.Where(x => x.IsEndogenousControl).Select(x => x.Name).ToArray();
        }

        private RqAnalysisAlgorithm getRelativeAlgorithm()
        {
            // An unchecked or indeterminate DeltaDeltaCt button maps to StandardCurve.
            if (radDeltDeltCt.IsChecked.GetValueOrDefault())
            {
                return RqAnalysisAlgorithm.DeltaDeltaCt;
            }
            else
            {
                return RqAnalysisAlgorithm.StandardCurve;
            }
        }

        public void Initialize()
        {
            AnalysisSetting analysisSetting = Experiment.Analysis.Setting;

            if (analysisSetting.RqSetting.Algorithm == RqAnalysisAlgorithm.StandardCurve)
            {
                radStandardCurve.IsChecked = true;
                radDeltDeltCt.IsChecked = false;
            }
            else
            {
                radStandardCurve.IsChecked = false;
                radDeltDeltCt.IsChecked = true;
            }

            // Each copy carries only Name and the flag, so a checkbox edits the copy until
            // AcceptChange transfers the result to the real detectors.
            List<Detector> endogeneousControlList = new List<Detector>();
            foreach (Detector detector in Experiment.Detector_Collection)
            {
                bool isEndogenous = detector.IsEndogenousControl;
                endogeneousControlList.Add(new Detector
                {
                    Name = detector.Name,
                    IsEndogenousControl = isEndogenous
                });
            }

            chkEndogenousControls.ItemsSource = endogeneousControlList;
            // Overwrites the stored control-detector names with those derived from the detectors'
            // flags, so IsChanged later compares against the flags rather than any older list kept
            // in the setting.
            analysisSetting.RqSetting.EndogenousControlDetectors = GetRqCheckedDetectorNames();

            var sampleList = new List<SampleSelectViewModel>();
            foreach (Sample sample in Experiment.Sample_Collection)
            {
                sampleList.Add(new SampleSelectViewModel(new SampleViewModel(sample)));
            }
            cmbReferenceSample.ItemsSource = sampleList;
            cmbReferenceSample.SelectedValue = Experiment.GetReferenceSampleId();

            // The item types are double and byte so that the unboxing casts of SelectedValue in
            // AcceptChange succeed.
            cmbConfidenceLevel.ItemsSource = new List<double>() { 95, 97, 99, 99.5, 99.7, 99.9 };
            cmbConfidenceLevel.IsEnabled = false;
            cmbStandardDeviations.ItemsSource = new List<byte>() { 1, 2, 3 };
            cmbStandardDeviations.IsEnabled = false;
            // A positive confidence level takes precedence over a positive standard-deviation
            // count. When both are 0, neither radio button is checked and both combos stay
            // disabled.
            if (analysisSetting.RqSetting.ConfidenceLevel > 0)
            {
                rdoConfidenceLevel.IsChecked = true;
                cmbConfidenceLevel.IsEnabled = true;
                cmbConfidenceLevel.SelectedValue = analysisSetting.RqSetting.ConfidenceLevel;
            }
            else if (analysisSetting.RqSetting.StandardDeviations > 0)
            {
                rdoStandardDeviations.IsChecked = true;
                cmbStandardDeviations.IsEnabled = true;
                cmbStandardDeviations.SelectedValue = analysisSetting.RqSetting.StandardDeviations;
            }
        }

        public bool IsChanged()
        {
            RqAnalysisSetting setting = Experiment.Analysis.Setting.RqSetting;
            if (getRelativeAlgorithm() != setting.Algorithm) return true;
            // A missing selection counts as equal only when the stored id is also null.
            if ((string)(cmbReferenceSample.SelectedValue) != setting.ReferenceSampleId) return true;
            if (!ArrayHelper.AreEqual(GetRqCheckedDetectorNames(), setting.EndogenousControlDetectors)) return true;

            // Only the option whose radio button is checked is compared; with neither checked,
            // these values count as unchanged.
            if (rdoConfidenceLevel.IsChecked.GetValueOrDefault())
            {
                if (!setting.ConfidenceLevel.Equals(cmbConfidenceLevel.SelectedValue))
                    return true;
            }
            else if (rdoStandardDeviations.IsChecked.GetValueOrDefault())
            {
                if (!setting.StandardDeviations.Equals(cmbStandardDeviations.SelectedValue))
                    return true;
            }
            
            return false;
        }

        public void AcceptChange()
        {
            RqAnalysisSetting setting = Experiment.Analysis.Setting.RqSetting;

            setting.Algorithm = getRelativeAlgorithm();
            // 设置参考样品
            setting.ReferenceSampleId = (string)cmbReferenceSample.SelectedValue;

            // 内参                
            string[] endogeneousControlDetectorNames = GetRqCheckedDetectorNames();
            // 设置detector
            foreach (Detector detector in Experiment.Detector_Collection)
            {
                // Every real detector is reset first so one unticked in the list loses its flag;
                // then each name in the ticked set is flagged again.
                detector.IsEndogenousControl = false;
                if (endogeneousControlDetectorNames.Contains(detector.Name))
                {
                    detector.IsEndogenousControl = true;
                }
            }
            setting.EndogenousControlDetectors = endogeneousControlDetectorNames;

            // The two measures are kept exclusive: saving one zeroes the other, which is how
            // Initialize tells them apart by which value is positive. With neither button checked,
            // both stored values are left as they were.
            if (rdoConfidenceLevel.IsChecked.GetValueOrDefault())
            {
                setting.ConfidenceLevel = (double)(cmbConfidenceLevel.SelectedValue);
                setting.StandardDeviations = (byte)(0);
            }
            else if (rdoStandardDeviations.IsChecked.GetValueOrDefault())
            {
                setting.ConfidenceLevel = 0d;
                setting.StandardDeviations = (byte)(cmbStandardDeviations.SelectedValue);
            }
        }

        public bool ValidateBeforeSave()
        {
            // This tab has no extra checks, so it never blocks a save.
            return true;
        }

        public AnalysisSettingCategory SettingCategory
        {
            get { return AnalysisSettingCategory.Rq; }
        }
    }
}
