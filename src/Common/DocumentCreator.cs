/*
 * Builds the document object for an opened experiment or for the home screen. The
 * ExperimentViewModel overload picks a document class and page-group provider by experiment type
 * and usually adds analysis navigation buttons to the page groups. It then passes the page groups
 * and document to ControlCreator.CreateWindow. The gene-study overload follows the same steps with
 * its own provider and no buttons. A null view model or an unlisted type gives a home document
 * that cannot be closed.
 */
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.HRM;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class DocumentCreator
    {
        /// <summary>
        /// Unlike the experiment overloads, the gene-study page groups do not depend on a plate
        /// type.
        /// </summary>
        public static PcrDocument CreateDocument(GeneStudyInfoViewModel expViewModel)
        {
            var ret = new GeneStudyExperPcrDocument(expViewModel);

            var pageInfoList = new GeneStudyPageGroupProvider().GetPageGroups();
            var navigator = ControlCreator.CreateWindow<ISubMainWindowPage>(pageInfoList, ret);

            return ret;
        }

        /// <summary>
        /// Because the parameter defaults to null, calling this with no argument opens the home
        /// document.
        /// </summary>
        public static PcrDocument CreateDocument(ExperimentViewModel expViewModel = null)
        {
            if (expViewModel == null)
            {
                return createHome();
            }
            PcrDocument ret = null;
            switch (expViewModel.Experiment.Experiment_Property.ExperimentType)
            {
                case BridaRa.Models.ExperimentType.Relative:
                    ret = createRelativeDocument(expViewModel);
                    break;
                case BridaRa.Models.ExperimentType.Absolute:
                    ret = createAbsoluteDocument(expViewModel);
                    break;
                case BridaRa.Models.ExperimentType.SNP:
                    ret = createSnpDocument(expViewModel);
                    break;
                case BridaRa.Models.ExperimentType.HighResolution:
                    ret = createHighResolutionDocument(expViewModel);
                    break;
                // Any experiment type without its own case falls back to the home document.
                default:
                    ret = createHome();
                    break;
            }
            return ret;
        }

        private static PcrDocument createRelativeDocument(ExperimentViewModel expViewModel)
        {
            var document = new RelativeDocument(expViewModel);

            // The page groups depend on the plate type, and the buttons are added to them before
            // CreateWindow receives them.
            var pageInfoList = new RelativePageGroupProvider(expViewModel.Experiment.Plate.PlateType).GetPageGroups();
            new NavigateOtherButtonProvider(document).CreateAnalysisButtons(pageInfoList);
            var navigator = ControlCreator.CreateWindow<ISubMainWindowPage>(pageInfoList, document);

            return document;
        }

        private static PcrDocument createAbsoluteDocument(ExperimentViewModel expViewModel)
        {
            PcrDocument ret = new AbsoluteDocument(expViewModel);
            ICollection<PageGroup> pageInfoList = null;
            // Experiments that are not normal get measurement pages and no analysis buttons;
            // normal ones get the absolute pages plus buttons.
            if (!BridaRa.Models.ExperimentPurpose.IsNormalExperiment(expViewModel.Experiment))
            {
                pageInfoList = new MeasurementPageGroupProvider(expViewModel.Experiment.Plate.PlateType).GetPageGroups();
            }
            else
            {
                pageInfoList = new AbsolutePageGroupProvider(expViewModel.Experiment.Plate.PlateType).GetPageGroups();
                new NavigateOtherButtonProvider(ret).CreateAnalysisButtons(pageInfoList);
            }
            var navigator = ControlCreator.CreateWindow<ISubMainWindowPage>(pageInfoList, ret);

            return ret;
        }

        private static PcrDocument createHighResolutionDocument(ExperimentViewModel expViewModel)
        {
            var document = new HighResolutionDocument(expViewModel);

            var pageInfoList = new HighResolutionPageGroupProvider(expViewModel.Experiment.Plate.PlateType).GetPageGroups();

            new NavigateOtherButtonProvider(document).CreateAnalysisButtons(pageInfoList);
            var navigator = ControlCreator.CreateWindow<ISubMainWindowPage>(pageInfoList, document);

            return document;
        }

        private static PcrDocument createSnpDocument(ExperimentViewModel expViewModel)
        {
            PcrDocument ret = new SNPDocument(expViewModel);

            var pageInfoList = new SNPPageGroupProvider(expViewModel.Experiment.Plate.PlateType).GetPageGroups();
            new NavigateOtherButtonProvider(ret).CreateAnalysisButtons(pageInfoList);
            var navigator = ControlCreator.CreateWindow<ISubMainWindowPage>(pageInfoList, ret);

            return ret;
        }

        private static PcrDocument createHome()
        {
            // The home page is created from IHomePage and cast to UserControl; the cast yields
            // null if the page is not a UserControl.
            UserControl control = ControlCreator.CreateWindow<IHomePage>() as UserControl;
            PcrDocument ret = new HomeDocument(control);
            // Marked not closable so the home tab stays open.
            ret.CloseAble = false;
            return ret;
        }

        /// <summary>
        /// Reports the Home document type and shows the control passed in as its main page; the
        /// parameterless constructor leaves MainPage unset.
        /// </summary>
        class HomeDocument : PcrDocument
        {
            public override Models.Enums.PcrDocumentType DocumentType
            {
                get
                {
                    return Models.Enums.PcrDocumentType.Home;
                }
            }

            public HomeDocument() { }

            public HomeDocument(Control pageBase)
            {
                this.MainPage = pageBase;
            }
        }
    }
}
