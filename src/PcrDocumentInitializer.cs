/*
 * Prepares a newly created document by setting up its navigation pages and linking changes to its
 * analysis settings to a notice on the main window. Android and 多重 documents, and documents
 * without an ExperimentViewModel, are left untouched.
 */
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public class PcrDocumentInitializer
    {
        public static void Initialize(PcrDocument doc)
        {
            if (doc.DocumentType == PcrDocumentType.Android模式) return;

            if (doc.DocumentType == PcrDocumentType.多重模式) return;

            // Study documents have no experiment pages or analysis settings to control.
            if (doc.ExperimentViewModel == null) return;

            // Page control and the subscription below run only for documents that passed the three
            // checks above.
            PcrNavigateController.ControlPagesWhenDocumentLoaded(doc);
           
            doc.ExperimentViewModel.AnalysisSettingInfoModel.OnSettingChanged += AnalysisSettingInfoModel_OnSettingChanged;
        }

        static void AnalysisSettingInfoModel_OnSettingChanged(object sender, ChangedEventArgs<bool> e)
        {
            var window = Application.Current.MainWindow as UI.IMainWindow;
            // A true value shows the settings-changed notice on the main window; false clears it.
            if (e.NewValue)
            {
                window.SetAnalysisSettingChangedMsg();
            }
            else
            {
                window.ClearAnalysisSettingChangedMsg();
            }
        }
    }
}
