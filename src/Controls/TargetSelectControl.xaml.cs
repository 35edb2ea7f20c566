/*
 * Shows an experiment's detector/assay pairs in a grid as one row per detector, each row with a
 * tri-state check, a task type and a quantity, and reports row edits to the host through three
 * events. InitDataBind builds the rows from a DetectorViewModels collection, keeps them in step
 * with it, and builds the task-type combo column in code. Two flags stop re-entry: fireEvents
 * mutes the row handler while the public Set methods write rows, and IsMainChanging mutes the
 * assay handler while a row pushes its check down to its assays. Checking a row checks all its
 * assays, and checking an assay recomputes its row's check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Commons;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;


namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// TargetSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class TargetSelectControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken from the bound model in InitDataBind and used for the concentration unit, new rows
        /// and the available task types; it is null until then.
        /// </summary>
        private Experiment experiment;
        /// <summary>
        /// Kept so that a later InitDataBind can detach the handler from the previously observed
        /// model.
        /// </summary>
        private DetectorViewModels boundDetectors;

        /// <summary>
        /// True while a public Set method writes to a row, so tm_PropertyChanged returns early and
        /// programmatic writes raise none of the three events.
        /// </summary>
        private bool fireEvents = false;
        
        public delegate void DetectorChanged(DetectorSelectViewModel changedDetector);
        public delegate void TargetChanged(TargetSelectViewModel changedTarget);
        /// <summary>
        /// The three events are raised from row changes made through the grid bindings, and the
        /// check event also from assay check changes.
        /// </summary>
        public event DetectorChanged OnTargetTaskChanged;
        public event DetectorChanged OnTargetQuantityChanged;
        public event DetectorChanged OnTargetCheckChanged;
       
        /// <summary>
        /// True while a row's check value is copied to its assays, so asvm_PropertyChanged does not
        /// recompute the row from a half-updated assay list.
        /// </summary>
        private bool IsMainChanging = false;
        public TargetSelectControl()
        {
            InitializeComponent();
            // Because the handler is attached before binding, initConcentration's selection writes
            // the resolved unit back, e.g. a stored unit missing from the list is replaced by the
            // first unit.
            cmbConcentrationUnit.SelectionChanged += cmbConcentrationUnit_SelectionChanged;
        }

        /// <summary>
        /// Grid source: one row per distinct Detector, each holding one assay view model per bound
        /// display item with that detector.
        /// </summary>
        public ObservableCollection<DetectorSelectViewModel> DetectorList = new ObservableCollection<DetectorSelectViewModel>();

        public void InitDataBind(DetectorViewModels dm)
        {
            DetectorList.Clear();
            experiment = dm.Experiment;
            // experiment must be set before this call, before addItemToCurrentList and before
            // setTaskTypeDataTemplate, since all three read it.
            initConcentration();

            foreach (DetectorDisplayViewModels dvm in dm)
            {
                var detectorInfo = addItemToCurrentList(dvm);
            }
            // Later Add and Remove changes on dm keep the rows in step; Reset, Replace and Move
            // are ignored. Each call detaches the handler from the previously bound model first.
            if (boundDetectors != null)
            {
                boundDetectors.CollectionChanged -= dm_CollectionChanged;
            }
            boundDetectors = dm;
            dm.CollectionChanged += dm_CollectionChanged;
            // Rebuilt on every bind because the combo's choices depend on the current experiment.
            setTaskTypeDataTemplate();
            dg_target.ItemsSource = DetectorList;
        }
        private void initConcentration()
        {
            string concentrationUnit = experiment.Experiment_Property.ConcentrationUnit;
            // Units come from a comma-separated localized message, e.g. a three-part string yields
            // three combo items.
            string str = I18nHelper.GetMessage("ConcentrationUnits");
            var units = str.Split(',');
            cmbConcentrationUnit.ItemsSource = units;
            // A null stored unit selects the second item; a stored unit not found by exact string
            // match selects the first.
            if (concentrationUnit == null)
                cmbConcentrationUnit.SelectedIndex = 1;
            else
            {
                if (units.Contains(concentrationUnit))
                {
                    cmbConcentrationUnit.SelectedItem = concentrationUnit;
                }
                else
                {
                    cmbConcentrationUnit.SelectedIndex = 0;
                }
            }
        }
        private void cmbConcentrationUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Index -1 means the selection was cleared; a null experiment means nothing is bound
            // yet.
            if (cmbConcentrationUnit.SelectedIndex == -1 || experiment == null)
            {
                return;
            }
            else
            {
                var str = cmbConcentrationUnit.SelectedItem as string;
                experiment.Experiment_Property.ConcentrationUnit = str;
            }
        }
        /// <summary>
        /// Groups by comparing Detector with ==: a new detector gets a new row with one assay, a
        /// known one gets the assay appended, e.g. items with detectors A, A, B give two rows, A
        /// holding two assays. Returns the affected row.
        /// </summary>
        private DetectorSelectViewModel addItemToCurrentList(DetectorDisplayViewModels item)
        {
            var tarList = DetectorList.FirstOrDefault(d => d.Detector == item.Detector);
            DetectorSelectViewModel vm;
            if (tarList == null)
            {
                var su = new AssaySelectViewModel(item);
                su.PropertyChanged += asvm_PropertyChanged;
                var assayList = new List<AssaySelectViewModel>() { su };
                vm = new DetectorSelectViewModel(experiment, assayList);
                vm.PropertyChanged += tm_PropertyChanged;
                DetectorList.Add(vm);
            }
            else
            {
                var su = new AssaySelectViewModel(item);
                su.PropertyChanged += asvm_PropertyChanged;
                tarList.AddAssay(su);
                vm = tarList;
            }
            return vm;
        }

        private void removeItemFromCurrentList(DetectorDisplayViewModels item)
        {
            var tarList = DetectorList.FirstOrDefault(d => d.Detector == item.Detector);
            if (tarList == null) return;
            // First throws InvalidOperationException if no assay in the row matches the removed
            // item.
            var assay = tarList.AssayList.First(a => a.Assay.Assay.AreEqual(item.Assay));
            tarList.AssayList.Remove(assay);
            // A row is dropped once its last assay is gone.
            if (tarList.AssayList.Count == 0)
            {
                DetectorList.Remove(tarList);
            }
        }


        private void dm_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Added items go through the same grouping as the initial bind.
                foreach (DetectorDisplayViewModels dvm in e.NewItems)
                {
                    var detectorInfo = addItemToCurrentList(dvm);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DetectorDisplayViewModels dvm in e.OldItems)
                {
                    removeItemFromCurrentList(dvm);
                }
            }
        }
        /// <summary>
        /// Negative quantities are ignored, while zero is accepted. Setting a quantity also
        /// switches the row to StandCurve, and neither change raises events because fireEvents is
        /// set.
        /// </summary>
        public void SetItemQuantity(DetectorSelectViewModel dsvm, double q)
        {
            try
            {
                fireEvents = true;
                if (q < 0)
                {
                    return;
                }

                if (dsvm.TaskType != AssayTaskType.StandCurve)
                {
                    dsvm.TaskType = AssayTaskType.StandCurve;
                }
                dsvm.Quantity = q;
            }
            finally
            {
                fireEvents = false;
            }
        }
        /// <summary>
        /// A null check marks the row indeterminate and leaves its assays unchanged; true or false
        /// is copied to every assay under IsMainChanging, so the assay handler does not recurse.
        /// </summary>
        public void SetItemCheckStatus(DetectorSelectViewModel dsvm, bool? check)
        {
            try
            {
                fireEvents = true;
                if (dsvm == null)
                {
                    return;
                }
                dsvm.IsChecked = check;
                if (check != null)
                {
                    //check sub well
                    try
                    {
                        IsMainChanging = true;
                        checkAssays(dsvm.AssayList, dsvm.IsChecked.Value);
                    }
                    finally
                    {
                        IsMainChanging = false;
                    }
                }
            }
            finally
            {
                fireEvents = false;
            }
        }
        /// <summary>
        /// Acts on the grid's selected row only, does nothing without a selection, and unlike
        /// SetItemCheckStatus does not cascade to assays.
        /// </summary>
        public void SetCurrentCheckStatus(bool? check)
        {
            try
            {
                fireEvents = true;
                if (SelectTarget == null)
                {
                    return;
                }
                SelectTarget.IsChecked = check;
            }
            finally
            {
                fireEvents = false;
            }
        }
        /// <summary>
        /// Sets the task type without raising OnTargetTaskChanged; a null row is ignored.
        /// </summary>
        public void SetItemType(DetectorSelectViewModel dsvm, AssayTaskType type)
        {
            try
            {
                fireEvents = true;
                if (dsvm == null)
                {
                    return;
                }
                dsvm.TaskType = type;

            }
            finally
            {
                fireEvents = false;
            }
        }
        /// <summary>
        /// Same as SetItemType but applied to the grid's selected row.
        /// </summary>
        public void SetCurrentType(AssayTaskType type)
        {
            try
            {
                fireEvents = true;
                if (SelectTarget == null)
                {
                    return;
                }
                SelectTarget.TaskType = type;

            }
            finally
            {
                fireEvents = false;
            }
        }
        /// <summary>
        /// Same behaviour as SetItemType.
        /// </summary>
        public void SetTaskType(DetectorSelectViewModel tsvm, AssayTaskType type)
        {
            try
            {
                fireEvents = true;
                if (tsvm == null)
                {
                    return;
                }
                 tsvm.TaskType = type;
               
            }
            finally
            {
                fireEvents = false;
            }
        }

        /// <summary>
        /// Recomputes the parent row's check from its assays: all true gives true, all false gives
        /// false, any mix such as [true, false] gives null.
        /// </summary>
        private void asvm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsMainChanging)
            {
                return;
            }
            var asvm = sender as AssaySelectViewModel;
            if (e.PropertyName == "IsChecked")
            {
                // This reads the row's check before it is recomputed below, so an unchecked row
                // still typed Unknown is moved to Standard on the first assay change.
                if (asvm.DetectorSelectViewModel.IsChecked == false && asvm.DetectorSelectViewModel.TaskType == AssayTaskType.Unknown)
                {
                    SetItemType(asvm.DetectorSelectViewModel, AssayTaskType.Standard);
                }
                if (asvm.DetectorSelectViewModel.AssayList.All(a => a.IsChecked == true))
                {
                    SetItemCheckStatus(asvm.DetectorSelectViewModel, true);
                }
                else if (asvm.DetectorSelectViewModel.AssayList.All(a => a.IsChecked == false))
                {
                    SetItemCheckStatus(asvm.DetectorSelectViewModel, false);
                }
                else
                {
                    SetItemCheckStatus(asvm.DetectorSelectViewModel, null);
                }
                // The assay-level check handler fires the event only when the host has subscribed.
                if (OnTargetCheckChanged != null)
                {
                    OnTargetCheckChanged.Invoke(asvm.DetectorSelectViewModel);
                }
            }
        }
        /// <summary>
        /// Reached for user edits via the grid bindings; changes made by the Set methods are
        /// dropped by the fireEvents guard.
        /// </summary>
        private void tm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (fireEvents)
            {
                return;
            }
            DetectorSelectViewModel tvm = (DetectorSelectViewModel)sender;
            if (e.PropertyName == "IsChecked")
            {
                // An indeterminate row check has no single value to copy down, so it changes
                // nothing and raises no event.
                if (tvm.IsChecked != null)
                {
                    //check sub well
                    try
                    {
                        IsMainChanging = true;
                        checkAssays(tvm.AssayList, tvm.IsChecked.Value);
                        // The event is raised while IsMainChanging is still true, so assay changes
                        // made by a host handler here do not update the row.
                        if (OnTargetCheckChanged != null)
                        {
                            OnTargetCheckChanged.Invoke(tvm);
                        }
                    }
                    finally
                    {
                        IsMainChanging = false;
                    }
                }
            }
            else if (e.PropertyName == "TaskType")
            {
                if (OnTargetTaskChanged != null)
                {
                    OnTargetTaskChanged.Invoke(tvm);
                }
            }
            else if (e.PropertyName == "Quantity")
            {
                if (OnTargetQuantityChanged != null)
                {
                    OnTargetQuantityChanged.Invoke(tvm);
                }
            }
        }
        /// <summary>
        /// Each assignment may raise the assay's PropertyChanged; callers set IsMainChanging first
        /// to mute it.
        /// </summary>
        private void checkAssays(ObservableCollection<AssaySelectViewModel> assayList, bool check)
        {
            foreach (var assay in assayList)
            {
                assay.IsChecked = check;
            }
        }
        private void dg_target_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Null when nothing is selected or the selection is not a row view model.
        /// </summary>
        private DetectorSelectViewModel SelectTarget
        {
            get { return dg_target.SelectedItem as DetectorSelectViewModel; }
        }

        private void dg_target_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Maps each task type available for the experiment to its icon; Dictionary.Add throws
        /// ArgumentException if a type repeats.
        /// </summary>
        private Dictionary<AssayTaskType, BitmapImage> getTaskList()
        {
            var list = new Dictionary<AssayTaskType, BitmapImage>();
            var types = ExperimentEditor.GetAvailableTaskTypes(experiment);
            foreach (AssayTaskType type in types)
            {
                BitmapImage image = TaskHelper.GetImage(type);
                list.Add(type, image);
            }
            return list;
        }
        /// <summary>
        /// Builds the per-cell combo for the task column and installs it on the second grid column,
        /// which must be a DataGridTemplateColumn or the cast throws.
        /// </summary>
        private void setTaskTypeDataTemplate()
        {
            DataTemplate _dataTemplate = new DataTemplate();
            var _dataTemplateFactory = new FrameworkElementFactory(typeof(ComboBox));
            _dataTemplateFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty,
                System.Windows.Media.Brushes.Black);
            var _dataBinding = new Binding();
            _dataBinding.Path = new System.Windows.PropertyPath("TaskType");
            // Two-way with the PropertyChanged trigger, so picking a type writes the row at once
            // and reaches OnTargetTaskChanged through tm_PropertyChanged.
            _dataBinding.Mode = BindingMode.TwoWay;
            _dataBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            _dataTemplateFactory.SetBinding(Selector.SelectedValueProperty, _dataBinding);
            Binding _dataBinding2 = new Binding();
            _dataBinding2.Path = new System.Windows.PropertyPath("IsTaskEdit");
            _dataTemplateFactory.SetBinding(IsEnabledProperty, _dataBinding2);
            // The items are the dictionary's KeyValuePairs, so the selected value is the pair's
            // Key, the AssayTaskType.
            _dataTemplateFactory.SetValue(Selector.SelectedValuePathProperty, "Key");

            var _itemsSourceDataTemplate = (DataTemplate)this.FindResource("cmbItemDataTemplate");
            _dataTemplateFactory.SetValue(ItemsControl.ItemTemplateProperty, _itemsSourceDataTemplate);
            // One dictionary instance is shared as the items source by every cell's combo.
            _dataTemplateFactory.SetValue(ItemsControl.ItemsSourceProperty, getTaskList());

            _dataTemplate.VisualTree = _dataTemplateFactory;
            ((Microsoft.Windows.Controls.DataGridTemplateColumn)dg_target.Columns[1]).CellTemplate = _dataTemplate;
        }

        /// <summary>
        /// Commits any pending cell edit so bound values reach the row view models, then moves
        /// focus off the grid to the unit combo.
        /// </summary>
        public void CommitEdit()
        {
            dg_target.CommitEdit();
            cmbConcentrationUnit.Focus();
        }
    }
}
