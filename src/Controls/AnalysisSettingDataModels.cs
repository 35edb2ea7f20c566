/*
 * Holds the display models behind the analysis result grid. A row model groups well cell view
 * models, and each cell owns a list of row view models that link back to it. Row view models read
 * their Well and Experiment through that back link, so a row must be attached to a cell before
 * those properties are read. Only the displayed task types, the dyes and the two display strings
 * raise property change notifications.
 */
using System.Collections.Generic;

using System.Windows.Media;
using System.Windows.Media.Imaging;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// Groups the well cells shown on one result row. Nothing here checks or sets RowNumber;
    /// callers assign it.
    /// </summary>
    public class AnalysisResultItemModel
    {
        private List<AnalysisWellCellDspViewModel> wells = new List<AnalysisWellCellDspViewModel>();
        /// <summary>
        /// The setter replaces the whole list, so code still holding the old list no longer sees
        /// changes made through this property.
        /// </summary>
        public List<AnalysisWellCellDspViewModel> Wells { get { return wells; } set { wells = value; } }

        public int RowNumber { get; set; }

        public AnalysisResultItemModel()
        {

        }
    }



    public class AnalysisWellCellDspViewModel : ViewModelBase
    {
        /// <summary>
        /// No setter is exposed, so callers change the list through Add, Remove and Clear. Adding
        /// directly to DisplayItems skips the back link that Add sets.
        /// </summary>
        private List<AnalysisWellCellRowDspViewModel> displayItems = new List<AnalysisWellCellRowDspViewModel>();

        public List<AnalysisWellCellRowDspViewModel> DisplayItems { get { return displayItems; } }

        public AnalysisWellCellDspViewModel(Well w)
        {
            this.Well = w;
        }
        public Well Well { get; set; }
        /// <summary>
        /// The constructor does not set this. Rows read it through their back link, so it stays
        /// null until a caller assigns it.
        /// </summary>
        public Experiment Experiment { get; set; }

        private IList<AssayTaskType> _displayedTaskType = new List<AssayTaskType>();
        private IList<string> _displayedDye = new List<string>();
        public IList<AssayTaskType> DisplayedTaskType
        {
            get { return _displayedTaskType; }
            set
            {
                _displayedTaskType = value;
                OnPropertyChanged("DisplayedTaskType");
            }
        }

        public IList<string> DisplayedDyes
        {
            get { return _displayedDye; }
            set
            {
                _displayedDye = value;
                OnPropertyChanged("DisplayedDyes");
            }
        }

        /// <summary>
        /// Points the row back at this cell before storing it, so the row's Well and Experiment
        /// resolve to this cell's values. Duplicates are not checked, so adding the same row twice
        /// lists it twice.
        /// </summary>
        public void Add(AnalysisWellCellRowDspViewModel crvm)
        {
            if (crvm.AnalysisWellCellDspViewModel != this)
            {
                crvm.AnalysisWellCellDspViewModel = this;
            }
            DisplayItems.Add(crvm);
            
        }
        /// <summary>
        /// Removes only the first matching entry and leaves the row's back link pointing at this
        /// cell.
        /// </summary>
        public void Remove(AnalysisWellCellRowDspViewModel crvm)
        {
            DisplayItems.Remove(crvm);
        }
        public void Clear()
        {
            DisplayItems.Clear();
        }
    }


    public class AnalysisWellCellRowDspViewModel : ViewModelBase
    {
        public AnalysisWellCellRowDspViewModel(AnalysisWellCellDspViewModel awcdvm)
        {
            this.AnalysisWellCellDspViewModel = awcdvm;
        }
        /// <summary>
        /// With this constructor the back link stays null until Add sets it. Reading Well or
        /// Experiment before then throws a NullReferenceException.
        /// </summary>
        public AnalysisWellCellRowDspViewModel()
        {

        }

        /// <summary>
        /// A row counts as empty whenever no assay is assigned, whatever its result or melt peaks
        /// hold.
        /// </summary>
        public bool IsEmpty => Assay == null;

        public AnalysisWellCellDspViewModel AnalysisWellCellDspViewModel { get; set; }

        /// <summary>
        /// Computed on each read rather than stored, so it follows later changes to the owning
        /// cell's Experiment.
        /// </summary>
        public Experiment Experiment => this.AnalysisWellCellDspViewModel.Experiment;

        public CtWcResult AnalysisResult { get; set; }

        public MeltPeakInfo[] MeltPeaks { get; set; }

        public Well Well => this.AnalysisWellCellDspViewModel.Well;

        public Assay Assay { get; set; }

        public int DisplayIndex { get; set; }

        public BitmapImage Image { get; set; }

        private string _DisplayStringLeft;
        private string _DisplayStringRight;
        /// <summary>
        /// Only these two strings notify bound views on change. Setting Assay, Image or the colors
        /// raises no notification.
        /// </summary>
        public string DisplayStringLeft
        {
            get { return _DisplayStringLeft; }
            set
            {
                _DisplayStringLeft = value;
                OnPropertyChanged("DisplayStringLeft");
            }
        }

        public string DisplayStringRight
        {
            get { return _DisplayStringRight; }
            set
            {
                _DisplayStringRight = value;
                OnPropertyChanged("DisplayStringRight");
            }
        }

        public Color TextColor { get; set; }

        public Color TextBackColor { get; set; }
    }
}
