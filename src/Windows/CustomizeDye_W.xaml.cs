/*
 * Edits an ordered list of dye columns in a dialog. Assigning DyeColumns wraps the list in
 * CustomizeDyeColumnViewModel, binds the grid and form to its Columns list, and fills the channel
 * combo box. Buttons and mouse drag-and-drop add, delete, reorder and swap rows in that list.
 * Saving checks that at least one dye exists and that names are unique before accepting changes
 * and setting DialogResult. Closing with unsaved edits first asks whether to save.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Interaction logic for CustomizeDye_W.xaml
    /// </summary>
    public partial class CustomizeDye_W : Window
    {
        /// <summary>
        /// Rebuilt each time DyeColumns is assigned; every handler below reads it, so DyeColumns
        /// must be set before the window is used.
        /// </summary>
        private CustomizeDyeColumnViewModel _viewModel;
        private DyeCollection _columns;
        public DyeCollection DyeColumns {
            get { return _columns; }
            set {
                _columns = value;
                SetDataContext();
            }
        }

        /// <summary>
        /// Row index under the mouse when a drag starts, or -1 when there is none; dgDyes_Drop
        /// reads it to find the dragged row.
        /// </summary>
        private int prevRowIndex = -1;

        public CustomizeDye_W()
        {
            InitializeComponent();
            // CenterOwner positions the window against Owner, so the main window is assigned as
            // owner first.
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        private void SetDataContext()
        {
            _viewModel  = new CustomizeDyeColumnViewModel(_columns);
            this.dgDyes.ItemsSource = _viewModel.Columns;
            this.gridMain.DataContext = _viewModel.Columns;

            var dictionary = new Dictionary<int, String>();

            foreach (var cis in AppHelper.Config.Setting.Channel.Channels)
            {
                // Only channels numbered up to ValidChannelCount are offered; Add throws if two
                // listed settings share a channel number.
                if (cis.Channel > AppHelper.Config.Setting.Channel.ValidChannelCount) continue;
                dictionary.Add((int)cis.Channel, getFormatedChannelInfo(cis));
            }

            // The combo box binds to the dictionary entries, using the channel number as the
            // selected value and showing the formatted text.
            this.cmbCh.SelectedValuePath = "Key";
            this.cmbCh.DisplayMemberPath = "Value";
            this.cmbCh.ItemsSource = dictionary;
        }

        private String getFormatedChannelInfo(ChannelItemSetting cis)
        {
            // For channel 2 with limits 500 and 550 this yields "2 (500nm -550nm)".
            var s = "{0} ({1}nm -{2}nm)";
            return String.Format(s, cis.Channel, cis.MinWaveLength, cis.MaxWaveLength);
        }

        private void CreateButtonClick(object sender, EventArgs e)
        {
            // Selecting the returned item highlights the new row in the grid.
            this.dgDyes.SelectedItem = _viewModel.AddNew();
        }

        private void DelButtonClick(object sender, EventArgs e)
        {
            var ret = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SureToDelete"));
            if (ret == MsgBoxResult.Yes)
            {
                // Deletes only after a Yes answer and only when a row is selected; No and Cancel
                // both leave the list untouched.
                var dye = (DyeColumnViewModel)this.dgDyes.SelectedItem;
                if (dye != null)
                {
                    _viewModel.Columns.Remove(dye);
                }
            }

        }

        private void MoveUpButtonClick(object sender, EventArgs e)
        {
            var pos = dgDyes.SelectedIndex;
            // Index 0 is already at the top and -1 means no selection, so both return early.
            if (pos <= 0) return;

            var dye = _viewModel.Columns[pos];
            _viewModel.Columns.RemoveAt(pos);
            _viewModel.Columns.Insert(pos - 1, dye);
            dgDyes.SelectedIndex = pos - 1;
        }

        private void MoveDownButtonClick(object sender, EventArgs e)
        {
            // With 3 rows, index 2 is already last and -1 means no selection, so both stop before
            // the move.
            var pos = dgDyes.SelectedIndex;

            //已在最后位置
            if (pos < 0 || (pos == (_viewModel.Columns.Count() - 1))) return;

            var dye = _viewModel.Columns[pos];
            // Removing and then reinserting at pos + 1 moves the dye one place down, and the
            // selection follows it.
            _viewModel.Columns.RemoveAt(pos);
            _viewModel.Columns.Insert(pos + 1, dye);
            dgDyes.SelectedIndex = pos + 1;
        }

        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only when validation passes, which also closes the window;
            // OnClosing then skips its prompt because DialogResult is no longer null.
            if (Save()) DialogResult = true;
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Swaps the dragged row with the row under the drop point rather than shifting the rows
        /// between them, so dragging row 0 onto row 3 exchanges only those two.
        /// </summary>
        private void dgDyes_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // A drag that started off any row leaves prevRowIndex at -1, and a drop on the same
            // row or on no row does nothing.
            if (prevRowIndex < 0) return;

            int currentRowIndex = GetDataGridItemCurrentRowIndex(e.GetPosition);
            if (currentRowIndex < 0 || currentRowIndex == prevRowIndex) return;

            //拖拽上的数据
            var dropedRow = this._viewModel.Columns[prevRowIndex];

            var targetRow = this._viewModel.Columns[currentRowIndex];
            this._viewModel.Columns[currentRowIndex] = dropedRow;
            this._viewModel.Columns[prevRowIndex] = targetRow;
        }

        /// <summary>
        /// Starts a move drag of the selected row; DoDragDrop blocks until the drop ends, so
        /// dgDyes_Drop runs meanwhile and uses the prevRowIndex recorded here.
        /// </summary>
        private void dgDyes_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.dgDyes.SelectedIndex == -1) return;

            prevRowIndex = GetDataGridItemCurrentRowIndex(e.GetPosition);
            var currentRow = _viewModel.Columns[this.dgDyes.SelectedIndex];

            var dragDropEffect = DragDropEffects.Move;
            if (DragDrop.DoDragDrop(this.dgDyes, currentRow, dragDropEffect) != DragDropEffects.None)
            {
                // After a swap the dragged row object sits at the drop index, so reselecting it by
                // item keeps the highlight on the dragged dye.
                this.dgDyes.SelectedItem = currentRow;
            }
        }

        /// <summary>
        /// Tests the rows in order and returns the first index whose bounds contain the mouse
        /// point, or -1 when the point is over no row.
        /// </summary>
        private int GetDataGridItemCurrentRowIndex(GetDragDropPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < dgDyes.Items.Count; i++)
            {
                var itm = DataGridHelper.GetRow(dgDyes, i);
                if (IsTheMouseOnTargetRow(itm, pos))
                {
                    curIndex = i;
                    break;
                }
            }


            return curIndex;

        }

        private bool IsTheMouseOnTargetRow(Visual theTarget, GetDragDropPosition pos)
        {
            Rect posBounds = VisualTreeHelper.GetDescendantBounds(theTarget);
            // The delegate gives the mouse point relative to the row, which matches the row-local
            // bounds from GetDescendantBounds.
            System.Windows.Point theMousePos = pos((IInputElement)theTarget);
            return posBounds.Contains(theMousePos);
        }

        //取消时提示保存
        protected override void OnClosing(CancelEventArgs e)
        {
            // A non-null DialogResult means the window is closing through a successful save, so
            // there is no prompt; unchanged data also closes without a prompt.
            if (DialogResult != null) return;

            if (!_viewModel.IsChanged()) return;

            var ret = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SaveItBeforeClose"));
            if (ret == MsgBoxResult.Yes)
            {
                // A failed save keeps the window open so the list can be corrected, while
                // answering No closes without saving.
                if (Save()) DialogResult = true;
                else e.Cancel = true;

            }
            else if (ret == MsgBoxResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        private Boolean Save()
        {            

            //需要至少有一个
            if(_viewModel.Columns.Count() == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CustomizeDyeWindow.DyesCannotBeEmpty"));
                return false;
            }

            //名称是否存在重复
            var dupDyes = _viewModel.Columns.GroupBy(x => x.Name)
                        .Where(x => x.Count() > 1)
                        .Select(x => x.Key)
                        .ToList();

            if (dupDyes.Count > 0)
            {
                MsgBoxHelper.MsgBox.ShowError(String.Format(I18nHelper.GetMessage("CustomizeDyeWindow.dyeNameDuplicate") + ":'{0}'", dupDyes[0]));
                return false;
            }

            // Reached only after both checks pass, so an empty list or one with duplicate names is
            // never accepted.
            _viewModel.AcceptChanges();

            return true;
        }



        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Dragging the custom title bar with the left button moves the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }

        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
