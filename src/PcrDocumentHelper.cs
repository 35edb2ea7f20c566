/*
 * Opens a PcrDocument for either an Experiment or a GeneStudyInfo and registers it in
 * AppCommon.PcrDocuments. Both public overloads wrap the matching factory in a delegate, so the
 * shared _OpenPcrDocument can check the open-document limit before any document is built. Each
 * factory creates the view model, builds the document through DocumentCreator, sets Title and Id
 * from the source name, then runs PcrDocumentInitializer. The document is added to the collection
 * afterwards and, if requested, selected.
 */
using PellaRa.BridaRa;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using System;

namespace PellaRa.BridaRa.View.UI
{
    public static class PcrDocumentHelper
    {
        public static PcrDocument OpenPcrDocument(GeneStudyInfo exper, bool active = true)
        {
            return _OpenPcrDocument(new Func<PcrDocument>(() => { return CreatePcrDocument(exper); }), active);
        }
        public static PcrDocument OpenPcrDocument(Experiment exp, bool active = true)
        {
            return _OpenPcrDocument(new Func<PcrDocument>(() => { return CreatePcrDocument(exp); }), active);
        }

        private static PcrDocument _OpenPcrDocument(Func<PcrDocument> createDoc, bool active = true)
        {
            // The check runs before createDoc, so nothing is built when the request is refused. It
            // refuses only when the count is strictly greater than UIConsts.MaxAvailableDocuments:
            // with a limit of 10 and 10 documents open, an 11th is still added.
            if (AppCommon.PcrDocuments.Count > UIConsts.MaxAvailableDocuments)
            {
                return null;
            }
            PcrDocument pcrdoc = createDoc();
            // A null from the factory, for an unsupported experiment type, is returned to the
            // caller without touching the collection.
            if (pcrdoc != null)
            {
                AppCommon.PcrDocuments.Add(pcrdoc);
                if (active)
                {
                    // Selection is set only after the document is in the collection.
                    pcrdoc.IsSelected = true;
                }
            }
            return pcrdoc;
        }
        private static PcrDocument CreatePcrDocument(Experiment exp)
        {
            // Any experiment type not listed in the switch stays 无效模式 and produces no document.
            PcrDocumentType documentType = PcrDocumentType.无效模式;
            switch (exp.Experiment_Property.ExperimentType)
            {
                case ExperimentType.Qpcr:
                    documentType = PcrDocumentType.定量模式;
                    break;
                case ExperimentType.Qpcr_Academic:
                    documentType = PcrDocumentType.学术定量模式;
                    break;
                case ExperimentType.Snp:
                    documentType = PcrDocumentType.SNP模式;
                    break;
                case ExperimentType.Melting:
                    documentType = PcrDocumentType.HRM模式;
                    break;
            }
            if (documentType != PcrDocumentType.无效模式)
            {
                ExperimentViewModel expModel = new ExperimentViewModel(exp);
                PcrDocument pcrdoc = DocumentCreator.CreateDocument(expModel);
                pcrdoc.Title = exp.Experiment_Property.Name;
                // Id is copied from Title, so two experiments with the same name get the same Id.
                pcrdoc.Id = pcrdoc.Title;

                // This runs before _OpenPcrDocument adds the document to AppCommon.PcrDocuments.
                PcrDocumentInitializer.Initialize(pcrdoc);

                return pcrdoc;
            }
            else
                return null;
        }

        private static PcrDocument CreatePcrDocument(GeneStudyInfo exper)
        {
            // Unlike the Experiment overload, this one has no type check, so a document is built
            // for every study passed in.
            GeneStudyInfoViewModel expModel = new GeneStudyInfoViewModel(exper);
            PcrDocument pcrdoc = DocumentCreator.CreateDocument(expModel);
            pcrdoc.Title = exper.StudyName;
            pcrdoc.Id = pcrdoc.Title;

            PcrDocumentInitializer.Initialize(pcrdoc);

            return pcrdoc;
        }

    }

}
