/*
 * Exercises the document-page rules without any window: sample ID ranges from SampleHelper, well
 * task edits and block moves from WellTaskEditor, and RQ pooled across experiments by
 * GeneStudyAnalyzer. NewAssay and StudyExperiment build the small detector, assay and experiment
 * graphs that these services are given.
 */
using System;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    /// <summary>The WPF-free rules behind the document pages: sample ID ranges, plate well edits, gene-study RQ.</summary>
    public class PagesTests
    {
        /// <summary>
        /// The trailing digits are counted up and keep their width while it fits: S009 gives S010
        /// and S011, 99 grows to 100, and an ID with no digits gets 1, 2 and so on appended.
        /// </summary>
        [Theory]
        [InlineData("S009", 3, "S009,S010,S011")]
        [InlineData("99", 2, "99,100")]
        [InlineData("Blood", 2, "Blood1,Blood2")]
        public void SampleRange_CountsUpTheTrailingNumber(string start, int count, string expected)
        {
            Assert.Equal(expected.Split(','), SampleHelper.GenerateSampleId(start, count));
        }

        /// <summary>
        /// Each assay gets its own detector and is linked both ways, so code that walks from a
        /// detector to its assays finds it; the assay shares the detector's name and its dye text
        /// is D plus the channel.
        /// </summary>
        private static Assay NewAssay(string detector, int channel)
        {
            var d = new Detector { Name = detector };
            var a = new Assay { Name = detector, Detector = d, ChannelIndex = channel, DyeName = "D" + channel };
            d.Assays.Add(a);
            return a;
        }

        [Fact]
        public void WellTask_IsAddedInItsTargetGroupUpdatedAndRemovedWithTheGroup()
        {
            var well = new Well(0);
            var a = NewAssay("HBV", 0);
            WellTaskEditor.SetAssayTask(well, a, AssayTaskType.Standard, 100);
            // Setting the same assay again updates its task in place, so the well still has one
            // group with one task, now holding 1000.
            WellTaskEditor.SetAssayTask(well, a, AssayTaskType.Standard, 1000);
            var task = Assert.Single(Assert.Single(well.Tasks).AssayTasks);
            Assert.Equal("HBV", well.Tasks[0].DetectorName);
            Assert.Equal(1000, task.KnownConcentration);
            // Removing the group's only assay task also removes the HBV group itself.
            WellTaskEditor.RemoveAssayTask(well, a);
            Assert.Empty(well.Tasks);
        }

        [Fact]
        public void MoveWells_ShiftsTheBlockAndEmptiesWhatItLeaves_OffThePlateChangesNothing()
        {
            var plate = new Plate(PlateType.Pt96);
            var a = NewAssay("HBV", 0);
            WellTaskEditor.SetAssayTask(plate.Wells[0], a, AssayTaskType.Unknown, 0);
            plate.Wells[0].SampleId = "S1";
            plate.Wells[1].SampleId = "S2";
            // On the 12-column 96-well plate, a shift of one row and one column moves well 0 to 13
            // and well 1 to 14, with their samples and tasks, and empties the wells left behind.
            Assert.True(WellTaskEditor.MoveWells(plate, new[] { 0, 1 }, 1, 1));
            Assert.Equal("S1", plate.Wells[13].SampleId);
            Assert.Single(plate.Wells[13].Tasks);
            Assert.Equal("S2", plate.Wells[14].SampleId);
            Assert.Null(plate.Wells[0].SampleId);
            Assert.Empty(plate.Wells[0].Tasks);
            // Two steps back from well 13 would leave the plate, so the call returns false and
            // moves nothing.
            Assert.False(WellTaskEditor.MoveWells(plate, new[] { 13 }, -2, 0));
            Assert.Equal("S1", plate.Wells[13].SampleId);
        }

        /// <summary>An experiment with target T (channel 0) and control C (channel 1) in one well per sample.</summary>
        private static Experiment StudyExperiment(params (string sample, double t, double c)[] wells)
        {
            var exp = new Experiment();
            var t = NewAssay("T", 0);
            var c = NewAssay("C", 1);
            exp.Detector_Collection.Add(t.Detector);
            exp.Detector_Collection.Add(c.Detector);
            // Well i takes the i-th tuple. A sample is added once per distinct ID, and both assays
            // get an Unknown task with the tuple's Ct on channels 0 and 1.
            for (short i = 0; i < wells.Length; i++)
            {
                var well = exp.Plate.Wells[i];
                well.SampleId = wells[i].sample;
                if (!exp.Sample_Collection.Any(s => s.SampleId == well.SampleId)) exp.Sample_Collection.Add(new Sample(well.SampleId));
                WellTaskEditor.SetAssayTask(well, t, AssayTaskType.Unknown, 0);
                WellTaskEditor.SetAssayTask(well, c, AssayTaskType.Unknown, 0);
                exp.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = i, ChannelIndex = 0, Ct = wells[i].t });
                exp.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = i, ChannelIndex = 1, Ct = wells[i].c });
            }
            return exp;
        }

        [Fact]
        public void GeneStudy_PoolsTheReplicatesOfAllExperimentsIntoOneRq()
        {
            var study = new GeneStudyInfo();
            study.RqSetting.Algorithm = RqAnalysisAlgorithm.DeltaDeltaCt;
            study.RqSetting.ReferenceSampleId = "R";
            study.RqSetting.EndogenousControlDetectors = new[] { "C" };
            var experiments = new[] { StudyExperiment(("R", 26, 20), ("S1", 23, 20)), StudyExperiment(("S1", 24, 20)) };

            var merged = GeneStudyAnalyzer.Analyze(study, experiments);

            // S1 appears in both experiments but is held only once in the merged experiment, which
            // lists detectors T then C.
            Assert.Equal(new[] { "T", "C" }, study.MergedExperiment.Detectors.Select(d => d.Name));
            Assert.Equal(new[] { "R", "S1" }, study.MergedExperiment.Samples.Select(s => s.SampleId));
            // ΔCt is target minus control. R gives 26 − 20 = 6, and S1's replicates from both
            // experiments, 3 and 4, pool to 3.5. So ΔΔCt is 3.5 − 6 = −2.5, RQ is 2^2.5 ≈ 5.66,
            // and the pooled well count is 2.
            var s1 = merged.Analysis.Result.RqResult.SdResults.Single(r => r.SampleId == "S1" && r.DetectorName == "T");
            Assert.Equal(-2.5, s1.DeltaDeltaCt.Value, 6);
            Assert.Equal(Math.Pow(2, 2.5), s1.Avg, 6);
            Assert.Equal(2, merged.Analysis.Result.ScResults.Single(r => r.SampleId == "S1" && r.DetectorName == "T").WellCount);

            // A reference sample that no experiment holds makes Analyze throw
            // ApplicationException.
            study.RqSetting.ReferenceSampleId = "X";
            Assert.Throws<ApplicationException>(() => GeneStudyAnalyzer.Analyze(study, experiments));
        }
    }
}
