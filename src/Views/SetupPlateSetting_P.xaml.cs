/*
 * Edits the plate layout: view-model wells are wrapped into PlateRow objects shown in a grid whose
 * columns are built in code, and the selected cells decide which wells an edit touches. Target
 * pickers (one for absolute and relative quantification, another otherwise) and a sample picker
 * write tasks and sample ids onto selected non-omitted wells. After a selection change or edit,
 * SyncPickers sets the pickers back to what those wells hold, with the syncing flag keeping that
 * from turning into new edits. Ctrl+arrows move a frame over the selection's bounding block;
 * releasing Ctrl asks WellTaskEditor to move those wells.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.UI.Windows;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridTemplateColumn = Microsoft.Windows.Controls.DataGridTemplateColumn;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// Plate setup: the plate as WellNew tiles; the selected wells take the targets, tasks and quantities of the target
    /// picker and the sample checked in the sample picker. Ctrl+arrows move the selected block (drag frame), releasing
    /// Ctrl puts it there.
    /// </summary>
    public partial class SetupPlateSetting_P : PcrSubPage
    {
        /// <summary>One plate row as the grid shows it.</summary>
        public class PlateRow
        {
            /// <summary>
            /// Row letter for the grid's row header, A for the first row.
            /// </summary>
            public string Header { get; set; }
            /// <summary>
            /// One wrapper per well in column order; template column c binds to Cells[c].
            /// </summary>
            public List<AnalysisResultWellViewModel> Cells { get; set; }
        }

        /// <summary>
        /// Null until the first Reload builds the plate, which marks first-time setup.
        /// </summary>
        private List<PlateRow> rows;
        /// <summary>
        /// Non-null only while a Ctrl+arrow move is under way.
        /// </summary>
        private DragAdorner dragAdorner;
        /// <summary>
        /// True while SyncPickers writes into the pickers, so the picker events this raises are
        /// ignored.
        /// </summary>
        private bool syncing;

        public SetupPlateSetting_P()
        {
            InitializeComponent();
            btnSampleInfo.Content = I18nHelper.GetMessage("SetupView.Sample.Edit");
            btnOmit.Content = I18nHelper.GetMessage("SetupView.SetupPlate.Omit");
            btnInclude.Content = I18nHelper.GetMessage("SetupView.SetupPlate.Include");
            btnClear.Content = I18nHelper.GetMessage("SetupView.SetupPlate.Clear");
            txtHint.Text = I18nHelper.GetMessage("SetupView.SetupPlate.MoveHint");
            // Row headers are set from PlateRow.Header as each row container loads.
            plate.LoadingRow += (s, e) => e.Row.Header = ((PlateRow)e.Row.Item).Header;
            // Checking one row checks every row of its target, so all of them go onto the wells.
            targets4Quan.OnTargetCheckChanged += t =>
            {
                // Matching rows are snapshotted, then each applies its own check, task type and
                // quantity.
                foreach (var row in targets4Quan.DetectorList.Where(r => r.TargetName == t.TargetName).ToList())
                    ApplyTarget(row.DetectorViewModel.Assay, row.IsChecked, row.TaskType, row.Quantity);
            };
            targets4Quan.OnTargetTaskChanged += t => ApplyTarget(t.DetectorViewModel.Assay, t.IsChecked, t.TaskType, t.Quantity);
            targets4Quan.OnTargetQuantityChanged += t => ApplyTarget(t.DetectorViewModel.Assay, t.IsChecked, t.TaskType, t.Quantity);
            // The non-quantification picker applies a whole detector on every check, task or
            // quantity change.
            targets.OnTargetCheckChanged += ApplyDetector;
            targets.OnTargetTaskChanged += ApplyDetector;
            targets.OnTargetQuantityChanged += ApplyDetector;
        }

        private PlateSettingViewModel ViewModel => (PlateSettingViewModel)DataContext;
        private bool IsQuantification => Experiment.Experiment_Property.ExperimentType == ExperimentType.Absolute
            || Experiment.Experiment_Property.ExperimentType == ExperimentType.Relative;

        private IEnumerable<WellViewModel> AllWells => ViewModel.Wells.SelectMany(r => r.RowWells);

        public override void Reload()
        {
            if (rows == null)
            {
                BuildPlate();
                // The pickers follow later target and sample edits themselves, so they are bound once.
                var detectors = ExperimentViewModel.BaseInfoViewModel.Detectors;
                // Only one target picker is visible and bound, chosen by experiment type.
                targets4Quan.Visibility = IsQuantification ? Visibility.Visible : Visibility.Collapsed;
                targets.Visibility = IsQuantification ? Visibility.Collapsed : Visibility.Visible;
                if (IsQuantification) targets4Quan.InitDataBind(detectors);
                else targets.InitDataBind(detectors);
                samples.InitDataBind(ExperimentViewModel);
            }
            // Every Reload refreshes all wells, disables editing once results exist and re-syncs
            // the pickers.
            foreach (var well in AllWells) well.Refresh();
            editPanel.IsEnabled = !Experiment.HasResult();
            SyncPickers();
        }

        private void BuildPlate()
        {
            // Headers are letters by row index, A, B, C and so on.
            rows = ViewModel.Wells.Select((r, i) => new PlateRow
            {
                Header = ((char)('A' + i)).ToString(),
                Cells = r.RowWells.Select(w => new AnalysisResultWellViewModel(w)).ToList()
            }).ToList();
            // Column count is the longest row's length; no rows gives no columns.
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Cells.Count);
            for (int c = 0; c < columns; c++)
            {
                // The well's sample above its WellNew tile (which lists the targets).
                var factory = new FrameworkElementFactory(typeof(DockPanel));
                // The sample id sits docked on top and the WellNew fills the rest, both bound by
                // index, so column 3 binds Cells[2].
                var sample = new FrameworkElementFactory(typeof(TextBlock));
                sample.SetValue(DockPanel.DockProperty, Dock.Top);
                sample.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Cells[" + c + "].WellViewModel.SampleId"));
                var well = new FrameworkElementFactory(typeof(WellNew));
                well.SetBinding(WellNew.WellDependency, new System.Windows.Data.Binding("Cells[" + c + "]"));
                factory.AppendChild(sample);
                factory.AppendChild(well);
                // Headers are 1-based column numbers.
                plate.Columns.Add(new DataGridTemplateColumn { Header = (c + 1).ToString(), Width = 64, CellTemplate = new DataTemplate { VisualTree = factory } });
            }
            plate.ItemsSource = rows;
        }

        private List<WellViewModel> SelectedWells()
        {
            // Cells map to wells by column display index; a cell past a short row's end yields
            // null and is dropped.
            return plate.SelectedCells.Where(c => c.Item is PlateRow && c.Column != null)
                .Select(c => ((PlateRow)c.Item).Cells.ElementAtOrDefault(c.Column.DisplayIndex)?.WellViewModel)
                .Where(w => w != null).ToList();
        }

        private void plate_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            SyncPickers();
        }

        /// <summary>Shows in the pickers what the selected wells hold (without raising the pickers' edit events).</summary>
        private void SyncPickers()
        {
            var wells = SelectedWells();
            syncing = true;
            try
            {
                // Has is true only with a selection where every well has a task for the assay;
                // First takes the first task found, so shown type and quantity come from the first
                // well holding it.
                bool Has(Assay a) => wells.Count > 0 && wells.All(w => w.Well.FindAssayTask(a) != null);
                AssayTask First(Assay a) => wells.Select(w => w.Well.FindAssayTask(a)).FirstOrDefault(t => t != null);
                foreach (var t in targets4Quan.DetectorList)
                {
                    var task = First(t.DetectorViewModel.Assay);
                    // With nothing selected every row shows unchecked, Unknown and 0.
                    targets4Quan.setItemCheckStatus(t, Has(t.DetectorViewModel.Assay));
                    targets4Quan.setItemTaskType(t, task?.TaskType ?? AssayTaskType.Unknown);
                    targets4Quan.setItemQuantity(t, task?.KnownConcentration ?? 0);
                }
                foreach (var d in targets.DetectorList)
                {
                    var assays = d.AssayList.Select(a => a.Assay.Assay).ToList();
                    int count = assays.Count(Has);
                    // Checked when all assays are on every selected well, unchecked when none are,
                    // indeterminate otherwise, e.g. 1 of 2 assays gives null.
                    targets.SetItemCheckStatus(d, count == assays.Count ? true : count == 0 ? false : (bool?)null);
                    var task = assays.Select(First).FirstOrDefault(t => t != null);
                    targets.SetItemType(d, task?.TaskType ?? AssayTaskType.Unknown);
                    // Quantity is written only for a standard-curve task; otherwise the picker
                    // keeps its value.
                    if (task != null && task.TaskType == AssayTaskType.StandCurve) targets.SetItemQuantity(d, task.KnownConcentration);
                }
                // A sample is checked only when every selected well holds that one id; mixed ids
                // or no selection clear all checks.
                var ids = wells.Select(w => w.SampleId).Distinct().ToList();
                foreach (var s in samples.SampleList)
                    samples.SetSampleCheckStatus(s, ids.Count == 1 && ids[0] == s.SampleId);
            }
            finally
            {
                // Reset in finally so a throwing picker call cannot leave edits ignored.
                syncing = false;
            }
        }

        private void ApplyTarget(Assay assay, bool isChecked, AssayTaskType taskType, double quantity)
        {
            // Events raised while syncing, and null assays, are ignored.
            if (syncing || assay == null) return;
            // Omitted wells are skipped; each changed well is refreshed at once.
            foreach (var well in SelectedWells().Where(w => !w.Well.Omit))
            {
                // A checked target hands type and quantity to SetAssayTask; an unchecked one has
                // its task removed.
                if (isChecked) WellTaskEditor.SetAssayTask(well.Well, assay, taskType, quantity);
                else WellTaskEditor.RemoveAssayTask(well.Well, assay);
                well.Refresh();
            }
        }

        private void ApplyDetector(DetectorSelectViewModel detector)
        {
            if (syncing) return;
            // Each assay applies its own check state with the detector's shared task type and
            // quantity.
            foreach (var assay in detector.AssayList)
                ApplyTarget(assay.Assay.Assay, assay.IsChecked, detector.TaskType, detector.Quantity);
        }

        private void samples_Sample_Checked(object sender, RoutedEventArgs e)
        {
            var sample = samples.CheckSample;
            if (syncing || sample == null) return;
            foreach (var well in SelectedWells().Where(w => !w.Well.Omit))
                well.SampleId = sample.IsChecked == true ? sample.SampleId : null;
            SyncPickers();
        }

        private void btnSampleInfo_Click(object sender, RoutedEventArgs e)
        {
            var wells = SelectedWells();
            if (wells.Count == 0) return;
            var window = new PadSampleInfo_W(wells, Experiment);
            if (window.ShowDialog() != true) return;
            // The sample returned by the shared routine in SetupSampleInfo_P is given to every
            // selected well, omitted ones included.
            var sample = SetupSampleInfo_P.ApplySampleProperties(Experiment, ExperimentViewModel.SampleInfoViewModel, window.SetPadSampleProperties(Experiment));
            foreach (var well in wells) well.SampleId = sample.SampleId;
            SyncPickers();
        }

        private void btnOmit_Click(object sender, RoutedEventArgs e)
        {
            foreach (var well in SelectedWells()) well.Omit = true;
        }

        private void btnInclude_Click(object sender, RoutedEventArgs e)
        {
            foreach (var well in SelectedWells()) well.Omit = false;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            foreach (var well in SelectedWells())
            {
                well.SampleId = null;
                // Clearing removes the sample and every task, omitted wells included.
                well.Well.Tasks.Clear();
                well.Refresh();
            }
            SyncPickers();
        }

        private void plate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl by itself, with editing enabled, starts a move.
            if (Keyboard.Modifiers != ModifierKeys.Control || !editPanel.IsEnabled) return;
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Left && e.Key != Key.Right) return;
            // Arrows are marked handled so the grid does not move its current cell.
            e.Handled = true;
            // The first arrow creates the frame; when that fails the key is swallowed and nothing
            // moves.
            if (dragAdorner == null && !StartDrag()) return;
            if (e.Key == Key.Up) dragAdorner.SetTopMove();
            else if (e.Key == Key.Down) dragAdorner.SetBottomMove();
            else if (e.Key == Key.Left) dragAdorner.SetLeftMove();
            else dragAdorner.SetRightMove();
        }

        private void plate_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only releasing a Ctrl key ends a move in progress.
            if (dragAdorner == null || (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)) return;
            // Well indexes come from the selection as it stands before the frame is removed.
            var moved = SelectedWells().Select(w => w.WellIndex).ToList();
            var layer = AdornerLayer.GetAdornerLayer(plate);
            layer?.Remove(dragAdorner);
            int rowChange = dragAdorner.RowChange, colChange = dragAdorner.ColChange;
            dragAdorner = null;
            // With no offset nothing moves; after a successful move every well is refreshed and
            // re-reads Omit from the model, and the selection is cleared as it no longer covers
            // the moved block.
            if ((rowChange != 0 || colChange != 0) && WellTaskEditor.MoveWells(Experiment.Plate, moved, rowChange, colChange))
            {
                foreach (var well in AllWells)
                {
                    well.Refresh();
                    well.Omit = well.Well.Omit;
                }
                plate.UnselectAllCells();
            }
        }

        /// <summary>Puts the drag frame around the selection's bounding block.</summary>
        private bool StartDrag()
        {
            var cells = plate.SelectedCells.Where(c => c.Item is PlateRow && c.Column != null).ToList();
            if (cells.Count == 0) return false;
            // Bounds use row indexes and column display indexes: B2 and D5 give rows 1–3 and
            // columns 1–4, a frame of 3 rows by 4 columns.
            int top = cells.Min(c => rows.IndexOf((PlateRow)c.Item)), bottom = cells.Max(c => rows.IndexOf((PlateRow)c.Item));
            int left = cells.Min(c => c.Column.DisplayIndex), right = cells.Max(c => c.Column.DisplayIndex);
            var row = plate.ItemContainerGenerator.ContainerFromItem(rows[top]) as DataGridRow;
            var cell = plate.Columns[left].GetCellContent(rows[top])?.Parent as DataGridCell;
            var layer = AdornerLayer.GetAdornerLayer(plate);
            // The top-left row and cell anchor the frame; if they are not realized, or there is no
            // adorner layer, no drag starts.
            if (row == null || cell == null || layer == null) return false;
            dragAdorner = new DragAdorner(row, cell, top, left, bottom - top + 1, right - left + 1);
            layer.Add(dragAdorner);
            return true;
        }
    }
}
