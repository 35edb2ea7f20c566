/*
 * Edits the experiment's run program in place: a list shows each stage, with the cycle count for
 * cycling stages, and a grid edits the steps of the stage picked there. Each change re-runs
 * ShowStages, which rebuilds the list, restores a selection and recomputes the total hold time;
 * the list's selection then rebinds the step grid and shows the columns and cycle box that fit the
 * stage type. Editing is locked when the experiment has results or is running.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Run-program setup: the stages of the experiment's program and the steps of the selected stage, edited in place.</summary>
    public partial class SetupRunMethod_P : PcrSubPage
    {
        public SetupRunMethod_P()
        {
            InitializeComponent();
            btnHolding.Content = I18nHelper.GetMessage("SetupView.RunMethod.AddHolding");
            btnCycling.Content = I18nHelper.GetMessage("SetupView.RunMethod.AddCycling");
            btnMelting.Content = I18nHelper.GetMessage("SetupView.RunMethod.AddMelting");
            btnDeleteStage.Content = I18nHelper.GetMessage("SetupView.RunMethod.DeleteStage");
            btnAddStep.Content = I18nHelper.GetMessage("SetupView.RunMethod.AddStep");
            btnDeleteStep.Content = I18nHelper.GetMessage("SetupView.RunMethod.DeleteStep");
            btnShow.Content = I18nHelper.GetMessage("SetupView.RunMethod.Show");
            txtCycles.Text = I18nHelper.GetMessage("SetupView.RunMethod.Cycles");
            colTemp.Header = I18nHelper.GetMessage("SetupView.RunMethod.Temperature");
            colTime.Header = I18nHelper.GetMessage("SetupView.RunMethod.HoldTime");
            colCollect.Header = I18nHelper.GetMessage("SetupView.RunMethod.Collect");
            colIncrement.Header = I18nHelper.GetMessage("SetupView.RunMethod.Increment");
            colGrad.Header = I18nHelper.GetMessage("SetupView.RunMethod.Gradient");
        }

        private RunMethodViewModel ViewModel => (RunMethodViewModel)DataContext;
        private RunProgram Program => Experiment.Run_Program;
        /// <summary>
        /// The list is built from Program.Stages in order, so its index maps straight onto a stage.
        /// </summary>
        private RunStage SelectedStage => lstStages.SelectedIndex < 0 ? null : Program.Stages.ElementAtOrDefault(lstStages.SelectedIndex);

        public override void Reload()
        {
            bool readOnly = Experiment.HasResult() || Document.IsRunning;
            spButtons.IsEnabled = !readOnly;
            gridSteps.IsReadOnly = readOnly;
            tbCycles.IsReadOnly = readOnly;
            // The current selection survives a reload; -1 falls back to the first stage.
            ShowStages(lstStages.SelectedIndex);
        }

        public override bool RequireNavigateOut()
        {
            gridSteps.CommitEdit(DataGridEditingUnit.Row, true);
            return true;
        }

        private void ShowStages(int select)
        {
            // Labels read like 2. plus the stage type, followed by × 40 for cycling stages only.
            lstStages.ItemsSource = Program.Stages.Select((s, i) => string.Format("{0}. {1}{2}", i + 1, I18nHelper.GetEnumText(s.StageType),
                s.StageType == RunStageType.Cycling ? " × " + s.CycleCount : "")).ToList();
            // A negative request picks 0 and one past the end picks the last; with no stages the
            // result is -1 and nothing is selected.
            lstStages.SelectedIndex = Math.Min(select < 0 ? 0 : select, Program.Stages.Count - 1);
            // Cycles times summed hold seconds per stage: 1 cycle of 600 s plus 40 cycles of 15 s
            // and 60 s gives 600 + 3000 = 3600 s.
            int seconds = Program.Stages.Sum(s => s.CycleCount * s.Steps.Sum(p => p.HoldTime));
            txtTotal.Text = I18nHelper.GetMessage("SetupView.RunMethod.TotalHoldTimeA", TimeSpan.FromSeconds(seconds));
        }

        private void lstStages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var stage = SelectedStage;
            // A null stage clears the grid, empties the cycle box and hides it.
            gridSteps.ItemsSource = stage?.Steps;
            spCycles.Visibility = stage?.StageType == RunStageType.Cycling ? Visibility.Visible : Visibility.Collapsed;
            tbCycles.Text = stage?.CycleCount.ToString();
            bool melting = stage?.StageType == RunStageType.Melting;
            // Increment shows for melting and cycling stages; gradient for every type but melting.
            colIncrement.Visibility = melting || stage?.StageType == RunStageType.Cycling ? Visibility.Visible : Visibility.Collapsed;
            colGrad.Visibility = melting ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnAddStage_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag must name a RunStageType, or Enum.Parse throws.
            var type = (RunStageType)Enum.Parse(typeof(RunStageType), (string)((Button)sender).Tag);
            var stage = new RunStage { StageType = type };
            // Holding gets 95 °C for 600 s; cycling gets 40 cycles of 95 °C 15 s and a collecting
            // 60 °C 60 s; any other type gets 60 °C 60 s then a collecting 95 °C 15 s with
            // LadderSet 0.5.
            if (type == RunStageType.Holding)
                stage.Steps.Add(new RunStep { Temperature = 95, HoldTime = 600 });
            else if (type == RunStageType.Cycling)
            {
                stage.CycleCount = 40;
                stage.Steps.Add(new RunStep { Temperature = 95, HoldTime = 15 });
                stage.Steps.Add(new RunStep { Temperature = 60, HoldTime = 60, IsCollect = true });
            }
            else
            {
                stage.Steps.Add(new RunStep { Temperature = 60, HoldTime = 60 });
                stage.Steps.Add(new RunStep { Temperature = 95, HoldTime = 15, IsCollect = true, LadderSet = 0.5 });
            }
            // The new stage goes right after the selected one, or at the end with none selected,
            // and becomes selected.
            int at = lstStages.SelectedIndex < 0 ? Program.Stages.Count : lstStages.SelectedIndex + 1;
            Program.Stages.Insert(at, stage);
            ShowStages(at);
        }

        private void btnDeleteStage_Click(object sender, RoutedEventArgs e)
        {
            var stage = SelectedStage;
            if (stage == null) return;
            int at = lstStages.SelectedIndex;
            Program.Stages.Remove(stage);
            // Reselecting the same index picks the following stage, or the new last one when the
            // last was deleted.
            ShowStages(at);
        }

        private void btnAddStep_Click(object sender, RoutedEventArgs e)
        {
            var stage = SelectedStage;
            if (stage == null) return;
            var last = stage.Steps.LastOrDefault();
            // The new step copies the last step's temperature and hold time, or 60 °C and 30 s in
            // an empty stage.
            stage.Steps.Add(new RunStep { Temperature = last?.Temperature ?? 60, HoldTime = last?.HoldTime ?? 30 });
            gridSteps.Items.Refresh();
            ShowStages(lstStages.SelectedIndex);
        }

        private void btnDeleteStep_Click(object sender, RoutedEventArgs e)
        {
            var stage = SelectedStage;
            if (stage == null || !(gridSteps.SelectedItem is RunStep step)) return;
            stage.Steps.Remove(step);
            gridSteps.Items.Refresh();
            ShowStages(lstStages.SelectedIndex);
        }

        private void tbCycles_LostFocus(object sender, RoutedEventArgs e)
        {
            var stage = SelectedStage;
            if (stage == null) return;
            // Only whole numbers from 1 to 99 are taken; other input leaves the count unchanged.
            if (int.TryParse(tbCycles.Text, out int n) && n > 0 && n <= 99) stage.CycleCount = n;
            ShowStages(lstStages.SelectedIndex);
        }

        private void gridSteps_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Queued at background priority so the stages and total are rebuilt after the grid has
            // committed the edited value.
            Dispatcher.BeginInvoke(new Action(() => ShowStages(lstStages.SelectedIndex)), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            // The stage view picks its cycle template by the plate type kept in AppCommon.
            AppCommon.PlateType = Experiment.Plate.PlateType;
            new ShowRunStage_W(ViewModel.Stages) { Owner = Application.Current.MainWindow }.ShowDialog();
        }
    }
}
