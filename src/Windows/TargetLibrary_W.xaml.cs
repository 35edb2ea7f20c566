/*
 * Edits a library of detection targets in a grid where each row pairs a Detector with one of its
 * Assays. The experiment type of the assigned TargetLibraryEditor (SNP, Relative, Absolute or HRM)
 * decides which columns show and how assays, tubes and whole targets are added or removed.
 * Assigning the editor configures the columns and builds the row list, and OnContentRendered
 * rebuilds that list; each edit changes both the Detector's Assays and the row list so the two
 * stay in step. padInitial copies row values into the cell controls by name once the grid has
 * created every cell, triggered from the command CanExecute pass while firstLoad is set. Row
 * selection sets the editor's CurrentDetector, which several delete paths act on.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Converters;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Windows.Controls;
using MsgBoxHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// TargetLibrary_W.xaml 的交互逻辑
    /// </summary>
    public partial class TargetLibrary_W : Window
    {
        #region 属性
        /// <summary>
        /// Grid column indices, left to right: target name, tube name, assay or allele name, dye,
        /// colour, remark; padInitial, initDataGrid and checkDataGrid address the same columns by
        /// literal index.
        /// </summary>
        private const int targetNamePosition = 0;
        private const int TubeNamePosition = 1;
        private const int AlleleDspPosition = 2;
        private const int DyeNamePosition = 3;
        private const int ColorPosition = 4;
        private const int RemarkPosition = 5;

        /// <summary>
        /// Rows shown by dgTarget, each wrapping one Detector and one Assay; createDataSource
        /// replaces the whole list, while the add and delete methods insert into it and remove from
        /// it in place.
        /// </summary>
        private TargetLibraryViewModelList TargetLibraryViewModelList;

        /// <summary>
        /// 是不是SNP实验
        /// </summary>
        public bool IsSNP
        {
            get
            {
                // Every experiment-type check answers false while no editor is assigned, so these
                // properties can be read before the setter has run.
                if (this.TargetLibraryEditor == null)
                {
                    return false;
                }
                else
                {
                    return this.TargetLibraryEditor.ExperimentType == ExperimentType.Snp;
                }
            }
        }

        /// <summary>
        /// 是不是相对定量实验（Relative）
        /// </summary>
        public bool IsRelative
        {
            get
            {
                if (this.TargetLibraryEditor == null)
                {
                    return false;
                }
                else
                {
                    return this.TargetLibraryEditor.ExperimentType == ExperimentType.Relative;
                }
            }
        }

        /// <summary>
        /// 是不是绝对定量实验(Absolute)
        /// </summary>
        public bool IsAbsolute
        {
            get
            {
                if (this.TargetLibraryEditor == null)
                {
                    return false;
                }
                else
                {
                    return this.TargetLibraryEditor.ExperimentType == ExperimentType.Absolute;
                }
            }
        }

        /// <summary>
        /// 是HRM实验类型
        /// </summary>
        public bool IsHRM
        {
            get
            {
                if (this.TargetLibraryEditor == null)
                {
                    return false;
                }
                else
                {
                    return this.TargetLibraryEditor.ExperimentType == ExperimentType.HRM;
                }
            }
        }

        private TargetLibraryEditor targetLibraryEditor;
        public TargetLibraryEditor TargetLibraryEditor
        {
            get { return targetLibraryEditor; }
            set
            {
                targetLibraryEditor = value;
                // Columns are set up for the experiment type before createDataSource fills
                // ItemsSource; both touch dgTarget, so the window must already be constructed when
                // the editor is assigned.
                initDataGrid();
                createDataSource();
            }
        }

        public bool IsSelectAble
        {
            get { return this.isSelecteAble; }
            set
            {
                this.isSelecteAble = value;
                // Only hides btnSelect; setting true afterwards does not show it again, and
                // initDataGrid may still collapse it when enterWay is not "project".
                if (!this.isSelecteAble)
                {
                    this.btnSelect.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void padInitial()
        {
            // Cleared first so the fill runs once per trigger: OnCanExecuteCommand calls this
            // while firstLoad is true, and adding a target or tube sets the flag again. An
            // exception part way, such as a missing cell control, is only logged, leaving later
            // cells unfilled until the flag is raised again.
            this.firstLoad = false;
            try
            {
                // Walks every column of every row and fills the named control in that cell;
                // writing only when the value differs means unchanged cells raise no change events
                // into the TextChanged and SelectionChanged handlers.
                for (int i = 0; i < this.dgTarget.Columns.Count; i++)
                {
                    DataGridColumn dgc = this.dgTarget.Columns[i];
                    for (int j = 0; j < this.TargetLibraryViewModelList.Count; j++)
                    {
                        // Column 2 holds the assay name box; in SNP experiments it is made
                        // read-only, for the other types it stays editable.
                        if (i == 2)
                        {
                            TextBox currenttxtTargetName = (TextBox)DataGridHelper.FindName(dgTarget, i, j, "txtAssayName");
                            if (currenttxtTargetName.Text != TargetLibraryViewModelList[j].AssayName)
                            {
                                currenttxtTargetName.Text = TargetLibraryViewModelList[j].AssayName;
                            }
                            if (this.IsSNP)
                            {
                                currenttxtTargetName.IsReadOnly = true;
                            }
                            else
                            {
                                currenttxtTargetName.IsReadOnly = false; 
                            }
                        }
                        if(i == 3)
                        {
                            ComboBox currentcmbDye = (ComboBox)DataGridHelper.FindName(dgTarget, i, j, "cmbDye");
                            if (currentcmbDye.Text != TargetLibraryViewModelList[j].DyeName)
                            {
                                currentcmbDye.Text= TargetLibraryViewModelList[j].DyeName;
                                // The selected index is the position of the row's dye in the
                                // editor's Dyes; IndexOf gives -1 when that dye is not in the
                                // list, which leaves the combo box with no selection.
                                currentcmbDye.SelectedIndex = this.targetLibraryEditor.Dyes.ToList().IndexOf(this.TargetLibraryViewModelList[j].Assay.Dye);
                            }
                        }
                        if(i == 4)
                        {
                            MyColorConverter colorConverter = new MyColorConverter();
                            Button currentbtnColor = (Button)DataGridHelper.FindNameCustom(dgTarget, i, j, "btnColor");
                            // A button with no brush yet, or whose solid colour differs from the
                            // row's Color, gets a new SolidColorBrush; the cast expects any
                            // existing background to be a SolidColorBrush.
                            if(currentbtnColor.Background == null || !((SolidColorBrush)currentbtnColor.Background).Color.Equals(TargetLibraryViewModelList[j].Color))
                            {
                                currentbtnColor.Background = new SolidColorBrush(TargetLibraryViewModelList[j].Color);
                            }
                        }
                        if(i == 5)
                        {
                            TextBox currentbtnRemark = (TextBox)DataGridHelper.FindName(dgTarget, i, j, "txtBeizhu");
                            if (currentbtnRemark.Text != TargetLibraryViewModelList[j].Remark)
                            {
                                currentbtnRemark.Text = TargetLibraryViewModelList[j].Remark;
                            }
                        }
                        // Target and tube name columns are filled only for Absolute and SNP, since
                        // initDataGrid collapses columns 0 and 1 for Relative and HRM.
                        if (this.IsAbsolute || this.IsSNP)
                        {
                            if (i == 0)
                            {
                                TextBox currenttxtTargetName = (TextBox)DataGridHelper.FindName(dgTarget, i, j, "txtTargetName");
                                if (currenttxtTargetName.Text != TargetLibraryViewModelList[j].TargetName)
                                {
                                    currenttxtTargetName.Text = TargetLibraryViewModelList[j].TargetName;
                                    // The box is hidden only in the same pass that writes its
                                    // text, so a row whose text already matched keeps its current
                                    // visibility.
                                    if (!TargetLibraryViewModelList[j].Visible)
                                    {
                                        currenttxtTargetName.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                }
                            }
                            if (i == 1)
                            {
                                TextBox currenttxtBoxTubeName = (TextBox)DataGridHelper.FindName(dgTarget, i, j, "txtTubeName");
                                if (currenttxtBoxTubeName.Text != TargetLibraryViewModelList[j].TubeName)
                                {
                                    currenttxtBoxTubeName.Text = TargetLibraryViewModelList[j].TubeName;
                                    if (!TargetLibraryViewModelList[j].TubeVisible)
                                    {
                                        currenttxtBoxTubeName.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                }
                            }
                        }
                        }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
            }
        }

        public List<Detector> SelectedDetectors { get; private set; }
        private string enterWay = "";
        private bool firstLoad = true;
        private bool isSelecteAble = true;
        #endregion
        #region Event Handling & Construct Method
        public TargetLibrary_W(string enterWay)
        {
            // The window is owned by and centred on the main window. enterWay is kept for
            // initDataGrid, which hides btnSelect unless it equals "project". All four commands
            // share one execute and one can-execute handler, which branch on e.Command.
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.enterWay = enterWay;
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SelectColorCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.btnAddTubeCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.btnDelTubeCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.DeleteAssayCommand, OnExecuteCommand, OnCanExecuteCommand));
        }

        private void OnExecuteCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            // The element being coloured is the command parameter if that is a FrameworkElement,
            // otherwise the element that raised the command.
            if (e.Command == ManagedDocumentCommands.SelectColorCommand)
            {
                FrameworkElement parameter = e.Parameter as FrameworkElement;
                if (parameter == null)
                {
                    parameter = e.OriginalSource as FrameworkElement;
                }
                // The colour is applied to the row of the clicked button.
                TargetLibraryViewModel detector = parameter.DataContext as TargetLibraryViewModel ?? (TargetLibraryViewModel)(((TargetLibrary_W)(sender)).dgTarget.SelectedItem);
                // The picker gets the clicked element and the DetectorColors palette converted
                // from System.Drawing to WPF colours; ShowDialog blocks until the picker closes.
                ColorSelect_W colorSelect_W = new ColorSelect_W(parameter, 8, 420);
                List<Color> colors = new List<Color>();
                foreach (System.Drawing.Color currentColor in ColorTables.DetectorColors)
                {
                    colors.Add(ColorHelper.DrawingColor2MediaColor(currentColor));
                }
                colorSelect_W.ColorSource = colors;
                colorSelect_W.Owner = Application.Current.MainWindow;
                colorSelect_W.ShowDialog();

                // After the dialog returns, the element's Background is read through reflection
                // and its text form (for a SolidColorBrush, #AARRGGBB) is parsed back into a Color
                // for the row. If no row was found, nothing is stored.
                var brush = (Brush)parameter.GetType().GetProperty("Background").GetValue(parameter, null);
                if (detector != null)
                    detector.Color = (Color)ColorConverter.ConvertFromString(brush.ToString());
            }

            else if (e.Command == ManagedDocumentCommands.btnAddTubeCommand)
            {
                btnAddTube_Click();
            }
            else if (e.Command == ManagedDocumentCommands.btnDelTubeCommand)
            {
                btnDelTube_Click();
            }
            else if (e.Command == ManagedDocumentCommands.DeleteAssayCommand)
            {
                btnDelArray_Click();
            }
        }

        private void OnCanExecuteCommand(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command is enabled by default. WPF re-queries CanExecute often, so this
            // handler also acts as the hook that fills the cell controls: once firstLoad is set
            // and every cell exists, padInitial runs, and the DeleteAssay rules are skipped on
            // that pass.
            e.CanExecute = true;

            if (this.firstLoad && this.checkDataGrid())
            {
                padInitial();
            }
            else if (e.Command == ManagedDocumentCommands.DeleteAssayCommand)
            {
                // DeleteAssay rules: with nothing selected it is disabled, and Relative and HRM
                // always allow it. Otherwise it is disabled when the selection is as large as a
                // selected row's detector's assay list, or when the selection spans more than one
                // detector. SNP also allows it when the detector has more than two assays and
                // every selected row shares it. Example: an SNP detector with three assays and one
                // selected row stays enabled; selecting both rows of a two-assay detector disables
                // it.
                if (this.dgTarget.SelectedItem == null)
                {
                    e.CanExecute = false;
                }
                else
                {
                    foreach (TargetLibraryViewModel item in this.dgTarget.SelectedItems)
                    {
                        if (this.IsHRM || this.IsRelative)
                        {
                            e.CanExecute = true;
                            break;
                        }
                        if (this.dgTarget.SelectedItems.Count == item.Detector.Assays.Count)
                        {
                            e.CanExecute = false;
                            break;
                        }
                        foreach (TargetLibraryViewModel currentitem in this.dgTarget.SelectedItems)
                        {
                            if (IsSNP)
                            {
                                if (item.Detector.Assays.Count > 2 && this.dgTarget.SelectedItems.Cast<TargetLibraryViewModel>().All(t => t.Detector == item.Detector))
                                {
                                    e.CanExecute = true;
                                    break;
                                }
                            }
                            if (item.Detector != currentitem.Detector)
                            {
                                e.CanExecute = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 标题栏鼠标左键处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is down, because WPF's DragMove
            // requires a pressed left button.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region DataGrid

        private void initDataGrid()
        {
            // SNP shows column 2 under the allele header. Relative and HRM collapse the target and
            // tube name columns and show column 2. Every other type only makes column 2 visible.
            if (IsSNP)
            {
                this.dgTarget.Columns[2].Visibility = System.Windows.Visibility.Visible;
                this.dgTarget.Columns[2].Header = I18nHelper.GetMessage("SetupView.Target.Allele");
            }
            else if (IsRelative || IsHRM)
            {
                this.dgTarget.Columns[0].Visibility = System.Windows.Visibility.Collapsed;
                this.dgTarget.Columns[1].Visibility = System.Windows.Visibility.Collapsed;
                this.dgTarget.Columns[2].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.dgTarget.Columns[2].Visibility = System.Windows.Visibility.Visible;
            }
            // The selection button is kept only when the window was opened with enterWay
            // "project".
            if (!enterWay.Equals("project"))
            {
                this.btnSelect.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.dgTarget.ColumnWidth = DataGridLength.SizeToHeader;
        }
        
        private bool checkDataGrid()
        {
            // Reports whether the grid has generated content for every visible cell;
            // GetCellContent returns null for rows that are not realized yet. Relative and HRM
            // start at column 2 because columns 0 and 1 are collapsed. Items are indexed by the
            // row list's count, so the two must match.
            if (IsHRM || IsRelative)
            {
                for (int i = 2; i < dgTarget.Columns.Count; i++)
                {
                    for (int j = 0; j < TargetLibraryViewModelList.Count; j++)
                    {
                        var cell = dgTarget.Columns[i].GetCellContent(dgTarget.Items[j]);
                        if (cell == null)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < dgTarget.Columns.Count; i++)
                {
                    for (int j = 0; j < TargetLibraryViewModelList.Count; j++)
                    {
                        var cell = dgTarget.Columns[i].GetCellContent(dgTarget.Items[j]);
                        if (cell == null)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 根据Detector创建数据源
        /// </summary>
        private void createDataSource()
        {
            DetectorCollection detecotrCollection = TargetLibraryEditor.Detectors;
            
            // Builds a fresh row list from every detector and the editor's dyes, replacing any
            // earlier list, so earlier row objects and the grid's selection are dropped.
            TargetLibraryViewModelList = new TargetLibraryViewModelList(TargetLibraryEditor.Dyes.ToList(), detecotrCollection);
            if (IsSNP)
            {
                // SNP rows get their numbered allele labels before the grid receives the list.
                initDataSourceSNP();
            }
            txtTitle.Text=getExpType();
            this.dgTarget.ItemsSource = TargetLibraryViewModelList;
            // Comes after the ItemsSource assignment because controlAddAndDelButton, called from
            // here, reads the new list and selection.
            hiddenAddDelAssays();
            // The first row is selected; an empty library hides the tube arrangement radios and
            // their labels instead.
            if (TargetLibraryViewModelList.Count > 0)
            {
                this.dgTarget.SelectedItem = TargetLibraryViewModelList[0];
            }
            else
            {
                this.rdHorizontal.Visibility = System.Windows.Visibility.Hidden;
                this.rdVertical.Visibility = System.Windows.Visibility.Hidden;
                this.txtHorizontal.Visibility = System.Windows.Visibility.Hidden;
                this.txtVertical.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void initDataSourceSNP()
        {
            if (!IsSNP)
                return;
            foreach (TargetLibraryViewModel currentVM in TargetLibraryViewModelList)
            {
                // Labels count from 1, so a row with Index 0 shows the allele text followed by 1.
                currentVM.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele") + (currentVM.Index + 1).ToString();
            }
        }
        private void refreshDataSource(Detector d)
        {
            // Rebuilds one detector's rows in place. It records where the detector's first row
            // sits, removes every row of d (the i-- keeps the loop on the row that slid into the
            // freed slot), then inserts one new row per assay at that position in the detector's
            // assay order. First throws if no row belongs to d.
            TargetLibraryViewModel currentDetectorDisplay = TargetLibraryViewModelList.First(t => t.Detector == d);//包含通道首部assay（targetlibrary）

            int index = this.TargetLibraryViewModelList.IndexOf(currentDetectorDisplay);

            for (int i = 0; i < TargetLibraryViewModelList.Count; i++)
            {
                TargetLibraryViewModel targetLibraryViewModel = this.TargetLibraryViewModelList[i];
                if (targetLibraryViewModel.Detector == d)
                {
                    this.TargetLibraryViewModelList.Remove(targetLibraryViewModel);
                    i--;
                }
            }

            foreach (Assay currentAssay in d.Assays)
            {
                TargetLibraryViewModel model = new TargetLibraryViewModel(TargetLibraryEditor.Dyes.ToList(), d, currentAssay);
                this.TargetLibraryViewModelList.Insert(index++, model);
            }
        }

        private void save()
        {
            TargetLibraryViewModelList.Save();
            TargetLibraryEditor.Save();
        }
        #endregion

        #region Array
        private void btnAddArray_Click(object sender, RoutedEventArgs e)
        {
            // Relative and HRM add a whole new target instead of an assay. For the other types the
            // new assay goes into the selected row's tube, right after that tube's last assay,
            // both in the detector's Assays and among the grid rows.
            if (IsHRM || IsRelative)
            {
                addTargets();
            }
            else
            {
                if (this.dgTarget.SelectedItem == null && (IsSNP||IsAbsolute))
                {
                    return;
                }
                var models = this.dgTarget.SelectedItem as TargetLibraryViewModel;
                //assay view model
                TargetLibraryViewModel currentDetectorDisplay = TargetLibraryViewModelList.Last(d=>d.Detector == models.Detector&&d.TubeName == models.TubeName);

                // Position of the last row with this detector and tube; the new row is inserted
                // just after it.
                int index = this.TargetLibraryViewModelList.IndexOf(currentDetectorDisplay);

                //detector of detectorlibrary 
                Detector detector = new Detector();
                TargetLibraryViewModel model = null;
                foreach (Detector d in targetLibraryEditor.Detectors)
                {
                    if (models.Detector == d)
                    {
                        // CurrentDetector is switched to the detector being extended. newAssay
                        // then picks the first free dye channel in the tube and throws when every
                        // channel is taken.
                        targetLibraryEditor.CurrentDetector = d;
                        //assay of detectortable
                        Assay currentAssayOfDetectors = newAssay(models.TubeName);
                        //当前detector（通道）中当前tube的最后一个assayTest
                        Assay condition = d.Assays.Last(x => x.TubeName == currentAssayOfDetectors.TubeName);
                        // The new assay follows the last assay with the same tube name, so a
                        // tube's assays stay next to each other in Assays.
                        int i = d.Assays.IndexOf(condition);
                        d.Assays.Insert(i + 1, currentAssayOfDetectors);
                        model = new TargetLibraryViewModel(TargetLibraryEditor.Dyes.ToList(), d, currentAssayOfDetectors);
                        // SNP rows are made read-only; rows of other types stay editable.
                        if (this.IsSNP)
                        {
                            model.IsReadOnly = true;
                        }
                        else
                        {
                            model.IsReadOnly = false;
                        }
                    }
                }
                // The pre-increment places the row directly after the tube's last row; it is then
                // selected and scrolled into view.
                this.TargetLibraryViewModelList.Insert(++index, model);

                this.dgTarget.SelectedItem = model;
                this.dgTarget.ScrollIntoView(model);
                controlAddAndDelButton();
            }

        }

        private void btnDelArray_Click()
        {
            // Relative and HRM delete whole targets. SNP removes every selected row and its assay
            // from CurrentDetector; the loop steps j back after each removal because removing a
            // row from the source also drops it from SelectedItems, so index 0 keeps pointing at
            // the next selected row.
            if (IsRelative || IsHRM)
            {
                deleteTargetWithSelectedAssay();
            }
            else if (IsSNP)
            {
                for (int j = 0; j < this.dgTarget.SelectedItems.Count; j++)
                {
                    TargetLibraryViewModel currentItem = this.dgTarget.SelectedItems[j] as TargetLibraryViewModel;
                    this.TargetLibraryEditor.CurrentDetector.Assays.Remove(currentItem.Assay);
                    this.TargetLibraryViewModelList.Remove(currentItem);
                    j--;
                }
                if(this.TargetLibraryViewModelList.Count>0)
                this.dgTarget.SelectedItem = this.TargetLibraryViewModelList[0];
                controlAddAndDelButton();
            }
            else
            {
                if (this.dgTarget.SelectedItems.Count == 0)
                {
                    return;
                }
                for (int j = 0; j < this.dgTarget.SelectedItems.Count; j++)
                {
                    TargetLibraryViewModel currentItemDisplay = this.dgTarget.SelectedItems[j] as TargetLibraryViewModel;
                    // For the remaining types each removal is gated by checkCanDel, which only
                    // needs rows to remain. The assay is removed from CurrentDetector rather than
                    // from the row's own Detector.
                    if (checkCanDel())
                    {
                        this.TargetLibraryEditor.CurrentDetector.Assays.Remove(currentItemDisplay.Assay);
                        this.TargetLibraryViewModelList.Remove(currentItemDisplay);
                        j--;
                    }
                }
                // Afterwards the first remaining row is selected and the buttons are re-evaluated.
                if (this.TargetLibraryViewModelList.Count > 0)
                    this.dgTarget.SelectedItem = this.TargetLibraryViewModelList[0];
                controlAddAndDelButton();
            }

        }

        private void btnDelTube_Click()
        {

            // Works only with exactly one selected row; any other count shows a warning.
            if (this.dgTarget.SelectedItems.Count > 1 || this.dgTarget.SelectedItems.Count < 1)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
            }
            else
            {

                // The new count is one less than the number shown in txtTubeNum. Nothing happens
                // when that would leave zero tubes or when it exceeds 10. int.Parse throws if the
                // box does not hold a number.
                int numBefore = int.Parse(this.txtTubeNum.Text) - 1;
                if (numBefore == 0 || numBefore > 10) return;

                if (this.dgTarget.SelectedItem == null)
                {
                    return;
                }
                TargetLibraryViewModel models = this.dgTarget.SelectedItem as TargetLibraryViewModel;

                var d = this.TargetLibraryViewModelList.Where(d1 => d1.Detector == models.Detector).ToList();
                // The tube removed is the last tube of the selected row's detector, found through
                // the detector's last row, not necessarily the selected row's own tube.
                TargetLibraryViewModel thatTube = this.TargetLibraryViewModelList.Last(d1 => d1.Detector == models.Detector);

                var currentTube = new List<TargetLibraryViewModel>();
                currentTube = d.Where(x => x.TubeName == thatTube.TubeName).ToList();
                // Every row of that tube is removed from CurrentDetector's assays and from the
                // grid; checkCanDel only requires a non-empty list.
                for (int j = 0; j < currentTube.Count; j++)
                {
                    TargetLibraryViewModel currentItemDisplay = currentTube[j];
                    if (checkCanDel())
                    {
                        this.TargetLibraryEditor.CurrentDetector.Assays.Remove(currentItemDisplay.Assay);
                        this.TargetLibraryViewModelList.Remove(currentItemDisplay);
                    }
                }
                this.txtTubeNum.Text = numBefore.ToString();
                // d still holds the detector's rows from before the removal, so this selects the
                // row just before the removed tube. Example: rows T1a, T1b, T2a, T2b with two
                // removed gives index 4-1-2 = 1, which is T1b.
                this.dgTarget.SelectedItem = d[d.Count - 1 - currentTube.Count];
                controlAddAndDelButton();
            }
        }

        private void btnAddTube_Click()
        {
            // firstLoad is raised so that padInitial refills the cells, including the new rows, on
            // the next CanExecute pass.
            firstLoad = true;

            if (this.dgTarget.SelectedItems.Count > 1 || this.dgTarget.SelectedItems.Count < 1)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
            }
            else
            {

                // The tube count may grow to at most 10. num and numberTube hold the same value;
                // numberTube is written to txtTubeNum at the end.
                int num = int.Parse(this.txtTubeNum.Text) + 1;
                if (num == 0 || num > 10) return;
                int numberTube = int.Parse(this.txtTubeNum.Text) + 1;
                if (this.dgTarget.SelectedItem == null)
                {
                    return;
                }
                TargetLibraryViewModel models = this.dgTarget.SelectedItem as TargetLibraryViewModel;
                var str = new List<string>();
                int i = 0;
                string tubeName = "";
                // Finds the lowest tube number this detector does not use yet: with tubes 1 and 3
                // present, the new tube gets the name ending in 2.
                while (++i > 0)
                {
                    tubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + i;
                    if (!models.Detector.Assays.Any(x => x.TubeName == tubeName))
                    {
                        break;
                    }
                }
                //用models的DetectorDisplay，取得从属于当前DetectorDisplay的assaydisplay
                TargetLibraryViewModel currentTube = this.TargetLibraryViewModelList.Last(d => d.Detector == models.Detector);
                int index = this.TargetLibraryViewModelList.IndexOf(currentTube);

                foreach (Detector d in this.targetLibraryEditor.Detectors)//找到当前的detector
                {
                    if (models.Detector == d)
                    {
                        targetLibraryEditor.CurrentDetector = d;

                        //常规的增加样品
                        Assay assay = newTubeAssay(tubeName);
                        d.Assays.Add(assay);
                        
                        TargetLibraryViewModel model = new TargetLibraryViewModel(TargetLibraryEditor.Dyes.ToList(), d, assay);
                        this.TargetLibraryViewModelList.Insert(++index, model);
                        this.dgTarget.SelectedItem = model;

                        this.dgTarget.ScrollIntoView(model);
                        controlAddAndDelButton();
                        // SNP tubes get a second assay with the same tube name, so each new SNP
                        // tube starts with two assays.
                        if(this.IsSNP)
                        {
                            this.firstLoad = true;
                            Assay assay1 = newTubeAssay(tubeName);
                            d.Assays.Add(assay1);
                            TargetLibraryViewModel model1 = new TargetLibraryViewModel(TargetLibraryEditor.Dyes.ToList(), d, assay1);
                            this.TargetLibraryViewModelList.Insert(++index, model1);
                            controlAddAndDelButton();
                        }
                    }
                }
                this.txtTubeNum.Text = numberTube.ToString();
                controlAddAndDelButton();
            }
        }
        /// <summary>
        /// 创建Assay,但不添加到DetectorLibrary中
        /// </summary>
        /// <param name="TubeName">The new Tube Name</param>
        /// <returns></returns>
        private Assay newAssay(string TubeName)
        {
            TargetLibraryViewModel selectedItem = this.dgTarget.SelectedItem as TargetLibraryViewModel;
            // Creates an assay for the tube and gives it the dye on the channel nextVaildChannel
            // returns. A 0 result (no row selected) picks the dye on channel 0, and -1 (all
            // channels used) throws.
            Assay addedAssay = this.TargetLibraryEditor.CreateAssay(TubeName,IsSNP);
            int nextC = this.nextVaildChannel(selectedItem);
            if (nextC != -1)
            {
                addedAssay.Dye = targetLibraryEditor.Dyes.First(ud => ud.Channel == nextC);
            }
            else
            {
                throw new Exception();
            }

            return addedAssay;
        }
        /// <summary>
        /// 创建tube的Assay,但不添加到DetectorLibrary中
        /// </summary>
        /// <param name="TubeName">The new Tube Name</param>
        /// <returns></returns>
        private Assay newTubeAssay(string TubeName)
        {
            TargetLibraryViewModel selectedItem = this.dgTarget.SelectedItem as TargetLibraryViewModel;
            // No dye is chosen here; the assay keeps whatever CreateAssay assigns.
            Assay addedAssay = this.TargetLibraryEditor.CreateAssay(TubeName,IsSNP);
            return addedAssay;
        }

        private bool checkCanAdd()
        {
            // Absolute and SNP need a selected row. Otherwise adding is allowed while
            // nextVaildChannel finds a free channel; with nothing selected it returns 0, so
            // Relative and HRM stay enabled.
            if (this.dgTarget.SelectedItem == null && (IsAbsolute || IsSNP))
            {
                return false;

            }
            TargetLibraryViewModel models = this.dgTarget.SelectedItem as TargetLibraryViewModel;
            int nextC = this.nextVaildChannel(models);
            return nextC > -1;
        }
        #endregion

        #region chandle btnAdd btnDel
        /// <summary>
        /// 控制增加、删除按键
        /// </summary>
        private void controlAddAndDelButton()
        {
            // Recomputed after each add, delete and selection change; cells_SelectionChanged can
            // then override btnDelAssay for SNP.
            btnAddAssay.IsEnabled = this.checkCanAdd();
            btnDelAssay.IsEnabled = this.checkCanDelArray();
            btnDelTarget.IsEnabled = this.checkCanDel();
        }

        private bool checkCanDel()
        {
            // Deleting a target only needs at least one row to exist.
            if (this.TargetLibraryViewModelList == null)
                return false;
            return this.TargetLibraryViewModelList.Count > 0;
        }
        private bool checkCanDelArray()
        {
            if (this.TargetLibraryViewModelList == null)
                return false;

            // For SNP, a delete must leave each touched detector at least two assays: a detector
            // with three assays allows one selected row (3-1=2) but not two (3-2=1). For SNP and
            // Absolute, a selection as large as a selected row's detector's assay count is
            // refused, so a detector's assays cannot all be deleted at once.
            if (IsSNP || IsAbsolute)
            {
                foreach (TargetLibraryViewModel item in this.dgTarget.SelectedItems)
                {
                    //snp detector（target）的最小阈值为2个assay
                    if (IsSNP)
                    {
                        if (item.Detector.Assays.Count - this.dgTarget.SelectedItems.Cast<TargetLibraryViewModel>().Count(t => t.Detector == item.Detector) < 2)
                        {
                            return false;
                        }
                    }
                    if (item.Detector.Assays.Count == this.dgTarget.SelectedItems.Count)
                    {
                        return false;
                    }
                }
            }
            return this.TargetLibraryViewModelList.Count > 0;
        }


        /// <summary>
        /// 检查本通道(Detector)的下一个可添加的通道（Channel)
        /// </summary>
        /// <returns></returns>
        private int nextVaildChannel(TargetLibraryViewModel models)
        {
            // Checks channels 1 up to the highest dye channel and returns the first one that no
            // assay of the models' tube uses in the selected row's detector. Example: with a
            // highest channel of 4 and the tube using 1 and 2, the result is 3; with all four in
            // use it is -1. With nothing selected it returns 0 without reading models.
            int result = -1;
            TargetLibraryViewModel selectedItem = this.dgTarget.SelectedItem as TargetLibraryViewModel;
            if (selectedItem == null)
                return 0;
            Detector d = selectedItem.Detector;
            for (int i = 0; i < targetLibraryEditor.Dyes.Max(dx => dx.Channel); i++)
            {
                if (d.Assays.Where(a => a.TubeName == models.TubeName).Any(b => b.Dye.Channel == i + 1))
                {
                    continue;
                }
                else
                {
                    result = i + 1;
                    break;
                }
            }

            return result;
        }
        #endregion

        #region ButtonEvent

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The rows are rebuilt once the window has rendered, so an editor assigned before
            // showing gets its data source built a second time, replacing the first list.
            if (this.TargetLibraryEditor != null)
            {
                createDataSource();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
          
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // SelectedDetectors holds the detector of each selected row, one entry per row, so two
            // selected rows of one detector add it twice. Setting DialogResult then closes the
            // dialog.
            this.SelectedDetectors = new List<Detector>();
            if (this.dgTarget.SelectedItems.Count > 0)
            {
                foreach (TargetLibraryViewModel item in this.dgTarget.SelectedItems)
                {
                    this.SelectedDetectors.Add(item.Detector);
                }
            }
            this.DialogResult = true;
        }

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same colour picker as SelectColorCommand for the clicked element, but sets
            // no owner and copies no chosen colour into a row.
            FrameworkElement parameter = e.OriginalSource as FrameworkElement;
            ColorSelect_W colorSelect_W = new ColorSelect_W(parameter, 8, 420);
            List<Color> colors = new List<Color>();
            foreach (System.Drawing.Color currentColor in ColorTables.DetectorColors)
            {
                colors.Add(ColorHelper.DrawingColor2MediaColor(currentColor));
            }
            colorSelect_W.ColorSource = colors;
            colorSelect_W.ShowDialog();

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #region addDetector
        private void btnAddTarget_Click(object sender, RoutedEventArgs e)
        {
            addTargets();
        }

        private void addTargets()
        {
            // firstLoad is set so that padInitial fills the new rows' cells. A new detector
            // becomes CurrentDetector and is added to the editor; the local list only wraps that
            // detector's rows, and each row is appended to the field list at the end of the grid.
            this.firstLoad = true;
            this.TargetLibraryEditor.CurrentDetector = this.TargetLibraryEditor.CreateDetector();
            this.TargetLibraryEditor.Detectors.Add(this.TargetLibraryEditor.CurrentDetector);
            TargetLibraryViewModelList TargetLibraryViewModelList = new TargetLibraryViewModelList(this.TargetLibraryEditor.Dyes.ToList(), this.TargetLibraryEditor.CurrentDetector);
            foreach (TargetLibraryViewModel item in TargetLibraryViewModelList)
            {
                if (IsSNP)
                {
                    item.IsReadOnly = true;
                }
                else
                {
                    item.IsReadOnly = false;
                }
                this.TargetLibraryViewModelList.Add(item);
            }

            // The first new row is selected and scrolled into view.
            this.dgTarget.SelectedItem = TargetLibraryViewModelList[0];
            this.dgTarget.ScrollIntoView(TargetLibraryViewModelList[0]);
        }
        #endregion

        #endregion
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves, then closes with DialogResult false, the same result as cancel;
            // SelectedDetectors is not filled on this path.
            save();
            this.DialogResult = false;
        }

        private void hiddenAddDelAssays()
        {
            // Relative and HRM hide target add and delete, the target name label, the tube count
            // and the arrangement radios, leaving the assay buttons' visibility as it was. The
            // other types show all of them and recompute which are enabled.
            if (TargetLibraryEditor.ExperimentType == ExperimentType.Relative ||TargetLibraryEditor.ExperimentType == ExperimentType.HRM)
            {
                btnAddTarget.Visibility = System.Windows.Visibility.Collapsed;
                btnDelTarget.Visibility = System.Windows.Visibility.Collapsed;
                txtBlockTargetName.Visibility = System.Windows.Visibility.Collapsed;
                txtTubeNum.Visibility = System.Windows.Visibility.Collapsed;
                rdVertical.Visibility = System.Windows.Visibility.Collapsed;
                rdHorizontal.Visibility= System.Windows.Visibility.Collapsed;
            }
            else
            {
                btnAddTarget.Visibility = System.Windows.Visibility.Visible;
                btnDelTarget.Visibility = System.Windows.Visibility.Visible;
                btnAddAssay.Visibility  = System.Windows.Visibility.Visible;
                btnDelAssay.Visibility  = System.Windows.Visibility.Visible;
                txtBlockTargetName.Visibility = System.Windows.Visibility.Visible;
                txtTubeNum.Visibility = System.Windows.Visibility.Visible;
                rdVertical.Visibility = System.Windows.Visibility.Visible;
                rdHorizontal.Visibility = System.Windows.Visibility.Visible;
                controlAddAndDelButton();
            }
        }

        private void btnDelTarget_Click(object sender, RoutedEventArgs e)
        {
            deleteTargetWithSelectedAssay();
        }
        /// <summary>
        /// 将选中的Tube删除
        /// </summary>
        private void deleteSelectedAssay()
        {
            // Removes each selected row, and its assay from that row's own Detector, stepping j
            // back as rows leave SelectedItems; it then selects the first remaining row.
            for (int j = 0; j < this.dgTarget.SelectedItems.Count; j++)
            {
                TargetLibraryViewModel currentItemDisplay = this.dgTarget.SelectedItems[j] as TargetLibraryViewModel;
                currentItemDisplay.Detector.Assays.Remove(currentItemDisplay.Assay);
                this.TargetLibraryViewModelList.Remove(currentItemDisplay);
                j--;
            }
            this.dgTarget.SelectedItem = this.TargetLibraryViewModelList[0];

        }
        /// <summary>
        /// 将选中的Tube删除
        /// </summary>
        private void deleteTargetWithSelectedAssayBySNP()
        {
            // Collects, for every selected row, all rows in any detector that share its tube name.
            // Two selected rows from one tube add the same rows twice. Each collected row's
            // detector is emptied and removed from the editor, and the row is removed from the
            // grid.
            List<TargetLibraryViewModel> currentDelItems = new List<TargetLibraryViewModel>();
            for (int i = 0; i < this.dgTarget.SelectedItems.Count; i++)
            {
                TargetLibraryViewModel item = dgTarget.SelectedItems[i] as TargetLibraryViewModel;
                var delItems = TargetLibraryViewModelList.Where(t => t.TubeName == item.TubeName);
                currentDelItems.AddRange(delItems);
            }
            foreach (TargetLibraryViewModel currentDelItem in currentDelItems)
            {
                currentDelItem.Detector.Assays.Clear();
                TargetLibraryEditor.Detectors.Remove(currentDelItem.Detector);
                TargetLibraryViewModelList.Remove(currentDelItem);
            }

            if (TargetLibraryViewModelList.Count > 0)
                this.dgTarget.SelectedItem = this.TargetLibraryViewModelList[0];
            else
            {
                // With no rows left, the tube count shows 1 and the arrangement controls are
                // hidden.
                this.txtTubeNum.Text = "1";
                this.rdHorizontal.Visibility = System.Windows.Visibility.Hidden;
                this.rdVertical.Visibility = System.Windows.Visibility.Hidden;
                this.txtHorizontal.Visibility = System.Windows.Visibility.Hidden;
                this.txtVertical.Visibility = System.Windows.Visibility.Hidden;
            }
            controlAddAndDelButton();
        }
        /// <summary>
        /// 将选中的Tube删除,且删除它对应的target
        /// </summary>
        private void deleteTargetWithSelectedAssay()
        {
            // Gathers every row whose detector's Name equals what the selected row's GetTargetName
            // returns. Each such detector is then emptied and removed from the editor and its row
            // removed, so a target leaves together with all its rows.
            List<TargetLibraryViewModel> currentDelItems = new List<TargetLibraryViewModel>();
            for (int i = 0; i < this.dgTarget.SelectedItems.Count; i++)
            {
                TargetLibraryViewModel item = dgTarget.SelectedItems[i] as TargetLibraryViewModel;
                IEnumerable<TargetLibraryViewModel> delItems = TargetLibraryViewModelList.Where(t => t.Detector.Name == item.GetTargetName());
                currentDelItems.AddRange(delItems);
            }
            foreach (TargetLibraryViewModel currentDelItem in currentDelItems)
            {
                currentDelItem.Detector.Assays.Clear();
                TargetLibraryEditor.Detectors.Remove(currentDelItem.Detector);
                TargetLibraryViewModelList.Remove(currentDelItem);
            }

            if (TargetLibraryViewModelList.Count > 0)
                this.dgTarget.SelectedItem = this.TargetLibraryViewModelList[0];
            else
            {
                this.txtTubeNum.Text = "1";
                this.rdHorizontal.Visibility = System.Windows.Visibility.Hidden;
                this.rdVertical.Visibility = System.Windows.Visibility.Hidden;
                this.txtHorizontal.Visibility = System.Windows.Visibility.Hidden;
                this.txtVertical.Visibility = System.Windows.Visibility.Hidden;
            }
            controlAddAndDelButton();
        }
        #region datagridEvents
        private void dyeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Relative rows keep the full dye list; for the other types the list is narrowed,
            // while open, to the dyes still free in the row's tube.
            if (this.IsRelative)
                return;
            ComboBox cmb = (ComboBox)sender;
            // The row is found by walking from the combo box up to its DataGridRow.
            DataGridRow dgr = TreeHelper.FindVisualAncestor<DataGridRow>(cmb);

            TargetLibraryViewModel temp = dgr.Item as TargetLibraryViewModel;

            cmb.ItemsSource = this.createDyeItemsSource(temp);
        }
        private void dyeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;
            // The full list is restored on close, the same list the box starts with in
            // dyeComboBox_Initialized.
            if (cmb.ItemsSource != this.targetLibraryEditor.Dyes)
                cmb.ItemsSource = this.targetLibraryEditor.Dyes;
        }

        /// <summary>
        /// 选中当前通道检测的通道数。
        /// 已选中的通道不能选择。
        /// </summary>
        /// <param name="ddvm">the viewmodel of the assay of TargetLibraryEditor</param>
        /// <returns></returns>
        private IEnumerable<Dye> createDyeItemsSource(TargetLibraryViewModel ddvm)
        {
            // Keeps the row's own channel plus every channel no other assay of the same tube uses.
            // Example: with tube assays on channels 1 (this row) and 2 and dyes on 1 to 4, the
            // result is the dyes on 1, 3 and 4.
            List<Dye> result = new List<Dye>();
            Detector detector = ddvm.Detector;
            List<Assay> assays = detector.Assays.Where(x => x.TubeName == ddvm.TubeName).ToList();
            byte currentChannel = ddvm.Assay.Dye.Channel;
            IEnumerable<byte> used = assays.Select(a => a.Dye.Channel);
            foreach (Dye d in targetLibraryEditor.Dyes)
            {
                if (d.Channel == currentChannel)
                {
                    result.Add(d);
                }
                else if (!used.Contains(d.Channel))
                {
                    result.Add(d);
                }
            }
            return result;
        }

        private void dyeComboBox_Initialized(object sender, EventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;

            cmb.ItemsSource = this.targetLibraryEditor.Dyes;
        }

        /// <summary>
        /// Update Radio buttons based by detector's TubeArrangement
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cells_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TargetLibraryViewModel tempM = this.dgTarget.SelectedItem as TargetLibraryViewModel;
            if (tempM == null)
            {
                return;
            }
            else
            {
                // Any arrangement other than "Horizontal", including null, checks the vertical
                // radio.
                if (tempM.Detector.TubeArrangement == "Horizontal")
                {
                    this.rdHorizontal.IsChecked = true;
                }
                else
                {
                    this.rdVertical.IsChecked = true;
                }
                // The selected row's detector becomes CurrentDetector, which the SNP and Absolute
                // assay deletes and the tube deletes remove assays from.
                this.TargetLibraryEditor.CurrentDetector = tempM.Detector;
                controlAddAndDelButton();

                if (IsSNP)
                {
                    // In SNP the rows with Index 0 and 1 cannot be deleted, overriding what
                    // controlAddAndDelButton decided.
                    if (tempM.Index == 0 || tempM.Index == 1)
                        this.btnDelAssay.IsEnabled = false;
                    else
                        this.btnDelAssay.IsEnabled = true;
                }
                int tubecount = tempM.Detector.TubeCount;
                this.txtTubeNum.Text = tubecount.ToString();
                // The tube count comes from the detector; with fewer than two tubes the
                // arrangement choice is hidden.
                if (tubecount < 2)
                {
                    this.rdHorizontal.Visibility = System.Windows.Visibility.Hidden;
                    this.rdVertical.Visibility = System.Windows.Visibility.Hidden;
                    this.txtHorizontal.Visibility = System.Windows.Visibility.Hidden;
                    this.txtVertical.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.rdHorizontal.Visibility = System.Windows.Visibility.Visible;
                    this.rdVertical.Visibility = System.Windows.Visibility.Visible;
                    this.txtHorizontal.Visibility = System.Windows.Visibility.Visible;
                    this.txtVertical.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
        private void Horizontal_Checked(object sender, EventArgs e)
        {
            if (this.dgTarget.SelectedItem == null)
            {
                return;
            }
            else
            {
                // Stores the arrangement on every detector in the editor that Equals the selected
                // row's detector.
                string arrangement = "Horizontal";
                TargetLibraryViewModel temp = this.dgTarget.SelectedItem as TargetLibraryViewModel;
                foreach (Detector d in this.TargetLibraryEditor.Detectors)
                {
                    if (d.Equals(temp.Detector))
                    {
                        d.TubeArrangement = arrangement;
                    }
                }
            }
        }

        private void Vertical_Checked(object sender, EventArgs e)
        {
            if (this.dgTarget.SelectedItem == null)
            {
                return;
            }
            else
            {
                // Same as Horizontal_Checked, but stores "Vertical".
                string arrangement = "Vertical";
                TargetLibraryViewModel temp = this.dgTarget.SelectedItem as TargetLibraryViewModel;
                foreach (Detector d in this.TargetLibraryEditor.Detectors)
                {
                    if (d.Equals(temp.Detector))
                    {
                        d.TubeArrangement = arrangement;
                    }
                }
            }
        }

        private void CmbDye_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ((ComboBox)sender).SelectedIndex = ((ComboBox)sender).SelectedIndex;
        }

        private void CmbDye_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled keeps the wheel from reaching the combo box, so
            // scrolling over a dye cell does not change its dye.
            e.Handled = true;
        }


        /// <summary>
        /// For Relative and HRM, the assay name doubles as the target name. A name already used by
        /// another row is reverted to this row's target name. The handler writes to the row whose
        /// box raised it.
        /// </summary>
        private void TxtAssayName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only Relative and HRM react; the handler does nothing while the grid has no current
            // or selected item.
            if (IsHRM||IsRelative)
            {
                try
                {
                    if (this.dgTarget.CurrentItem == null || this.dgTarget.SelectedItem == null)
                    {
                        return;
                    }
                    string assayName = ((TextBox)sender).Text;
                    TargetLibraryViewModel row = ((TextBox)sender).DataContext as TargetLibraryViewModel ?? (TargetLibraryViewModel)this.dgTarget.SelectedItem;
                    foreach (TargetLibraryViewModel d in this.TargetLibraryViewModelList)
                    {
                        // A name already used as another row's AssayName is replaced by this row's
                        // TargetName, and setting Text runs this handler again with that name.
                        // Example: with rows named A and B, typing B into row A puts row A's
                        // TargetName back.
                        if (d != row && d.AssayName == assayName)
                        {
                            ((TextBox)sender).Text = row.TargetName;
                            return;
                        }

                    }
                    // An accepted name becomes the row's TargetName.
                    row.TargetName = assayName;
                }
                catch (Exception ex)
                {
                    AppHelper.Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// The name cells are not bound: a target name (checked) and, where the assay column is its own (absolute), an
        /// assay name are taken when the cell loses focus.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            var box = (TextBox)sender;
            // Boxes whose DataContext is not a row are ignored.
            if (!(box.DataContext is TargetLibraryViewModel row)) return;
            if (box.Name == "txtTargetName")
            {
                // A changed target name is stored only if checkCanSetTargetName accepts it. The
                // box is then reset to the stored name either way, so rejected text is replaced.
                if (box.Text != row.TargetName && checkCanSetTargetName(row, box.Text)) row.TargetName = box.Text;
                box.Text = row.TargetName;
            }
            else if (IsAbsolute && !string.IsNullOrEmpty(box.Text))
            {
                // For Absolute, other name boxes write non-empty text straight to the assay's
                // Name; empty text is ignored.
                row.Assay.Name = box.Text;
            }
        }

        private bool checkCanSetTargetName(TargetLibraryViewModel targetVm, string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
            {
                // Empty names are refused with a warning.
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.DetecotrNameCannotBeEmpty"));
                return false;
            }
            //检查是否有重名
            TargetLibraryViewModel dupName = TargetLibraryViewModelList.FirstOrDefault(t => t != targetVm && t.Index == 0 && t.TargetName == targetName);
            if (dupName != null)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.DuplicatedDetectorName"));
                return false;
            }
            return true;
        }

        private void cmbDye_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the grid has no current or selected item, or while the box has no
            // selected dye.
            if (this.dgTarget.CurrentItem == null || this.dgTarget.SelectedItem == null)
            {
                return;
            }
            if (((ComboBox)sender).SelectedItem == null)
            {
                return;
            }
            else
            {
                // The dye goes to the row that owns the combo box.
                TargetLibraryViewModel row = ((ComboBox)sender).DataContext as TargetLibraryViewModel ?? (TargetLibraryViewModel)this.dgTarget.SelectedItem;
                // The chosen dye's name is written to the row that owns the combo box, and only
                // when it differs.
                if (row.DyeName != ((Dye)((ComboBox)sender).SelectedItem).Name)
                {
                    row.DyeName = ((Dye)((ComboBox)sender).SelectedItem).Name;
                }

                    foreach (TargetLibraryViewModel t in this.TargetLibraryViewModelList)
                    {
                        if (t==row)
                        {
                            t.DyeName = ((Dye)((ComboBox)sender).SelectedItem).Name;
                        }
                    }
            }
        }
        #endregion


        private string getExpType()
        {
            // Builds "title(type)" from localised text; an experiment type outside the four gives
            // an empty title.
            string result ="";
            if (IsAbsolute)
            {
                result = string.Format("{0}({1})", I18nHelper.GetMessage("TargetLibraryWindow.Title"),I18nHelper.GetMessage("ExperimentType.Absolute"));
            }
            else if (IsRelative)
            {
                result = string.Format("{0}({1})", I18nHelper.GetMessage("TargetLibraryWindow.Title"), I18nHelper.GetMessage("ExperimentType.Relative"));
            }
            else if (IsHRM)
            {
                result = string.Format("{0}({1})", I18nHelper.GetMessage("TargetLibraryWindow.Title"), I18nHelper.GetMessage("ExperimentType.HRM"));
            }
            else if (IsSNP)
            {
                result = string.Format("{0}({1})", I18nHelper.GetMessage("TargetLibraryWindow.Title"),I18nHelper.GetMessage("ExperimentType.Snp"));
            }
            return result;
        }

        /// <summary>
        /// The remark goes to the row whose box raised the event.
        /// </summary>
        public void Text_ChangedEvent(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Ignored while the grid has no current or selected item, so text set before a
                // selection exists is not copied to any row; exceptions are logged, not rethrown.
                if (this.dgTarget.CurrentItem == null || this.dgTarget.SelectedItem == null)
                {
                    return;
                }
                string assayName = ((TextBox)sender).Text;
                TargetLibraryViewModel row = ((TextBox)sender).DataContext as TargetLibraryViewModel ?? (TargetLibraryViewModel)this.dgTarget.SelectedItem;
                row.Remark = assayName;
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
            }
        }
    }
}
