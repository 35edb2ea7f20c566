/*
 * Collects export options for one experiment. Before showing the window, the caller sets
 * Experiment and the flag sets ExportItems and NPOIExportItems. On load, the window lists only the
 * items whose flags appear in ExportItems, all of them ticked, and proposes a folder under the
 * user's Documents folder chosen by plate type. The merge check box swaps the list between the two
 * flag sets and switches the shown folder between ExportOldPath and ExportNewPath. OK writes the
 * ticked items, the well order and the empty-well choice back to the properties, which the caller
 * reads after ShowDialog returns true.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    using System;
    using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

    /// <summary>
    /// ExperExportExcel_W.xaml 的交互逻辑
    /// </summary>
    public partial class ExperExportExcel_W : Window
    {
        /// <summary>
        /// 孔排布方式
        /// </summary>
        public ExperExportWellArrangeMethod WellArrangeMethod { get; set; }

        /// <summary>
        /// 导出的内容
        /// </summary>
        public ExperExportItems ExportItems { get; set; }

        /// <summary>
        /// 是否不导出空孔
        /// </summary>
        public bool IsNotExportEmptyWell { get; set; }

        /// <summary>
        /// NPOIExportItems
        /// </summary>
        public ExperExportItems NPOIExportItems { get; set; }
        /// <summary>
        /// 是否将Excel，csv，cef合并至一个文件夹下
        /// </summary>
        public bool IsMergedIntoOneFolder { get; set; }


        /// <summary>
        /// The base folder joined with the experiment name converted by FileHelper.AsFileName.
        /// </summary>
        public string ExportNewPath { get; set; }


        /// <summary>
        /// The base folder without the experiment-name subfolder.
        /// </summary>
        public string ExportOldPath { get; set; }

        /// <summary>
        /// Experiment
        /// </summary>
        public Experiment Experiment { get; set; }


        public ExperExportExcel_W()
        {
            this.InitializeComponent();

            // Window_Loaded reads Experiment and ExportItems, so both must be set before the
            // window loads.
            this.Loaded += this.Window_Loaded;
        }

        private void clbExportItems_CheckedChanged(object sender, Microsoft.Windows.Controls.CheckListBoxCheckedChangedEventArgs e)
        {
            var items = clbExportItems.ItemsSource as IEnumerable<ExportSelectItem>;
            // OK is enabled only while at least one listed item is ticked.
            this.btnOk.IsEnabled = items.Where(x => x.IsSelected).Count() > 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var exportItems = ExperExportHelper.GetAllExportItems();

            // Keeps only the items whose flags are set in ExportItems.
            exportItems = exportItems.Where(x => ExportItems.HasFlag(x)).ToArray();

            // Every item starts ticked and selectable, and its label comes from the resource key
            // "ExperExportItems." plus the enum name.
            var srcItems = exportItems.Select(x => new ExportSelectItem(x, I18nHelper.GetMessage("ExperExportItems." + x.ToString()), true, true)).ToArray();

            this.clbExportItems.ItemsSource = srcItems;


            // Personal resolves to the user's Documents folder; a 48-well or 16-well plate adds
            // its own localized subfolder, and any other plate type uses Documents directly.
            var mPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (Experiment.Plate.PlateType.AreEqual(PlateType.Pt48))
            {
                mPath = System.IO.Path.Combine(mPath, I18nHelper.GetMessage("AnalysisResultExportFolder48"));
            }
            else if (Experiment.Plate.PlateType.AreEqual(PlateType.Pt16))
            {
                mPath = System.IO.Path.Combine(mPath, I18nHelper.GetMessage("AnalysisResultExportFolder16"));
            }
            // For a 48-well plate this gives Documents, then the 48-well folder, then the
            // converted experiment name.
            ExportNewPath = System.IO.Path.Combine(mPath, FileHelper.AsFileName(Experiment.Experiment_Property.Name));

            ExportOldPath = mPath;
            // The text box first shows the base folder, not the experiment subfolder.
            txtDir.Text = mPath;

            this.cmbWellArrangeMethod.ItemsSource = new string[] {
                I18nHelper.GetMessage("ExperExportExcelWindow.WellArrangeMethod.Horizontal"),
                I18nHelper.GetMessage("ExperExportExcelWindow.WellArrangeMethod.Vertical")
            };

            // Index 0 is horizontal and 1 is vertical; any method other than Vertical maps to 0.
            this.cmbWellArrangeMethod.SelectedIndex = this.WellArrangeMethod == ExperExportWellArrangeMethod.Vertical ? 1 : 0;

            this.chkNotExportEmptyWell.IsChecked = this.IsNotExportEmptyWell;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) check state counts as unticked.
            this.IsNotExportEmptyWell = (this.chkNotExportEmptyWell.IsChecked == true);
            this.WellArrangeMethod = this.cmbWellArrangeMethod.SelectedIndex == 1 ? ExperExportWellArrangeMethod.Vertical : ExperExportWellArrangeMethod.Horizontal;
            // The flags are cleared and then rebuilt by OR-ing each ticked item, so ticking A and
            // B gives A | B.
            this.ExportItems = 0;
            var items = clbExportItems.ItemsSource as IEnumerable<ExportSelectItem>;
            foreach (var item in items)
                if (item.IsSelected) this.ExportItems |= item.Item;

            DialogResult = true;
        }

        void chkMergedIntoOneFolder_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.chkMergedIntoOneFolder.IsChecked == true)
            {

                // The ticked branch shows the well-order controls, relists items from ExportItems
                // and shows the base folder.
                txbWellArrangeMethodLabel.Visibility = System.Windows.Visibility.Visible;
                cmbWellArrangeMethod.Visibility = System.Windows.Visibility.Visible;
                this.IsMergedIntoOneFolder = false;

                var exportItems = ExperExportHelper.GetAllExportItems();

                exportItems = exportItems.Where(x => this.ExportItems.HasFlag(x)).ToArray();

                var srcItems = exportItems.Select(x => new ExportSelectItem(x, I18nHelper.GetMessage("ExperExportItems." + x.ToString()), true, true)).ToArray();

                // Replacing the source rebuilds every item as ticked, which discards earlier
                // choices.
                this.clbExportItems.ItemsSource = srcItems;
                this.txtDir.Text = this.ExportOldPath;
            }
            else
            {
                // Hidden keeps the controls' layout space; this branch lists items from
                // NPOIExportItems and shows the experiment subfolder path.
                this.txbWellArrangeMethodLabel.Visibility = System.Windows.Visibility.Hidden;
                this.cmbWellArrangeMethod.Visibility = System.Windows.Visibility.Hidden;
                this.IsMergedIntoOneFolder = true;
                var exportItems = ExperExportHelper.GetAllExportItems();

                exportItems = exportItems.Where(x => this.NPOIExportItems.HasFlag(x)).ToArray();

                // These labels use the resource prefix "ExperExportExcelWindow.", not the one the
                // other branch uses.
                var srcItems = exportItems.Select(x => new ExportSelectItem(x, I18nHelper.GetMessage("ExperExportExcelWindow." + x.ToString()), true, true)).ToArray();

                this.clbExportItems.ItemsSource = srcItems;


                this.txtDir.Text = this.ExportNewPath;

            }
        }

        private void btnDir_Click(object sender, RoutedEventArgs e)
        {
            var browserDialog = new System.Windows.Forms.FolderBrowserDialog();
            browserDialog.ShowNewFolderButton = true;
            browserDialog.Description = I18nHelper.GetMessage("ExperExportTextWindow.ExportToTextFolderPath");
            // If the shown path does not exist yet, such as an uncreated experiment subfolder, the
            // dialog starts at its parent folder.
            if (System.IO.Directory.Exists(this.txtDir.Text))
                browserDialog.SelectedPath = this.txtDir.Text;
            else
                browserDialog.SelectedPath = System.IO.Path.GetDirectoryName(this.txtDir.Text);

            if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Both paths are recomputed from the chosen folder, and the text box shows the
                // subfolder path whatever the merge check box state.
                ExportNewPath = System.IO.Path.Combine(browserDialog.SelectedPath, FileHelper.AsFileName(Experiment.Experiment_Property.Name));
                ExportOldPath = browserDialog.SelectedPath;
                this.txtDir.Text = System.IO.Path.Combine(browserDialog.SelectedPath, FileHelper.AsFileName(Experiment.Experiment_Property.Name));

            }
        }

        /// <summary>
        /// One row of the check list, pairing an export flag with its label.
        /// </summary>
        private class ExportSelectItem
        {
            public string Text { get; private set; }

            private bool _isSelected = false;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // Writes are ignored for items that are not selectable, so their tick state
                    // cannot change after construction.
                    if (this.IsSelectable) _isSelected = value;
                }
            }

            public readonly ExperExportItems Item;
            public readonly bool IsSelectable = true;

            public ExportSelectItem(ExperExportItems item, string text, bool selected, bool selectable)
            {
                this.Item = item;
                this.Text = text;
                // The field is set directly, so the initial tick state applies even when
                // selectable is false.
                _isSelected = selected;
                this.IsSelectable = selectable;
            }
        }

        private void TitleBar_MouseMove(System.Object sender, System.Windows.Input.MouseEventArgs e)

        {
            // Dragging with the left button held moves the window from its title bar.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing without a DialogResult makes ShowDialog return false and leaves the
            // properties unchanged by OK.
            Close();
        }
    }
}
