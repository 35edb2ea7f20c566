/*
 * Writes experiment, template and study files into a temporary folder for each test instance,
 * loads them back and compares the results; Dispose removes the folder. Experiments are compared
 * through their full XML serialization plus single checks on values such as colors, gradient steps
 * and assay lookups. The template test pairs each content flag with the value it should keep, and
 * the study test covers file-name cleaning and what happens when a file is missing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    public class ExperimentFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bridara-files-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws when the folder is absent, so the check avoids an error when
            // no test has created the folder.
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        /// <summary>
        /// Comparing the two serialized strings checks every member written to the XML in one step;
        /// members left out of the XML are not covered by this, which is why some values are
        /// asserted one by one below.
        /// </summary>
        private static string Xml(Experiment exp)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(Experiment)).Serialize(writer, exp);
            return writer.ToString();
        }

        [Theory]
        [InlineData(false, "run.pcr")]
        [InlineData(true, "run.abfq")]
        public void SavedExperimentLoadsBackEqual(bool tablet, string fileName)
        {
            var exp = TestExperiments.Create();
            exp.Experiment_Property.Properties.Set("isProfessionalVersion", "true");
            exp.Detector_Collection[0].Assays[0].ReferenceCt = 35;
            exp.Analysis.Setting.StdCurveSetting.ImportedSetting = new ImportedStdCurveSetting { FileName = "std.pcr" };
            // The sub folder does not exist yet, so the save has to create missing directories.
            string path = Path.Combine(_dir, "sub", fileName);
            if (tablet)
            {
                ExperimentDataProvider.SaveAndroidExperiment(exp, path);
            }
            else
            {
                ExperimentDataProvider.SaveExperiment(exp, path);
            }
            // Saving also sets the experiment's FileName to the target path.
            Assert.Equal(path, exp.FileName);

            var loaded = tablet ? ExperimentFileHelper.GetFile(path).Load() : ExperimentFileHelper.Load(path);

            Assert.Equal(Xml(exp), Xml(loaded));
            Assert.Equal(path, loaded.FileName);
            Assert.Equal(PlateType.Pt96, loaded.Plate.PlateType);
            Assert.Equal(new[] { "P1", "P2" }, loaded.Sample_Collection.Select(s => s.SampleId));
            Assert.Equal(exp.Sample_Collection[1].RenderSetting.BackColor.ToArgb(), loaded.Sample_Collection[1].RenderSetting.BackColor.ToArgb());
            Assert.Equal(4, loaded.Run_Program.Stages[1].Steps[1].GradTemp);
            Assert.Equal(35, loaded.Detector_Collection[0].Assays[0].ReferenceCt);
            Assert.Equal(SnpGenotype.Homozygote1, loaded.Analysis.Result.SnpResult.WdResults[0].Genotype);
            Assert.True(loaded.HasQuanResult());
            // Assert.Same shows that the lookup returns the loaded assay object itself and not a
            // copy.
            Assert.Same(loaded.Detector_Collection[1].Assays[0], loaded.GetAssay(13, 1));
            Assert.Equal(new short[] { -1, -1, -1, -1, -1, -1, -1, -1 }, loaded.AutoGainWellIndexes);
        }

        [Theory]
        [InlineData(ExperTemplateContents.TemplateFlag)]
        [InlineData(ExperTemplateContents.TemplateFlag | ExperTemplateContents.Sample | ExperTemplateContents.PlateSetting | ExperTemplateContents.Runmethod)]
        [InlineData(ExperTemplateContents.TemplateFlag | ExperTemplateContents.GainParam | ExperTemplateContents.ThresholdAndBaseline | ExperTemplateContents.YinAndYangParam)]
        public void TemplateKeepsOnlyTheChosenParts(ExperTemplateContents contents)
        {
            var exp = TestExperiments.Create();
            exp.Calibration.Gain.Gains[0] = 7;
            exp.Calibration.Gain.GainType = GainType.Custom;
            exp.Analysis.Setting.CtSetting.AssaySettings.Add(new CtAssayAnalysisSetting { DetectorName = "HBV", Threshold = 500, AutomaticThreshold = false });
            exp.Detector_Collection[0].Assays[0].Judgement = NegativeJudgementTargets.Ct;
            string path = Path.Combine(_dir, "Cat A", "tpl.pcrt");

            ExperimentDataProvider.SaveTemplate("Cat A", path, exp, contents, false);
            var t = ExperimentFileHelper.Load(path);

            // Detectors are kept whatever the flags are, while results are always removed, as the
            // two assertions after this one show.
            Assert.Equal(2, t.Detector_Collection.Count);
            Assert.False(t.HasResult());
            Assert.Empty(t.Analysis.Result.WcResults);
            Assert.Equal("Cat A", t.TemplateSetting.TemplateCategory);
            Assert.Equal("tpl", t.TemplateSetting.TemplateName);
            // The chosen flags are stored as their integer value in decimal text.
            Assert.Equal(((int)contents).ToString(), t.Experiment_Property.Properties.Get("TemplateContents"));
            // Each assertion ties one flag to its value, so a part whose flag is absent must come
            // back without the data set above.
            Assert.Equal(contents.HasFlag(ExperTemplateContents.Sample), t.Sample_Collection.Count == 2 && t.Plate.Wells[13].SampleId == "P2");
            Assert.Equal(contents.HasFlag(ExperTemplateContents.PlateSetting), t.Plate.Wells[13].Tasks.Count == 2);
            Assert.Equal(contents.HasFlag(ExperTemplateContents.Runmethod), t.Run_Program.Stages.Count == 3);
            Assert.Equal(contents.HasFlag(ExperTemplateContents.GainParam), t.Calibration.Gain.Gains[0] == 7 && t.Calibration.Gain.GainType == GainType.Custom);
            Assert.Equal(contents.HasFlag(ExperTemplateContents.ThresholdAndBaseline), t.Analysis.Setting.CtSetting.AssaySettings[0].Threshold == 500);
            Assert.Equal(contents.HasFlag(ExperTemplateContents.YinAndYangParam), t.Detector_Collection[0].Assays[0].Judgement == NegativeJudgementTargets.Ct);
            // The source experiment still holds its results, so saving a template does not strip
            // them from the caller's object.
            Assert.True(exp.HasResult());
        }

        [Fact]
        public void StudyAndModelFilesRoundTrip()
        {
            var study = new GeneStudyInfo { StudyName = "a/b" };
            study.RqSetting.EndogenousControlDetectors = new[] { "GAPDH" };
            study.MergedExperiment.Samples.Add(new Sample("S1") { RenderSetting = { BackColor = Color.Red } });
            // The study name "a/b" contains a slash, which GetSaveFileName turns into "a_b", as
            // checked below.
            string path = Path.Combine(_dir, GeneStudyFileHelper.GetSaveFileName(study) + ".study");
            GeneStudyFileHelper.Save(path, study);

            var loaded = GeneStudyFileHelper.Load(path);
            Assert.Equal("a_b", Path.GetFileNameWithoutExtension(path));
            Assert.True(loaded.RqSetting.IsEndogenousControl("GAPDH"));
            Assert.Equal(Color.Red.ToArgb(), loaded.MergedExperiment.Samples[0].RenderSetting.BackColor.ToArgb());
            // A missing model file loads as null, whereas a missing experiment file throws
            // FileNotFoundException on the next line.
            Assert.Null(ModelFileHelper.CreateModelFile<GeneStudyInfo>(Path.Combine(_dir, "none.xml")).Load());
            Assert.Throws<FileNotFoundException>(() => ExperimentFileHelper.Load(Path.Combine(_dir, "none.pcr")));
        }
    }
}
