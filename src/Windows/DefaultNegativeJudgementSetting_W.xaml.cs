/*
 * Edits the stored default negative-judgement setting in a modal dialog. The constructor fills the
 * judgement combo, and the Loaded handler reads the saved default through NegativeJudgementHelper
 * and copies it into the controls. OK builds a new setting from the controls, saves it and sets
 * DialogResult. The snapshot taken on load is kept in _oldSetting so that closing without OK can
 * compare it with the current input and ask before discarding edits.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using MsgBoxHelper;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// DefaultNegativeJudgementSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class DefaultNegativeJudgementSetting_W : Window
    {
        /// <summary>
        /// Snapshot of the saved default read in This_Loaded; IsChanged compares the current input
        /// against it.
        /// </summary>
        private NegativeJudgementSetting _oldSetting;

        public DefaultNegativeJudgementSetting_W()
        {
            InitializeComponent();
            // Keys are cast to and from NegativeJudgementTargets in This_Loaded and
            // GetInputDefaultSetting, so they must equal the enum's numeric values.
            var dataSource = new List<KeyValuePair<int, string>> {
                new KeyValuePair<int, string>(1, I18nHelper.GetMessage("DefaultNegativeJudgementSettingWindow.JudgeConcentration")),
                new KeyValuePair<int, string>(2, I18nHelper.GetMessage("DefaultNegativeJudgementSettingWindow.JudgeCt"))
            };
            cmbDefaultJudgement.ItemsSource = dataSource;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var inputSetting = GetInputDefaultSetting();
            NegativeJudgementHelper.SaveDefaultSetting(inputSetting);
            // A true DialogResult closes the dialog and makes This_Closing skip the discard
            // prompt.
            DialogResult = true;
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            _oldSetting = NegativeJudgementHelper.GetDefaultSetting();
            cmbDefaultJudgement.SelectedValue = (int)_oldSetting.Judgement;
            nudDefaultReferenceConcentration.Value = _oldSetting.ReferenceConcentration;
            nudDefaultReferenceCt.Value = _oldSetting.ReferenceCt;
        }

        private NegativeJudgementSetting GetInputDefaultSetting()
        {
            var setting = new NegativeJudgementSetting();
            // SelectedValue is the Key of the chosen pair (1 or 2), cast straight to the enum.
            setting.Judgement = (NegativeJudgementTargets)cmbDefaultJudgement.SelectedValue;
            setting.ReferenceConcentration = nudDefaultReferenceConcentration.Value;
            setting.ReferenceCt = nudDefaultReferenceCt.Value;
            return setting;
        }

        private bool IsChanged()
        {
            return !_oldSetting.AreEqual(GetInputDefaultSetting());
        }

        private void This_Closing(object sender, CancelEventArgs e)
        {
            // Only closes not confirmed by OK are checked; GetValueOrDefault treats a null
            // DialogResult as false.
            if (!DialogResult.GetValueOrDefault())
            {
                if (IsChanged())//changed
                {
                    var result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("DefaultNegativeJudgementSettingWindow.ConfirmDiscardChange"));
                    // Any answer but Yes, including Cancel, keeps the window open with the edits
                    // intact.
                    if (result != MsgBoxResult.Yes)
                        e.Cancel = true;//Cancel
                }
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so it is
            // called only while it is pressed.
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
