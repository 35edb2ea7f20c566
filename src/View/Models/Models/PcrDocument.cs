/*
 * Describes an open document and keeps the set of open documents with exactly one current
 * selection. Each PcrDocument subclass fixes its DocumentType and carries an experiment or a study
 * view model. PcrDocumentCollection subscribes to each inserted document's PropertyChanged and,
 * whenever a document's IsSelected turns true, makes it Current and clears IsSelected on the
 * others. Removing the current document hands the selection to the document now at its index, or
 * to the last one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// One open document (a tab): an experiment, a gene study or the home page. Save, SaveAs and
    /// Close are the extension methods of PcrDocumentExtension.
    /// </summary>
    public class PcrDocument : ViewModelBase
    {
        private string title, filePath;
        /// <summary>
        /// Documents are closable unless CloseAble is set to false.
        /// </summary>
        private bool isSelected, closeAble = true;
        private Control mainPage;
        private PcrPageNavigator pcrPageNavigator;

        public PcrDocument() { }

        protected PcrDocument(ExperimentViewModel experimentViewModel)
        {
            ExperimentViewModel = experimentViewModel;
        }

        /// <summary>
        /// A document built with the public constructor keeps PcrDocumentType.无效模式; each subclass
        /// overrides this value.
        /// </summary>
        public virtual PcrDocumentType DocumentType => PcrDocumentType.无效模式;

        public ExperimentViewModel ExperimentViewModel { get; protected set; }
        public GeneStudyInfoViewModel StudyViewModel { get; protected set; }
        /// <summary>
        /// Null for a study document or any document built without an ExperimentViewModel.
        /// </summary>
        public Experiment Experiment => ExperimentViewModel?.Experiment;

        public string Id { get; set; }

        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }

        public string FilePath
        {
            get { return filePath; }
            set { Set(ref filePath, value); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { Set(ref isSelected, value); }
        }

        /// <summary>Whether the instrument is running this document's experiment.</summary>
        public bool IsRunning
        {
            get
            {
                var manager = RunExperimentManager.Instance;
                // Evaluated on every read and compared by reference. Nothing in this class raises
                // a change for IsRunning, so a binding refreshes only when something else raises
                // the notification.
                return manager.IsRunning && manager.OwnerDocument == this;
            }
        }

        public bool CloseAble
        {
            get { return closeAble; }
            set { Set(ref closeAble, value); }
        }

        /// <summary>The page hosting the document: the navigator page, or the home page.</summary>
        public Control MainPage
        {
            get { return mainPage; }
            set { Set(ref mainPage, value); }
        }

        /// <summary>Page-group state of the document; null until its navigator page is built.</summary>
        public PcrPageNavigator PcrPageNavigator
        {
            get { return pcrPageNavigator; }
            set { Set(ref pcrPageNavigator, value); }
        }
    }

    public class AbsoluteDocument : PcrDocument
    {
        public AbsoluteDocument(ExperimentViewModel experimentViewModel) : base(experimentViewModel) { }
        /// <summary>
        /// AbsoluteDocument and RelativeDocument both report 定量模式, so only the runtime type tells
        /// them apart.
        /// </summary>
        public override PcrDocumentType DocumentType => PcrDocumentType.定量模式;
    }

    public class RelativeDocument : PcrDocument
    {
        public RelativeDocument(ExperimentViewModel experimentViewModel) : base(experimentViewModel) { }
        public override PcrDocumentType DocumentType => PcrDocumentType.定量模式;
    }

    public class SNPDocument : PcrDocument
    {
        public SNPDocument(ExperimentViewModel experimentViewModel) : base(experimentViewModel) { }
        public override PcrDocumentType DocumentType => PcrDocumentType.SNP模式;
    }

    public class HighResolutionDocument : PcrDocument
    {
        public HighResolutionDocument(ExperimentViewModel experimentViewModel) : base(experimentViewModel) { }
        public override PcrDocumentType DocumentType => PcrDocumentType.HRM模式;
    }

    public class GeneStudyExperPcrDocument : PcrDocument
    {
        /// <summary>
        /// A study document sets only StudyViewModel; its ExperimentViewModel and Experiment stay
        /// null.
        /// </summary>
        public GeneStudyExperPcrDocument(GeneStudyInfoViewModel studyViewModel)
        {
            StudyViewModel = studyViewModel;
        }

        public override PcrDocumentType DocumentType => PcrDocumentType.StudyWindow;
    }

    /// <summary>The open documents; Current is the selected one (selecting a document deselects the others).</summary>
    public class PcrDocumentCollection : ObservableCollection<PcrDocument>
    {
        private PcrDocument current;

        public PcrDocument Current
        {
            get { return current; }
            private set
            {
                // Setting the same document again raises no event.
                if (current == value) return;
                current = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Current)));
            }
        }

        protected override void InsertItem(int index, PcrDocument item)
        {
            // The handler is attached before Select so that later IsSelected changes of this
            // document are seen. Inserting a document that is already selected makes it Current
            // and deselects the others.
            base.InsertItem(index, item);
            item.PropertyChanged += Document_PropertyChanged;
            if (item.IsSelected) Select(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal because the index no longer points to it afterwards.
            var item = this[index];
            item.PropertyChanged -= Document_PropertyChanged;
            base.RemoveItem(index);
            if (item == Current)
            {
                Current = null;
                // Picks the document that slid into the removed index, or the new last one. With
                // A, B, C and B (index 1) removed, Min(1, 1) = 1 selects C; with C (index 2)
                // removed, Min(2, 1) = 1 selects B. When the list is empty, Count - 1 is -1,
                // ElementAtOrDefault returns null and nothing is selected. Setting IsSelected
                // raises the handler, which sets Current.
                var next = this.ElementAtOrDefault(System.Math.Min(index, Count - 1));
                if (next != null) next.IsSelected = true;
            }
        }

        protected override void ClearItems()
        {
            // Handlers are detached before the items go; the documents' own IsSelected flags are
            // left unchanged.
            foreach (var item in this) item.PropertyChanged -= Document_PropertyChanged;
            base.ClearItems();
            Current = null;
        }

        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var doc = (PcrDocument)sender;
            // Only a change to true is acted on. A document set to false by other code stays
            // Current until another document is selected.
            if (e.PropertyName == nameof(PcrDocument.IsSelected) && doc.IsSelected) Select(doc);
        }

        private void Select(PcrDocument doc)
        {
            Current = doc;
            // Setting the others to false raises the handler again, which ignores false values, so
            // Select does not recurse.
            foreach (var other in this.Where(d => d != doc && d.IsSelected).ToList()) other.IsSelected = false;
        }
    }
}
