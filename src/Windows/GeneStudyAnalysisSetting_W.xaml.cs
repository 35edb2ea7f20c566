/*
 * Edits the relative-quantification settings of a gene study: the algorithm, the endogenous
 * control detector, the reference sample, and either a confidence level or a number of standard
 * deviations. Assigning StudyInfoViewModel loads its RqSetting into the controls, so it must be
 * set after construction and before the window is shown. Save writes the controls back into that
 * same RqSetting object and closes with DialogResult true. Any other close compares the controls
 * with the stored setting and, if they differ, asks whether to leave without saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PellaRa.BridaRa.Commons;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// GeneStudy分析设置窗口
    /// </summary>
    public partial class GeneStudyAnalysisSetting_W
    {
        /// <summary>
        /// Every method that reads or writes settings goes through this field, so it must be
        /// assigned through the property first.
        /// </summary>
        private GeneStudyInfoViewModel _studyInfoViewModel;

        /// <summary>
        /// GeneStudy
        /// </summary>
        public GeneStudyInfoViewModel StudyInfoViewModel
        {
            get
            {
                return _studyInfoViewModel;
            }
            set
            {
                _studyInfoViewModel = value;
                InitializeSetting();
            }
        }

        private void InitializeSetting()
        {
            // Copies RqSetting into the controls.
            var rqSetting = _studyInfoViewModel.StudyInfo.RqSetting;

            if (rqSetting.Algorithm == RqAnalysisAlgorithm.StandardCurveMethod)
            {
                radStandardCurve.IsChecked = true;
                radDeltDeltCt.IsChecked = false;
            }
            else
            {
                radStandardCurve.IsChecked = false;
                radDeltDeltCt.IsChecked = true;
            }

            // The detector list is rebuilt as new Detector objects holding only a name and a
            // control flag. Changing their flags therefore leaves the merged experiment's
            // detectors untouched.
            var rqDetectors = new List<Detector>();

            foreach (var d in _studyInfoViewModel.StudyInfo.MergedExperiment.Detectors)
            {
                var isEndogenousControl = rqSetting.IsEndogenousControl(d.Name);
                rqDetectors.Add(new Detector() { Name = d.Name, IsEndogenousControl = isEndogenousControl });
            }

            chkEndogenousControls.ItemsSource = rqDetectors;
            // Only the first stored control detector is selected. Later, the selection and not the
            // check flags decides which control is saved.
            chkEndogenousControls.SelectedValue = rqSetting.EndogenousControlDetectors.FirstOrDefault();

            var rqReferenceSamples = new List<SampleSelectViewModel>();
            foreach (var d in _studyInfoViewModel.StudyInfo.MergedExperiment.Samples)
            {
                rqReferenceSamples.Add(new SampleSelectViewModel(new SampleViewModel(d)));
            }
            cmbReferenceSample.ItemsSource = rqReferenceSamples;
            cmbReferenceSample.SelectedValue = rqSetting.ReferenceSampleId;

            cmbConfidenceLevel.ItemsSource = new List<double>() { 95, 97, 99, 99.5, 99.7, 99.9 };
            cmbConfidenceLevel.IsEnabled = false;
            cmbStandardDeviations.ItemsSource = new List<byte>() { 1, 2, 3 };
            cmbStandardDeviations.IsEnabled = false;
            // Both lists start disabled, and ConfidenceLevel > 0 wins over StandardDeviations. For
            // example, values 0 and 2 select the deviations radio with 2 shown. Values 0 and 0
            // leave both radios unchecked and both lists disabled.
            if (rqSetting.ConfidenceLevel > 0)
            {
                rdoConfidenceLevel.IsChecked = true;
                cmbConfidenceLevel.IsEnabled = true;
                cmbConfidenceLevel.SelectedValue = rqSetting.ConfidenceLevel;
            }
            else if (rqSetting.StandardDeviations > 0)
            {
                rdoStandardDeviations.IsChecked = true;
                cmbStandardDeviations.IsEnabled = true;
                cmbStandardDeviations.SelectedValue = rqSetting.StandardDeviations;
            }
        }
        /// <summary>
        /// btnSave_Click sets this so the Closing handler skips the unsaved-changes check when the
        /// window closes after a save.
        /// </summary>
        bool isUserCancel = false;

        /// <summary>
        /// 构造
        /// </summary>
        public GeneStudyAnalysisSetting_W()
        {
            InitializeComponent();

            // Closing runs for every way the window closes, including the close button and
            // assigning DialogResult.
            this.Closing += GeneStudyAnalysisSettingWindow_Closing;
        }
        /// <summary>
        /// Writes the controls into the shared RqSetting. The mode not chosen is set to zero, so
        /// only one of ConfidenceLevel and StandardDeviations stays positive, which
        /// InitializeSetting relies on when reloading. If neither radio is checked, both keep their
        /// old values.
        /// </summary>
        private void saveRelativeSetting()
        {
            var rqSetting = _studyInfoViewModel.StudyInfo.RqSetting;
            rqSetting.Algorithm = this.getRelativeAlgorithm();
            rqSetting.ReferenceSampleId = (string)this.cmbReferenceSample.SelectedValue;
            rqSetting.EndogenousControlDetectors = GetRqCheckedDetectorNames();

            if (rdoConfidenceLevel.IsChecked.GetValueOrDefault())
            {
                rqSetting.ConfidenceLevel = (double)cmbConfidenceLevel.SelectedValue;
                rqSetting.StandardDeviations = 0;
            }
            else if (rdoStandardDeviations.IsChecked.GetValueOrDefault())
            {
                rqSetting.ConfidenceLevel = 0;
                rqSetting.StandardDeviations = (byte)cmbStandardDeviations.SelectedValue;
            }
        }

        /// <summary>
        /// Returns true at the first difference. The level or deviation is compared with Equals
        /// against the boxed combo value, so an empty combo (null) counts as a change; the mode
        /// that is not chosen is not compared.
        /// </summary>
        private bool isRelativeSettingChanged()
        {
            var rqSetting = _studyInfoViewModel.StudyInfo.RqSetting;
            if (this.getRelativeAlgorithm() != rqSetting.Algorithm)
                return true;
            if ((string)this.cmbReferenceSample.SelectedValue != rqSetting.ReferenceSampleId)
                return true;

            // GetRqCheckedDetectorNames rewrites the detector flags, so even this comparison
            // updates the list items.
            if (!ArrayHelper.AreEqual(this.GetRqCheckedDetectorNames(), rqSetting.EndogenousControlDetectors))
            {
                return true;
            }

            if (rdoConfidenceLevel.IsChecked.GetValueOrDefault())
            {
                if (!rqSetting.ConfidenceLevel.Equals(cmbConfidenceLevel.SelectedValue))
                    return true;
            }
            else if (rdoStandardDeviations.IsChecked.GetValueOrDefault())
            {
                if (!rqSetting.StandardDeviations.Equals(cmbStandardDeviations.SelectedValue))
                    return true;
            }
            return false;
        }

        private string[] GetRqCheckedDetectorNames()
        {
            // Clears every flag, then marks only the detector named by the selection, so the
            // result holds at most one name.
            var items = (List<Detector>)chkEndogenousControls.ItemsSource;
            foreach (Detector item in chkEndogenousControls.ItemsSource)
            {
                item.IsEndogenousControl = false;
            }
            // With no detector selected no detector is the control.
            var selected = items.FirstOrDefault(d => d.Name == (string)chkEndogenousControls.SelectedValue);
            if (selected != null) selected.IsEndogenousControl = true;
            var detectors = items.Where(x => x.IsEndogenousControl).Select(x => x.Name).ToArray();
            return detectors;
        }

        private RqAnalysisAlgorithm getRelativeAlgorithm()
        {
            // Anything other than a checked delta-delta-Ct radio maps to the standard curve
            // method.
            if (radDeltDeltCt.IsChecked.GetValueOrDefault())
            {
                return RqAnalysisAlgorithm.DeltaDeltaCt;
            }
            else
            {
                return RqAnalysisAlgorithm.StandardCurveMethod;
            }
        }
        private void saveSettings()
        {
            saveRelativeSetting();
        }

        private bool settingChanged()
        {
            if (this.isRelativeSettingChanged())
            {
                return true;
            }

            return false;
        }

        private void GeneStudyAnalysisSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            if (isUserCancel)
            {
                return;
            }
            // Yes closes without saving, with DialogResult false. No cancels the close. Any other
            // answer lets the close go on with the settings untouched.
            if (settingChanged())
            {
                var reuslt = MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("AnalysisSettingWindow.SettingHasChangedSureToExitWithOutSave"));
                if (reuslt == MsgBoxResult.Yes)
                {
                    this.DialogResult = false;
                }
                else if (reuslt == MsgBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            isUserCancel = true;
            this.saveSettings();
            this.DialogResult = true;
        }
        private void rdoConfidenceLevel_Click(object sender, RoutedEventArgs e)
        {
            cmbConfidenceLevel.IsEnabled = true;
            cmbStandardDeviations.IsEnabled = false;
            // Choosing a mode enables only its own list and selects the first entry (95, or 1
            // below) when nothing is selected, so saving has a value to cast.
            if (cmbConfidenceLevel.SelectedIndex == -1)
                cmbConfidenceLevel.SelectedIndex = 0;
        }

        private void rdoStandardDeviations_Click(object sender, RoutedEventArgs e)
        {
            cmbConfidenceLevel.IsEnabled = false;
            cmbStandardDeviations.IsEnabled = true;
            if (cmbStandardDeviations.SelectedIndex == -1)
                cmbStandardDeviations.SelectedIndex = 0;
        }

        //标题栏移动
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
