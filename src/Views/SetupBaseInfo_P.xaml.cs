/*
 * Lists the experiment's targets and assays in a grid fed by a DetectorSetupHelper built over the
 * view model's detectors on the first Reload, and routes add, delete, library, dye and color
 * actions to that helper or straight to the assay. Each Reload locks the grid and buttons once
 * results exist, shows the tube column only for relative and high-resolution experiments and the
 * endogenous-control column only for relative ones, and syncs endogenous controls with the RQ
 * analysis settings. Leaving the page commits the row being edited first.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Target setup: the experiment's targets and assays (one row per assay), edited through DetectorSetupHelper.</summary>
    public partial class SetupBaseInfo_P : PcrSubPage
    {
        private DetectorSetupHelper helper;

        public SetupBaseInfo_P()
        {
            InitializeComponent();
            txtNameLabel.Text = I18nHelper.GetMessage("SetupView.ExperimentName");
            btnAddTarget.Content = I18nHelper.GetMessage("SetupView.Target.AddTarget");
            btnAddAssay.Content = I18nHelper.GetMessage("SetupView.Target.AddAssay");
            btnDeleteTarget.Content = I18nHelper.GetMessage("SetupView.Target.DeleteTarget");
            btnDeleteAssay.Content = I18nHelper.GetMessage("SetupView.Target.DeleteAssay");
            btnLibrary.Content = I18nHelper.GetMessage("SetupView.Target.Library");
            colTarget.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            colAssay.Header = I18nHelper.GetMessage("SetupView.Target.Assay");
            colTube.Header = I18nHelper.GetMessage("SetupView.Target.TubeName");
            colDye.Header = I18nHelper.GetMessage("SetupView.Target.Dye");
            colColor.Header = I18nHelper.GetMessage("SetupView.Target.Color");
            colEndogenous.Header = I18nHelper.GetMessage("SetupView.Target.EndogenousControl");
        }

        private BaseInfoViewModel ViewModel => (BaseInfoViewModel)DataContext;
        private ExperimentType Type => Experiment.Experiment_Property.ExperimentType;
        private bool IsSnp => Type == ExperimentType.SNP;
        /// <summary>
        /// Null when nothing, or something other than a row, is selected.
        /// </summary>
        private DetectorDisplayViewModels Selected => grid.SelectedItem as DetectorDisplayViewModels;

        public override void Reload()
        {
            if (helper == null)
            {
                helper = new DetectorSetupHelper(ViewModel.Detectors);
                grid.ItemsSource = helper.GetDataSource();
            }
            bool readOnly = Experiment.HasResult();
            grid.IsReadOnly = readOnly;
            spButtons.IsEnabled = !readOnly;
            colTube.Visibility = Type == ExperimentType.Relative || Type == ExperimentType.HighResolution ? Visibility.Visible : Visibility.Collapsed;
            colEndogenous.Visibility = Type == ExperimentType.Relative ? Visibility.Visible : Visibility.Collapsed;
            ViewModel.Detectors.SynchronousEndogenousControlWithRqAnalysisSetting();
        }

        public override bool RequireNavigateOut()
        {
            // A pending row edit is committed so typed values reach the model; leaving is never
            // refused.
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            return true;
        }

        private void btnAddTarget_Click(object sender, RoutedEventArgs e)
        {
            var rows = helper.GetDataSource().ToList();
            // Relative and high-resolution experiments add through a call that also takes the
            // current rows; the first returned row becomes the selection.
            var added = Type == ExperimentType.Relative || Type == ExperimentType.HighResolution
                ? helper.AddRelativeOrHrmTarget(Experiment, rows)
                : helper.AddTarget(Experiment);
            // An SNP target calls two alleles: the second one comes with the target.
            if (IsSnp) helper.AddAssay(Experiment, added[0], rows, true, true);
            grid.SelectedItem = added[0];
        }

        private void btnAddAssay_Click(object sender, RoutedEventArgs e)
        {
            var rows = helper.GetDataSource().ToList();
            // Once rows exist a row must be chosen; with an empty grid the helper receives a null
            // row.
            if (Selected == null && rows.Count > 0)
            {
                MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                return;
            }
            var added = helper.AddAssay(Experiment, Selected, rows, true, IsSnp);
            // A null result means nothing was added, so the selection stays.
            if (added != null) grid.SelectedItem = added;
        }

        private void btnDeleteTarget_Click(object sender, RoutedEventArgs e)
        {
            helper.DeleteTarget(Selected);
        }

        private void btnDeleteAssay_Click(object sender, RoutedEventArgs e)
        {
            var row = Selected;
            if (row == null) return;
            // The last assay of a target goes with its target.
            if (row.Detector.Assays.Count <= 1) helper.DeleteTarget(row);
            else helper.DeleteAssay(row);
        }

        private void btnLibrary_Click(object sender, RoutedEventArgs e)
        {
            var window = new TargetLibrary_W("project") { TargetLibraryEditor = new Models.ViewModels.TargetLibraryEditor(Type) };
            // Cancelling the dialog or picking nothing changes nothing.
            if (window.ShowDialog() != true || window.SelectedDetectors == null) return;
            // As for a new target: an experiment without dyes first gets the program's dyes.
            if (Experiment.Dye_Collection.Count == 0)
                Experiment.Dye_Collection.AddRange(DyeHelper.UsedDyes.Select(d => new Dye { Name = d.Name, Channel = d.Channel }));
            foreach (var detector in window.SelectedDetectors)
            {
                // A library target whose name already exists in the experiment is skipped.
                if (Experiment.Detector_Collection.Any(d => d.Name == detector.Name)) continue;
                foreach (var assay in detector.Assays)
                {
                    // Each assay is tied to the experiment's dye of the same name; an unknown dye
                    // is added from the assay's own dye name and channel, and with no dye on the
                    // assay either, its Dye is set to null.
                    var dye = Experiment.Dye_Collection.FirstOrDefault(d => d.Name == assay.DyeName);
                    if (dye == null && assay.Dye != null)
                        Experiment.Dye_Collection.Add(dye = new Dye { Name = assay.Dye.Name, Channel = assay.Dye.Channel });
                    assay.Dye = dye;
                    assay.Detector = detector;
                }
                helper.AddTarget(detector);
            }
        }

        private void cmbDye_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;
            // Rows without a row context or a dye, and re-picks of the row's current dye, change
            // nothing.
            if (!(combo.DataContext is DetectorDisplayViewModels row) || !(combo.SelectedItem is Dye dye) || row.DyeName == dye.Name) return;
            row.Assay.DyeName = dye.Name;
            // Dye channels count from 1, assay channel indexes from 0: channel 2 becomes index 1.
            row.Assay.ChannelIndex = dye.Channel - 1;
            row.Dye = dye;
        }

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (!(button.DataContext is DetectorDisplayViewModels row)) return;
            var window = new ColorSelect_W(button, 8, 420) { Owner = Application.Current.MainWindow };
            // The detector color table is converted from drawing colors to WPF colors for the
            // picker.
            window.ColorSource = BridaRa.Services.ColorTables.DetectorColors.Select(c => System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B)).ToList();
            window.ShowDialog();
            // The window closes itself on a pick; SelectColor stays empty when it was closed without one.
            if (window.SelectColor == default(System.Windows.Media.Color)) return;
            var c2 = window.SelectColor;
            // The pick is turned back into a drawing color for the assay, and the grid is
            // refreshed to redraw the swatch.
            row.Assay.RenderSetting.BackColor = System.Drawing.Color.FromArgb(c2.A, c2.R, c2.G, c2.B);
            grid.Items.Refresh();
        }
    }
}
