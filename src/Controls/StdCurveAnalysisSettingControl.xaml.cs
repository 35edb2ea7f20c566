/*
 * Lets the user choose between the experiment's own standard curves and curves imported from
 * another experiment file, and maps the imported curves onto the current assays.
 * StdCurveSettingEdit holds the setting being edited. At first it is the experiment's live
 * StdCurveSetting; after an import it is the setting produced by AnalysisHelper.ImportStdCurve,
 * while the experiment keeps its previous one. StdAnalysisSettingViewModel wraps that setting and
 * drives the grid, IsChanged, Save and ValidateBeforeSave; it is first built by
 * setOutFileStdDetail. AcceptChange is the only step that installs the edited setting back into
 * the experiment.
 */
using PellaRa.BridaRa.Commons;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels.Analysis;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// StdCurveAnalysisSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class StdCurveAnalysisSettingControl : UserControl, IAnalysisSettingControl
    {
        private StandardCurveSetting _stdCurveSettingEdit;
        /// <summary>
        /// Set once an import completes and never cleared, so IsChanged reports a change from then
        /// on.
        /// </summary>
        private bool Imported = false;
        public StdCurveAnalysisSettingControl()
        {
            InitializeComponent();
        }

        public Experiment Experiment
        {
            get;
            set;
        }

        private StandardCurveSetting StdCurveSettingEdit
        {
            get { return _stdCurveSettingEdit; }
            set { _stdCurveSettingEdit = value; }
        }

        private StdAnalysisSettingViewModel StdAnalysisSettingViewModel
        {
            get;
            set;
        }

        private void setOutFileStdDetail()
        {
            // The view model is rebuilt on each call; when the setting does not use an imported
            // curve, the method stops here and leaves the file name and grid as they were.
            StdAnalysisSettingViewModel = new StdAnalysisSettingViewModel(Experiment, StdCurveSettingEdit);
            if (!StdCurveSettingEdit.IsUsedImportedSetting) return;
            txbOutFileName.Text = StdCurveSettingEdit.ImportedSetting.FileName;
            setImportListDataTemplate();
            this.dgStdCurve.ItemsSource = StdAnalysisSettingViewModel.ImportedStdCurveUsedItemList;
        }

        private void setImportListDataTemplate()
        {
            //ComboBox用于dataGridTemplateColumn
            DataTemplate txtTemplate = new DataTemplate();
            // Each cell gets a ComboBox that shows items by DisplayName and binds the selected
            // AssayId to the row's ImportedAssayId.
            FrameworkElementFactory factoryCmb = new FrameworkElementFactory(typeof(ComboBox));
            factoryCmb.SetValue(ForegroundProperty, Brushes.Black);

            factoryCmb.SetValue(ComboBox.DisplayMemberPathProperty, "DisplayName");
            factoryCmb.SetValue(ComboBox.SelectedValuePathProperty, "AssayId");

            Binding disBinding = new Binding();
            disBinding.Path = new PropertyPath("ImportedAssayId");
            factoryCmb.SetBinding(ComboBox.SelectedValueProperty, disBinding);

            // The items list is fixed into the template when it is built, which is why
            // setOutFileStdDetail rebuilds the template right after creating a new view model.
            factoryCmb.SetValue(ComboBox.ItemsSourceProperty, StdAnalysisSettingViewModel.ComboxItemSourceList);
            // FindResource throws if SlimComboBoxStyle cannot be resolved from this control.
            factoryCmb.SetValue(ComboBox.StyleProperty, (Style)(FindResource("SlimComboBoxStyle")));
            factoryCmb.SetValue(ComboBox.ForegroundProperty, Brushes.DimGray);
            txtTemplate.VisualTree = factoryCmb;
            (dgStdCurve.Columns[1] as Microsoft.Windows.Controls.DataGridTemplateColumn).CellTemplate = txtTemplate;
        }

        private void btnImportStd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = FileNameGetter.GetOpenFileName(I18nHelper.GetMessage("StandardCurveFileFilter"));
                // Lets the dispatcher process pending work after the file dialog closes and before
                // the wait box starts.
                DispatcherHelper.DoEvents();
                if (!string.IsNullOrEmpty(filePath))
                {
                    WaitBoxHelper.WaitBox.Process(x =>
                    {
                        // Snapshot of the experiment's current setting; the finally block restores
                        // it, so the import leaves the experiment's setting as it was, whether it
                        // succeeds or throws.
                        StandardCurveSetting setting = Experiment.Analysis.Setting.StdCurveSetting.DeepClone();
                        try
                        {
                            Experiment experimentSrc = ExperimentFileHelper.GetFile(filePath).Load();
                            // ImportStdCurve writes its result into the experiment's
                            // StdCurveSetting, which is captured as the edit copy just before the
                            // snapshot is put back.
                            AnalysisHelper.ImportStdCurve(Experiment, experimentSrc, filePath);
                            StdCurveSettingEdit = Experiment.Analysis.Setting.StdCurveSetting;
                        }
                        finally
                        {
                            Experiment.Analysis.Setting.StdCurveSetting = setting;
                        }

                    }, I18nHelper.GetMessage("AnalysisSettingWindow.Std.Importing"));
                    Imported = true;
                }
                // Also runs when the file dialog is cancelled, so a view model exists from here on
                // and IsChanged and AcceptChange use it.
                setOutFileStdDetail();
            }
            catch (Exception ex)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        public void Initialize()
        {
            AnalysisSetting analysisSetting = Experiment.Analysis.Setting;
            // Edits the live setting object itself until an import replaces it with a separate
            // one.
            this.StdCurveSettingEdit = Experiment.Analysis.Setting.StdCurveSetting;
            if (Experiment.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
            {
                chkUseOutFile.IsChecked = true;
                setOutFileStdDetail();
            }
            else chkUseCurrent.IsChecked = true;
        }

        public bool IsChanged()
        {
            // Without a view model nothing has been imported or loaded, so only switching to the
            // external file counts as a change.
            if (StdAnalysisSettingViewModel == null)
            {
                return chkUseOutFile.IsChecked.GetValueOrDefault();
            }

            // Pushes the checkbox state into the view model before comparing, so calling IsChanged
            // also updates it.
            StdAnalysisSettingViewModel.IsUsedImportedSetting = chkUseOutFile.IsChecked.GetValueOrDefault();
            if (Imported)
            {
                return true;
            }
            return StdAnalysisSettingViewModel.HasChanged();
        }

        public void AcceptChange()
        {
            if (StdAnalysisSettingViewModel != null)
            {
                StdAnalysisSettingViewModel.IsUsedImportedSetting = chkUseOutFile.IsChecked.GetValueOrDefault();
                StdAnalysisSettingViewModel.Save();
                // Installs the edit setting, which after an import is the imported one rather than
                // the snapshot restored during the import.
                Experiment.Analysis.Setting.StdCurveSetting = StdCurveSettingEdit;
            }
        }


        public bool ValidateBeforeSave()
        {
            // Using an external file requires a view model with at least one imported curve row;
            // otherwise a warning is shown and saving is blocked.
            if (chkUseOutFile.IsChecked.GetValueOrDefault())
            {
                if (StdAnalysisSettingViewModel == null
                    || StdAnalysisSettingViewModel.ImportedStdCurveUsedItemList.Count == 0)
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("AnalysisSettingWindow.Std.PleaseSetValidImportStandardCurve"));
                    return false;
                }
            }
            return true;
        }

        public AnalysisSettingCategory SettingCategory
        {
            get { return AnalysisSettingCategory.Std; }
        }
    }
}
