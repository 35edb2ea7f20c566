using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Extension;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// The target library of one experiment type: targets kept in the program's data folder
    /// (TargetLibrary\&lt;type&gt;.xml), loaded when the editor is made and written by Save.
    /// </summary>
    public class TargetLibraryEditor
    {
        private readonly ModelFile<DetectorCollection> file;

        public TargetLibraryEditor(ExperimentType experimentType)
        {
            ExperimentType = experimentType;
            file = ModelFileHelper.CreateModelFile<DetectorCollection>(
                Path.Combine(AppHelper.Config.GetDataDir(), "TargetLibrary", (int)experimentType + ".xml"));
            Detectors = file.Load() ?? new DetectorCollection();
            foreach (var d in Detectors)
                foreach (var a in d.Assays) a.Detector = d;
            Dyes = DyeHelper.UsedDyes;
        }

        public ExperimentType ExperimentType { get; }
        public DetectorCollection Detectors { get; }
        public DyeCollection Dyes { get; }
        public Detector CurrentDetector { get; set; }

        private bool IsSnp => ExperimentType == ExperimentType.SNP;

        /// <summary>A new assay of the current target in the tube (not added to it), on the first channel the tube has free.</summary>
        public Assay CreateAssay(string tubeName, bool isSnp)
        {
            var detector = CurrentDetector;
            string prefix = isSnp ? I18nHelper.GetMessage("SetupView.Target.Allele") : I18nHelper.GetMessage("SetupView.Target.Object");
            int n = (detector?.Assays.Count ?? 0) + 1;
            while (detector != null && detector.Assays.Any(a => a.Name == prefix + n)) n++;
            var used = detector?.Assays.Where(a => a.TubeName == tubeName).Select(a => a.ChannelIndex + 1).ToList() ?? new List<int>();
            var assay = new Assay { Name = prefix + n, TubeName = tubeName, Detector = detector, Dye = Dyes.OrderBy(d => d.Channel).FirstOrDefault(d => !used.Contains(d.Channel)) };
            var colors = ColorTables.DetectorColors;
            assay.RenderSetting.BackColor = colors[(Detectors.Sum(d => d.Assays.Count) + n) % colors.Length];
            return assay;
        }

        /// <summary>A new target with a free name and its first tube (two alleles for SNP), not yet in Detectors.</summary>
        public Detector CreateDetector()
        {
            string prefix = I18nHelper.GetMessage("SetupView.Target.Object");
            int n = Detectors.Count + 1;
            while (Detectors.Any(d => d.Name == prefix + n)) n++;
            var detector = new Detector { Name = prefix + n, TubeArrangement = "Horizontal" };
            var current = CurrentDetector;
            CurrentDetector = detector;
            string tube = I18nHelper.GetMessage("SetupView.Target.TubeName") + "1";
            foreach (var dye in Dyes.OrderBy(d => d.Channel).Take(IsSnp ? 2 : 1))
            {
                var assay = CreateAssay(tube, IsSnp);
                TargetLibraryViewModel.SetDye(assay, dye);
                detector.Assays.Add(assay);
            }
            CurrentDetector = current;
            return detector;
        }

        public void Save()
        {
            file.Save(Detectors);
        }
    }

    /// <summary>The rows of the target library grid, one per assay, grouped by target.</summary>
    public class TargetLibraryViewModelList : ObservableCollection<TargetLibraryViewModel>
    {
        public TargetLibraryViewModelList(List<Dye> dyes, DetectorCollection detectors)
        {
            foreach (var d in detectors)
                foreach (var a in d.Assays) Add(new TargetLibraryViewModel(dyes, d, a));
        }

        public TargetLibraryViewModelList(List<Dye> dyes, Detector detector)
        {
            foreach (var a in detector.Assays) Add(new TargetLibraryViewModel(dyes, detector, a));
        }

        /// <summary>Puts each target's assays in the order of the rows, so the library keeps the order shown.</summary>
        public void Save()
        {
            foreach (var group in this.GroupBy(r => r.Detector))
            {
                var shown = group.Select(r => r.Assay).ToList();
                var rest = group.Key.Assays.Where(a => !shown.Contains(a)).ToList();
                group.Key.Assays.Clear();
                group.Key.Assays.AddRange(shown.Concat(rest));
            }
        }
    }

    /// <summary>One assay of the target library; edits go straight into the assay and its target.</summary>
    public class TargetLibraryViewModel : ViewModelBase
    {
        private bool isReadOnly;
        private string alleleDspName;

        public TargetLibraryViewModel(List<Dye> dyes, Detector detector, Assay assay)
        {
            Dyes = dyes;
            Detector = detector;
            Assay = assay;
            assay.Detector = detector;
            if (assay.Dye != null) SetDye(assay, assay.Dye);
            alleleDspName = assay.Name;
        }

        public List<Dye> Dyes { get; }
        public Detector Detector { get; }
        public Assay Assay { get; }

        /// <summary>Position of the assay in its target.</summary>
        public int Index => Detector.Assays.IndexOf(Assay);

        /// <summary>Only the first row of a target shows the target name.</summary>
        public bool Visible => Index <= 0;

        /// <summary>Only the first row of a tube shows the tube name.</summary>
        public bool TubeVisible => Detector.Assays.FirstOrDefault(a => a.TubeName == Assay.TubeName) == Assay;

        public string TubeName => Assay.TubeName;
        public string AssayName => Assay.Name;

        /// <summary>The target's name; where the assay was named like the target (one-assay targets) it follows.</summary>
        public string TargetName
        {
            get { return Detector.Name; }
            set
            {
                if (Detector.Name == value) return;
                if (Assay.Name == Detector.Name) Assay.Name = value;
                Detector.Name = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AssayName));
            }
        }

        public string GetTargetName() => Detector.Name;

        public string DyeName
        {
            get { return Assay.DyeName; }
            set
            {
                var dye = Dyes.FirstOrDefault(d => d.Name == value);
                if (dye == null || Assay.DyeName == value) return;
                SetDye(Assay, dye);
                OnPropertyChanged();
            }
        }

        public Color Color
        {
            get { return Assay.RenderSetting.GetBackColor(); }
            set
            {
                Assay.RenderSetting.BackColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                OnPropertyChanged();
            }
        }

        public string Remark
        {
            get { return Assay.Remark; }
            set
            {
                Assay.Remark = value;
                OnPropertyChanged();
            }
        }

        public string AlleleDspName
        {
            get { return alleleDspName; }
            set { Set(ref alleleDspName, value); }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { Set(ref isReadOnly, value); }
        }

        /// <summary>Gives the assay the dye, its name and its channel.</summary>
        internal static void SetDye(Assay assay, Dye dye)
        {
            assay.Dye = dye;
        }
    }
}
