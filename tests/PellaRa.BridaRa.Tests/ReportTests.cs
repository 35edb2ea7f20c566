/*
 * Builds report rows, printed sheets and text and Excel exports from small hand-made analysis
 * results and checks what each one shows. Analysed supplies six Ct and concentration results on
 * three wells, and WithAllResults adds one result of each other kind. Each test calls
 * ExperimentEditor.PrepareSampleReports or PrepareSampleMeltReports first, and then
 * SampleReportEditor, ReportSheetBuilder or the export services read those reports. Tests that
 * switch the culture put it back before asserting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using PellaRa.BridaRa.Components;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.CustomReport201604;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    /// <summary>
    /// Joins the AppHelper.Config collection, as the storage tests do, since both derive from
    /// ConfigInTempFolder; _dir, used for the export paths, comes from that base.
    /// </summary>
    [Collection("AppHelper.Config")]
    public class ReportTests : ConfigInTempFolder
    {
        // P1 on wells 0 and 1, P2 on well 13; targets HBV (channel 1) and IC (channel 2), results set as an analysis would.
        private static Experiment Analysed()
        {
            var exp = TestExperiments.Create();
            var result = exp.Analysis.Result;
            // Clearing first leaves only the six results below, where channel 0 is HBV and channel
            // 1 is IC.
            result.WcResults.Clear();
            void Ct(short well, byte ch, double ct, double conc) => result.WcResults.Add(new CtWcResult { WellIndex = well, ChannelIndex = ch, Ct = ct, Concentration = conc });
            Ct(0, 0, 20, 1000);
            Ct(1, 0, 24, 500);
            Ct(13, 0, 33, 10);
            Ct(0, 1, 25, 400);
            Ct(1, 1, 25, 600);
            Ct(13, 1, 28, 50);
            return exp;
        }

        /// <summary>
        /// Finds the one row for the sample and target and returns its only assay item; Single
        /// throws if there are none or several.
        /// </summary>
        private static AqReportAssayModel Assay(SampleReport[] rows, string sample, string target) =>
            rows.Single(r => r.Report.SampleId == sample && r.Report.DetectorName == target).AqTestItems.Single();

        [Fact]
        public void ReportRows_OnePerSampleAndTarget_WithNegativeJudgementByCtAndConcentration()
        {
            var exp = Analysed();
            var hbv = exp.Detector_Collection[0].Assays[0];
            // HBV is judged by its own Ct against 30. IC, left untouched here, follows the
            // experiment's default rule, under which a concentration below 100 prints as <LOD.
            hbv.Judgement = NegativeJudgementTargets.Ct;
            hbv.ReferenceCt = 30;
            exp.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting
            {
                Judgement = NegativeJudgementTargets.Concentration, ReferenceConcentration = 100, PrintReferenceValue = "<LOD",
            };
            ExperimentEditor.PrepareSampleReports(exp);
            var editor = new SampleReportEditor(exp);
            var rows = editor.GetReportSamples(ReportType.AbsoluteReport).ToArray();

            // Rows come one per sample and target, and the well column joins all of the sample's
            // wells.
            Assert.Equal(new[] { "P1/HBV", "P1/IC", "P2/HBV", "P2/IC" }, rows.Select(r => r.Report.SampleId + "/" + r.Report.DetectorName));
            Assert.Equal("A1,A2", rows[0].GetValue(ColumnHelper.Well));
            // P1's HBV Ct is the mean of wells 0 and 1, (20 + 24) / 2 = 22, and its IC
            // concentration is (400 + 600) / 2 = 500.
            Assert.Equal(22.0, Assay(rows, "P1", "HBV").GetValue(ColumnHelper.Ct));
            // P2's HBV Ct of 33 is above the reference 30, so the Ct column shows Negative; its IC
            // concentration of 50 is under 100, so it shows <LOD.
            Assert.Equal("Negative", Assay(rows, "P2", "HBV").GetValue(ColumnHelper.Ct));
            Assert.Equal(500.0, Assay(rows, "P1", "IC").GetValue(ColumnHelper.Concentration));
            Assert.Equal("<LOD", Assay(rows, "P2", "IC").GetValue(ColumnHelper.Concentration));
            Assert.True(editor.IsAassayColumn(ColumnHelper.Ct) && !editor.CanInput(KnownColumns.SampleId));

            // The kit results cached for P2 carry the same judgement texts as the report rows.
            var kits = Custom1ReportKitResultHelper.GetCachedSampleKitResults(exp, "P2").ToDictionary(k => k.KitName, k => k.Result?.GeneType);
            Assert.Equal("Negative", kits["HBV"]);
            Assert.Equal("<LOD", kits["IC"]);
        }

        /// <summary>
        /// Worked cases, with P2's HBV concentration fixed at 10. By Ct, a Ct of 0 is negative and
        /// 38 is not. By concentration with no assay reference, the print setting's 20 applies and
        /// 10 is negative; an assay reference of 5 takes precedence and 10 is not. None with a Ct
        /// of 0 is negative. Under de-DE, the text 12,5 is read as 12.5.
        /// </summary>
        [Theory]
        [InlineData(NegativeJudgementTargets.Ct, null, null, 0.0, true)]
        [InlineData(NegativeJudgementTargets.Ct, null, null, 38.0, false)]
        [InlineData(NegativeJudgementTargets.Concentration, null, "20", 33.0, true)]
        [InlineData(NegativeJudgementTargets.Concentration, 5.0, "20", 33.0, false)]
        [InlineData(NegativeJudgementTargets.None, null, null, 0.0, true)]
        [InlineData(NegativeJudgementTargets.Concentration, null, "12,5", 33.0, true, "de-DE")]
        public void NegativeJudgement_RulesAndReferenceFromPrintSetting(NegativeJudgementTargets by, double? reference, string printSettingReference, double ct, bool negative, string culture = null)
        {
            var before = CultureInfo.CurrentCulture;
            // The reference text is read in the current culture, so the culture is switched while
            // the reports are built and restored before the assert.
            CultureInfo.CurrentCulture = culture == null ? before : new CultureInfo(culture);
            var exp = Analysed();
            // Only P2's HBV Ct changes; its concentration stays 10.
            exp.Analysis.Result.WcResults.Single(r => r.WellIndex == 13 && r.ChannelIndex == 0).Ct = ct;
            var hbv = exp.Detector_Collection[0].Assays[0];
            hbv.Judgement = by;
            hbv.ReferenceConcentration = reference;
            exp.Report.Setting = new ReportPrintSetting();
            exp.Report.Setting.Properties.Set(KnownColumns.ReferenceConcentration, printSettingReference);
            ExperimentEditor.PrepareSampleReports(exp);
            var rows = new SampleReportEditor(exp).GetReportSamples(ReportType.AbsoluteReport).ToArray();
            CultureInfo.CurrentCulture = before;
            Assert.Equal(negative, Assay(rows, "P2", "HBV").IsNegative);
        }

        /// <summary>
        /// PositiveTemp lists named ranges split by ';', each as Name-low,high. A peak at 82 lies
        /// in Mut 80–84. A peak at 90 lies in no range and gives Negative. A quality range of 70–75
        /// that misses the peak gives Invalid, and no ranges give no result. Under de-DE, decimal
        /// commas make the ranges 80.5–84 and 81.5–90, and both hold 82.
        /// </summary>
        [Theory]
        [InlineData(82.0, "Mut-80,84;WT-86,88", null, "Mut")]
        [InlineData(90.0, "Mut-80,84;WT-86,88", null, "Negative")]
        [InlineData(82.0, "Mut-80,84", "70,75", "Invalid")]
        [InlineData(82.0, "", null, null)]
        [InlineData(82.0, "Mut-80,5,84", "81,5,90", "Mut", "de-DE")]
        public void MeltReport_PositiveRangesJudgeThePeaks(double tm, string positives, string quality, string expected, string culture = null)
        {
            var before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture == null ? before : new CultureInfo(culture);
            var exp = Analysed();
            var hbv = exp.Detector_Collection[0].Assays[0];
            hbv.PositiveTemp = positives;
            hbv.QualityTemp = quality;
            var melt = new MeltAssayResult { DetectorName = "HBV", ChannelIndex = 0 };
            // The single peak sits on well 13, channel 0, which is P2's HBV; melt rows come from
            // PrepareSampleMeltReports and the SNP report type.
            melt.WcResults.Add(new MeltWcResult { WellIndex = 13, ChannelIndex = 0, Peaks = { new MeltPeakInfo { Temp = tm, Derivative = 1 } } });
            exp.Analysis.Result.MeltResult.AssayResults.Add(melt);
            ExperimentEditor.PrepareSampleMeltReports(exp);
            var rows = new SampleReportEditor(exp).GetReportSamples(ReportType.SnpReport).ToArray();
            CultureInfo.CurrentCulture = before;
            Assert.Equal(expected, Assay(rows, "P2", "HBV").GetValue(SampleReportEditor.MeltResult));
        }

        [Fact]
        public void PrintedReport_HoldsTheTickedAssays_OneSheetPerAssayWhenAsked()
        {
            var exp = Analysed();
            ExperimentEditor.PrepareSampleReports(exp);
            exp.Report.Setting = ReportConfigHelper.LoadSetting(ReportType.AbsoluteReport, true);
            exp.Report.Setting.Properties.Set(KnownColumns.ReferenceConcentration, "100");
            var rows = new SampleReportEditor(exp).GetReportSamples(ReportType.AbsoluteReport).ToArray();
            // Unticking P1's IC row and P2's IC assay item leaves only the two HBV rows to print.
            rows.Single(r => r.Report.SampleId == "P1" && r.Report.DetectorName == "IC").Report.IsPrinted = false;
            Assay(rows, "P2", "IC").IsPrinted = false;
            var template = ReportConfigHelper.LoadTemplate(ReportType.AbsoluteReport, "Standard");

            var sheet = ReportSheetBuilder.Build(exp, ReportType.AbsoluteReport, template).Single();
            Assert.Equal(2, sheet.Rows.Count);
            // The reference concentration set in the print setting appears among the sheet's
            // fields.
            Assert.Contains(sheet.Fields, f => f.Value == "100");
            Assert.Equal(new[] { "A1 HBV-Target1 (FAM)", "A2 HBV-Target1 (FAM)" }, sheet.Curves.Select(c => c.Label));

            // With one assay per report and P2's IC ticked again, HBV gets a sheet of two rows and
            // IC a sheet of one, because P1's IC row is still unticked.
            exp.Report.Setting.IsPrintOneAssayPerReport = true;
            Assay(rows, "P2", "IC").IsPrinted = true;
            var sheets = ReportSheetBuilder.Build(exp, ReportType.AbsoluteReport, template);
            Assert.Equal(new[] { 2, 1 }, sheets.Select(s => s.Rows.Count));
        }

        [Fact]
        public void SnpReport_OneLinePerSampleWithItsGenotype()
        {
            var exp = AnalysisServiceTests.NewExperiment(ExperimentType.SNP, "rs123:1,2");
            AnalysisServiceTests.SetWell(exp, 0, "P1", AssayTaskType.Unknown, 0);
            AnalysisServiceTests.SetWell(exp, 1, "P2", AssayTaskType.Unknown, 0);
            exp.Analysis.Result.SnpResult.WdResults.Add(new SnpWdResult { WellIndex = 0, DetectorName = "rs123", Genotype = SnpGenotype.Homo1 });
            exp.Analysis.Result.SnpResult.WdResults.Add(new SnpWdResult { WellIndex = 1, DetectorName = "rs123", Genotype = SnpGenotype.Hetero });
            ExperimentEditor.PrepareSampleReports(exp);

            var sheet = ReportSheetBuilder.Build(exp, ReportType.Snapshot, ReportConfigHelper.LoadTemplate(ReportType.Snapshot, "Standard")).Single();
            // Columns 0, 3 and 4 of each line hold the sample ID, the target and the genotype's
            // text.
            Assert.Equal(new[] { "P1 rs123 Homozygote 1", "P2 rs123 Heterozygote" }, sheet.Rows.Select(r => r[0] + " " + r[3] + " " + r[4]));
        }

        [Fact]
        public void DefaultNegativeJudgement_ByCtUntilSaved_ThenTheSavedOne_WhichReportsFollow()
        {
            // Before anything is saved, the default rule judges by Ct.
            Assert.Equal(NegativeJudgementTargets.Ct, NegativeJudgementHelper.GetDefaultSetting().Judgement);
            var saved = new NegativeJudgementSetting { Judgement = NegativeJudgementTargets.Concentration, ReferenceConcentration = 50 };
            NegativeJudgementHelper.SaveDefaultSetting(saved);
            Assert.True(saved.AreEqual(NegativeJudgementHelper.GetDefaultSetting()));

            var exp = Analysed();
            ExperimentEditor.PrepareSampleReports(exp);
            var rows = new SampleReportEditor(exp).GetReportSamples(ReportType.AbsoluteReport).ToArray();
            // Reports built afterwards follow the saved rule: P2's HBV concentration of 10 is
            // below 50 and shows Negative.
            Assert.Equal("Negative", Assay(rows, "P2", "HBV").GetValue(ColumnHelper.Concentration));
        }

        [Fact]
        public void PrintSettings_SavedAndLoaded_ShippedDefaultsFirst()
        {
            // Passing true yields the shipped setting when none was saved; with false and nothing
            // saved, null comes back.
            var shipped = ReportConfigHelper.LoadSetting(ReportType.AbsoluteReport, true);
            Assert.Equal("Standard", shipped.DefaultTemplateName);
            Assert.Null(ReportConfigHelper.LoadSetting(ReportType.Rotor_gene, false));

            shipped.PrinterName = "Lab";
            shipped.IsDefaultPrinterUsed = false;
            shipped.PcrCurveDiscrimination = "Style";
            shipped.Properties.Set(KnownColumns.ReferenceConcentration, "250");
            ReportConfigHelper.SaveSettting(ReportType.AbsoluteReport, shipped);
            var loaded = ReportConfigHelper.LoadSetting(ReportType.AbsoluteReport, true);
            Assert.Equal(("Lab", false, "Style", "250"), (loaded.PrinterName, loaded.IsDefaultPrinterUsed, loaded.PcrCurveDiscrimination, loaded.Properties.Get(KnownColumns.ReferenceConcentration)));
            // Saving the absolute report's setting leaves the snapshot's setting at its shipped
            // Color.
            Assert.Equal("Color", ReportConfigHelper.LoadSetting(ReportType.Snapshot, true).PcrCurveDiscrimination);

            // An unknown template name passed by ref is replaced with the default, Standard.
            string name = "gone";
            Assert.Contains("Table Only", ReportConfigHelper.GetTemplateNames(ReportType.AbsoluteReport, ref name));
            Assert.Equal("Standard", name);
        }

        /// <summary>
        /// Adds a standard curve, an RQ result, a melt curve on well 1 and an HRM result, so that
        /// every export item is available.
        /// </summary>
        private static Experiment WithAllResults()
        {
            var exp = Analysed();
            var result = exp.Analysis.Result;
            result.StandardResults.Add(new StandardCurveResult { DetectorName = "HBV", AssayName = "Target1", Slop = -3.3, Intercept = 38, NumberOfValidStandard = 1 });
            result.RqResult.SdResults.Add(new RqSdResult { SampleId = "P2", DetectorName = "HBV", Avg = 2, Min = 1.5, Max = 2.5, DeltaCtMean = 5 });
            var melt = new MeltAssayResult { DetectorName = "HBV", ChannelIndex = 0 };
            melt.WcResults.Add(new MeltWcResult { WellIndex = 1, StartTemp = 65, EndTemp = 95, Intensities = new[] { 3.0, 2, 1 }, Derivatives = new[] { 0.0, 1, 0 }, Peaks = { new MeltPeakInfo { Temp = 80, Derivative = 1 } } });
            result.MeltResult.AssayResults.Add(melt);
            result.HRMResults.Add(new HRMWcResult { WellIndex = 1, GroupIndex = 0 });
            return exp;
        }

        [Fact]
        public void TextExport_OneFilePerItemOrAllInOne()
        {
            var exp = WithAllResults();
            var available = ExperExportHelper.GetAvailableExportTextItems(exp);
            var items = ExperExportHelper.GetAllExportItems().Where(i => available.HasFlag(i)).Select(i => new ExperExportSelectItem(i, "", true) { FileName = "v1.2 " + i }).ToList();
            Assert.Equal(ExperExportHelper.GetAllExportItems().Length, items.Count);
            var folder = Directory.CreateDirectory(Path.Combine(_dir, "text")).FullName;
            // Given a folder, Export writes each item to its own .txt file named after its
            // FileName. Given a file path, as further down, it writes the items into that one file
            // under bracketed SR titles.
            ExperExportToTextService.Export(exp, items, folder);

            string[] Lines(ExperExportItems item) => File.ReadAllLines(Path.Combine(folder, "v1.2 " + item + ".txt"));
            Assert.Equal("Well\tSample ID\tSample Name\tTarget\tAssay\tDye\tTask\tQuantity", Lines(ExperExportItems.SampleSetup)[0]);
            Assert.Equal("A1\tP1\tP1\tHBV\tTarget1\tFAM\tStandard\t1000", Lines(ExperExportItems.SampleSetup)[1]);
            Assert.Equal("2\tCycling\t40\t2\t60\t30\tYes", Lines(ExperExportItems.RunMethod)[3]);
            Assert.Contains("A2\tP1\t2\t2\t100\t101\t102", Lines(ExperExportItems.RawData));
            Assert.Equal("A1\tP1\tHBV-Target1 (FAM)\t1\t1", Lines(ExperExportItems.AmplificationData)[1]);
            Assert.Contains("B2\tP2\tP2\tHBV-Target1 (FAM)\tUnknown\t33\t10", Lines(ExperExportItems.Results));
            // The value after the slope and intercept starts with 100., which matches the
            // efficiency 10^(1/3.3) − 1 ≈ 100.9 % for a slope of −3.3; only that start is
            // compared.
            Assert.StartsWith("HBV\tTarget1\t-3.3\t38\t100.", Lines(ExperExportItems.StandardCurveResults)[1]);
            Assert.Equal("P2\tHBV\t2\t1.5\t2.5\t5\t", Lines(ExperExportItems.RqResults)[1]);
            // Three melt points from 65 to 95 are spread evenly, so the column temperatures are
            // 65, 80 and 95.
            Assert.Equal(new[] { "Well\tSample ID\tTarget\tChannel\t65\t80\t95", "A2\tP1\tHBV\t1\t3\t2\t1" }, Lines(ExperExportItems.MeltCurveRawData));
            Assert.Equal("A2\tP1\tHBV\t1\t80.00\t1", Lines(ExperExportItems.MeltCurveResults)[1]);
            Assert.Equal("A2\tP1\tHBV\tHomozygote 1\t1\t2\t", Lines(ExperExportItems.SnpResults)[1]);
            Assert.Equal("A2\tP1\t1\t1", Lines(ExperExportItems.HrmResults)[1]);

            var file = Path.Combine(_dir, "all.txt");
            // Take(2) writes SampleSetup and RunMethod, which each open with their bracketed
            // title.
            ExperExportToTextService.Export(exp, items.Take(2), file);
            var all = File.ReadAllLines(file);
            Assert.Equal("[" + ExperExportToTextService.SR(ExperExportItems.SampleSetup) + "]", all[0]);
            Assert.Contains("[" + ExperExportToTextService.SR(ExperExportItems.RunMethod) + "]", all);
        }

        /// <summary>
        /// Well 12 gets P2 so that four wells are in use: A1, A2, B1 and B2 on the 12-column plate.
        /// Vertical order walks down each column and horizontal order along each row. Without
        /// skipping, all 96 wells appear in GetWellName order.
        /// </summary>
        [Theory]
        [InlineData(true, ExperExportWellArrangeMethod.Vertical, new[] { "A1", "B1", "A2", "B2" })]
        [InlineData(true, ExperExportWellArrangeMethod.Horizontal, new[] { "A1", "A2", "B1", "B2" })]
        [InlineData(false, ExperExportWellArrangeMethod.Horizontal, null)]
        public void ExcelExport_WritesTheChosenItems_SkippingEmptyWellsWhenAsked(bool skipEmpty, ExperExportWellArrangeMethod arrange, string[] wells)
        {
            var exp = Analysed();
            exp.Plate.Wells[12].SampleId = "P2";
            var path = Path.Combine(_dir, "out", "run.xlsx");
            ExperExportToExcelService.Export(exp, ExperExportItems.SampleSetup | ExperExportItems.Results, arrange, skipEmpty, path);

            using (var stream = File.OpenRead(path))
            {
                var book = new XSSFWorkbook(stream);
                Assert.Equal(new[] { ExperExportItems.SampleSetup, ExperExportItems.Results }.Select(ExperExportToTextService.SR),
                    Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
                var sheet = book.GetSheetAt(0);
                // The rows after the header are reduced to distinct well names, because one well
                // can fill several rows.
                var names = Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r).GetCell(0).StringCellValue).Distinct().ToArray();
                Assert.Equal(wells ?? Enumerable.Range(0, 96).Select(exp.Plate.GetWellName).ToArray(), names);
                // In every case, the sixth cell of the Results sheet's fourth row holds 24, the Ct
                // given to well 1 on channel 0.
                Assert.Equal(24.0, book.GetSheetAt(1).GetRow(3).GetCell(5).NumericCellValue);
            }
        }
    }
}
