/*
 * Exercises the start, record and archive jobs against a fresh temporary data folder that the
 * ConfigInTempFolder base class sets up as AppHelper.Config for each test and deletes afterwards.
 * The checks cover the thread culture taken from the program setting, listing a saved experiment
 * under its display text, the add, find, update, list and delete cycle of template records, and
 * whether a document lies in the archive folder. The collection attribute puts these tests in one
 * xUnit collection, so they do not run in parallel with each other while they replace the static
 * configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    // Start, experiment and template records, archive folder: the parts of the shell jobs that run without WPF.
    [Collection("AppHelper.Config")]
    public class DocumentRecordsTests : ConfigInTempFolder
    {
        [Fact]
        public void Start_TakesTheCultureOfTheProgramSetting_OrTheSystemOne()
        {
            // The culture stays on the test thread, so it is saved here and put back in the
            // finally block to keep it from leaking into later tests.
            var before = Thread.CurrentThread.CurrentCulture;
            try
            {
                var culture = new PropertyItem { Key = "Culture", Value = "" };
                AppHelper.Config.Setting.Properties.Insert(0, culture);
                AppStartupService.SetCurrentThreadCulture();
                Assert.Equal(before.Name, Thread.CurrentThread.CurrentCulture.Name);
                // An empty value first leaves the culture as it was, de-DE then switches it, and a
                // second empty value must bring back the earlier culture rather than keep de-DE.
                culture.Value = "de-DE";
                AppStartupService.SetCurrentThreadCulture();
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
                culture.Value = "";
                AppStartupService.SetCurrentThreadCulture();
                Assert.Equal(before.Name, Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        // Save with results records the file; experiment management lists it under its type's text (or its purpose's).
        [Theory]
        [InlineData(ExperimentType.Melting, ExperimentPurpose.Normal, "High Resolution Melt")]
        [InlineData(ExperimentType.SnpDect, ExperimentPurpose.Normal, "SNP Genotyping")]
        [InlineData(ExperimentType.Absolute, ExperimentPurpose.CrosstalkCorrectionParameterMeasurement, "Crosstalk Correction Measurement")]
        public void SavedExperiment_IsListedUnderItsTypeText(ExperimentType type, string purpose, string text)
        {
            var exp = new Experiment();
            exp.Experiment_Property.Name = "run 7";
            exp.Experiment_Property.ExperimentType = type;
            exp.Experiment_Property.Purpose = purpose;
            exp.RunInfo.StartTime = new DateTime(2024, 5, 1, 8, 0, 0);
            // The result is a record built from the experiment and the serial number; the full
            // path is set on it afterwards and then stored.
            var info = ExperManagementHelper.SetExperFileInfo(exp, true, "SN1");
            info.ExperFullPath = Path.Combine(_dir, "run 7.brx");
            new ExperService().InsertExperData(info);

            // A query with an empty condition list returns every stored row, so Assert.Single also
            // proves that exactly one record was written.
            var row = Assert.Single(new ExperService().GetAllExperData(new UpperExperQueryCond { queryConds = new() }));
            // With purpose Normal the key is "ExperimentType." plus the type; any other purpose
            // uses its own key, so the third case shows the crosstalk text, not the one for
            // Absolute.
            var shown = row.Purpose == ExperimentPurpose.Normal ? I18nHelper.GetMessage("ExperimentType." + row.ExperType) : I18nHelper.GetMessage(row.Purpose + ".Experiment.Name");
            Assert.Equal(text, shown);
            Assert.Equal(("run 7", "SN1", exp.RunInfo.StartTime), (row.ExperName, row.SerialNo, row.StartTime));
        }

        [Fact]
        public void TemplateRecords_AreAddedUpdatedListedAndDeleted()
        {
            var service = new TemplateService();
            var path = Path.Combine(_dir, "Templates", "Cat B", "hbv.brt");
            var info = new TemplateInfo { TemplateCategory = "Cat B", TemplateName = "hbv", TemplateFullPath = path, PlateType = 96, CreateTime = DateTime.Now, UpdateTime = DateTime.Now };
            Assert.Null(service.FindTemplate(info));
            service.SaveTemplateData(info);
            service.SaveTemplateData(new TemplateInfo { TemplateCategory = "Cat A", TemplateName = "flu", TemplateFullPath = path + "2", PlateType = 48 });

            // This record differs in category, name and plate type, and its path differs only in
            // case, yet the find returns the first record, so matching here goes by path without
            // regard to case.
            var again = new TemplateInfo { TemplateCategory = "Cat C", TemplateName = "hbv2", TemplateFullPath = path.ToUpperInvariant(), PlateType = 48, UpdateTime = DateTime.Now };
            Assert.Equal(info.TemplateID, service.FindTemplate(again).TemplateID);
            service.UpdateTemplateData(again);
            // Cat A is listed first although it was saved second, so the list does not follow
            // insertion order, and the update replaced hbv's category and name.
            Assert.Equal(new[] { "Cat A/flu", "Cat C/hbv2" }, service.GetTemplateDatas().Select(t => t.TemplateCategory + "/" + t.TemplateName));

            // The delete returns the number of records it removed, so the same ID gives 1 the
            // first time and 0 the second.
            Assert.Equal(1, service.DeleteTemplateData(info.TemplateID));
            Assert.Equal(0, service.DeleteTemplateData(info.TemplateID));
            Assert.Equal("flu", Assert.Single(service.GetTemplateDatas()).TemplateName);
        }

        // Documents whose file lies in the archive folder close without asking to save.
        [Theory]
        [InlineData("Archive", "Archive/a/run.brx", true)]
        [InlineData("Archive", "Archive2/run.brx", false)]
        [InlineData(null, "Archive/run.brx", false)]
        public void ArchiveFolder_HoldsTheArchivedExperiments(string folder, string file, bool archived)
        {
            if (folder != null)
            {
                AppHelper.UserConfig.Set("experiment_archived_directory", Path.Combine(_dir, folder));
            }
            // The Archive2 case shares its leading text with Archive but is a different folder, so
            // a plain string prefix check would not be enough; when no folder is set, nothing
            // counts as archived.
            var exp = new Experiment { FileName = Path.Combine(_dir, file) };
            Assert.Equal(archived, exp.IsArchivedExperiment());
        }
    }
}
