using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.CustomReport201604
{
    public class KitResult
    {
        public string KitName { get; set; }
        /// <summary>Null while the kit has no result for the sample.</summary>
        public KitGeneResult Result { get; set; }
    }

    public class KitGeneResult
    {
        public string GeneType { get; set; }
    }

    public static class Custom1ReportKitResultHelper
    {
        /// <summary>
        /// One result per kit (target) on the sample's wells: the genotype call in SNP experiments; otherwise positive when an
        /// assay has a Ct that is not judged negative, else the negative text when one is judged negative.
        /// </summary>
        public static IEnumerable<KitResult> GetCachedSampleKitResults(Experiment experiment, string sampleId)
        {
            var wells = experiment.Plate.Wells.Where(w => !w.Omit && w.SampleId == sampleId).ToList();
            var results = new List<KitResult>();
            foreach (var name in wells.SelectMany(w => w.Tasks).Select(t => t.DetectorName).Distinct())
            {
                var first = wells.First(w => w.Tasks.Any(t => t.DetectorName == name));
                var row = new SampleReport(experiment, new ExperReportItem { SampleId = sampleId, DetectorName = name, WellIndex = first.WellIndex },
                    experiment.Report.Custom1Setting);
                string gene;
                if (experiment.Experiment_Property.ExperimentType == ExperimentType.SNP)
                {
                    gene = row.GetValue(KnownColumns.Genotype) as string;
                }
                else if (row.AqTestItems.Any(a => a.Ct != null && !a.IsNegative))
                {
                    gene = I18nHelper.GetMessage("Report.Positive");
                }
                else
                {
                    gene = row.AqTestItems.FirstOrDefault(a => a.IsNegative)?.NegativeText;
                }
                results.Add(new KitResult { KitName = name, Result = gene == null ? null : new KitGeneResult { GeneType = gene } });
            }
            return results;
        }
    }
}
