/*
 * Lists templates for and prints the kit result report by passing the fixed type
 * Custom12016_Report to the shared report helpers.
 */
using System.Collections.Generic;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.Services.CustomReport201604
{
    /// <summary>The custom (kit result) report: its templates and its printing.</summary>
    public static class Custom1ReportHelper
    {
        public static IEnumerable<string> GetTemplateNames(Experiment experiment, ref string currentTemplateName)
        {
            // Passed by ref, so the helper can overwrite the caller's current template name.
            return ReportConfigHelper.GetTemplateNames(ReportType.Custom12016_Report, ref currentTemplateName);
        }

        public static void Print(Experiment experiment, string template, bool preview)
        {
            InspectionSheetHelper.Print(experiment, template, preview, ReportType.Custom12016_Report);
        }
    }
}
