/*
 * Lets the user list and edit an experiment's samples in a data grid bound to the view model's
 * SampleTable, with one column for each sample column the table holds. Reload rebuilds the columns
 * and rebinds the grid, and once the experiment has a result it makes the grid read-only and
 * disables the buttons. Add range, Edit and leaving the page first end the grid's pending row edit
 * and call ViewModel.Commit. Every new sample goes through AddSample, and the Edit form's values
 * are written back through ApplySampleProperties. Rows of SampleTable and entries of
 * ViewModel.Samples are matched by index, so both must stay in the same order.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Sample setup: one row per sample, one column per sample column of the experiment's column setting.</summary>
    public partial class SetupSampleInfo_P : PcrSubPage
    {
        public SetupSampleInfo_P()
        {
            InitializeComponent();
            btnAdd.Content = I18nHelper.GetMessage("SetupView.Sample.Add");
            btnAddRange.Content = I18nHelper.GetMessage("SetupView.Sample.AddRange");
            btnEdit.Content = I18nHelper.GetMessage("SetupView.Sample.Edit");
            btnDelete.Content = I18nHelper.GetMessage("SetupView.Sample.Delete");
        }

        /// <summary>
        /// Every member below reads the view model through this cast, so DataContext must hold a
        /// SampleInfoViewModel before Reload or any button runs; any other type throws
        /// InvalidCastException here.
        /// </summary>
        private SampleInfoViewModel ViewModel => (SampleInfoViewModel)DataContext;

        public override void Reload()
        {
            // The columns are cleared first because Reload also runs after the Edit form is
            // accepted, and rebuilding without clearing would repeat every column.
            grid.Columns.Clear();
            // Only sample columns that also exist in SampleTable are shown, in the order
            // GetSampleColumns gives, so each binding below finds its column in the row.
            foreach (var col in Experiment.ColumnSetting.GetSampleColumns().Where(c => ViewModel.SampleTable.Columns.Contains(c.Name)))
            {
                grid.Columns.Add(new DataGridTextColumn
                {
                    Header = col.GetLocalizedName(),
                    Binding = new Binding("[" + col.Name + "].ValueAsString") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
                    MinWidth = 90
                });
            }
            grid.ItemsSource = ViewModel.SampleTable.DefaultView;
            bool readOnly = Experiment.HasResult();
            grid.IsReadOnly = readOnly;
            spButtons.IsEnabled = !readOnly;
        }

        public override bool RequireNavigateOut()
        {
            // Ends any row still being edited so its values reach the table before Commit;
            // returning true lets navigation leave the page.
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            ViewModel.Commit();
            return true;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var last = Experiment.Sample_Collection.LastOrDefault()?.SampleId;
            // The next ID is the second of the two IDs GenerateSampleId returns for the last
            // sample's ID, or S1 when there is no sample or the last ID is empty; the loop keeps
            // generating from the candidate until no existing sample has it, so the added ID is
            // not a duplicate.
            string id = string.IsNullOrEmpty(last) ? "S1" : SampleHelper.GenerateSampleId(last, 2)[1];
            while (Experiment.Sample_Collection.Any(s => s.SampleId == id)) id = SampleHelper.GenerateSampleId(id, 2)[1];
            AddSample(Experiment, ViewModel, id);
        }

        private void btnAddRange_Click(object sender, RoutedEventArgs e)
        {
            // Pending grid edits are committed before the dialog opens, so typed values are in the
            // view model before new rows are added.
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            ViewModel.Commit();
            // The range starts after the last sample, so each of its IDs is new.
            var last = Experiment.Sample_Collection.LastOrDefault()?.SampleId;
            var window = new SampleRangeAdd_W(Experiment.Plate.PlateType.WellCount) { StartSampleId = string.IsNullOrEmpty(last) ? "S1" : SampleHelper.GenerateSampleId(last, 2)[1] };
            if (window.ShowDialog() != true) return;
            // Any ID the dialog returns that an existing sample already has is skipped; the rest
            // are added in the dialog's order.
            foreach (var id in window.SampleIds.Where(id => !Experiment.Sample_Collection.Any(s => s.SampleId == id)))
                AddSample(Experiment, ViewModel, id);
        }

        /// <summary>Edits the selected sample (or a new one) in the sample-info form, with the wells of the sample as its scope.</summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            ViewModel.Commit();
            // The grid's selected index is used as the index into ViewModel.Samples; no selection
            // (-1) or an index past the end gives a null sample, and with it an empty well list.
            int row = grid.SelectedIndex;
            var sample = row >= 0 && row < ViewModel.Samples.Count ? ViewModel.Samples[row].Sample : null;
            var wells = ExperimentViewModel.PlateSettingViewModel.Wells.SelectMany(r => r.RowWells)
                .Where(w => sample != null && w.SampleId == sample.SampleId).ToList();
            var window = new PadSampleInfo_W(wells, Experiment);
            if (window.ShowDialog() != true) return;
            // The form's values, keyed by column name, go to the sample with the ID among them
            // (added when new); Reload then rebuilds the columns and rebinds the grid so they
            // show.
            ApplySampleProperties(Experiment, ViewModel, window.SetPadSampleProperties(Experiment));
            Reload();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each selected row view maps to its index in SampleTable, which is also its index in
            // ViewModel.Samples; a row not found gives -1 and is skipped.
            var rows = grid.SelectedItems.OfType<DataRowView>().Select(r => ViewModel.SampleTable.Rows.IndexOf(r.Row)).ToList();
            // The samples are collected into a list before any is removed, because each removal
            // shifts the indices that later lookups would use.
            foreach (var sample in rows.Where(i => i >= 0).Select(i => ViewModel.Samples[i]).ToList())
                ViewModel.RemoveSample(sample);
        }

        internal static SampleViewModel AddSample(Experiment experiment, SampleInfoViewModel viewModel, string id)
        {
            var sample = new Sample(id) { SampleName = id };
            // The colour is chosen by the sample count before adding, so each new sample takes the
            // next colour in order: with three samples it gets GetWellColor(3).
            sample.RenderSetting.BackColor = ColorTables.GetWellColor(experiment.Sample_Collection.Count);
            return viewModel.AddSample(sample);
        }

        /// <summary>Writes the sample-info form's values into the sample of that ID (added when new), through its table cells.</summary>
        internal static Sample ApplySampleProperties(Experiment experiment, SampleInfoViewModel viewModel, Dictionary<string, string> values)
        {
            // When the values hold no SampleId entry, id stays null, and that null is both matched
            // against the samples and passed to AddSample.
            values.TryGetValue(KnownColumns.SampleId, out var id);
            var sample = viewModel.Samples.FirstOrDefault(s => s.SampleId == id) ?? AddSample(experiment, viewModel, id);
            // The table row is found by the sample's index in Samples, which relies on the two
            // keeping the same order.
            var row = viewModel.SampleTable.Rows[viewModel.Samples.IndexOf(sample)];
            // The SampleId entry only picks the sample and is not written again.
            foreach (var pair in values.Where(p => p.Key != KnownColumns.SampleId))
            {
                // A key with a SampleCell in the row is set through ValueAsString; otherwise
                // SampleName sets the name directly, and any other key, such as Conc when the
                // table has no such column, is stored with Properties.Set.
                if (viewModel.SampleTable.Columns.Contains(pair.Key) && row[pair.Key] is SampleCell cell) cell.ValueAsString = pair.Value;
                else if (pair.Key == KnownColumns.SampleName) sample.Sample.SampleName = pair.Value;
                else sample.Sample.Properties.Set(pair.Key, pair.Value);
            }
            viewModel.Commit();
            return sample.Sample;
        }
    }
}
