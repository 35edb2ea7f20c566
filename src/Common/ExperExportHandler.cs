/*
 * Runs the experiment's export commands. Each opens a modal options window owned by the main
 * window. Only when that window is confirmed does it pass the chosen items and a target path to
 * the Excel or text export service. Both go through one runner, which reports the written path on
 * success, or logs the exception and shows its message.
 */
using System;
using System.IO;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>The export commands: the options window, then the export of the chosen items.</summary>
    public static class ExperExportHandler
    {
        /// <summary>cmd ExportToExcelCommand: a workbook named after the experiment, in the folder the window's folder box holds.</summary>
        public static void ExportToExcel(Experiment experiment)
        {
            var items = ExperExportHelper.GetAvailableExportTextItems(experiment);
            // Both item properties start from the same list of available items; the window changes
            // ExportItems, and a result of zero ends the command as a cancel does.
            var window = new ExperExportExcel_W { Owner = Application.Current.MainWindow, Experiment = experiment, ExportItems = items, NPOIExportItems = items };
            if (window.ShowDialog() != true || window.ExportItems == 0)
            {
                return;
            }
            var name = FileHelper.AsFileName(experiment.Experiment_Property.Name);
            // When the experiment name yields an empty file name, a yyyyMMddHHmmss timestamp names
            // the workbook instead; the path GetNotExistsFilePath returns is both the one written
            // and the one reported.
            var path = FileHelper.GetNotExistsFilePath(Path.Combine(window.txtDir.Text, (name.Length > 0 ? name : DateTime.Now.ToString("yyyyMMddHHmmss")) + ".xlsx"));
            Run(() => ExperExportToExcelService.Export(experiment, window.ExportItems, window.WellArrangeMethod, window.IsNotExportEmptyWell, path), path);
        }

        /// <summary>cmd ExportToTextCommand.</summary>
        public static void ExportToText(Experiment experiment)
        {
            var window = new ExperExportText_W { Owner = Application.Current.MainWindow, Experiment = experiment };
            if (window.ShowDialog() == true)
            {
                // The text window supplies its own export path, which is both written and
                // reported.
                Run(() => ExperExportToTextService.Export(experiment, window.ExportItems, window.ExportPath), window.ExportPath);
            }
        }

        private static void Run(Action export, string path)
        {
            try
            {
                // The success message is shown only when the export returns without throwing.
                export();
                MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("ExperExport.DoneA", path));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }
}
