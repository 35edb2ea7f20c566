/*
 * Shows a pre-run confirmation dialog where the user picks the gain mode for an experiment (auto,
 * reference or custom), reviews per-channel gains or auto-gain target intensities, and optionally
 * lists warning messages. Assigning ExperimentViewModel builds two row lists: one of gains and one
 * of target intensities with auto-gain wells, both from the experiment's sampling channels, and
 * checks the radio button that matches the stored gain type. Radio changes and the reference,
 * default and edit buttons rebuild those lists. On OK the gains are checked against the maximum
 * gain, and only the list belonging to the checked mode is written back into the experiment before
 * the dialog closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public partial class RunConfirm_W : System.Windows.Window
    {
        /// <summary>
        /// The setter assigns this field before building the row lists, because createGainParamList
        /// reads the experiment through the ExperimentViewModel property.
        /// </summary>
        private ExperimentViewModel experimentViewModel;

        /// <summary>
        /// Data source
        /// </summary>
        public ExperimentViewModel ExperimentViewModel
        {
            get { return experimentViewModel; }
            set
            {
                experimentViewModel = value;
                setDataContext(value);
            }
        }

        /// <summary>
        /// Upper limit for gain values: the experiment's own gain setting when an experiment is
        /// loaded, otherwise the application-wide configured value.
        /// </summary>
        private int MaxGainNum
        {
            get
            {
                if (experimentViewModel.Experiment != null)
                    return experimentViewModel.Experiment.GainSetting.MaxGainNum;
                else
                    return GainSettingConfig.MaxGainNum;
            }
        }

        private string[] messages;

        /// <summary>
        /// Messages will be shown in warning area.
        /// If is null(default), the warning area will be collapsed.
        /// Otherwise, it will be visible and the messages will be bulleted to the area.
        /// </summary>
        public string[] Messages
        {
            get { return messages; }
            set
            {
                messages = value;
                if (messages == null)
                {
                    gboxWarnning.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gboxWarnning.Visibility = Visibility.Visible;
                }
                // The items source is set even when the value is null, so the list is emptied when
                // the area is collapsed.
                itemsCtrlWarnningInfo.ItemsSource = messages;
            }
        }

        // Using a RoutedCommand.

        private static RoutedCommand m_IntIncreaseCommand;
        /// <summary>
        /// Up/Down arrow commands for every IntegerUpDown in the application, created and bound in
        /// the constructor.
        /// </summary>
        public static RoutedCommand IntIncreaseCommand { get { return m_IntIncreaseCommand; } }
        private static RoutedCommand m_IntDecreaseCommand;
        public static RoutedCommand IntDecreaseCommand { get { return m_IntDecreaseCommand; } }

        /// <summary>
        /// Handles the increase command on any IntegerUpDown by adding 1 to its value; senders of
        /// other types are ignored.
        /// </summary>
        private static void OnIncreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            IntegerUpDown cntrl = sender as IntegerUpDown;
            if (cntrl != null)
                cntrl.Value = cntrl.Value + 1;
        }
        private static void OnDecreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            IntegerUpDown cntrl = sender as IntegerUpDown;
            if (cntrl != null)
                cntrl.Value = cntrl.Value - 1;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RunConfirm_W()
        {
            InitializeComponent();

            // Makes the application's main window the owner, so the dialog stays above it.
            Owner = System.Windows.Application.Current.MainWindow;

            // Each construction creates new command instances and adds another pair of class-level
            // bindings for IntegerUpDown; the static properties then return the newest commands.
            m_IntIncreaseCommand = new RoutedCommand("IntIncreaseCommand", typeof(IntegerUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown),
                    new CommandBinding(m_IntIncreaseCommand, OnIncreaseCommandInt));
            CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown),
                   new InputBinding(m_IntIncreaseCommand, new KeyGesture(Key.Up)));

            m_IntDecreaseCommand = new RoutedCommand("IntDecreaseCommand", typeof(IntegerUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown),
                    new CommandBinding(m_IntDecreaseCommand, OnDecreaseCommandInt));
            CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown),
                   new InputBinding(m_IntDecreaseCommand, new KeyGesture(Key.Down)));
        }

        /// <summary>
        /// Load experiment and set Datacontext.
        /// </summary>
        private void setDataContext(ExperimentViewModel exp)
        {
            // Both lists are rebuilt before the radio buttons are checked. While the window is not
            // yet loaded, the radio handlers only toggle the grid's enabled state and do not
            // replace these lists.
            createGainDataSource(exp);
            createFlrDataSource(exp);
            if (exp.Experiment.Calibration.Gain.GainType == GainType.Auto)
            {
                radAutoGain.IsChecked = true;
            }
            else if (exp.Experiment.Calibration.Gain.GainType == GainType.Reference)
            {
                radReferenceGain.IsChecked = true;
            }
            else
            {
                radCustomGain.IsChecked = true;
            }
            DataContext = exp;
        }
        private IList<GainAnFlrNamesValuePairViewModel> autoGainTargetIntensitiesList = new List<GainAnFlrNamesValuePairViewModel>();
        private IList<GainAnFlrNamesValuePairViewModel> gainList = null;

        /// <summary>
        /// create auto gain datasource
        /// </summary>
        private void createFlrDataSource(ExperimentViewModel exp)
        {
            // The intensity rows are built from the experiment's current auto-gain target
            // intensities. Each row carries the well chosen for that channel's auto gain.
            icAutoGain.ItemsSource = createFlrDataSource(exp.Experiment.AutoGainTargetIntensities);
        }
        private IList<GainAnFlrNamesValuePairViewModel> createFlrDataSource(double[] intensities)
        {
            // Keeps the list in a field because saveFlrValues writes these same row objects back
            // on OK.
            autoGainTargetIntensitiesList = createGainParamList(intensities);
            return autoGainTargetIntensitiesList;
        }

        /// <summary>
        /// create gain datasource
        /// </summary>
        /// <param name="exp"></param>
        private void createGainDataSource(ExperimentViewModel exp)
        {
            icGainSetting.ItemsSource = createGainDataSource(exp.Experiment.Calibration.Gain.Gains);
        }

        private IList<GainAnFlrNamesValuePairViewModel> createGainDataSource(byte[] gainArray)
        {
            // Starts from the default custom gains and overwrites each entry where the stored gain
            // is non-zero. For example, a stored 0 for channel 1 keeps the default for that
            // channel, while a stored 6 replaces it. Stored and default arrays share the same
            // channel index.
            var defaultGains = GainHelper.GetDefaultCustomGains();
            for (int i = 0; i < gainArray.Length; i++)
                if (gainArray[i] > 0)
                    defaultGains[i] = gainArray[i];

            // Values above MaxGainNum are clamped in place; with a limit of 8 a gain of 10 becomes
            // 8.
            CorrectDefaultGainArray(defaultGains);

            // The result replaces gainList, so saveGain writes whichever gain list was built last:
            // stored, reference or custom.
            gainList = createGainParamList(defaultGains.Select(x => (double)x).ToArray());
            return gainList;
        }

        private void CorrectDefaultGainArray(byte[] defaultGains)
        {
            for (int i = 0; i < defaultGains.Length; i++)
            {
                if (defaultGains[i] > MaxGainNum)
                {
                    defaultGains[i] = (byte)MaxGainNum;
                }
            }
        }

        /// <summary>
        /// Rejects OK if any row, possibly edited by the user, is above MaxGainNum, and shows a
        /// localized error that includes the limit.
        /// </summary>
        private bool ValidateGainValue()
        {
            if (gainList != null)
            {
                foreach (var item in gainList)
                {
                    if (item.Value > MaxGainNum)
                    {
                        MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("RunConfirmWindow.GainExceedMaxValue", MaxGainNum));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// create internal GainDataParams().
        /// </summary>
        private IList<GainAnFlrNamesValuePairViewModel> createGainParamList(double[] defaultValues)
        {
            // One row is produced per sampling channel (1-based), and each row takes its value
            // from index channel-1 of defaultValues.
            var usedChannels = ExperimentViewModel.Experiment.GetSamplingChannels();
            // Collects the distinct dyes of all assays, sorts them by name and groups them by
            // zero-based channel, so the names inside each group stay alphabetical.
            var qData = ExperimentViewModel.Experiment.Detector_Collection
                .SelectMany(x => x.Assays.Select(y => y.Dye))
                .Distinct()
                .OrderBy(x => x.Name)
                .GroupBy(x => x.Channel - 1)
                .ToArray();

            CaliGain gain = ExperimentViewModel.Experiment.Calibration.Gain;
            List<GainAnFlrNamesValuePairViewModel> gainParamsList = usedChannels
                .Select(channel => new GainAnFlrNamesValuePairViewModel
                {
                    Channel = channel,
                    Value = defaultValues[channel - 1],
                    WellName = gain.AutoGainWellIndexes?[channel - 1] >= 0
                        ? experimentViewModel.Experiment.Plate.GetWellName(gain.AutoGainWellIndexes[channel - 1])
                        : I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell"),
                })
                .ToList();

            foreach (var item in qData)
            {
                // Every dye channel must match a sampling-channel row, otherwise First throws.
                // Dyes DyeB and DyeA on channel 2 give that row the DyeNames value "DyeA,DyeB".
                gainParamsList
                    .First(x => x.Channel - 1 == item.Key)
                    .DyeNames = string.Join(",", item.Select(x => x.Name));
            }

            return gainParamsList;
        }

        private void btnEditGainSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens the gain settings dialog on the experiment's gain and experiment objects, with
            // gain editing enabled.
            var setting = new GainSetting_W();
            setting.Gain = ExperimentViewModel.Experiment.Calibration.Gain;
            setting.exper = ExperimentViewModel.Experiment;
            setting.CanEditGain = true;
            if (setting.ShowDialog() == true)
            {
                // Show what the gain window set, so that OK here keeps it.
                setDataContext(ExperimentViewModel);
            }
        }

        private bool isValuesValid()
        {
            return ValidateGainValue();
        }

        private void saveGain()
        {
            if (gainList != null)
            {
                CaliGain gain = ExperimentViewModel.Experiment.Calibration.Gain;
                foreach (GainAnFlrNamesValuePairViewModel item in gainList)
                {
                    // The double value is cast to byte, so fractions are dropped: 7.9 is stored as
                    // 7.
                    gain.Gains[item.Channel - 1] = (byte)item.Value;
                }
            }
        }

        private void saveSettings()
        {
            CaliGain gain = ExperimentViewModel.Experiment.Calibration.Gain;
            // Auto mode saves only the target intensities and wells. Reference and custom modes
            // both save the gain list and differ only in the recorded GainType.
            if (radAutoGain.IsChecked == true)
            {
                gain.GainType = GainType.Auto;

                saveFlrValues();
            }
            else
            {
                if (radReferenceGain.IsChecked == true)
                    gain.GainType = GainType.Reference;
                else
                    gain.GainType = GainType.Custom;
                saveGain();
            }
        }

        private void saveFlrValues()
        {
            if (autoGainTargetIntensitiesList != null)
            {
                foreach (GainAnFlrNamesValuePairViewModel item in autoGainTargetIntensitiesList)
                {
                    ExperimentViewModel.Experiment.AutoGainTargetIntensities[item.Channel - 1] = item.Value;
                    // The localized auto-select text is stored as -1. Any other text is looked up
                    // as a well name on the plate, which reverses the mapping used in
                    // createGainParamList.
                    ExperimentViewModel.Experiment.Calibration.Gain.AutoGainWellIndexes[item.Channel - 1] = (short)(item.WellName == I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell")
                        ? -1
                        : experimentViewModel.Experiment.Plate.GetWellIndex(item.WellName));
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (isValuesValid() == false) return;
            saveSettings();
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Replaces the intensity rows with the experiment's default target intensities. OK then
        /// saves those defaults, since the field list is replaced too.
        /// </summary>
        private void btnSetFlrToDefault_Click(object sender, RoutedEventArgs e)
        {
            icAutoGain.ItemsSource = null;
            icAutoGain.ItemsSource = createFlrDataSource(ExperimentViewModel.Experiment.AutoGainDefaultTargetIntensities);
        }


        #region Reference Gain
        /// <summary>
        /// Reference gains come from the template when the experiment uses template gain and one is
        /// found; otherwise they come from the reference-gain helper for this instrument's serial
        /// number.
        /// </summary>
        private void UseReferenceGain()
        {
            try
            {
                var exper = experimentViewModel.Experiment;

                string serialNo = PcrInstrument.Current.SerialNo;
                byte[] gains = null;
                if (exper.TemplateSetting != null && exper.TemplateSetting.IsUseTemplateGain)
                {
                    gains = TemplateReferenceGainHelper.GetGain(serialNo
                        , exper.TemplateSetting.TemplateCategory
                        , exper.TemplateSetting.TemplateName);
                }
                if (gains == null)
                {
                    gains = ReferenceGainHelper.GetReferenceGains(exper, serialNo, out var notUsedChannels);
                }

                List<byte> gainList = new List<byte>();
                if (gains != null)
                {
                    // Zero gains are replaced by the default gain, and missing channels are padded
                    // up to ChannelCount, so every channel index has a value.
                    for (int i = 0; i < gains.Length; i++)
                        if (gains[i] == 0)
                            gains[i] = AppConsts.DefaultGain;
                    gainList.AddRange(gains);
                }
                while (gainList.Count < AppConsts.ChannelCount)
                    gainList.Add(AppConsts.DefaultGain);

                icGainSetting.ItemsSource = createGainDataSource(gainList.ToArray());
            }
            catch (Exception ex)
            {
                // Any failure is shown as an error message, and the current gain rows stay as they
                // were.
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        #endregion

        private void btnSelectAutoGainWell_Click(object sender, RoutedEventArgs e)
        {
            // The button shows the row's current well name, which is offered to the well dialog as
            // the initial selection.
            var button = (System.Windows.Controls.Button)sender;
            var dlg = ControlCreator.CreateWindow<ISelectAutoGainWellWindow>();
            dlg.Exper = ExperimentViewModel.Experiment;
            dlg.Owner = this;
            dlg.SelectedWellName = (string)button.Content;
            if (dlg.ShowDialog() == true)
            {
                // The chosen name is written to both the row and the button text. saveFlrValues
                // reads it from the row.
                button.Content = ((GainAnFlrNamesValuePairViewModel)button.DataContext).WellName = dlg.SelectedWellName;
            }
        }

        /// <summary>
        /// Re-entrancy guard for the radio handlers: while one handler is rebuilding lists,
        /// handlers raised by that work return early.
        /// </summary>
        public bool _isManualChecking = false;
        private void radAutoGain_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_isManualChecking) return;

            try
            {
                _isManualChecking = true;
            }
            finally
            {
                _isManualChecking = false;
            }
        }

        private void radReferenceGain_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Gain rows can't be edited while reference gains are shown.
            this.gridGainValue.IsEnabled = radReferenceGain.IsChecked == false;

            if (_isManualChecking) return;

            try
            {
                _isManualChecking = true;

                // Reference gains are loaded only after the window is loaded and only when this
                // radio becomes checked, so initial setup does not overwrite the stored gains.
                if (IsLoaded && radReferenceGain.IsChecked == true)
                    UseReferenceGain();
            }
            finally
            {
                _isManualChecking = false;
            }
        }

        private void radCustomGain_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Gain rows are editable only in custom mode.
            this.gridGainValue.IsEnabled = radCustomGain.IsChecked == true;

            if (_isManualChecking) return;

            try
            {
                _isManualChecking = true;

                // Switching back to custom rebuilds the rows from the experiment's stored gains,
                // which discards any reference values shown before.
                if (IsLoaded && radCustomGain.IsChecked == true)
                    createGainDataSource(experimentViewModel);
            }
            finally
            {
                _isManualChecking = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// TitleBar MouseMove
        /// </summary>
        /// <param name="sender">触发事件的控件对象</param>
        /// <param name="e">事件数据</param>
        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The custom title bar drags the window only while the left button is held, because
            // DragMove requires a pressed left button.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Close button Click
        /// </summary>
        /// <param name="sender">触发事件的控件对象</param>
        /// <param name="e">事件数据</param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// <summary>
    /// GainValues and AutoGainTargetIntensities setup Dataitem.
    /// </summary>
    public class GainAnFlrNamesValuePairViewModel : Models.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Channel. (Start with 1).
        /// </summary>
        public int Channel { get; set; }
        /// <summary>
        /// Either a plate well name or the localized auto-select text; saveFlrValues tells the two
        /// apart by comparing with that text.
        /// </summary>
        public string WellName { get; set; }
        private string _DyeNames;

        public string DyeNames
        {
            get { return _DyeNames; }
            set
            {
                _DyeNames = value;
                OnPropertyChanged("DyeNames");
            }
        }

        /// <summary>
        /// Row label: channel 2 with dyes "DyeA,DyeB" shows "F2(DyeA,DyeB)", and a channel without
        /// dyes shows "F2".
        /// </summary>
        public string DyeDisplayName
        {
            get
            {
                if (this.DyeNames != null && DyeNames.Length > 0)
                    return $"F{Channel}({DyeNames})";
                else
                    return $"F{Channel}";
            }
        }

        private double _GainValue;

        /// <summary>
        /// Holds a gain in the gain list and a target intensity in the auto-gain list. Both are
        /// written back to the experiment by channel index.
        /// </summary>
        public double Value
        {
            get { return _GainValue; }
            set
            {
                _GainValue = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Always the configured maximum, unlike the window's MaxGainNum, which prefers the
        /// experiment's own gain setting.
        /// </summary>
        public int MaxGainNumber
        {
            get { return GainSettingConfig.MaxGainNum; }
        }
    }
}
