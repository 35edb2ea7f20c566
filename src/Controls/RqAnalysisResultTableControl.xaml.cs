/*
 * Fills a relative-quantification results grid from an RqResultViewModel and reports which rows
 * are selected. Assigning RqResult rebuilds the shared RqAnalysisResults collection: each target
 * result gets a row, followed by rows for the endogenous control assays measured on the same
 * sample. The column group for the chosen algorithm is then shown. Row properties return null to
 * leave cells blank where a value does not apply.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Linq;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// RqAnalysisResultTableControl.xaml 的交互逻辑
    /// </summary>
    public partial class RqAnalysisResultTableControl : UserControl
    {
        private RqResultViewModel _rqResult;

        public event EventHandler<SelectedEventArgs<RqAnalysisResultTableViewModel>> ReslutSelectChanged;

        public RqResultViewModel RqResult
        {
            get { return _rqResult; }
            set
            {
                // Every assignment, null included, rebuilds the grid source.
                _rqResult = value;
                initDataSource();
            }
        }

        public ObservableCollection<RqAnalysisResultTableViewModel> ResultItems
        {
            get { return RqAnalysisResults; }
        }

        private readonly ObservableCollection<RqAnalysisResultTableViewModel> RqAnalysisResults = new ObservableCollection<RqAnalysisResultTableViewModel>();

        public RqAnalysisResultTableControl()
        {
            InitializeComponent();
        }

        public void SelectAll()
        {
            dgRqResult.SelectAll();
        }

        private void initDataSource()
        {
            if (RqResult == null)
            {
                // Only the binding is removed; RqAnalysisResults keeps its old rows, so
                // ResultItems still returns them.
                dgRqResult.ItemsSource = null;
            }
            else
            {
                // The same collection instance is exposed through ResultItems, so it is cleared
                // here rather than replaced.
                RqAnalysisResults.Clear();
                var rqResultItems = RqResult.Result;
                var detectors = RqResult.Detectors;
                // Endogenous control detectors are those whose name the setting recognises; each
                // contributes its first assay for the control rows.
                var sdDetectors = detectors.Where(x => RqResult.Setting.IsEndogenousControl(x.Name)).ToArray();
                var rqSdNames = sdDetectors.Select(x => x.Assays[0]).ToArray();
                foreach (var item in rqResultItems.SdResults)
                {
                    // A target row is skipped when no detector has the result's name or when no
                    // Unknown-type Ct result exists for its sample and first assay.
                    var detector = RqResult.Detectors.FirstOrDefault(d => d.Name == item.DetectorName);
                    if (detector == null)
                    {
                        continue;
                    }
                    var scResult = RqResult.ScResults.Find(item.SampleId, detector.Assays[0], AssayTaskType.Unknown);
                    if (scResult == null)
                    {
                        continue;
                    }
                    var myItem = new RqAnalysisResultTableViewModel(scResult, item);
                    RqAnalysisResults.Add(myItem);
                    // Control rows are added once per target result of the sample, so a sample
                    // with two target results lists each control twice; these rows carry no
                    // RqSdResult, so their RQ cells stay blank.
                    foreach (var sdName in rqSdNames)
                    {
                        scResult = RqResult.ScResults.Find(item.SampleId, sdName, AssayTaskType.Unknown);
                        if (scResult != null)
                        {
                            myItem = new RqAnalysisResultTableViewModel(scResult, item.SampleId, sdName.Detector.Name);
                            RqAnalysisResults.Add(myItem);
                        }
                    }
                }
                dgRqResult.ItemsSource = RqAnalysisResults;
                SetGridColumns();
            }
        }

        private void SetGridColumns()
        {
            var visMode = System.Windows.Visibility.Visible;
            var visPerSample = System.Windows.Visibility.Visible;
            // Only one group is shown: columns 6–8 for DeltaDeltaCt or when no result is set, and
            // columns 3–5 for the other algorithms; the grid needs at least nine columns.
            if (null == RqResult || RqResult.Setting.Algorithm == RqAnalysisAlgorithm.DeltaDeltaCt)
            {
                visPerSample = System.Windows.Visibility.Collapsed;
            }
            else
            {
                visMode = System.Windows.Visibility.Collapsed;
            }
            for (int i = 3; i < 6; i++) dgRqResult.Columns[i].Visibility = visPerSample;
            for (int i = 6; i < 9; i++) dgRqResult.Columns[i].Visibility = visMode;
        }

        private void dgRqResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is built only when a handler is attached; an item that is not a row model
            // is added as null.
            if (ReslutSelectChanged != null)
            {
                var selected = new List<RqAnalysisResultTableViewModel>();
                foreach (var item in dgRqResult.SelectedItems)
                {
                    selected.Add(item as RqAnalysisResultTableViewModel);
                }
                ReslutSelectChanged(this, new SelectedEventArgs<RqAnalysisResultTableViewModel>(selected));
            }
        }
    }

    /// <summary>
    /// One grid row. A target row comes from a Ct result and an RqSdResult, while a control row
    /// takes names instead and leaves RqResult null. ScResult must be non-null, because CtMean and
    /// HasMultiWell read it.
    /// </summary>
    public class RqAnalysisResultTableViewModel
    {
        private readonly string _sampleId;

        private readonly string _detectorName;

        public RqSdResult RqResult { get; private set; }

        public CtScResult ScResult { get; private set; }

        public RqAnalysisResultTableViewModel(CtScResult scResult, RqSdResult rqResult)
        {
            ScResult = scResult;
            RqResult = rqResult;
            _sampleId = rqResult.SampleId;
            _detectorName = rqResult.DetectorName;
        }

        public RqAnalysisResultTableViewModel(CtScResult ctResult, string sampleId, string detectorName)
        {
            ScResult = ctResult;
            _sampleId = sampleId;
            _detectorName = detectorName;
        }

        public string SampleId { get { return _sampleId; } }

        public string DetectorName { get { return _detectorName; } }

        /// <summary>
        /// Min and Max need more than one well and an RQ result, while Avg needs only the RQ
        /// result, so a single-well sample shows Avg with blank Min and Max.
        /// </summary>
        public double? Max { get { return (RqResult != null && HasMultiWell() && RqResult.HasRqResult()) ? RqResult.Max : new double?(); } }

        public double? Min { get { return (RqResult != null && HasMultiWell() && RqResult.HasRqResult()) ? RqResult.Min : new double?(); } }

        public double? Avg { get { return (RqResult != null && RqResult.HasRqResult()) ? RqResult.Avg : new double?(); } }

        public double CtMean { get { return ScResult.CtMean; } }

        public double? CtSD { get { return HasMultiWell() ? ScResult.CtSD : new double?(); } }

        public double? DeltaCtMean { get { return (RqResult != null) ? RqResult.DeltaCtMean : new double?(); } }

        public double? DeltaCtSD { get { return (RqResult != null && HasMultiWell() ? RqResult.DeltaCtSD : new double?()); } }

        public double? DeltaDeltaCt { get { return (RqResult != null && RqResult.HasRqResult()) ? RqResult.DeltaDeltaCt : new double?(); } }

        /// <summary>
        /// Normalized quantities appear on every target row, even when it has no RQ result.
        /// </summary>
        public double? NormalizedQuantityMean { get { return (RqResult != null) ? RqResult.NormalizedQuantityMean : new double?(); } }

        public double? NormalizedQuantityStdDev { get { return (RqResult != null) ? RqResult.NormalizedQuantityStdDev : new double?(); } }

        /// <summary>
        /// Standard deviations and the RQ range need more than one well; a single well leaves CtSD,
        /// DeltaCtSD, Min and Max blank.
        /// </summary>
        public bool HasMultiWell() { return ScResult.WellCount > 1; }

    }
}
