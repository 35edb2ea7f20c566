/*
 * Shows an experiment's targets as grid rows held in DetectorList, which mirrors a
 * DetectorViewModels collection. InitDataBind must be called first. It stores the experiment and
 * fills the concentration-unit and standard-gradient combos from localized comma-separated lists.
 * It then wraps each detector in a TargetSelectViewModel, subscribes to row property changes and
 * to additions and removals on the source, builds the task-type column template and binds the
 * grid. Row property changes become the task, quantity and check events, and checking or
 * unchecking a row gives the same state to every row with that target name. The fireEvents flag
 * silences these events while rows are changed in code, as the setItem methods do.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Commons.Converters;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// TargetSelect4AbsoluteAndRelative.xaml 的交互逻辑
    /// </summary>
    public partial class TargetSelect4AbsoluteAndRelative : UserControl
    {
        /// <summary>
        /// Rows shown in the grid, in display order; for absolute and relative quantification
        /// experiments, addItemToCurrentList keeps rows with the same target name next to each
        /// other.
        /// </summary>
        public ObservableCollection<TargetSelectViewModel> DetectorList = new ObservableCollection<TargetSelectViewModel>();

        public TargetSelect4AbsoluteAndRelative()
        {
            InitializeComponent();
        }

        // Target选择的Task类型Changed的时候，触发的事件
        public event TargetSelectItemChanged OnTargetTaskChanged;

        // Target选择的Quantity类型Changed的时候，触发的事件
        public event TargetSelectItemChanged OnTargetQuantityChanged;

        // Target选择的勾选状态Changed的时候，触发的事件
        public event TargetSelectItemChanged OnTargetCheckChanged;

        // 预设梯度Combo改变时候，触发的事件
        public event SelectionChanged OnStandardGradientSelectionChanged;

        /// <summary>
        /// Set by InitDataBind; both combo SelectionChanged handlers return early while it is still
        /// null.
        /// </summary>
        Experiment experiment;

        /// <summary>
        /// The experiment must be stored before initConcentration, initStandardGradient and
        /// addItemToCurrentList run, because all three read it.
        /// </summary>
        public void InitDataBind(DetectorViewModels dm)
        {
            DetectorList.Clear();

            experiment = dm.Experiment;

            initConcentration();

            // 初始化预设梯度
            this.initStandardGradient();

            // 添加所有的目标
            foreach (DetectorDisplayViewModels item in dm)
            {
                TargetSelectViewModel addedItem = addItemToCurrentList(item);
                // Each row's PropertyChanged feeds addedItem_PropertyChanged; dm_CollectionChanged
                // unsubscribes rows when their source items are removed.
                addedItem.PropertyChanged += addedItem_PropertyChanged;
            }

            // 监听dm的变化，同步更改DetectorList
            dm.CollectionChanged += dm_CollectionChanged;

            // 设置任务类型列的下拉模板
            setTaskTypeDataTemplate();

            // 数据绑定
            this.dg_target.ItemsSource = DetectorList;
        }

        /// <summary>
        /// Hides the grid's second and third columns (indices 1 and 2), so the result depends on
        /// the column order defined in the XAML.
        /// </summary>
        public void SetColumnDisPlay()
        {
            dg_target.Columns[1].Visibility = Visibility.Collapsed;
            dg_target.Columns[2].Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// While false, addedItem_PropertyChanged ignores every row change; it is public, so
        /// callers can also batch edits without raising events.
        /// </summary>
        public bool fireEvents = true;
        /// <summary>
        /// 当列表中的项更改是否，通知UI
        /// </summary>
        private void addedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!fireEvents)
                return;

            TargetSelectViewModel tsvm = sender as TargetSelectViewModel;
            
            // Example: rows A/tube1 and A/tube2 share target A, so checking A/tube1 sets its
            // TaskType to NormalTask and also checks A/tube2 with NormalTask, while unchecking
            // sets both to Skip. fireEvents is cleared first so these cascading changes neither
            // re-enter this handler nor raise TaskType events.
            if (e.PropertyName == "IsChecked") //勾选与反勾选操作
            {
                // 防止重入
                fireEvents = false;
                if (tsvm.IsChecked == true)
                {
                    tsvm.TaskType = AssayTaskType.NormalTask;
                    foreach (TargetSelectViewModel item in DetectorList)
                    {
                        if (item.TargetName == tsvm.TargetName && item.IsChecked == false)
                        {
                            item.IsChecked = true;
                            item.TaskType = AssayTaskType.NormalTask;
                        }
                    }
                }
                else if (tsvm.IsChecked == false)
                {
                    tsvm.TaskType = AssayTaskType.Skip;
                    foreach (TargetSelectViewModel item in DetectorList)
                    {
                        if (item.TargetName == tsvm.TargetName && item.IsChecked == true)
                        {
                            item.IsChecked = false;
                            item.TaskType = AssayTaskType.Skip;
                        }
                    }
                }
                fireEvents = true;

                if (this.OnTargetCheckChanged != null)
                {
                    // Posted to the dispatcher at Input priority, so it runs after the current
                    // change completes. It shows a wait cursor, raises OnTargetCheckChanged once
                    // for the clicked row only, copies the experiment's Plate into plateBackupTwo
                    // and sets plateEditFlg.
                    Action action = (() =>
                    {
                        this.Cursor = Cursors.Wait;
                        OnTargetCheckChanged(tsvm);
                        experiment.plateBackupTwo = experiment.Plate;
                        experiment.plateEditFlg = true; 
                        this.Cursor = null;
                    });
                    this.Dispatcher.InvokeAsync(action, DispatcherPriority.Input);
                }
            }
            else if (e.PropertyName == "Quantity")
            {
                // Quantity and TaskType changes are forwarded synchronously, unlike the check
                // event.
                if (this.OnTargetQuantityChanged != null)
                {
                    OnTargetQuantityChanged(tsvm);
                }
            }
            else if (e.PropertyName == "TaskType")
            {
                if (this.OnTargetTaskChanged != null)
                {
                    OnTargetTaskChanged(tsvm);
                }
            }
        }

        /// <summary>
        /// Changes the value with events suppressed, so the grid refreshes without raising
        /// OnTargetTaskChanged. The two setters below do the same for Quantity and IsChecked, so
        /// setItemCheckStatus does not spread to other rows with the same target.
        /// </summary>
        public void setItemTaskType(TargetSelectViewModel tsvm, AssayTaskType type)
        {
            fireEvents = false;
            tsvm.TaskType = type;
            fireEvents = true;
        }

        public void setItemQuantity(TargetSelectViewModel tsvm, double q)
        {
            fireEvents = false;
            tsvm.Quantity = q;
            fireEvents = true;
        }

        public void setItemCheckStatus(TargetSelectViewModel tsvm, bool check)
        {
            fireEvents = false;
            tsvm.IsChecked = check;
            fireEvents = true;
        }

        /// <summary>
        /// Example: with rows [A/t1, A/t2, B/t1] in an absolute or relative experiment, adding A/t1
        /// goes after the last A/t1 (at index 1), adding A/t3 goes after the last A row (at index
        /// 2), and adding C is appended. For other experiment types isExistence stays false and
        /// every row is appended.
        /// </summary>
        private TargetSelectViewModel addItemToCurrentList(DetectorDisplayViewModels item)
        {
            bool isExistence = false;
            TargetSelectViewModel addItem = new TargetSelectViewModel(item);

            if (experiment.Experiment_Property.ExperimentType == ExperimentType.AbsoluteQuantification ||
                experiment.Experiment_Property.ExperimentType == ExperimentType.RelativeQuantification)
            {
                if (DetectorList.Count > 0)
                {
                    isExistence = DetectorList.Any(p => p.TargetName == addItem.TargetName);
                }
            }

            if (DetectorList.Count > 0 && isExistence)
            {
                bool detector_isExistence = DetectorList.Any(p => p.TargetName == addItem.TargetName && p.TubeName == item.TubeName);

                if (detector_isExistence)
                {
                    TargetSelectViewModel insertItem = DetectorList.Last(d => d.TargetName == item.TargetName && d.TubeName == item.TubeName);
                    int index = DetectorList.IndexOf(insertItem);
                    DetectorList.Insert(index + 1, addItem);
                }
                else
                {
                    TargetSelectViewModel insertItem = DetectorList.Last(d => d.TargetName == item.TargetName);
                    int index = DetectorList.IndexOf(insertItem);
                    DetectorList.Insert(index + 1, addItem);
                }
            }
            else
            {
                DetectorList.Add(addItem);
            }

            return addItem;
        }

        /// <summary>
        /// Finds the first row whose assay AreEqual the removed item's assay and removes only that
        /// row; it returns null when nothing matches, so the caller skips unsubscribing.
        /// </summary>
        private TargetSelectViewModel removeItemFromCurrentList(DetectorDisplayViewModels item)
        {

            TargetSelectViewModel removeItem = DetectorList.FirstOrDefault(d => d.DetectorViewModel.Assay.AreEqual(item.Assay));
            if (removeItem != null)
            {
                DetectorList.Remove(removeItem);
                return removeItem;
            }
            return null;
        }
        
        /// <summary>
        /// Keeps DetectorList in step with the source collection for Add and Remove only; other
        /// actions such as Reset, Replace or Move leave the rows unchanged.
        /// </summary>
        private void dm_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DetectorDisplayViewModels item in e.NewItems)
                {
                    TargetSelectViewModel addedItem = addItemToCurrentList(item);
                    addedItem.PropertyChanged += addedItem_PropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DetectorDisplayViewModels item in e.OldItems)
                {
                    TargetSelectViewModel removedItem = removeItemFromCurrentList(item);
                    if (removedItem != null)
                    {
                        removedItem.PropertyChanged -= addedItem_PropertyChanged; // 消除事件注册
                    }
                }
            }
        }

        /// <summary>
        /// Maps each task type that ExperimentEditor.GetAvailableTaskTypes allows for this
        /// experiment to its icon; Dictionary.Add throws if the same type is returned twice.
        /// </summary>
        private Dictionary<AssayTaskType, BitmapImage> getTaskList()
        {
            Dictionary<AssayTaskType, BitmapImage> items = new Dictionary<AssayTaskType, BitmapImage>();
            AssayTaskType[] taskTypes = ExperimentEditor.GetAvailableTaskTypes(experiment);
            foreach (AssayTaskType type in taskTypes)
            {
                BitmapImage value = TaskHelper.GetImage(type);
                items.Add(type, value);
            }

            return items;

        }

        /// <summary>
        /// Builds the task-type cell template in code because its choices depend on the experiment.
        /// Each cell is a ComboBox of task-type/icon pairs with SelectedValuePath "Key", so
        /// SelectedValue is the AssayTaskType, two-way bound to the row's TaskType.
        /// </summary>
        private void setTaskTypeDataTemplate()
        {
            // ComboBox Template
            DataTemplate template = new DataTemplate();

            FrameworkElementFactory comboDataRootFactory = new FrameworkElementFactory(typeof(ComboBox));

            comboDataRootFactory.SetValue(ComboBox.ForegroundProperty, System.Windows.Media.Brushes.Black); //前景色 
            
            Binding taskTypeValueBinding = new Binding();
            taskTypeValueBinding.Path = new System.Windows.PropertyPath("TaskType");
            taskTypeValueBinding.Mode = BindingMode.TwoWay;
            // 必须为PropertyChanged，不然会失效
            taskTypeValueBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            comboDataRootFactory.SetBinding(Selector.SelectedValueProperty, taskTypeValueBinding);
            comboDataRootFactory.SetValue(FrameworkElement.MinWidthProperty, 40d);


            Binding iseEergencyEnableBinding = new Binding();
            // IsEnabled is derived from the row's own TaskType through Task2EnableConverter.
            iseEergencyEnableBinding.Converter = new Task2EnableConverter();
            iseEergencyEnableBinding.Path = new System.Windows.PropertyPath("TaskType");

            comboDataRootFactory.SetBinding(UIElement.IsEnabledProperty, iseEergencyEnableBinding);

            comboDataRootFactory.SetValue(ComboBox.SelectedValuePathProperty, "Key");

            DataTemplate itemTemplate = (DataTemplate)this.FindResource("cmbItemDataTemplate");

            comboDataRootFactory.SetValue(ComboBox.ItemTemplateProperty, itemTemplate);
            // The single dictionary built here is set on every ComboBox the template creates.
            comboDataRootFactory.SetValue(ComboBox.ItemsSourceProperty, getTaskList());

            template.VisualTree = comboDataRootFactory;

            
            // The fifth grid column (index 4) is the task-type column and has to be a toolkit
            // DataGridTemplateColumn for the template to be assigned.
            Microsoft.Windows.Controls.DataGridTemplateColumn column = dg_target.Columns[4] as Microsoft.Windows.Controls.DataGridTemplateColumn;

            column.CellTemplate = template;
        }

        /// <summary>
        /// Commits the pending grid edit, then moves focus to the concentration-unit combo so that
        /// focus leaves the grid.
        /// </summary>
        public void CommitEdit()
        {
            dg_target.CommitEdit();
            cmbConcentrationUnit.Focus();
        }

        /// <summary>
        /// Selects the experiment's stored unit when it appears in the localized list and otherwise
        /// falls back to the first unit; initStandardGradient uses the same scheme.
        /// </summary>
        private void initConcentration()
        {
            string concentrationUnit = experiment.Experiment_Property.ConcentrationUnit;
            string[] units = I18nHelper.GetMessage("ConcentrationUnits").Split(',');
            this.cmbConcentrationUnit.ItemsSource = units;


            if (units.Contains(concentrationUnit))
            {
                this.cmbConcentrationUnit.SelectedItem = concentrationUnit;
            }
            else
            {
                this.cmbConcentrationUnit.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Ignores a cleared selection and any change made before InitDataBind set the experiment;
        /// otherwise it writes the chosen unit string into the experiment.
        /// </summary>
        private void cmbConcentrationUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbConcentrationUnit.SelectedIndex == -1 || experiment == null)
            {
                return;
            }

            experiment.Experiment_Property.ConcentrationUnit = this.cmbConcentrationUnit.SelectedItem as string ;
        }

        /// <summary>
        /// 初始化标准梯度
        /// </summary>
        private void initStandardGradient()
        {
            string standardGradient = experiment.Experiment_Property.StandardGradient;
            string[] gradients = I18nHelper.GetMessage("StandardGradients").Split(',');
            this.cmbStandardGradient.ItemsSource = gradients;

            if (gradients.Contains(standardGradient))
            {
                this.cmbStandardGradient.SelectedItem = standardGradient;
            }
            else
            {
                this.cmbStandardGradient.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 改变预设梯度
        /// </summary>
        private void cmbStandardGradient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbStandardGradient.SelectedIndex == -1 || experiment == null)
            {
                return;
            }

            // The chosen gradient is always written to the experiment, but
            // OnStandardGradientSelectionChanged fires only for a non-empty value, so an empty
            // list entry updates the property without raising the event.
            experiment.Experiment_Property.StandardGradient = this.cmbStandardGradient.SelectedItem as string;

            if (experiment.Experiment_Property.StandardGradient != null
                && experiment.Experiment_Property.StandardGradient != string.Empty)
            {
                if (OnStandardGradientSelectionChanged != null)
                {
                    OnStandardGradientSelectionChanged(experiment.Experiment_Property.StandardGradient);
                }
            }
        }
    }
}
