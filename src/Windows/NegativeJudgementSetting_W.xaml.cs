/*
 * Edits per-assay negative-judgement values and a default setting in one dialog. The detector
 * constructor flattens every detector's assays into _AssayViewModel rows that copy each assay's
 * values, so grid edits change only the copies. OK writes each copy back into its Assay and
 * exposes the default inputs through DefaultJudgementSetting before setting DialogResult. The
 * caller must set DefaultJudgementSetting before the window loads, because This_Loaded fills the
 * default controls from it. Closing without OK compares every row and the default input with their
 * sources and asks before discarding. The grid's judgement combo column is built in code by
 * controlInitial so its items can include an empty choice.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Microsoft.Windows.Controls;
using MsgBoxHelper;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// NegativeJudgementSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class NegativeJudgementSetting_W : Window
    {
        /// <summary>
        /// Row wrapper holding the Assay plus editable copies of its values; the grid binds to the
        /// copies and IsChanged compares them with the Assay.
        /// </summary>
        private class _AssayViewModel
        {
            
            public readonly Assay Assay;

            public _AssayViewModel(Assay assay)
            {
                Assay = assay;
                ReferenceConcentration = assay.ReferenceConcentration;
                ReferenceCt = assay.ReferenceCt;
                // Judgement is kept as an int so the cell combo's SelectedValue, an int Key, binds
                // two-way without conversion.
                Judgement = (int)assay.Judgement;
                PrintReferenceValue = assay.PrintReferenceValue;
                CanEdit = true;
            }

            /// <summary>
            /// Row with no Assay: the name properties return empty strings and Judgement 0 selects
            /// the blank combo item.
            /// </summary>
            public _AssayViewModel()
            {
                Assay = null;
                ReferenceConcentration = null;
                ReferenceCt = null;
                Judgement = 0;
                PrintReferenceValue = null;
                CanEdit = true;
            }

            public string TargetName
            {
                get { return Assay != null ? Assay.Detector.Name : ""; }
            }

            public string AssayName
            {
                get { return Assay != null ? Assay.Name : ""; }
            }

            public string DyeName
            {
                get { return Assay != null ? Assay.DyeName : ""; }
            }

            public double? ReferenceConcentration { get; set; }

            public double? ReferenceCt { get; set; }
            public string PrintReferenceValue { get; set; }

            public int Judgement { get; set; }

            public bool CanEdit { get; set; }
        }

        public IEnumerable<Detector> Detectors { get; set; }
        public NegativeJudgementSetting DefaultJudgementSetting { get; set; }
        private int Add_Null = 0;//是否添加了空行
        public NegativeJudgementSetting_W()
        {
            InitializeComponent();
            // Key 0 with empty text lets a grid row have no judgement; keys 1 and 2 are cast to
            // and from NegativeJudgementTargets, so they must equal its numeric values.
            var dataSource = new List<KeyValuePair<int, string>> {
                    new KeyValuePair<int, string>(0, ""),
                    new KeyValuePair<int, string>(1, I18nHelper.GetMessage("NegativeJudgementSettingWindow.JudgeConcentration")),
                    new KeyValuePair<int, string>(2, I18nHelper.GetMessage("NegativeJudgementSettingWindow.JudgeCt"))
                };
            controlInitial(dataSource);
            // ToList copies the list before the blank entry is removed, so the cell template keeps
            // its own reference to the three-item list while the default combo gets only keys 1
            // and 2.
            dataSource = dataSource.ToList();
            dataSource.RemoveAt(0);
            cmbDefaultJudgement.ItemsSource = dataSource;
            dgAssays.ItemsSource = new List<_AssayViewModel>();
        }

        public NegativeJudgementSetting_W(DetectorCollection detectors)
        {
            InitializeComponent();
            dgAssays.SelectedIndex = 0;
            var dataSource = new List<KeyValuePair<int, string>> {
                    new KeyValuePair<int, string>(0, ""),
                    new KeyValuePair<int, string>(1, I18nHelper.GetMessage("NegativeJudgementSettingWindow.JudgeConcentration")),
                    new KeyValuePair<int, string>(2, I18nHelper.GetMessage("NegativeJudgementSettingWindow.JudgeCt"))
                };
            controlInitial(dataSource);
            dataSource = dataSource.ToList();
            dataSource.RemoveAt(0);
            cmbDefaultJudgement.ItemsSource = dataSource;
            Detectors = detectors;
            // One row per assay in detector order; for example, two detectors with 3 and 2 assays
            // give 5 rows.
            var viewModels = Detectors
                    .SelectMany(x => x.Assays)
                    .Select(x => new _AssayViewModel(x))
                    .ToList();
            dgAssays.ItemsSource = viewModels;
        }
        /// <summary>
        /// 组件初始化
        /// </summary>
        /// <param name="items"></param>
        private void controlInitial(List<KeyValuePair<int, string>> items)
        {
            // The factory builds one ComboBox per cell, each binding SelectedValue to the row's
            // Judgement with a PropertyChanged trigger, so a pick reaches the view model at once
            // rather than when the cell loses focus.
            var template = new DataTemplate();
            var factory = new FrameworkElementFactory(typeof(ComboBox));
            factory.SetValue(ComboBox.ForegroundProperty, Brushes.DimGray);
            Binding binding = new Binding
            {
                Path = new PropertyPath("Judgement"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            factory.SetBinding(ComboBox.SelectedValueProperty, binding);//设置绑定
            factory.SetValue(ComboBox.DisplayMemberPathProperty, "Value");
            factory.SetValue(ComboBox.SelectedValuePathProperty, "Key");
            factory.SetValue(ComboBox.ItemsSourceProperty, items);
            // FindResource throws if SlimComboBoxStyle cannot be found in the window's resource
            // lookup.
            Style style = (Style)this.FindResource("SlimComboBoxStyle");
            factory.SetValue(ComboBox.StyleProperty, style);
            factory.SetValue(ComboBox.MarginProperty, new Thickness(20,3,20,3));
            template.VisualTree = factory;
            // Replaces the cell template of the first DataGridTemplateColumn, so the judgement
            // column must be the first template column in the XAML.
            dgAssays.Columns.OfType<Microsoft.Windows.Controls.DataGridTemplateColumn>().First().CellTemplate = template;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is cast back to the List set in the constructor; rows are written back
            // only here, so closing without OK leaves every Assay unchanged.
            var viewModels = (List<_AssayViewModel>)dgAssays.ItemsSource;
            
            foreach (var vm in viewModels)
            {
                vm.Assay.ReferenceConcentration = vm.ReferenceConcentration;
                vm.Assay.ReferenceCt = vm.ReferenceCt;
                vm.Assay.Judgement = (NegativeJudgementTargets)vm.Judgement;
                vm.Assay.PrintReferenceValue = vm.PrintReferenceValue;
            }
            // The default setting is handed to the caller through the property; nothing here saves
            // it.
            DefaultJudgementSetting = GetInputDefaultSetting();
            DialogResult = true;
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            cmbDefaultJudgement.SelectedValue = (int)DefaultJudgementSetting.Judgement;
            nudDefaultReferenceConcentration.Value = DefaultJudgementSetting.ReferenceConcentration;
            nudDefaultReferenceCt.Value = DefaultJudgementSetting.ReferenceCt;
            // An empty print text falls back to the localized negative label, written both to the
            // text box and to the setting so the two hold the same value.
            if(string.IsNullOrEmpty(DefaultJudgementSetting.PrintReferenceValue))
            {
                nudPrintReferenceValue.Text = I18nHelper.GetMessage("Report.Ct.Negative");
                DefaultJudgementSetting.PrintReferenceValue = I18nHelper.GetMessage("Report.Ct.Negative");
            }
            else
                nudPrintReferenceValue.Text = DefaultJudgementSetting.PrintReferenceValue.ToString();
        }

        private NegativeJudgementSetting GetInputDefaultSetting()
        {
            var setting = new NegativeJudgementSetting();
            setting.Judgement = (NegativeJudgementTargets)cmbDefaultJudgement.SelectedValue;
            setting.ReferenceConcentration = nudDefaultReferenceConcentration.Value;
            setting.ReferenceCt = nudDefaultReferenceCt.Value;
            // Besides the default dialog's fields, this setting also carries the print text.
            setting.PrintReferenceValue = nudPrintReferenceValue.Text;
            return setting;
        }

        private bool IsChanged()
        {
            var viewModels = (List<_AssayViewModel>)dgAssays.ItemsSource;
            if (Add_Null == 1)
                viewModels.RemoveAt(2);//移除追加的空数据
            // Returns true at the first field where a row's copy differs from its Assay; the enum
            // is cast to int to compare with the row's Judgement.
            foreach (var model in viewModels)
            {
                if (model.Assay.ReferenceConcentration != model.ReferenceConcentration)
                    return true;
                if (model.Assay.ReferenceCt != model.ReferenceCt)
                    return true;
                if ((int)model.Assay.Judgement != model.Judgement)
                    return true;
                if (model.Assay.PrintReferenceValue != model.PrintReferenceValue)
                    return true;
            }
            // The default input is compared only after every row matches.
            if (!DefaultJudgementSetting.AreEqual(GetInputDefaultSetting()))
                return true;
            return false;
        }

        private void This_Closing(object sender, CancelEventArgs e)
        {
            // Only closes not confirmed by OK are checked; a null DialogResult counts as false.
            if (!DialogResult.GetValueOrDefault())
            {
                if (IsChanged())//changed
                {
                    var result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("NegativeJudgementSettingWindow.ConfirmDiscardChange"));
                    // Any answer but Yes, including Cancel, keeps the window open.
                    if (result != MsgBoxResult.Yes)
                        e.Cancel = true;//Cancel
                }
            }
        }

        private void cmbDefaultJudgement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With the blank entry removed, index 1 is key 2, the Ct judgement; choosing it
            // refills an empty print text with the negative label.
            if(cmbDefaultJudgement.SelectedIndex == 1)
            {
                if (string.IsNullOrEmpty(nudPrintReferenceValue.Text))
                {
                    nudPrintReferenceValue.Text = I18nHelper.GetMessage("Report.Ct.Negative");
                }
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove requires the left button to be down, so it runs only while it is pressed.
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
