/*
 * Writes experiments and templates to files and lists template categories. Saving a full
 * experiment takes the lock object of the current run context when that context is an
 * ExperimentRunContext, so the file is not written while the run adds readings; with no such
 * context a fresh object is locked, which excludes nothing. A template is first stripped by
 * CreateTemplate and then named from the category and file name, and it is written in the Android
 * or the ordinary file format.
 */
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The file side of the view's UIServiceDataProvider (same signatures): saving experiments, tablet files and templates.
    /// Template categories are the folders of the template directory.
    /// </summary>
    public static class ExperimentDataProvider
    {
        public static void SaveExperiment(Experiment experiment, string path)
        {
            // A run adds its readings on its own thread, under its context's lock.
            lock ((PcrInstrument.Current.RunContext as ExperimentRunContext)?.SyncRoot ?? new object())
            {
                ExperimentFileHelper.Save(path, experiment);
            }
        }

        public static void SaveAndroidExperiment(Experiment experiment, string path)
        {
            // Uses the same locking as SaveExperiment, with the Android file format.
            lock ((PcrInstrument.Current.RunContext as ExperimentRunContext)?.SyncRoot ?? new object())
            {
                ExperimentFileHelper.SaveAndroidExperiment(path, experiment);
            }
        }

        public static string[] GetTemplateCategries()
        {
            var dir = AppHelper.Config.GetTemplateDir();
            // Only subfolder names count, so files in the template directory are ignored; a
            // missing directory makes Directory.GetDirectories throw.
            return Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        /// <summary>Writes the experiment as a template holding only the parts chosen by contents (targets always).</summary>
        public static void SaveTemplate(string category, string path, Experiment experiment, ExperTemplateContents contents, bool forAndroid)
        {
            var template = CreateTemplate(experiment, contents);
            template.TemplateSetting.TemplateCategory = category;
            // The name is the file name without folder or extension: a path ending in "Assay
            // A.tmpl" gives "Assay A".
            template.TemplateSetting.TemplateName = Path.GetFileNameWithoutExtension(path);
            if (forAndroid)
            {
                ExperimentFileHelper.SaveAndroidExperiment(path, template);
            }
            else
            {
                ExperimentFileHelper.Save(path, template);
            }
        }

        /// <summary>A copy without run data and results, and without the parts contents leaves out; the contents are kept in Properties["TemplateContents"].</summary>
        public static Experiment CreateTemplate(Experiment experiment, ExperTemplateContents contents)
        {
            var t = experiment.DeepClone();
            // File name, raw readings, run and runtime info, analysis results and all three report
            // lists are cleared whatever contents says; the new run info keeps only the program.
            t.FileName = null;
            t.RawData.Clear();
            t.RunInfo = new RunInfo { Program = t.Run_Program };
            t.RuntimeInfo = new RuntimeInfo();
            t.Analysis.Result = new AnalysisResult();
            t.Analysis.CtData = new CtData();
            t.Analysis.IsNeedAnalyzeAgain = false;
            t.Report.SampleReports.Clear();
            t.Report.MeltSampleReports.Clear();
            t.Report.Custom1SampleReports.Clear();
            var wells = t.Plate.Wells;
            if (!contents.HasFlag(ExperTemplateContents.Sample))
            {
                t.Sample_Collection.Clear();
                // Wells lose their sample id too, so no well points at a removed sample.
                wells.ForEach(w => w.SampleId = null);
            }
            if (!contents.HasFlag(ExperTemplateContents.PlateSetting))
            {
                // Wells keep their samples but lose their tasks and are no longer omitted.
                wells.ForEach(w => { w.Tasks.Clear(); w.Omit = false; });
            }
            if (!contents.HasFlag(ExperTemplateContents.Runmethod))
            {
                t.Run_Program = new RunProgram();
            }
            if (!contents.HasFlag(ExperTemplateContents.GainParam))
            {
                // A new Experiment supplies the default auto-gain targets and well indexes.
                var fresh = new Experiment();
                t.Calibration.Gain = new CaliGain();
                t.AutoGainTargetIntensities = fresh.AutoGainTargetIntensities;
                t.AutoGainWellIndexes = fresh.AutoGainWellIndexes;
                t.TemplateSetting.IsUseTemplateGain = false;
            }
            if (!contents.HasFlag(ExperTemplateContents.ThresholdAndBaseline))
            {
                foreach (var s in t.Analysis.Setting.CtSetting.AssaySettings)
                {
                    s.AutomaticThreshold = true;
                    s.Threshold = 0;
                    // Each well setting keeps only its well index, and every other baseline value
                    // takes a new WellBaselineSetting's default.
                    s.WellSettings = s.WellSettings.Select(w => new WellBaselineSetting { WellIndex = w.WellIndex }).ToList();
                }
            }
            if (!contents.HasFlag(ExperTemplateContents.YinAndYangParam))
            {
                foreach (var assay in t.Detector_Collection.SelectMany(d => d.Assays))
                {
                    assay.Judgement = NegativeJudgementTargets.None;
                    assay.ReferenceConcentration = null;
                    assay.ReferenceCt = null;
                    assay.PrintReferenceValue = null;
                    assay.PositiveTemp = null;
                    assay.QualityTemp = null;
                }
                t.AnalysisSetting2.DefaultNegativeJudgementSetting = null;
            }
            // The flags are stored as their integer value in text; flags worth 1 and 4 give "5".
            t.Experiment_Property.Properties.Set("TemplateContents", ((int)contents).ToString());
            return t;
        }
    }
}
