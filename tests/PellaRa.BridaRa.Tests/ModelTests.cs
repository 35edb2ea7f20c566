/*
 * Checks the experiment model and its editing helpers without an instrument. It covers plate well
 * naming, result checks by stage, channel and assay lookup, deep cloning, column parsing and
 * formatting, assay channel allocation, report rows, run validation and imported standard curve
 * numbering. TestExperiments builds the shared fixture: three dyes, detectors HBV and IC with one
 * Tube1 assay each, samples P1 and P2 on wells 0, 1 and 13, and holding, cycling and melting
 * stages. With data, the fixture also gets three cycling readings and one result of each kind.
 * Each test creates its own experiment, so no test depends on another's changes.
 */
using System;
using System.Drawing;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    /// <summary>A small absolute experiment: 2 targets on FAM/HEX, 3 wells set, holding + cycling + melting stages.</summary>
    internal static class TestExperiments
    {
        /// <summary>
        /// withData false gives an experiment with no readings or results, which run validation
        /// accepts; true adds stage-1 readings that make it count as already run.
        /// </summary>
        public static Experiment Create(bool withData = true)
        {
            var exp = new Experiment();
            exp.Experiment_Property.Name = "Run 1";
            exp.Experiment_Property.ExperimentType = ExperimentType.Absolute;
            exp.Dye_Collection.AddRange(new[] { new Dye { Name = "FAM", Channel = 1 }, new Dye { Name = "HEX", Channel = 2 }, new Dye { Name = "ROX", Channel = 3 } });
            foreach (var name in new[] { "HBV", "IC" })
            {
                var det = new Detector { Name = name };
                // IC is placed with an explicit channel argument of 1, while HBV takes Tube1's
                // first free channel, so HBV ends on channel index 0 and IC on 1.
                det.Assays.Add(name == "IC" ? ExperimentEditor.CreateAssayWithTube(exp, det, "Tube1", false, 1)
                    : ExperimentEditor.CreateAssaybyTubeName(exp, det, "Tube1", false));
                exp.Detector_Collection.Add(det);
            }
            var s1 = ExperimentEditor.CreateSample(exp, "P1");
            // Stored as text on P1 so the clone test can check that the copy's properties are
            // separate.
            s1.Properties.Set(KnownColumns.SamplingTime, "2024-01-02");
            ExperimentEditor.CreateSample(exp, "P2");
            // Detectors must already exist here, because SetWell adds one task group per detector.
            SetWell(exp, 0, "P1", AssayTaskType.Standard, 1000);
            SetWell(exp, 1, "P1", AssayTaskType.Unknown, 0);
            SetWell(exp, 13, "P2", AssayTaskType.Unknown, 0);
            exp.Run_Program.Stages.Add(new RunStage { StageType = RunStageType.Holding, Steps = { new RunStep { Temperature = 95, HoldTime = 120 } } });
            exp.Run_Program.Stages.Add(new RunStage
            {
                StageType = RunStageType.Cycling, CycleCount = 40,
                Steps = { new RunStep { Temperature = 95, HoldTime = 10 }, new RunStep { Temperature = 60, HoldTime = 30, IsCollect = true, GradTemp = 4 } },
            });
            exp.Run_Program.Stages.Add(new RunStage
            {
                StageType = RunStageType.Melting,
                Steps = { new RunStep { Temperature = 65, HoldTime = 5 }, new RunStep { Temperature = 95, IsCollect = true, LadderSet = 0.5 } },
            });
            if (withData)
            {
                for (int c = 0; c < 3; c++)
                {
                    // Channel 0 is all zeros and channel 1 is 100 + cycle in all 96 wells, so
                    // cycle 0, channel 1, well 0 reads 100, the value the clone test protects.
                    exp.RawData.Add(new RawFlrData { StageIndex = 1, CycleIndex = c, Intensities = new[] { new double[96], Enumerable.Repeat(100.0 + c, 96).ToArray() } });
                }
                exp.Analysis.CtData.Intensities.Add(new[] { new double[] { 1, 2 }, new double[] { 3, 4 } });
                exp.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = 1, ChannelIndex = 0, Ct = 24.5, Concentration = 1e4 });
                exp.Analysis.Result.SnpResult.WdResults.Add(new SnpWdResult { WellIndex = 1, DetectorName = "HBV", Genotype = SnpGenotype.Homo1, Data = new[] { 1.0, 2.0 } });
            }
            return exp;
        }

        /// <summary>
        /// Each well gets one task group per detector, each with a task for every assay of that
        /// detector sharing the same type and quantity, so every set well holds both HBV and IC
        /// tasks.
        /// </summary>
        private static void SetWell(Experiment exp, int index, string sampleId, AssayTaskType type, double concentration)
        {
            var well = exp.Plate.Wells[index];
            well.SampleId = sampleId;
            foreach (var det in exp.Detector_Collection)
            {
                var group = new WellTask { DetectorName = det.Name };
                group.AssayTasks.AddRange(det.Assays.Select(a => new AssayTask { Assay = a, ChannelIndex = a.ChannelIndex, TaskType = type, KnownConcentration = concentration }));
                well.Tasks.Add(group);
            }
        }
    }

    public class ModelTests
    {
        /// <summary>
        /// Wells are numbered row-major, with 12 columns by 8 rows for 96 and 8 by 6 for 48, and
        /// the location is (column, row); e.g. H12 = 7*12 + 11 = 95 and 48-well F8 = 5*8 + 7 = 47.
        /// </summary>
        [Theory]
        [InlineData(96, "A1", 0, 0, 0)]
        [InlineData(96, "B1", 12, 0, 1)]
        [InlineData(96, "H12", 95, 11, 7)]
        [InlineData(48, "B1", 8, 0, 1)]
        [InlineData(48, "F8", 47, 7, 5)]
        public void WellNameAndIndexRoundTrip(int wellCount, string name, int index, int x, int y)
        {
            var plate = new Plate(PlateType.FromWellCount(wellCount));
            Assert.Equal(index, plate.GetWellIndex(name));
            Assert.Equal(name, plate.GetWellName(index));
            Assert.Equal(name, plate.Wells[index].Name);
            Assert.Equal(new Point(x, y), plate.PlateType.GetWellLocation(index));
        }

        /// <summary>
        /// Rows or columns beyond the plate (I, 13, G, 9) and the empty name all give -1.
        /// </summary>
        [Theory]
        [InlineData(96, "I1")]
        [InlineData(96, "A13")]
        [InlineData(48, "G1")]
        [InlineData(48, "A9")]
        [InlineData(48, "")]
        public void UnknownWellNameGivesMinusOne(int wellCount, string name)
        {
            Assert.Equal(-1, PlateType.FromWellCount(wellCount).GetWellIndex(name));
        }

        /// <summary>
        /// -1 adds no reading; stage 1 is the fixture's cycling stage and 2 its melting stage; a
        /// reading on stage 5, which names no stage, still counts as a result but as neither kind.
        /// </summary>
        [Theory]
        [InlineData(-1, false, false, false)]
        [InlineData(1, true, true, false)]
        [InlineData(2, true, false, true)]
        [InlineData(5, true, false, false)]
        public void ResultChecksFollowTheStageOfTheData(int stageIndex, bool hasResult, bool hasQuan, bool hasMelt)
        {
            var exp = TestExperiments.Create(false);
            if (stageIndex >= 0)
            {
                exp.RawData.Add(new RawFlrData { StageIndex = (byte)stageIndex, Intensities = new[] { new double[96] } });
            }
            Assert.Equal(hasResult, exp.HasResult());
            Assert.Equal(hasQuan, exp.HasQuanResult());
            Assert.Equal(hasMelt, exp.HasMeltResult());
        }

        [Fact]
        public void ChannelsAreOneBasedAndAssayLookupZeroBased()
        {
            var exp = TestExperiments.Create();
            // The passive reference makes dye channel 3 sampled even though no assay uses ROX.
            exp.Calibration.PassiveReferenceDyeName = "ROX";
            // This assay is in no well: its channel 5 is sampled but not counted among the plate's
            // used channels.
            exp.Detector_Collection.Add(new Detector { Name = "Unplaced", Assays = { new Assay { ChannelIndex = 4, Dye = new Dye { Name = "CY5", Channel = 5 } } } });
            // Channels are dye channels (ChannelIndex + 1), taken only from assays placed on the
            // plate.
            Assert.Equal(new byte[] { 1, 2 }, exp.GetPlateUsedChannels());
            Assert.Equal(new[] { 1, 2, 3, 5 }, exp.GetSamplingChannels());
            // Lookup is by well and zero-based channel index: channel 1 of well 13 is IC, and well
            // 2 has no tasks.
            Assert.Equal("IC", exp.GetAssay(13, 1).Detector.Name);
            Assert.Null(exp.GetAssay(2, 0));
            Assert.Single(exp.GetCtWcResults(exp.GetAssay(1, 0)));
            // Only the melting stage at index 2 comes before the analysis.
            Assert.Equal(new short[] { 2 }, exp.GetCanAnalyzedMeltStageIndexesBefore());
        }

        [Fact]
        public void DeepCloneSharesNoMutablePart()
        {
            var exp = TestExperiments.Create();
            var copy = exp.DeepClone();
            var task = copy.Plate.Wells[0].Tasks[0].AssayTasks[0];
            // The copy relinks its tasks to its own assays and detectors instead of the
            // original's.
            Assert.Same(copy.Detector_Collection[0].Assays[0], task.Assay);
            Assert.Same(copy.Detector_Collection[0], task.Assay.Detector);

            // Each line changes a different part of the copy; the asserts below prove that the
            // original kept every value.
            task.Assay.Name = "changed";
            copy.Sample_Collection[0].Properties.Set(KnownColumns.SamplingTime, "x");
            copy.RawData[0].Intensities[1][0] = -1;
            copy.Run_Program.Stages[1].Steps[1].Temperature = 10;
            copy.Analysis.Result.WcResults[0].Ct = 1;
            copy.Calibration.Gain.Gains[0] = 9;
            copy.Plate.Wells[13].SampleId = "other";

            Assert.Equal("Target1", exp.Detector_Collection[0].Assays[0].Name);
            Assert.Equal("2024-01-02", exp.Sample_Collection[0].Properties.Get(KnownColumns.SamplingTime));
            Assert.Equal(100, exp.RawData[0].Intensities[1][0]);
            Assert.Equal(60, exp.Run_Program.Stages[1].Steps[1].Temperature);
            Assert.Equal(24.5, exp.Analysis.Result.WcResults[0].Ct);
            Assert.Equal(0, exp.Calibration.Gain.Gains[0]);
            Assert.Equal("P2", exp.Plate.Wells[13].SampleId);
        }

        [Theory]
        [InlineData(ColumnDataType.Int, "42", 42)]
        [InlineData(ColumnDataType.Long, "12345678901", 12345678901L)]
        [InlineData(ColumnDataType.Double, "0.125", 0.125)]
        [InlineData(ColumnDataType.Boolean, "True", true)]
        [InlineData(ColumnDataType.StringReadOnly, "abc", "abc")]
        public void ColumnValuesRoundTrip(ColumnDataType type, string stored, object value)
        {
            var col = new ColumnDef { Name = "c", DataType = type };
            // Parse turns stored text into a typed value, and AsString must give the same text
            // back whether it starts from the parsed value or the given one; the Long case exceeds
            // the int range.
            Assert.Equal(value, col.Parse(stored));
            Assert.Equal(stored, col.AsString(col.Parse(stored)));
            Assert.Equal(stored, col.AsString(value));
        }

        [Fact]
        public void DateAndSmallNumberColumnsKeepTheirFormAndUnreadableTextGivesNull()
        {
            var date = new ColumnDef { DataType = ColumnDataType.Date };
            var time = new ColumnDef { DataType = ColumnDataType.DateTime };
            var when = new DateTime(2024, 3, 5, 14, 30, 0);
            Assert.Equal("2024-03-05", date.AsString(when));
            // A Date column drops the time of day, while DateTime round-trips to the second.
            Assert.Equal(when.Date, date.Parse("2024-03-05 14:30:00"));
            Assert.Equal(when, time.Parse(time.AsString(when)));
            Assert.Equal("2024-03-05 14:30:00", time.Format("2024-03-05 14:30:00"));
            // Doubles are formatted in exponent form with two decimals, e.g. 4e-5 gives "4.00E-5".
            Assert.Equal("4.00E-5", new ColumnDef { DataType = ColumnDataType.Double }.Format(4e-5));
            Assert.Null(new ColumnDef { DataType = ColumnDataType.Int }.Parse("x"));
            // Text that will not parse gives null from Parse, but Format passes it through
            // unchanged.
            Assert.Equal("x", new ColumnDef { DataType = ColumnDataType.Int }.Format("x"));
            // Colors are read as #AARRGGBB hex.
            Assert.Equal(Color.FromArgb(255, 1, 2, 3), new ColumnDef { DataType = ColumnDataType.Color }.Parse("#FF010203"));
        }

        [Fact]
        public void ColumnCategoriesAndNames()
        {
            var col = new ColumnDef { Name = "Item00" };
            // Required holds a comma-separated list of categories.
            col.Properties.Set("Required", "Sample, Query");
            col.SetLocalizedName("Age");
            Assert.True(col.IsRequired("Query"));
            Assert.False(col.IsRequired("SnpReport"));
            // A required column is not optional until it is marked custom; after that it is both.
            Assert.False(col.IsOptional("Sample"));
            col.Properties.Set("IsCustom", true.ToString());
            Assert.True(col.IsCustom() && col.IsOptional("Sample"));
            Assert.Equal("Age", col.GetLocalizedName());
            // An unknown culture falls back to the name that was set.
            Assert.Equal("Age", col.GetLocalizedName("xx-YY"));

            var setting = new ColumnSetting { Columns = { col, new ColumnDef { Name = KnownColumns.SampleId } } };
            // An unknown name ("gone") is dropped, and the given order is kept.
            setting.SetColumnNames("Sample", new[] { KnownColumns.SampleId, "Item00", "gone" });
            Assert.Equal(new[] { KnownColumns.SampleId, "Item00" }, setting.GetSampleColumns().Select(c => c.Name));
        }

        [Fact]
        public void NewAssaysTakeAFreeChannelOfTheTube()
        {
            var exp = TestExperiments.Create(false);
            var det = exp.Detector_Collection[0];
            Assert.Equal(0, det.Assays[0].ChannelIndex);
            // IC already holds channel 1 of Tube1 in its own detector, yet HBV's second assay
            // still gets 1, so free channels are counted per detector.
            Assert.Equal(1, exp.Detector_Collection[1].Assays[0].ChannelIndex);
            var second = ExperimentEditor.CreateAssaybyTubeName(exp, det, "Tube1", true);
            Assert.Equal(1, second.ChannelIndex);
            Assert.Equal("HEX", second.DyeName);
            // A different tube starts again at channel 0.
            Assert.Equal(0, ExperimentEditor.CreateAssaybyTubeName(exp, det, "Tube2", false).ChannelIndex);
            det.Assays.Add(second);
            det.Assays.Add(ExperimentEditor.CreateAssaybyTubeName(exp, det, "Tube1", false));
            // Once HBV holds three Tube1 assays, a fourth request throws ApplicationException.
            Assert.Throws<ApplicationException>(() => ExperimentEditor.CreateAssaybyTubeName(exp, det, "Tube1", false));
        }

        [Fact]
        public void ReportRowsFollowThePlateAndKeepWhatWasTyped()
        {
            var exp = TestExperiments.Create();
            ExperimentEditor.PrepareSampleReports(exp);
            var rows = exp.Report.SampleReports;
            // Rows go per sample, detector and well, in plate order.
            Assert.Equal(new[] { "P1/HBV/0", "P1/IC/0", "P2/HBV/13", "P2/IC/13" }, rows.Select(r => $"{r.SampleId}/{r.DetectorName}/{r.WellIndex}"));
            rows[2].Properties.Set("Note", "ok");
            rows[2].IsPrinted = false;
            // Removing the sample from well 0 and omitting well 1 must drop every P1 row; the test
            // keeps the same list reference, so the second call must update that list.
            exp.Plate.Wells[0].SampleId = null;
            exp.Plate.Wells[1].Omit = true;
            ExperimentEditor.PrepareSampleReports(exp);
            Assert.Equal(new[] { "P2/HBV", "P2/IC" }, rows.Select(r => r.SampleId + "/" + r.DetectorName));
            // The P2 rows must keep the note and print flag typed in before the rebuild.
            Assert.Equal("ok", rows[0].Properties.Get("Note"));
            Assert.False(rows[0].IsPrinted);
            Assert.Empty(exp.Report.MeltSampleReports);
            ExperimentEditor.PrepareSampleCustom1Reports(exp);
            // Custom1 reports hold only the HBV row for P2.
            Assert.Equal(new[] { "P2/HBV" }, exp.Report.Custom1SampleReports.Select(r => r.SampleId + "/" + r.DetectorName));
        }

        [Fact]
        public void RunValidationRefusesBrokenProgramsAndWarnsOnEmptyPlate()
        {
            var exp = TestExperiments.Create(false);
            // A null instrument is accepted, and a clean run gives null Messages rather than an
            // empty array.
            var ok = ExperimentEditor.PrepareRunAndValidate(exp, null);
            Assert.True(ok.CanRun);
            Assert.Null(ok.Messages);

            exp.Plate.Wells.ForEach(w => w.Tasks.Clear());
            var warned = ExperimentEditor.PrepareRunAndValidate(exp, null);
            Assert.True(warned.CanRun);
            // An empty plate still runs, with a single warning.
            Assert.Single(warned.Messages);

            // A 120-degree step and a melt stage cut to one step make the program unrunnable,
            // giving three messages.
            exp.Run_Program.Stages[1].Steps[0].Temperature = 120;
            exp.Run_Program.Stages[2].Steps.RemoveAt(1);
            var refused = ExperimentEditor.PrepareRunAndValidate(exp, null);
            Assert.False(refused.CanRun);
            Assert.Contains("Stage 2", refused.Messages[0]);
            Assert.Equal(3, refused.Messages.Length);

            var done = TestExperiments.Create();
            // An experiment that already has readings cannot be run again.
            Assert.False(ExperimentEditor.PrepareRunAndValidate(done, null).CanRun);
        }

        [Fact]
        public void ImportedStandardsAreNumberedAcrossUsedAssays()
        {
            // Concentrations 1, 10 and 100; assay 0 holds the first two curves and assay 1 the
            // third.
            var curves = Enumerable.Range(0, 3).Select(i => new ImportedStdCurveItem { Concentration = Math.Pow(10, i) }).ToList();
            var setting = new ImportedStdCurveSetting
            {
                Assays = { new ImportedStdCurveAssay { AssayId = 0, Curves = { curves[0], curves[1] } }, new ImportedStdCurveAssay { AssayId = 1, Curves = { curves[2] } } },
                UsedAssays = { new ImportedStdCurveUsedAssay { DetectorName = "A", ImportedAssayId = -1 }, new ImportedStdCurveUsedAssay { DetectorName = "B", ImportedAssayId = 1 }, new ImportedStdCurveUsedAssay { DetectorName = "C", ImportedAssayId = 0 } },
            };
            // External well indexes follow UsedAssays order and skip A, which has no imported
            // assay (-1): B's curve is 0, then C's two curves are 1 and 2.
            Assert.Equal(0, setting.GetExWellIndex(setting.UsedAssays[1], curves[2]));
            Assert.Equal(2, setting.GetExWellIndex(setting.UsedAssays[2], curves[1]));
            Assert.Equal(-1, setting.GetExWellIndex(setting.UsedAssays[0], curves[0]));
            ImportedStdCurveItem item = null;
            ImportedStdCurveUsedAssay used = null;
            // Index 1 is the first curve of C, under assay 0.
            setting.GetImportedStdCurveAndUsedAssay(1, ref item, ref used);
            Assert.Same(curves[0], item);
            Assert.Equal("C", used.DetectorName);
            // Only indexes 0..2 exist, so index 3 gives null.
            Assert.Null(setting.GetImportedStdCurve(3));
        }
    }
}
