/*
 * Shows a proportion collection in a grid, either for viewing or for editing. The caller sets
 * ProportionCollection and CanEdit before the window renders. Once the content has rendered, the
 * grid is bound through a view model that wraps the collection, and read-only mode hides the
 * cancel button. Closing with pending changes asks whether to save them. The set button saves
 * edits when editing is allowed and sets DialogResult to true.
 */
using PellaRa.BridaRa;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using MsgBox = PellaRa.BridaRa.View.UI.MsgBoxHelper.MsgBox;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// ProportionSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class ProportionSetting_W : Window
    {
        /// <summary>
        /// The property and the public field share one backing instance, so assigning either one
        /// changes what the grid will bind to.
        /// </summary>
        public BridaRa.Models.ProportionCollection ProportionCollection { get => _proportionResult; set => _proportionResult = value; }
        public bool CanEdit { get; set; }

        public BridaRa.Models.ProportionCollection _proportionResult = new BridaRa.Models.ProportionCollection();
        ProportionInfoViewModel ProportionInfoViewModel;
        public ProportionSetting_W()
        {
            InitializeComponent();
            // Binding waits for ContentRendered so that CanEdit and ProportionCollection, which
            // are set after construction, are already in place.
            this.ContentRendered += ProSettingWindow_ContentRendered;
        }
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) //如果鼠标左键按下
            {
                this.DragMove();
            }
        }
        private void ProSettingWindow_ContentRendered(object sender, EventArgs e)
        {
            this.setDataContext();
            this.dgF1.IsReadOnly = !CanEdit;
            if (!CanEdit)
                this.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void setDataContext()
        {
            // An empty collection is filled with five references to one ProportionSet(50, 25, 10,
            // 5) instance, so the grid always gets at least these rows.
            if (ProportionCollection.Count == 0)
            {
                ProportionSet proportionSet = new ProportionSet(50, 25, 10, 5);
                for (int i = 0; i < 5; i++)
                    ProportionCollection.Add(proportionSet);
                ProportionInfoViewModel = new ProportionInfoViewModel(ProportionCollection);

                this.dgF1.ItemsSource = ProportionInfoViewModel;
            }
            else
            {
                ProportionInfoViewModel = new ProportionInfoViewModel(ProportionCollection);
                this.dgF1.ItemsSource = ProportionInfoViewModel;
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancel keeps the window open; the other answers close it, and only Yes saves and sets
            // DialogResult to true.
            if (this.ProportionInfoViewModel.HasChanged() == true)
            {
                var result = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SaveItBeforeClose"));
                if (result == MsgBoxResult.Yes)
                {
                    this.ProportionInfoViewModel.Save();
                    DialogResult = true;
                    Close();
                }
                else if (result == MsgBoxResult.Cancel)
                {
                    return;
                }
            }
            // With no pending changes, or after a No answer, this closes the window without
            // saving.
            this.Close();

        }
        private void SetButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.CanEdit && this.ProportionInfoViewModel.HasChanged() == true)
            {
                this.ProportionInfoViewModel.Save();
            }
            // This runs even when nothing was saved, so a read-only window also reports true, and
            // setting it closes a window shown with ShowDialog.
            DialogResult = true;
        }
    }
}
