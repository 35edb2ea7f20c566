/*
 * Lets the user pick, rename and type the sample columns and edit the option lists of
 * selectable-item columns, then writes the result into the column settings. CreateDataSource
 * builds one Sample view model whose list holds the saved columns, checked, followed by the
 * remaining optional columns, and snapshots each entry into initList. Selecting a list entry loads
 * its name, type and options into the editor controls, and txtName.Text then names the column that
 * later handlers change in place. Confirm writes the custom, selected, report and query column
 * lists and saves them with the option lists; Cancel and Close restore types and names from the
 * snapshot and save nothing.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

using MsgBoxHelper;


using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// SampleColumnSet_W.xaml 的交互逻辑
    /// </summary>
    public partial class SampleColumnSet_W : Window
    {
        #region 字段
        /// <summary>
        /// Standard columns whose display name may still be edited. CreateDataSource uses this list
        /// to set IsEditable, and the selection and name handlers use it to allow renaming even
        /// when the column is required.
        /// </summary>
        private static readonly string[] EDITABLE_COLUMNS = new string[] { "SampleName" };
        /// <summary>
        /// Column names for which lbxFrom_SelectionChanged disables the type combo box, so their
        /// data type cannot be changed here.
        /// </summary>
        private static readonly string[] SPECIAL_TYPE_COLUMNS = new string[] { 

            "Age",
            "Sex",
            "Color",
            "SampleId" };

        /// <summary>
        /// One wrapper per column in ColumnHelper.AllColumns, built once; resetSourceList rebuilds
        /// fromList from it.
        /// </summary>
        private List<DataFieldDefinitionDisplayModel> allColsList = new List<DataFieldDefinitionDisplayModel>();
        /// <summary>
        /// Custom columns, both loaded and added in this window. btnAdd_Click derives the next
        /// column Name from its Count, and entries are only ever added, so the count only grows
        /// during a session.
        /// </summary>
        private ObservableCollection<CustomizeColumnViewModel> columnList = new ObservableCollection<CustomizeColumnViewModel>();
        /// <summary>
        /// Prefix for the display names of new custom columns, giving "Item 1", "Item 2" and so on.
        /// </summary>
        private string newItemPerfix = "Item ";

        /// <summary>
        /// Columns that are not yet in the Sample list and are optional for it; CreateDataSource
        /// appends them to the list after the saved columns.
        /// </summary>
        private ObservableCollection<DataFieldDefinitionDisplayModel> fromList = new ObservableCollection<DataFieldDefinitionDisplayModel>();
        /// <summary>
        /// Deep copies of every list entry taken at load time. Recover, Cancel and Close restore
        /// from these copies.
        /// </summary>
        private List<DataFieldDefinitionDisplayModel> initList = new List<DataFieldDefinitionDisplayModel>();

        // 选择df的集合
        private ObservableCollection<SelectableColumnModel> sourceList = new ObservableCollection<SelectableColumnModel>();
        /// <summary>
        /// Per-category view models created by AddItem. The window only ever works with index 0,
        /// which exists once AddItem has run for the first saved Sample column.
        /// </summary>
        private List<ColumnDefViewModel> tabItemsList = new List<ColumnDefViewModel>();
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化一个 SampleColumnSet_W 类的新实例。
        /// </summary>
        public SampleColumnSet_W()
        {
            // Must run before CreateDataSource, which assigns lbxFrom.ItemsSource.
            this.InitializeComponent();

            // Runs before the type combo box gets its items and before its SelectionChanged
            // handler is attached.
            this.CreateDataSource();

            // 类型选择改变事件
            this.columnType.SelectionChanged += this.columnType_SelectionChanged;

            // 1: SELectableItems，2: Date，0 <default>: Text
            List<KeyValuePair<int, string>> comboBoxItemsSource = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(0,I18nHelper.GetMessage("SampleColumnSetWindow.Text")),
                new KeyValuePair<int,string>(1,I18nHelper.GetMessage("SampleColumnSetWindow.Item")),
                new KeyValuePair<int,string>(2,I18nHelper.GetMessage("SampleColumnSetWindow.Date")),
            };

            // The keys match the item positions 0, 1 and 2, so the handlers can read SelectedIndex
            // as the type code: 0 text, 1 selectable items, 2 date.
            this.columnType.ItemsSource = comboBoxItemsSource;

            // 监听可选列集合发生变化
            ((INotifyCollectionChanged)this.lbxFrom.Items).CollectionChanged += this.QueryBusinessLevelWindow_CollectionChanged;
        }
        /// <summary>
        /// 可选列集合发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryBusinessLevelWindow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is set only for additions. Replacing ItemsSource raises a reset without
            // NewItems, so it does not scroll. The new item is taken to be the last one, which
            // matches Add appending at the end.
            if (e.NewItems != null)
            {
                //滚动到新增项
                this.lbxFrom.ScrollIntoView(this.lbxFrom.Items[this.lbxFrom.Items.Count - 1]);
            }
        }
        #endregion

        /// <summary>
        /// The order of steps matters. Saved Sample columns go into the view model first,
        /// resetSourceList then excludes them by name, and the remaining candidates are appended
        /// after them. initList is filled in the same order, so it mirrors the list at load time.
        /// </summary>
        private void CreateDataSource()
        {
            this.initList.Clear();

            // 第一次从自定义列集合中遍历
            foreach (ColumnDef item in ColumnHelper.AllColumns)
            {
                // allColsList and fromList hold the same wrapper instances. fromList is cleared
                // and refilled by resetSourceList below, so only allColsList keeps this full set.
                DataFieldDefinitionDisplayModel dfv = new DataFieldDefinitionDisplayModel(null, item);
                this.allColsList.Add(dfv);
                this.fromList.Add(dfv);
                // 添加自定义列
                if (item.IsCustom())
                {
                    // Loaded custom columns count toward the numbering of new custom columns in
                    // btnAdd_Click.
                    CustomizeColumnViewModel colVM = new CustomizeColumnViewModel(item.GetLocalizedName(), item.GetDataType());
                    columnList.Add(colVM);
                }
            }

            // 加载Settings文件，设置已选择列
            foreach (ColumnDef item in ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.Sample))
            {
                // The first call creates the Sample view model, which becomes tabItemsList[0].
                // These wrappers are new objects, separate from the ones in allColsList.
                this.AddItem(ColumnHelper.Categoies.Sample, item);
            }

            // 加载item选项配置
            var columns = SelectableColumnHelper.Load();

            // 此设置会清空原有项
            this.sourceList.Clear();
            // One model per saved option configuration; the option grid and the Confirm save both
            // read sourceList.
            foreach (var col in columns)
            {
                SelectableColumnModel mode = new SelectableColumnModel(col);
                sourceList.Add(mode);
            }

            // 显示已选择列
            foreach (DataFieldDefinitionDisplayModel col in tabItemsList[0].ColList)
            {
                // Saved columns start checked. Required ones are made unselectable so they stay in
                // the selection.
                col.IsChecked = true;
                col.IsSelectable = !col.IsRequired;
                col.IsEditable = col.IsCustom || EDITABLE_COLUMNS.Contains(col.Name);

                // A serialized deep copy, so later in-place edits to the live ColumnDef do not
                // alter the snapshot.
                initList.Add(Clone(col));
            }

            // Must run after the saved columns are in ColList, because it skips every name already
            // present there.
            resetSourceList(tabItemsList[0]);

            // 再加载默认样品属性列
            foreach (DataFieldDefinitionDisplayModel col in fromList)
            {
                // 针对不同的属于分类，将对应的item添加到其对应的分类集合中
                tabItemsList[0].ColList.Add(col);
                // Appended columns stay selectable. IsChecked is not set here, so it keeps the
                // wrapper's own value.
                col.IsSelectable = true;
                col.IsEditable = col.IsCustom || EDITABLE_COLUMNS.Contains(col.Name);

                // Snapshot entries for appended columns follow those for the saved columns,
                // matching the list order.
                initList.Add(Clone(col));
            }


            // 添加数据源，表示要显示的列


            this.lbxFrom.ItemsSource = tabItemsList[0].ColList;

        }

        /// <summary>
        /// Deep copy by serializing to memory with DataContractSerializer and reading the result
        /// back. preserveObjectReferences is true, so shared references and cycles inside the graph
        /// are recreated in the copy instead of duplicated. The copy holds no references into the
        /// original, and T must be serializable by DataContractSerializer.
        /// </summary>
        public static T Clone<T>(T RealObject)
        {
            using (Stream objectStream = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T), null, int.MaxValue, false, true, null);
                serializer.WriteObject(objectStream, RealObject);
                objectStream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(objectStream);
            }
        }
        #region ComboBox

        /// <summary>
        /// Writes the chosen type onto the list entry whose Name equals txtName.Text, mapping index
        /// 2 to DateTime, 0 to StringReadOnly and any other index to StringBuilder, and then shows
        /// or hides the option editor.
        /// </summary>
        private void columnType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then there is no type to apply.
            if (this.columnType.SelectedIndex == -1)
            {
                // 如果selectindex为-1，则表示没有选中
                return;
            }

            // ItemsSource may be the view model's ColList or a plain List copy set by a LostFocus
            // handler; both hold the same entry objects, so the change lands on the live column.
            foreach (DataFieldDefinitionDisplayModel col in this.lbxFrom.ItemsSource)
            {
                // 选中的选项更改类型
                if (col.Name.Equals(this.txtName.Text))
                {
                    if (this.columnType.SelectedIndex == 2)
                    {
                        col.ColumnDef.DataType = ColumnDataType.DateTime;
                    }

                    else if (this.columnType.SelectedIndex == 0)
                    {
                        col.ColumnDef.DataType = ColumnDataType.StringReadOnly;
                    }

                    else
                    {
                        col.ColumnDef.DataType = ColumnDataType.StringBuilder;
                    }

                }
            }

            // 下拉选择类型为选取项时，可编辑选项设置
            string str = this.columnType.SelectedValue.ToString();
            // The option grid and its button are shown only for the selectable-items type, key 1.
            if ("1".Equals(str))
            {
                this.columnItems.Visibility = Visibility.Visible;
                this.btnColumnItems.Visibility = Visibility.Visible;
            }

            else
            {
                this.columnItems.Visibility = Visibility.Collapsed;
                this.btnColumnItems.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 自定义标题栏鼠标事件
        /// <summary>
        /// 标题栏上鼠标移动事件处理
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is valid only while the left button is held; WPF throws if it is called
            // otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        #endregion
        #region 事件代码
        /// <summary>
        /// 重置右侧可选项集合，即左侧列表
        /// </summary>
        /// <param name="cdvm"></param>
        private void resetSourceList(ColumnDefViewModel cdvm)
        {
            if (cdvm == null)
            {
                return;
            }

            // Rebuilt from scratch, so earlier candidates that are now in the category list drop
            // out.
            this.fromList.Clear();
            foreach (var item in allColsList)
            {
                // Skips by name any column already in the category. For example, if "Age" was
                // loaded from settings, the "Age" wrapper from allColsList is left out, so it does
                // not appear twice.
                if (cdvm.ColList.Any(t => t.Name == item.Name))
                {
                    continue;
                }
                // Also skips columns that ColumnDef.IsOptional reports as not optional for this
                // category.
                if (!this.checkIsOptional(item.ColumnDef, cdvm.CategoryName))
                {
                    continue;
                }

                this.fromList.Add(item);
            }
        }

        // 创建新的自定义列
        /// <summary>
        /// 添加自定义列
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

            // 拿到当前选择的tab的viewmodel
            var vm = this.getTargetCurrentColumnDefViewModel();

            // 随机拿一个名字
            int index = 1;
            string itemName = null;
            do
            {
                itemName = this.newItemPerfix + (index++);

                // 检查改名称是否重复
                if (vm.ColList.Where(c => c.CategoryName == itemName).Count() > 0)
                {
                    // In a do-while, continue jumps to the always-true condition, so the loop
                    // retries with the next index.
                    continue;
                }
                break;
            } while (true);

            string[] colNames = this.columnList.Select(c => c.Name).ToArray();

            // 创建一个新的自定义列
            ColumnDef col = new ColumnDef();
            // Stores the custom flag as the string form of true in the column's properties.
            col.Properties.Set("IsCustom", true.ToString());
            // The internal Name comes from the number of custom columns, independent of the
            // display numbering. With three entries in columnList the Name is "Item03", and {0:00}
            // pads to at least two digits, so 100 gives "Item100".
            var columnIndex = colNames.Length;
            col.Name = string.Format("Item{0:00}", columnIndex);
            col.SetLocalizedName(itemName);
            // New custom columns start as plain text, which is type index 0 in the combo box.
            col.DataType = ColumnDataType.StringReadOnly;

            DataFieldDefinitionDisplayModel df = new DataFieldDefinitionDisplayModel(itemName, col);
            df.IsSelectable = true;
            df.IsEditable = true;

            // 将df添加到当前选中的tab里面
            vm.ColList.Add(df);

            //记录自定义列
            CustomizeColumnViewModel df2 = new CustomizeColumnViewModel(col.Name);
            // Recording the column here makes the next added column get the next number.
            columnList.Add(df2);

            // 更新tab的视图显示
            this.lbxFrom.ItemsSource = vm.ColList;

            // 选中新添加的item
            this.lbxFrom.SelectedItem = df;
        }

        // 删除创建的自定义列
        /// <summary>
        /// 删除自定义列
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no entry is selected.
            var df = this.lbxFrom.SelectedItem as DataFieldDefinitionDisplayModel;
            if (df == null)
            {
                return;
            }

            var vm = this.getTargetCurrentColumnDefViewModel();

            // Works on a copy of the displayed items, so vm.ColList can be changed without
            // altering the sequence being walked.
            List<DataFieldDefinitionDisplayModel> list = new List<DataFieldDefinitionDisplayModel>();
            foreach (DataFieldDefinitionDisplayModel col in this.lbxFrom.ItemsSource)
            {
                list.Add(col);
            }
            // Index i addresses both list and vm.ColList, so the two must be in the same order.
            // Removing from both and stepping i back keeps them aligned.
            for (int i = 0; i < list.Count; i++)
            {
                var col = list[i];

                // Removes only entries that match the selected name and are not required; a
                // required column stays even when selected.
                if (df.Name.Equals(col.Name) && !col.IsRequired)
                {
                    //删除名称集合中数据
                    vm.ColList.RemoveAt(i);
                    list.RemoveAt(i);
                    i--;
                }

                // Also drops the option configuration stored under the deleted column's name, so
                // its options are not saved.
                for (int n = 0; n < sourceList.Count; n++)
                {
                    if (df.Name.Equals(col.Name) && col.Name.Equals(sourceList[n].Name))
                    {
                        sourceList.RemoveAt(n);
                        n--;
                    }
                }
            }

            // 更新tab的显示
            this.lbxFrom.ItemsSource = vm.ColList;

            // 默认选中最后一项
            int count = this.lbxFrom.Items.Count;
            // After the deletion, selects the last remaining entry.
            this.lbxFrom.SelectedItem = vm.ColList[count - 1];
        }

        private void btnRecover_Click(object sender, RoutedEventArgs e)
        {
            // Resets the snapshots so that only required columns are checked.
            foreach (var item in initList)
            {
                item.IsChecked = item.IsRequired;
            }

            // The snapshot objects themselves become the live list items, so later edits change
            // the initList entries too. Columns added after loading are not in initList, so they
            // disappear from the list.
            tabItemsList[0].ColList = new ObservableCollection<DataFieldDefinitionDisplayModel>(initList);

            this.lbxFrom.ItemsSource = tabItemsList[0].ColList;
        }

        /// <summary>
        /// 获取目标选项卡viewModel
        /// </summary>
        /// <returns></returns>
        private ColumnDefViewModel getTargetCurrentColumnDefViewModel()
        {
            // Always returns the Sample view model, the only one the window uses.
            return tabItemsList[0];
        }

        // 选择那个字段，显示该字段的属性
        private void lbxFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection event with no added item, such as a pure deselection, leaves the editor
            // unchanged.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            DataFieldDefinitionDisplayModel SelectItem = e.AddedItems[0] as DataFieldDefinitionDisplayModel;

            // txtName.Text holds the internal Name. The type, name, option and cell handlers all
            // use it to find the entry and option set to change, so it must be set before
            // SelectedIndex below.
            this.columnName.Text = SelectItem.Displayname;
            this.txtName.Text = SelectItem.Name;

            // 样品添加Selectable
            if (ColumnDataType.DateTime == SelectItem.ColumnDef.DataType || ColumnDataType.Date == SelectItem.ColumnDef.DataType)
            {

                // If this changes the index, columnType_SelectionChanged runs and writes the
                // matching type to this column, so a Date column is stored as DateTime.
                this.columnType.SelectedIndex = 2;
                // A date column keeps no options: this builds a new sourceList without this
                // column's entry and clears the grid. The field now refers to a new collection.
                ObservableCollection<SelectableColumnModel> newCollumnModels = new ObservableCollection<SelectableColumnModel>();
                for (int i = 0; i < sourceList.Count; i++)
                {
                    if (!SelectItem.Name.Equals(sourceList[i].Name))
                    {
                        newCollumnModels.Add(sourceList[i]);
                    }
                }
                this.sourceList = newCollumnModels;
                this.dgCols.ItemsSource = null;
            }
            else if (ColumnDataType.StringReadOnly == SelectItem.ColumnDef.DataType)
            {
                // Text columns likewise lose any stored option configuration.
                this.columnType.SelectedIndex = 0;

                ObservableCollection<SelectableColumnModel> newCollumnModels = new ObservableCollection<SelectableColumnModel>();

                for (int i = 0; i < sourceList.Count; i++)
                {
                    if (!SelectItem.Name.Equals(sourceList[i].Name))
                    {
                        newCollumnModels.Add(sourceList[i]);
                    }
                }
                this.sourceList = newCollumnModels;
                this.dgCols.ItemsSource = null;
            }
            else if (ColumnDataType.StringBuilder == SelectItem.ColumnDef.DataType)
            {
                // For a selectable-items column, builds one grid row per stored option string, in
                // stored order; CellEditEnding relies on that order. If no configuration matches,
                // the grid is left empty.
                List<SelectItems> selectItems = new List<SelectItems>();
                foreach (var item in sourceList)
                {
                    if (SelectItem.Name.Equals(item.Name))
                    {
                        SelectItems listItem = null;
                        foreach (var li in item.Column.SelectItems)
                        {
                            listItem = new SelectItems(item.Name, li);
                            selectItems.Add(listItem);
                        }
                    }
                }

                this.dgCols.ItemsSource = selectItems;
                // Set after the grid is filled; the resulting SelectionChanged makes the grid and
                // its button visible.
                this.columnType.SelectedIndex = 1;
            }
            // 自定义在修改名称
            if (SelectItem.IsCustom == true)
            {
                // Only custom columns can be renamed and deleted.
                this.columnName.IsReadOnly = false;
                this.btnDelColumn.IsEnabled = true;
                this.columnName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("DimGray"));
            }
            else
            {
                this.columnName.IsReadOnly = true;
                this.btnDelColumn.IsEnabled = false;
                this.columnName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("LightGray"));
            }

            // 特殊列类型选择移除
            if (SPECIAL_TYPE_COLUMNS.Contains(SelectItem.Name))
            {
                // Locks the type for the fixed special columns.
                this.columnType.IsEnabled = false;
                this.columnType.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("LightGray"));
            }
            else
            {
                this.columnType.IsEnabled = true;
                this.columnType.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("DimGray"));
            }

            // 特殊列名称修改
            if (EDITABLE_COLUMNS.Contains(SelectItem.Name))
            {
                // Runs after the custom check, so it reopens renaming for these standard columns
                // and shows the stored localized name instead of Displayname.
                this.columnName.Text = SelectItem.ColumnDef.GetLocalizedName();
                this.columnName.IsReadOnly = false;
                this.columnName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("DimGray"));
            }
        }

        /// <summary>
        /// 2019-09-23 自定义列名发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void columnName_LostFocus(object sender, EventArgs e)
        {
            // A blank name is refused with a warning, and the column keeps its previous name.
            if (string.IsNullOrWhiteSpace(this.columnName.Text))
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SampleColumnSetWindow.ColumnNameCannotBeEmpty"));
                return;
            }

            List<DataFieldDefinitionDisplayModel> list = new List<DataFieldDefinitionDisplayModel>();

            // Renames the entry named in txtName only if it is not required or is listed in
            // EDITABLE_COLUMNS; other required columns keep their name.
            foreach (DataFieldDefinitionDisplayModel col in this.lbxFrom.ItemsSource)
            {
                // 拿到item
                if (col.Name.Equals(this.txtName.Text)
                     && (!col.IsRequired //非核心字段
                     || EDITABLE_COLUMNS.Contains(col.Name)))

                {
                    col.ColumnDef.SetLocalizedName(this.columnName.Text);
                }
                list.Add(col);
            }
            // Assigning a new List makes the list box rebuild its items so the new name shows. The
            // items are the same objects, and the add, delete and recover handlers later switch
            // back to ColList.
            this.lbxFrom.ItemsSource = list;
        }

        /// <summary>
        /// Applies the same index-to-type mapping as columnType_SelectionChanged when the combo box
        /// loses focus, then rebuilds the list source the same way as columnName_LostFocus.
        /// </summary>
        public void columnType_LostFocus(object sender, EventArgs e)
        {
            List<DataFieldDefinitionDisplayModel> list = new List<DataFieldDefinitionDisplayModel>();

            foreach (DataFieldDefinitionDisplayModel col in this.lbxFrom.ItemsSource)
            {
                // 拿到item
                if (col.Name.Equals(this.txtName.Text))
                {
                    // 拿到item
                    if (this.columnType.SelectedIndex == 2)
                    {
                        col.ColumnDef.DataType = ColumnDataType.DateTime;
                    }
                    else if (columnType.SelectedIndex == 0)
                    {
                        col.ColumnDef.DataType = ColumnDataType.StringReadOnly;
                    }
                    else
                    {
                        col.ColumnDef.DataType = ColumnDataType.StringBuilder;
                    }

                }
                list.Add(col);
            }
            this.lbxFrom.ItemsSource = list;
        }

        /// <summary>
        /// 点击确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // 自定义标载
            var itemList = this.tabItemsList.First(ti => ti.CategoryName == ColumnHelper.Categoies.Sample).ColList;
            // Custom columns are sorted by Name, so their names and types go out as parallel
            // arrays in a stable order. Two-digit padding keeps "Item02" ahead of "Item10".
            List<DataFieldDefinitionDisplayModel> customList = itemList.Where(c => c.ColumnDef.IsCustom()).ToList();
            customList.Sort((a, b) => a.Name.CompareTo(b.Name));
            // Display names, not internal Names, are written for custom columns.
            string[] customNames = customList.Select(c => c.Displayname).ToArray();
            string[] customTypes = customList.Select(c => c.ColumnDef.GetDataType().Name).ToArray();

            // Checked standard columns. importTypes and importColumns are parallel arrays in list
            // order.
            var coloumnSelectList = itemList.Where(c => !c.ColumnDef.IsCustom() && c.IsChecked);
            string[] importTypes = coloumnSelectList.Select(c => c.ColumnDef.GetDataType().Name).ToArray();
            string[] importColumns = coloumnSelectList.Select(c => c.Name).ToArray();
            // 拿到所有的类型为item的数据的名称数组
            string[] itemDataTypes = itemList.Where(c => c.ColumnDef.DataType == ColumnDataType.StringBuilder && c.IsChecked).Select(c => c.Name).ToArray();

            List<int> colTypes = new List<int>();

            // 自定义列类别设置
            foreach (string item in customTypes)
            {
                // Custom column types collapse to three codes: Date and DateTime become DateTime,
                // StringBuilder stays, and anything else becomes StringReadOnly.
                if ("DateTime".Equals(item) || "Date".Equals(item))
                {
                    colTypes.Add((int)ColumnDataType.DateTime);
                }
                else if ("StringBuilder".Equals(item))
                {
                    colTypes.Add((int)ColumnDataType.StringBuilder);
                }
                else
                {
                    colTypes.Add((int)ColumnDataType.StringReadOnly);
                }
            }

            // 所有已选字段类型
            List<int> colTypesSelected = new List<int>();
            // Maps each type name to its enum code. "String" and any name not listed fall back to
            // StringReadOnly.
            foreach (string item in importTypes)
            {
                if ("StringBuilder".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.StringBuilder);
                }
                else if ("String".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.StringReadOnly);
                }
                else if ("Int32".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.Int32);
                }
                else if ("Double".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.Double);
                }
                else if ("Boolean".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.Boolean);
                }
                else if ("DateTime".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.DateTime);
                }
                else if ("Color".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.Color);
                }
                else if ("Date".Equals(item))
                {
                    colTypesSelected.Add((int)ColumnDataType.Date);
                }
                else
                {
                    colTypesSelected.Add((int)ColumnDataType.StringReadOnly);
                }
            }

            // 1 设置自定义标签
            ColumnHelper.SetCustomColumnsNew(customNames, colTypes.ToArray(), colTypesSelected.ToArray(), importColumns);

            // The settings file is saved here, after step 2 and again at the end; each save writes
            // the current ColumnHelper.ColumnSetting.
            AppHelper.ConfigFile.GetColumnSettingFile().Save(ColumnHelper.ColumnSetting);

            // 2 设置导入列标签
            string[] sampleColumns = itemList.Where(col => col.IsChecked).Select(col => col.Name).ToArray();
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.Sample, sampleColumns);
            AppHelper.ConfigFile.GetColumnSettingFile().Save(ColumnHelper.ColumnSetting);

            // 3 添加未导入列
            string[] notImportColumns = itemList.Where(c => !c.IsRequired && c.IsChecked).Select(c => c.Name).ToArray();
            string[] noNotImportColumns = itemList.Where(c => !c.IsRequired && !c.IsChecked).Select(c => c.Name).ToArray();

            // 绝对值报告需要同时添加
            string[] absoluteReport = ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.AbsoluteReport)
                                               .Where(c => !noNotImportColumns.Contains(c.Name))
                                                .Select(col => col.Name).ToArray();
            string[] updateColumn = MergeArray(absoluteReport, notImportColumns);
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.AbsoluteReport, updateColumn);

            // 绝对值报告设置需要同时删除
            string[] absoluteReportSetting = ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.AbsoluteReportSetting).
                Where(c => !noNotImportColumns.Contains(c.Name)).Select(col => col.Name).ToArray();
            string[] updateColumnSetting = MergeArray(absoluteReportSetting, notImportColumns);
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.AbsoluteReportSetting, updateColumnSetting);

            string[] snpReport = ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.SnpReport).
               Where(c => !noNotImportColumns.Contains(c.Name)).Select(col => col.Name).ToArray();
            string[] updateSnpReport = MergeArray(snpReport, notImportColumns);
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.SnpReport, updateSnpReport);


            // Every optional column, checked or not. Query and QueryCond remove all of them and
            // append them again, so they move to the end in list order and missing ones are added.
            // Example: [X, Age, Y] with [Color, Age] gives [X, Y, Color, Age].
            string[] noRequiredMergeColumns = itemList.Where(c => !c.IsRequired).Select(c => c.Name).ToArray();

            // 样品需要同时增删
            string[] query = ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.Query).
              Where(c => !noRequiredMergeColumns.Contains(c.Name)).Select(col => col.Name).ToArray();
            string[] updateQuery = MergeArray(query, noRequiredMergeColumns);
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.Query, updateQuery);


            string[] queryCond = ColumnHelper.ColumnSetting.GetColumns(ColumnHelper.Categoies.QueryCond).
             Where(c => !noRequiredMergeColumns.Contains(c.Name)).Select(col => col.Name).ToArray();
            string[] updateQueryCond = MergeArray(queryCond, noRequiredMergeColumns);
            ColumnHelper.ColumnSetting.SetColumnNames(ColumnHelper.Categoies.QueryCond, updateQueryCond);

            //4 删除SelectableItem中没有存在的文件
            var selectableColumnModels = this.sourceList.Where(c => itemDataTypes.Contains(c.Name));

            var customIemElements = from col in selectableColumnModels
                                    select col.Column;

            SelectableColumnHelper.Save(customIemElements);
          
            
            //保存设置
            AppHelper.ConfigFile.GetColumnSettingFile().Save(ColumnHelper.ColumnSetting);

            // 关闭选择页面
            this.Close();
        }

        /// <summary>
        /// 点击取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // ColumnDef edits are made in place during the session, so type and display name are
            // copied back from the snapshot with the same Name. Checked state, option lists and
            // added custom columns are not restored, and no settings are saved.
            foreach (DataFieldDefinitionDisplayModel col in this.lbxFrom.ItemsSource)
            {
                foreach (DataFieldDefinitionDisplayModel dfv in this.initList)
                {
                    // 名字相同增删改成原来的属性
                    if (col.Name.Equals(dfv.Name))
                    {
                        col.ColumnDef.DataType = dfv.ColumnDef.DataType;
                        col.ColumnDef.SetLocalizedName(dfv.Displayname);
                    }
                }
            }
            this.Close();
        }
        
        private void check_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// Returns all of a, in order, followed by each element of b that does not appear in a,
        /// compared with ordinal string equality. Duplicates inside b are not checked against each
        /// other, so a = [A, B], b = [B, C, C] gives [A, B, C, C].
        /// </summary>
        private static string[] MergeArray(string[] a, string[] b)
        {
            //和C++中的STL大致是相同的原理。
            //它位于System.Collections这个名字空间。
            ArrayList tempArrayList = new ArrayList();

            //首先将第一维数组的值赋给ArrayList
            foreach (string str in a)
            {
                tempArrayList.Add(str);
            }

            foreach (string str in b)
            {
                bool flag = true;                           //相同项是否存在的标志

                for (int i = 0; i < a.Length; i++)
                {
                    // 写字段条件
                    if (a[i] == str)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                    tempArrayList.Add(str);
            }
            string[] array = (string[])tempArrayList.ToArray(typeof(string));
            return array;                                   //返回合并后的结果
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// item项添加按钮
        /// </summary>
        private void AddSelect(object sender, RoutedEventArgs e)
        {
            // Null when the grid has no source or its source is not a List of SelectItems.
            List<SelectItems> listItems = this.dgCols.ItemsSource as List<SelectItems>;
            // 选项集合中不存在该列
            if (sourceList.Where(s => s.Column.ColumnName == txtName.Text).Count() == 0)
            {
                // 在选项集合中未找到的item
                SelectableColumnModel model = new SelectableColumnModel(new SelectableColumn(txtName.Text, this.columnName.Text));
                sourceList.Add(model);

                // 在选项集合显示默认项
                SelectItems listItem = new SelectItems(this.txtName.Text, "item0");
                // A new option set starts with "item0" both in the grid rows and in the stored
                // option strings.
                listItems = new List<SelectItems> { listItem };
                model.selectLists = listItems;

                // 在数据源中添加默认的选项
                model.Column.SelectItems.Add("item0");

                this.dgCols.ItemsSource = model.selectLists;
            }
            else
            {
                // 在选项集合中找到了item
                foreach (SelectableColumnModel item in this.sourceList)
                {
                    // 找到了对应的item
                    if (this.txtName.Text.Equals(item.Name))
                    {
                        string itemName = "";
                        int i = 1;
                        //  并且检查item是否已经存在
                        do
                        {
                            // Picks the first free "itemN" with N starting at 1. For example, with
                            // options [item0, item1, item3], the loop skips item1 and returns
                            // item2.
                            itemName = "item" + i++;
                        } while (item.Column.SelectItems.Where(c => c == itemName).Count() > 0);

                        // DataGrid 视图
                        listItems.Add(new SelectItems(item.Name, itemName));
                        item.selectLists = listItems;

                        // 数据源添加item
                        item.Column.SelectItems.Add(itemName);

                        // 更新
                        this.dgCols.ItemsSource = null;
                        this.dgCols.ItemsSource = item.selectLists;
                        this.dgCols.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// item项删除按钮
        /// </summary>
        private void DeleteSelect(object sender, RoutedEventArgs e)
        {
            List<string> strLists = new List<string>();

            // Selected rows that belong to the current column are removed from the selection, and
            // i steps back to match. Rows of other columns stay selected and are skipped.
            for (int i = 0; i < this.dgCols.SelectedItems.Count; i++)
            {
                SelectItems dele_item = this.dgCols.SelectedItems[i] as SelectItems;

                // 是当前选中的item
                if (dele_item.name.Equals(txtName.Text))
                {
                    this.dgCols.SelectedItems.Remove(dele_item);

                    // 在选项集合中找到了item
                    foreach (SelectableColumnModel item in this.sourceList)
                    {
                        // 找到对应的集合项删除
                        if (item.Name.Equals(txtName.Text))
                        {
                            // 在数据源列表中
                            // 将数据源Item中的选项移除
                            foreach (var valItem in item.Column.SelectItems)
                            {
                                // Collects every stored option string equal to the deleted row's
                                // itemName.
                                if (valItem == dele_item.itemName)
                                {
                                    strLists.Add(valItem);
                                }
                            }
                        }
                        // Runs for every entry in sourceList, but only the current column's entry
                        // is filtered.
                        var itemInColumn = item.Column.SelectItems.Where(x => !item.Name.Equals(txtName.Text) || !strLists.Contains(x)).ToList();
                        // Replaces the option list with the filtered copy; entries of other
                        // columns keep all their options.
                        item.Column.SelectItems = itemInColumn;
                    }
                    i--;
                }
            }

            // Rebuilds the grid rows without the removed option names and assigns a new List, so
            // the grid redraws.
            List<SelectItems> list = new List<SelectItems>();

            foreach (SelectItems col in this.dgCols.ItemsSource)
            {
                list.Add(col);
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (strLists.Contains(list[i].itemName))
                {
                    list.RemoveAt(i);
                    i--;
                }
            }

            this.dgCols.ItemsSource = list;
        }

        /// <summary>
        /// 隐藏可选列时，判断是否可被选中显示
        /// </summary>
        /// <param name="columnDef"></param>
        /// <param name="cName"></param>
        /// <returns></returns>
        private bool checkIsOptional(ColumnDef columnDef, string cName)
        {
            // Delegates to ColumnDef.IsOptional for the given category name.
            return columnDef.IsOptional(cName);
        }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // 点击关闭，与取消同样的操作
            foreach (DataFieldDefinitionDisplayModel col in this.lbxFrom.ItemsSource)
            {
                foreach (DataFieldDefinitionDisplayModel dfv in this.initList)
                {
                    // 名字相同增删改成原来的属性
                    if (col.Name.Equals(dfv.Name))
                    {
                        col.ColumnDef.DataType = dfv.ColumnDef.DataType;
                        col.ColumnDef.SetLocalizedName(dfv.Displayname);
                    }
                }
            }
            this.Close();
        }
        #endregion
        #region 过程代码
        // 选择相应的列
        /// <summary>
        /// 添加可用列方法
        /// </summary>
        private void AddItem(string categoryName, ColumnDef col)
        {
            // Finds the view model for the category, or creates and registers one with an empty
            // list and a localized title, then appends a new wrapper for the column.
            var vm = this.tabItemsList.FirstOrDefault(c => c.CategoryName == categoryName);
            ObservableCollection<DataFieldDefinitionDisplayModel> obs = null;
            if (vm == null)
            {
                obs = new ObservableCollection<DataFieldDefinitionDisplayModel>();
                // 未找到对应的tab选项集合对象，新建一个并添加到tab集合里面
                vm = new ColumnDefViewModel()
                {
                    ColList = obs,
                    CategoryName = categoryName,
                    CategoryNameDisplay = this.getLocalizedCategoryName(categoryName)
                };
                this.tabItemsList.Add(vm);
            }

            obs = vm.ColList;
            obs.Add(new DataFieldDefinitionDisplayModel(categoryName, col));
        }

        /// <summary>
        /// 获取本地化类型名称
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        private string getLocalizedCategoryName(string categoryName)
        {
            // The resource key is the prefix "SelectColumnWindow." followed by the category name.
            return I18nHelper.GetMessage("SelectColumnWindow." + categoryName);
        }

        // item
        private void CellEditEnding(object sender, Microsoft.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            // The edited row's index is used as the index into the stored option strings, which
            // relies on the grid rows being in the same order as SelectItems; the grid builders
            // keep that order.
            int index = e.Row.GetIndex();
            string str = (e.EditingElement as TextBox).Text;

            // 在数据列表item下标为index的元素改名
            foreach (SelectableColumnModel item in sourceList)
            {
                // Every option set stored under the current column's name gets the edited text at
                // that index.
                if (item.Name.Equals(this.txtName.Text))
                {
                    // 更改该条数据模型
                    item.Column.SelectItems[index] = str;
                }
            }
        }
        #endregion

    }
}
