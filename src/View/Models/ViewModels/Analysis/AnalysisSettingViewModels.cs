/*
 * Provides edit buffers for an experiment's analysis settings. Each view model copies values from
 * its setting object when built. HasChanged compares the buffer with that setting, except for the
 * well row, which compares with its own snapshot. Save writes the buffer back.
 * CtAnalysisSettingViewModel owns one DetectorCtAnalysisSettingViewModel per assay setting and
 * forwards HasChanged and Save to them, and StdAnalysisSettingViewModel does the same for its
 * imported-curve items. The assay baseline and the per-well baseline rows both write into the same
 * WellBaselineSetting objects, so whichever Save runs last decides a well's values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.ViewModels.Analysis
{
    /// <summary>
    /// Edit buffer of the Ct analysis setting of an experiment: algorithm, stages, S-curve fitting
    /// and one threshold/baseline buffer per assay. Save writes it all into the setting.
    /// </summary>
    public class CtAnalysisSettingViewModel : ViewModelBase
    {
        private readonly CtAnalysisSetting setting;

        public CtAnalysisSettingViewModel(Experiment experiment, CtAnalysisSetting setting)
        {
            this.setting = setting;
            AlgorithmName = setting.AlgorithmName;
            // The buffer holds the same array object as the setting, so HasChanged sees a change
            // only when a different array is assigned.
            UsedStages = setting.UsedStages;
            IsSCurveFittingEnabled = setting.IsSCurveFittingEnabled;
            // The display name is looked up from the detector with the same name, then its assay
            // on the same channel, and falls back to the detector name when either is missing.
            // This initializer replaces the DisplayName set by the constructor. ToList builds the
            // rows once; without it, each enumeration would create new rows and lose the edits.
            DetectorCtSettings = setting.AssaySettings.Select(a => new DetectorCtAnalysisSettingViewModel(a)
            {
                DisplayName = experiment.Detector_Collection.FirstOrDefault(d => d.Name == a.DetectorName)?
                    .Assays.FirstOrDefault(x => x.ChannelIndex == a.ChannelIndex)?.GetDisplayString() ?? a.DetectorName
            }).ToList();
        }

        public string AlgorithmName { get; set; }
        public int[] UsedStages { get; set; }
        public bool IsSCurveFittingEnabled { get; set; }
        public IEnumerable<DetectorCtAnalysisSettingViewModel> DetectorCtSettings { get; }

        public bool HasChanged()
        {
            // The checks short-circuit in order, so the per-assay rows are consulted only when the
            // top-level values match.
            return AlgorithmName != setting.AlgorithmName
                || !SameStages(UsedStages, setting.UsedStages)
                || IsSCurveFittingEnabled != setting.IsSCurveFittingEnabled
                || DetectorCtSettings.Any(d => d.HasChanged());
        }

        public void Save()
        {
            setting.AlgorithmName = AlgorithmName;
            setting.UsedStages = UsedStages;
            setting.IsSCurveFittingEnabled = IsSCurveFittingEnabled;
            // Each assay row writes its own threshold, and its baseline only when that baseline
            // was edited.
            foreach (var d in DetectorCtSettings) d.Save();
        }

        private static bool SameStages(int[] a, int[] b)
        {
            // A null array counts as empty, so null and an empty array are equal. Order matters:
            // {1, 2} and {2, 1} differ.
            return (a ?? new int[0]).SequenceEqual(b ?? new int[0]);
        }
    }

    /// <summary>Edit buffer of the threshold and baseline of one assay.</summary>
    public class DetectorCtAnalysisSettingViewModel : ViewModelBase
    {
        private readonly CtAssayAnalysisSetting setting;
        private bool automaticThreshold, automaticBaseline;
        private double threshold;
        private int baselineStart, baselineEnd;

        public DetectorCtAnalysisSettingViewModel(CtAssayAnalysisSetting setting)
        {
            this.setting = setting;
            automaticThreshold = setting.AutomaticThreshold;
            threshold = setting.Threshold;
            // The baseline buffer starts from the first well's values, or from a new
            // WellBaselineSetting's defaults when the assay has no wells.
            var baseline = SavedBaseline;
            automaticBaseline = baseline.AutoBaseline;
            baselineStart = baseline.BaselineStart;
            baselineEnd = baseline.BaselineEnd;
            DisplayName = setting.DetectorName;
        }

        /// <summary>The assay's baseline is the one its wells share; the first well's stands for it.</summary>
        private WellBaselineSetting SavedBaseline => setting.WellSettings.FirstOrDefault() ?? new WellBaselineSetting();

        public string DetectorName => setting.DetectorName;
        public int ChannelIndex => setting.ChannelIndex;
        public string DisplayName { get; set; }

        public bool AutomaticThreshold
        {
            get { return automaticThreshold; }
            set { Set(ref automaticThreshold, value); }
        }

        public double Threshold
        {
            get { return threshold; }
            set { Set(ref threshold, value); }
        }

        public bool AutomaticBaseline
        {
            get { return automaticBaseline; }
            set { Set(ref automaticBaseline, value); }
        }

        public int BaselineStart
        {
            get { return baselineStart; }
            set { Set(ref baselineStart, value); }
        }

        public int BaselineEnd
        {
            get { return baselineEnd; }
            set { Set(ref baselineEnd, value); }
        }

        public bool HasChanged()
        {
            // The threshold is compared exactly as a double, so any difference in value counts as
            // a change.
            return AutomaticThreshold != setting.AutomaticThreshold || Threshold != setting.Threshold || BaselineChanged();
        }

        /// <summary>Writes the threshold, and a changed baseline into every well of the assay.</summary>
        public void Save()
        {
            // The threshold fields are always written. The baseline is written only when it
            // differs from the first well's. With wells at 3–15 and 5–20 and the buffer loaded as
            // 3–15, an unedited buffer leaves the second well at 5–20, while changing the end to
            // 18 sets both wells to 3–18.
            setting.AutomaticThreshold = AutomaticThreshold;
            setting.Threshold = Threshold;
            if (!BaselineChanged()) return;
            foreach (var well in setting.WellSettings)
            {
                well.AutoBaseline = AutomaticBaseline;
                well.BaselineStart = BaselineStart;
                well.BaselineEnd = BaselineEnd;
            }
        }

        private bool BaselineChanged()
        {
            // This reads the first well again, so after Save has written all wells it compares
            // equal and HasChanged turns false.
            var saved = SavedBaseline;
            return AutomaticBaseline != saved.AutoBaseline || BaselineStart != saved.BaselineStart || BaselineEnd != saved.BaselineEnd;
        }
    }

    /// <summary>Edit buffer of the baseline of one well for one assay.</summary>
    public class WellBaselineSettingViewModel : ViewModelBase
    {
        private readonly WellBaselineSetting setting;
        /// <summary>
        /// The saved fields are the snapshot HasChanged compares against; Save updates them.
        /// </summary>
        private bool automaticBaseline, savedAuto;
        private int baselineStart, baselineEnd, savedStart, savedEnd;

        /// <summary>
        /// The assay row is only stored for callers; nothing in this class reads it.
        /// </summary>
        public WellBaselineSettingViewModel(WellBaselineSetting setting, DetectorCtAnalysisSettingViewModel assaySetting)
        {
            this.setting = setting;
            AssaySettingViewModel = assaySetting;
            automaticBaseline = savedAuto = setting.AutoBaseline;
            baselineStart = savedStart = setting.BaselineStart;
            baselineEnd = savedEnd = setting.BaselineEnd;
        }

        public DetectorCtAnalysisSettingViewModel AssaySettingViewModel { get; }
        public string WellName { get; set; }
        public string DisplayName { get; set; }

        public bool AutomaticBaseline
        {
            get { return automaticBaseline; }
            set { Set(ref automaticBaseline, value); }
        }

        public int BaselineStart
        {
            get { return baselineStart; }
            set { Set(ref baselineStart, value); }
        }

        public int BaselineEnd
        {
            get { return baselineEnd; }
            set { Set(ref baselineEnd, value); }
        }

        /// <summary>Whether the row was edited since it was loaded or saved.</summary>
        public bool HasChanged()
        {
            return AutomaticBaseline != savedAuto || BaselineStart != savedStart || BaselineEnd != savedEnd;
        }

        /// <summary>Writes the well's baseline when it was edited, so an unedited row keeps what the assay tab saved.</summary>
        public void Save()
        {
            if (!HasChanged()) return;
            // The snapshot moves with the write, so HasChanged is false right after Save. If the
            // assay row's Save runs later with an edited baseline, it overwrites this well again.
            setting.AutoBaseline = savedAuto = AutomaticBaseline;
            setting.BaselineStart = savedStart = BaselineStart;
            setting.BaselineEnd = savedEnd = BaselineEnd;
        }
    }

    /// <summary>
    /// Edit buffer of the standard-curve setting: whether the imported curves are used and, for
    /// each used assay, which imported assay supplies its curve.
    /// </summary>
    public class StdAnalysisSettingViewModel : ViewModelBase
    {
        private readonly StandardCurveSetting setting;

        public StdAnalysisSettingViewModel(Experiment experiment, StandardCurveSetting setting)
        {
            this.setting = setting;
            IsUsedImportedSetting = setting.IsUsedImportedSetting;
            var imported = setting.ImportedSetting;
            // Without an imported setting both lists stay empty, and HasChanged reflects only the
            // IsUsedImportedSetting flag.
            if (imported == null) return;
            foreach (var used in imported.UsedAssays)
            {
                var assay = experiment.Detector_Collection.FirstOrDefault(d => d.Name == used.DetectorName)?
                    .Assays.FirstOrDefault(a => a.ChannelIndex == used.ChannelIndex);
                // The label falls back to the detector name when no assay of the experiment
                // matches the name and channel.
                ImportedStdCurveUsedItemList.Add(new ImportedStdCurveUsedItem(used, assay?.GetDisplayString() ?? used.DetectorName));
            }
            // An assay name that is empty or equal to its detector name shows the detector name
            // alone; otherwise the label joins them, e.g. GAPDH with A1 gives "GAPDH-A1".
            ComboxItemSourceList.AddRange(imported.Assays.Select(a => new ImportedStdCurveAssayItem(a.AssayId,
                string.IsNullOrEmpty(a.AssayName) || a.AssayName == a.DetectorName ? a.DetectorName : a.DetectorName + "-" + a.AssayName)));
        }

        public bool IsUsedImportedSetting { get; set; }
        public ObservableCollection<ImportedStdCurveUsedItem> ImportedStdCurveUsedItemList { get; } = new ObservableCollection<ImportedStdCurveUsedItem>();
        public List<ImportedStdCurveAssayItem> ComboxItemSourceList { get; } = new List<ImportedStdCurveAssayItem>();

        public bool HasChanged()
        {
            return IsUsedImportedSetting != setting.IsUsedImportedSetting || ImportedStdCurveUsedItemList.Any(i => i.HasChanged());
        }

        public void Save()
        {
            // The flag and every item's chosen assay id are written, whether or not they changed.
            setting.IsUsedImportedSetting = IsUsedImportedSetting;
            foreach (var item in ImportedStdCurveUsedItemList) item.Save();
        }
    }

    /// <summary>A used assay of the experiment and the imported assay chosen for it.</summary>
    public class ImportedStdCurveUsedItem : ViewModelBase
    {
        private readonly ImportedStdCurveUsedAssay usedAssay;
        private int importedAssayId;

        public ImportedStdCurveUsedItem(ImportedStdCurveUsedAssay usedAssay, string displayName)
        {
            this.usedAssay = usedAssay;
            DisplayName = displayName;
            importedAssayId = usedAssay.ImportedAssayId;
        }

        public string DisplayName { get; }

        public int ImportedAssayId
        {
            get { return importedAssayId; }
            set { Set(ref importedAssayId, value); }
        }

        /// <summary>
        /// Compared with the live used-assay object, so the result turns false once Save has run.
        /// </summary>
        internal bool HasChanged() => ImportedAssayId != usedAssay.ImportedAssayId;
        internal void Save() => usedAssay.ImportedAssayId = ImportedAssayId;
    }

    /// <summary>An assay of the imported standard-curve file.</summary>
    public class ImportedStdCurveAssayItem
    {
        public ImportedStdCurveAssayItem(int assayId, string displayName)
        {
            AssayId = assayId;
            DisplayName = displayName;
        }

        public int AssayId { get; }
        public string DisplayName { get; }
    }

    /// <summary>Edit buffer of the SNP setting of one detector.</summary>
    public class SnpDetectorAnalysisSettingViewModel : ViewModelBase
    {
        private readonly SnpDetectorAnalysisSetting setting;
        /// <summary>
        /// The buffer starts from the setting's data kind, and HasChanged compares against the live
        /// setting.
        /// </summary>
        private SnpAnalysisDataKind dataKind;

        public SnpDetectorAnalysisSettingViewModel(SnpDetectorAnalysisSetting setting)
        {
            this.setting = setting;
            dataKind = setting.DataKind;
        }

        public string DetectorName => setting.DetectorName;

        public SnpAnalysisDataKind DataKind
        {
            get { return dataKind; }
            set { Set(ref dataKind, value); }
        }

        public bool HasChanged() => DataKind != setting.DataKind;

        public void Save()
        {
            setting.DataKind = DataKind;
        }
    }
}
