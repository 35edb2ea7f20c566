/*
 * Holds the view models of the experiment pages: target setup, samples, run program and run. Each
 * keeps the shared ExperimentViewModel and reads or writes the experiment through it. On the
 * sample page, Samples and the rows of SampleTable stay in step by index: both are filled in the
 * same order and added to and removed from together, and Commit pairs row i with sample i. Grid
 * edits land in SampleCell objects that mark themselves changed. Commit copies only the marked
 * cells into the samples, carries wells along to a changed sample ID, and clears the marks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>View model of the target setup page.</summary>
    public class BaseInfoViewModel : ViewModelBase
    {
        public BaseInfoViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
            Detectors = new DetectorViewModels(experimentViewModel.Experiment);
        }

        public ExperimentViewModel ExperimentViewModel { get; }
        public DetectorViewModels Detectors { get; }

        public string ExperimentName
        {
            get { return ExperimentViewModel.Experiment.Experiment_Property.Name; }
            set
            {
                // Writes straight into the experiment with no edit buffer, and raises the change
                // notice only when the name really differs.
                if (ExperimentName == value) return;
                ExperimentViewModel.Experiment.Experiment_Property.Name = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// View model of the sample page: the samples, and a table with one row per sample and one
    /// column per sample column, whose cells (SampleCell) the grid edits. Commit writes the cells
    /// back into the samples.
    /// </summary>
    public class SampleInfoViewModel : ViewModelBase
    {
        public SampleInfoViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
            // Samples are wrapped first and the table columns created before any row, because
            // AddRow assigns cells by column name; rows are then added in Samples order so row i
            // belongs to Samples[i].
            foreach (var sample in Experiment.Sample_Collection)
                Samples.Add(new SampleViewModel(sample));
            foreach (var col in Experiment.ColumnSetting.GetSampleColumns())
                SampleTable.Columns.Add(col.Name, typeof(SampleCell));
            foreach (var s in Samples)
                AddRow(s.Sample);
        }

        public ExperimentViewModel ExperimentViewModel { get; }
        private Experiment Experiment => ExperimentViewModel.Experiment;
        public ObservableCollection<SampleViewModel> Samples { get; } = new ObservableCollection<SampleViewModel>();
        public DataTable SampleTable { get; } = new DataTable("Samples");

        public SampleViewModel AddSample(Sample sample)
        {
            // The experiment collection, Samples and the table all grow in one call, which keeps
            // the Samples index equal to the table row index.
            Experiment.Sample_Collection.Add(sample);
            var vm = new SampleViewModel(sample);
            Samples.Add(vm);
            AddRow(sample);
            return vm;
        }

        public void RemoveSample(SampleViewModel sample)
        {
            // The same index is used for Samples and the table rows; a sample that is not in the
            // list changes nothing.
            int i = Samples.IndexOf(sample);
            if (i < 0) return;
            Samples.RemoveAt(i);
            SampleTable.Rows.RemoveAt(i);
            Experiment.Sample_Collection.Remove(sample.Sample);
            // Wells that pointed at the removed sample lose their sample ID; the null check keeps
            // wells without a sample from matching when the removed sample's ID is null.
            foreach (var well in Experiment.Plate.Wells.Where(w => w.SampleId != null && w.SampleId == sample.SampleId)) well.SampleId = null;
        }

        /// <summary>Writes edited cells into their samples.</summary>
        public void Commit()
        {
            // Bounded by both counts, so a mismatch between list and table cannot index past
            // either.
            for (int i = 0; i < Samples.Count && i < SampleTable.Rows.Count; i++)
            {
                var sample = Samples[i].Sample;
                foreach (DataColumn dc in SampleTable.Columns)
                {
                    // A cell that is not a SampleCell (for example DBNull) becomes null and is
                    // skipped.
                    var cell = SampleTable.Rows[i][dc] as SampleCell;
                    if (cell != null && cell.IsChanged)
                    {
                        // The wells of a sample follow a new sample ID.
                        if (cell.Column.Name == KnownColumns.SampleId && !string.IsNullOrEmpty(sample.SampleId))
                            foreach (var well in Experiment.Plate.Wells.Where(w => w.SampleId == sample.SampleId)) well.SampleId = cell.Value as string;
                        // Runs after the well update above because that update finds wells by the
                        // sample's old ID, which SetValue overwrites; when the old ID is empty no
                        // wells are moved.
                        SetValue(sample, cell.Column, cell.Value);
                        // Clearing the mark keeps a second Commit from writing the same edit
                        // again.
                        cell.IsChanged = false;
                    }
                }
            }
        }

        /// <summary>The reverse of Sample.Get: known columns are sample members, others its properties in stored form.</summary>
        private static void SetValue(Sample sample, ColumnDef column, object value)
        {
            switch (column.Name)
            {
                case KnownColumns.SampleId:
                    sample.SampleId = value as string;
                    break;
                case KnownColumns.SampleName:
                    sample.SampleName = value as string;
                    break;
                case KnownColumns.Color:
                    // Any value that is not a System.Drawing.Color clears the back colour to
                    // Color.Empty.
                    sample.RenderSetting.BackColor = value is System.Drawing.Color c ? c : System.Drawing.Color.Empty;
                    break;
                default:
                    // Columns other than the known three are stored as sample properties keyed by
                    // column name, in the string form the column's AsString gives.
                    sample.Properties.Set(column.Name, column.AsString(value));
                    break;
            }
        }

        private void AddRow(Sample sample)
        {
            // Each cell starts with the sample's value from Sample.Get, and its change mark starts
            // false because the constructor sets the field and not Value.
            var row = SampleTable.NewRow();
            foreach (var col in Experiment.ColumnSetting.GetSampleColumns())
                row[col.Name] = new SampleCell(col, sample.Get(col.Name));
            SampleTable.Rows.Add(row);
        }
    }

    /// <summary>One cell of the sample table; the grid binds Value or ValueAsString.</summary>
    public class SampleCell : ViewModelBase
    {
        private object value;

        public SampleCell(ColumnDef column, object value)
        {
            Column = column;
            // Assigns the field directly so the initial value does not mark the cell changed.
            this.value = value;
        }

        public ColumnDef Column { get; }
        /// <summary>
        /// Set true by the Value setter and cleared by Commit; internal so the grid cannot reset
        /// it.
        /// </summary>
        internal bool IsChanged { get; set; }

        public object Value
        {
            get { return value; }
            set
            {
                // The mark and the text notice follow only when Set reports a change.
                if (Set(ref this.value, value))
                {
                    IsChanged = true;
                    // ValueAsString is computed from value, so its binding is told as well.
                    OnPropertyChanged(nameof(ValueAsString));
                }
            }
        }

        public string ValueAsString
        {
            get { return Column.Format(value); }
            // Parsed text goes through the Value setter, so text edits mark the cell changed just
            // as direct value edits do.
            set { Value = Column.Parse(value); }
        }

        public override string ToString() => ValueAsString;
    }

    public class SampleViewModel : ViewModelBase
    {
        public SampleViewModel(Sample sample)
        {
            Sample = sample;
        }

        public Sample Sample { get; }
        public string SampleId => Sample.SampleId;
        /// <summary>
        /// A sample with no render setting shows as transparent.
        /// </summary>
        public Color Color => Sample.RenderSetting?.GetBackColor() ?? Colors.Transparent;
    }

    /// <summary>A row of the sample pickers.</summary>
    public class SampleSelectViewModel : ViewModelBase
    {
        private bool? isChecked = false;
        private object displayName;

        public SampleSelectViewModel(SampleViewModel sample)
        {
            Sample = sample;
            // The name is copied once; a later rename of the sample does not change DisplayName.
            displayName = sample.Sample.SampleName;
        }

        public SampleViewModel Sample { get; }
        public string SampleId => Sample.SampleId;

        /// <summary>The value and display paths the reference-sample combos name.</summary>
        public string Id => SampleId;
        public string Name => Sample.Sample.SampleName;

        public bool? IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        public object DisplayName
        {
            get { return displayName; }
            set { Set(ref displayName, value); }
        }
    }

    /// <summary>View model of the run-program setup page.</summary>
    public class RunMethodViewModel : ViewModelBase
    {
        public RunMethodViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
        }

        public ExperimentViewModel ExperimentViewModel { get; }

        /// <summary>The program's stages, newly wrapped on each read.</summary>
        public ObservableCollection<RunStageViewModel> Stages =>
            new ObservableCollection<RunStageViewModel>(ExperimentViewModel.Experiment.Run_Program.Stages.Select(s => new RunStageViewModel(s)));
    }

    /// <summary>View model of the run pages (fluorescence, temperature, run).</summary>
    public class RunInitViewModel : ViewModelBase
    {
        public RunInitViewModel(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
        }

        public ExperimentViewModel ExperimentViewModel { get; }
    }

    public class RunStageViewModel : ViewModelBase
    {
        public RunStageViewModel(RunStage stage)
        {
            Stage = stage;
        }

        public RunStage Stage { get; }
        public RunStageType StageType => Stage.StageType;
        public int CycleCount => Stage.CycleCount;
        /// <summary>
        /// Returns the stage's own list, so step edits made through it go straight into the stage.
        /// </summary>
        public List<RunStep> Steps => Stage.Steps;
    }
}
