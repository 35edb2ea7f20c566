/*
 * Keeps the ordered list of display rows that a detector setup view binds to, where each row pairs
 * a detector (target) with one of its assays and the rows of one detector sit next to each other.
 * The add methods build rows from a supplied detector or from a new one obtained through
 * UIServiceDataProvider, then append them or insert them after a chosen row. The delete methods
 * remove a single row or every row of a detector. After every change resetDisplayAssayIndex
 * renumbers all rows. Every row is built with the dye list of the experiment behind the wrapped
 * DetectorViewModels, so that object must be set before any add call.
 */
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class DetectorSetupHelper : object
    {
        /// <summary>
        /// Supplied once by the constructor; the experiment property reads through it, so building
        /// rows fails if it is null.
        /// </summary>
        public DetectorViewModels DetectorViewModels { get; private set; }

        /// <summary>
        /// Source of the dye collection given to every new row; the Experiment parameters of the
        /// add methods are used only to create detectors and assays.
        /// </summary>
        private Experiment experiment
        {
            get { return this.DetectorViewModels.Experiment; }
        }

        private bool editingSource = false;
        /// <summary>
        /// The collection returned by GetDataSource and edited by all add and delete methods; it is
        /// assigned only in the constructor.
        /// </summary>
        private ObservableCollection<DetectorDisplayViewModels> DetectorsList = null;

        public DetectorSetupHelper(DetectorViewModels dvm)
        {
            this.DetectorViewModels = dvm;
            try
            {
                this.editingSource = true;
                this.DetectorsList = dvm;
            }
            finally
            {
                this.editingSource = false;
            }
            // Numbers the initial rows so Index and IndexTube are valid before the first edit.
            this.resetDisplayAssayIndex();
        }

        private void DetectorsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.editingSource)
            {
                return;
            }
            var srcColl = (sender as ObservableCollection<DetectorDisplayViewModels>);
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DetectorDisplayViewModels item in e.NewItems)
                {
                    if (DetectorViewModels.Where(d => d.Detector == item.Detector).Count() == 0)
                    {
                        //src does not have this target, add it
                        DetectorViewModels.Add(item);
                    }
                    else
                    {
                        //src has target but does not have assay add the assay to the target
                        item.Detector.Assays.Add(item.Assay);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DetectorDisplayViewModels item in e.OldItems)
                {
                    //simply remove assay from target
                    item.Detector.Assays.Remove(item.Assay);
                    if(item.Detector.Assays.Count == 0)
                    {
                        //if that target has 0 assays then remove the DetectorViewModel too
                        DetectorViewModels.Remove(item);
                    }
                }
            }
            else if(e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in srcColl)
                {
                    item.Detector.Assays.Clear();
                    DetectorViewModels.Remove(item);
                }
            }
        }

        /// <summary>
        /// Returns the same instance this helper edits, so a control bound to it sees later inserts
        /// and removals.
        /// </summary>
        public ObservableCollection<DetectorDisplayViewModels> GetDataSource()
        {
            return this.DetectorsList;
        }

        /// <summary>
        /// Creates a new detector for exp, builds one row per assay and appends them all at the
        /// end. Only the first row gets names: the localized object prefix and tube prefix, each
        /// followed by the suffix 1. The new detector needs at least one assay, because
        /// detectors[0] is read.
        /// </summary>
        public List<DetectorDisplayViewModels> AddTarget(Experiment exp)
        {
            Detector target2Add = UIServiceDataProvider.GetNewDetector(exp).Detector;
            List<DetectorDisplayViewModels> detectors = this.newDetectorDisplayViewModels(target2Add);
            int i = 1;
            detectors[0].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Object") + i.ToString();
            detectors[0].TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + i.ToString();
            try
            {
                this.editingSource = false;
                foreach (DetectorDisplayViewModels item in detectors)
                {
                    DetectorsList.Add(item);
                }
            }
            finally
            {
                this.editingSource = false;
            }            
            // Renumbers the rows so the appended rows get Index values counting up from 0.
            this.resetDisplayAssayIndex();
            return detectors;
        }

        /// <summary>
        /// Like AddTarget(exp), but picks the smallest positive number whose name is free and gives
        /// that name to the first row's AssayName and AlleleDspName. ItemsSource is only read to
        /// test names; the rows go into DetectorsList. For example, if ItemsSource holds prefix1
        /// and prefix2, the loop stops at 3.
        /// </summary>
        public List<DetectorDisplayViewModels> AddRelativeOrHrmTarget(Experiment exp, List<DetectorDisplayViewModels> ItemsSource)
        {
            Detector target2Add = UIServiceDataProvider.GetNewDetector(exp).Detector;
            List<DetectorDisplayViewModels> detectors = this.newDetectorDisplayViewModels(target2Add);
            int i = 0;
            // The condition is true for every positive i, so the loop ends through the break once
            // no row in ItemsSource carries the candidate name.
            while (++i > 0)
            {
                bool bFlag = false;
                string sName = I18nHelper.GetMessage("SetupView.Target.Object") + i.ToString();
                foreach (DetectorDisplayViewModels m in ItemsSource)
                {
                    if (m.AlleleDspName == sName)
                    {
                        bFlag = true;
                        break;
                    }
                }
                if (!bFlag)
                {
                    detectors[0].AssayName = I18nHelper.GetMessage("SetupView.Target.Object") + i.ToString();
                    detectors[0].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Object") + i.ToString();
                    break;
                }
            }
            try
            {
                this.editingSource = false;
                foreach (DetectorDisplayViewModels item in detectors)
                {
                    DetectorsList.Add(item);
                }
            }
            finally
            {
                this.editingSource = false;
            }
            this.resetDisplayAssayIndex();
            return detectors;
        }

        /// <summary>
        /// Appends one row per assay of a detector the caller already has, keeping the names set
        /// when the rows were built.
        /// </summary>
        public List<DetectorDisplayViewModels> AddTarget(Detector target2Add)
        {
            List<DetectorDisplayViewModels> detectors = this.newDetectorDisplayViewModels(target2Add);
            try
            {
                this.editingSource = false;
                foreach (DetectorDisplayViewModels item in detectors)
                {
                    DetectorsList.Add(item);
                }
            }
            finally
            {
                this.editingSource = false;
            }
            this.resetDisplayAssayIndex();
            return detectors;
        }

        /// <summary>
        /// 添加 DetectorDisplayViewModels 对象，添加到选定的对象后面。addTargetIfNoExists 为 true 时，
        /// 如果 Assays 什么都没有的话添加一个新的，并返回新对象。
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="selectedItem"></param>
        /// <param name="ItemsSource"></param>
        /// <param name="addTargetIfNoExists"></param>
        /// <returns></returns>
        public DetectorDisplayViewModels AddAssay(Experiment exp
            , DetectorDisplayViewModels selectedItem, List<DetectorDisplayViewModels> ItemsSource
            , bool addTargetIfNoExists = true, bool isSNP = false)
        {

            // On an empty list this delegates to AddTarget(exp) and returns its first row, so
            // selectedItem is not read in that case.
            if (addTargetIfNoExists && this.DetectorsList.Count == 0)
            {
                return this.AddTarget(exp).First();
            }
            // Picks the last row with the same detector and tube name as selectedItem, so the new
            // assay lands at the end of that tube group. Example: with rows
            // (D1,T1),(D1,T1),(D1,T2) and the first row selected, assayModel is at index 1 and the
            // new row goes to index 2, before the T2 row. Last throws if nothing matches.
            DetectorDisplayViewModels assayModel = DetectorsList.Last(
                d => d.Detector == selectedItem.Detector && d.TubeName == selectedItem.TubeName);
            int selectedIndex = this.DetectorsList.IndexOf(assayModel);
            DetectorDisplayViewModels newTarget = this.newDetectorDisplayViewModel(exp, 
                assayModel.DetectorViewModel, assayModel.TubeName, isSNP);
            // The assay could not be created and a warning was already shown; the list is left
            // unchanged.
            if (newTarget == null)
            {
                return null;
            }
            this.DetectorsList.Insert(selectedIndex + 1, newTarget);
            this.resetDisplayAssayIndex();
            return newTarget;
        }

        /// <summary>
        /// 【相对定量时，阶段界面获取时候可以区分出来】
        /// 添加 DetectorDisplayViewModels 对象，添加到选定的对象后面，并返回新对象。
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="selectedItem"></param>
        /// <param name="ItemsSource"></param>
        /// <param name="addTargetIfNoExists"></param>
        /// <returns></returns>
        public DetectorDisplayViewModels addTubeAssay(Experiment exp
            , string tubeName , DetectorDisplayViewModels selectedItem, List<DetectorDisplayViewModels> itemsSource
            , bool addTargetIfNoExists = true, bool isSNP = false,int i = 0)
        {
            // Matches on detector alone, so the new row goes after the detector's last row
            // whatever its tube. The tube comes from the tubeName argument, and i is passed
            // through to assay creation.
            DetectorDisplayViewModels assayModel = DetectorsList.Last(
                d => d.Detector == selectedItem.Detector);
            int selectedIndex = this.DetectorsList.IndexOf(assayModel);
            DetectorDisplayViewModels newTarget = this.addDetectorDisplayViewModelWithTube(exp,
                assayModel.DetectorViewModel,tubeName, isSNP, i);
            if (newTarget == null)
            {
                return null;
            }
            this.DetectorsList.Insert(selectedIndex + 1, newTarget);
            this.resetDisplayAssayIndex();
            return newTarget;
        }

        /// <summary>
        /// 选中删除指定的 DetectorDisplayViewModels 对象（如果是基因，会把同一个基因的 DetectorDisplayViewModels 对象都删掉）
        /// </summary>
        /// <param name="selectedItem"> 被选对象 </param>
        public void DeleteTarget(DetectorDisplayViewModels selectedItem)
        {
            // Removes every row that shares selectedItem's detector, including rows in other
            // tubes; a null selection does nothing.
            if (selectedItem == null)
                return;
            // The matching rows are copied to a separate list first, because removing from
            // DetectorsList while enumerating it would throw.
            List<DetectorDisplayViewModels> list = (from d in DetectorsList where d.Detector == selectedItem.Detector select d).ToList<DetectorDisplayViewModels>();
            int index = DetectorsList.IndexOf(selectedItem);
            foreach (var item in list)
            {
                DetectorsList.Remove(item);
            }
            resetDisplayAssayIndex();
        }

        /// <summary>
        /// Removes only this row; the detector's other rows stay.
        /// </summary>
        public void DeleteAssay(DetectorDisplayViewModels selectedItem)
        {
            if (selectedItem == null)
                return;
            DetectorsList.Remove(selectedItem);
            resetDisplayAssayIndex();
        }

        private ObservableCollection<DetectorDisplayViewModels> createDataSource(List<DetectorDisplayViewModels> detectors)
        {
            ObservableCollection<DetectorDisplayViewModels> ret = new ObservableCollection<DetectorDisplayViewModels>();
            foreach (DetectorDisplayViewModels item in detectors)
            {
                ret.Add(item);
            }
            return ret;
        }

        /// <summary>
        /// Walks the rows in order. Index restarts at 0 whenever the detector differs from the
        /// previous row's. IndexTube restarts at 0 whenever the tube name differs from the previous
        /// row's. Example: (D1,T1),(D1,T1),(D1,T2),(D2,T1) gives Index 0,1,2,0 and IndexTube
        /// 0,1,0,0. Counting depends on a detector's rows being adjacent.
        /// </summary>
        private void resetDisplayAssayIndex()
        {
            int assayIndex = 0;
            int tubeIndex = 0;
            Detector curDetector = null;
            string tubeName = null;
            for (int i = 0; i < DetectorsList.Count; i++)
            {
                DetectorDisplayViewModels curRow = DetectorsList[i];
                if (curRow.Detector != curDetector)
                {
                    assayIndex = 0;
                    // Clearing the tube name makes IndexTube restart at a new detector even when
                    // its first tube has the same name as the previous row's.
                    tubeName = null;
                }
                curRow.Index = assayIndex++;
                if (curRow.TubeName != tubeName)
                {
                    tubeIndex = 0;
                }
                curRow.IndexTube = tubeIndex++;
                curDetector = curRow.Detector;
                tubeName = curRow.TubeName;
            }
        }

        private void resetDisplayAssayIndex2()
        {
            Detector curDetector = null;
            int assayIndex = 0;
            for (int i = 0; i < this.DetectorViewModels.Count; i++)
            {
                DetectorDisplayViewModels curRow = this.DetectorViewModels[i];
                if (curDetector == null || curDetector == curRow.Detector)
                    curRow.Index = assayIndex++;
                else
                {
                    assayIndex = 0;
                    curRow.Index = assayIndex++;
                }
                curDetector = curRow.Detector;
            }
        }

        /// <summary>
        /// Wraps det in one DetectorViewModel shared by all the returned rows, one row per assay in
        /// det.Assays order; the rows are returned but not added to the list.
        /// </summary>
        public List<DetectorDisplayViewModels> newDetectorDisplayViewModels(Detector det)
        {
            List<DetectorDisplayViewModels> res = new List<DetectorDisplayViewModels>();
            DetectorViewModel dvm = new DetectorViewModel(det);
            for (int i = 0; i < dvm.Assays.Count; i++)
            {
                DetectorDisplayViewModels newvm = new DetectorDisplayViewModels(experiment.Dye_Collection.ToList()
                    , dvm, det.Assays[i]);
                res.Add(newvm);
            }
            return res;
        }

        /// <summary>
        /// Asks ExperimentEditor for a new assay in tubeName and wraps it in a row; SNP rows are
        /// read-only and other rows are editable.
        /// </summary>
        private DetectorDisplayViewModels newDetectorDisplayViewModel(Experiment exp, DetectorViewModel dvm, string tubeName, bool isSNP)
        {
            try
            {
                Assay assay = ExperimentEditor.CreateAssaybyTubeName(exp, dvm.Detector, tubeName, isSNP);
                DetectorDisplayViewModels detailvm = new DetectorDisplayViewModels(experiment.Dye_Collection.ToList(), dvm, assay);
                //传出参数赋值，决定是否可读取
                if (isSNP)
                {
                    detailvm.IsReadOnly = true;
                }
                else
                {
                    detailvm.IsReadOnly = false;
                }
                return detailvm;
            }
            catch (System.ApplicationException ex)
            {
                // An ApplicationException becomes a warning box and a null return, which AddAssay
                // treats as nothing to insert; other exceptions propagate.
                MsgBox.ShowWarning(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates an assay through CreateAssayWithTube, then gives the row the first numbered
        /// display name not already used as an assay name on the detector. SNP rows use the
        /// allelic-gene prefix, others the object prefix. Example: existing names prefix1 and
        /// prefix2 give prefix3.
        /// </summary>
        private DetectorDisplayViewModels addDetectorDisplayViewModelWithTube(Experiment exp, DetectorViewModel dvm, string tubeName, bool isSNP, int i)
        {
            List<DetectorDisplayViewModels> detailvms = new List<DetectorDisplayViewModels>();
            try
            {
                // The names are copied into a list before the new assay is created, so the list
                // holds only names present at that point.
                List<string> selectOtherAssayName = dvm.Detector.Assays.Select(x => x.Name).ToList();
                Assay assay = new Assay();
                assay = ExperimentEditor.CreateAssayWithTube(exp, dvm.Detector, tubeName, isSNP, i);
                DetectorDisplayViewModels detailvm = new DetectorDisplayViewModels(experiment.Dye_Collection.ToList(), dvm, assay);
                if (isSNP)
                {
                    for (int j = 0; ++j > 0;)
                    {
                        detailvm.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.AllelicGene") + j.ToString();
                        if (!selectOtherAssayName.Contains(detailvm.AlleleDspName))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    for (int j = 0; ++j > 0;)
                    {
                        detailvm.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Object") + j.ToString();
                        if (!selectOtherAssayName.Contains(detailvm.AlleleDspName))
                        {
                            break;
                        }
                    }

                }
                return detailvm;
            }
            catch (System.ApplicationException ex)
            {
                // As in newDetectorDisplayViewModel, a failed creation shows the message and
                // returns null, and addTubeAssay then inserts nothing.
                MsgBox.ShowWarning(ex.Message);
                return null;
            }
        }

        private int nextVaildChannel(Detector det)
        {
            int res = -1;
            for (int i = 0; i < DyeHelper.UsedDyes.Max(d => d.Channel); i++)
            {
                if (!det.Assays.Any(a => a.Dye.Channel == i + 1))
                {
                    res = i + 1;
                    break;
                }
            }
            return res;
        }

    }
}
