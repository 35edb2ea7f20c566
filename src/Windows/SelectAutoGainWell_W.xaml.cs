/*
 * Lets the user pick the well used for auto gain, or leave the choice to automatic selection.
 * Before showing the window, the caller sets Exper and, to preselect a well, SelectedWellName. On
 * load, one radio button is built for each well index of the plate type. On OK, the name of the
 * checked well is written back to SelectedWellName, or the localized automatic-selection text when
 * no well is checked, and DialogResult is set to true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The auto-gain well picker: the plate's wells (those holding a target can be chosen) or automatic selection.</summary>
    public partial class SelectAutoGainWell_W : Window, ISelectAutoGainWellWindow
    {
        public SelectAutoGainWell_W()
        {
            InitializeComponent();
            Title = I18nHelper.GetMessage("SelectAutoGainWellWindow.Title");
            rdoAuto.Content = I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell");
            btnOk.Content = I18nHelper.GetMessage("Button.OK");
            btnCancel.Content = I18nHelper.GetMessage("Button.Cancel");
        }

        public Experiment Exper { get; set; }

        /// <summary>The chosen well's name, or the automatic-selection text.</summary>
        public string SelectedWellName { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var plate = Exper.Plate;
            gridWells.Columns = plate.PlateType.ColumnCount;
            // The radio buttons take the ToggleButton style found by type key in the resources;
            // FindResource throws when there is none.
            var style = (Style)FindResource(typeof(ToggleButton));
            for (int i = 0; i < plate.PlateType.WellCount; i++)
            {
                var name = plate.GetWellName(i);
                var well = plate.Wells.FirstOrDefault(w => w.WellIndex == i);
                // A well can be chosen only when the plate has an entry for its index, that entry
                // is not omitted and at least one of its assay tasks has an assay; an index with
                // no entry gets no tooltip and stays disabled.
                gridWells.Children.Add(new RadioButton
                {
                    GroupName = "Well", Content = name, Tag = name, Style = style, MinWidth = 36, Margin = new Thickness(1),
                    ToolTip = well?.SampleId,
                    IsEnabled = well != null && !well.Omit && well.FindAssayTasks(t => t.Assay != null).Any(),
                    IsChecked = name == SelectedWellName,
                });
            }
            // Automatic selection is checked when SelectedWellName matched no well name, e.g. when
            // it holds the automatic-selection text.
            rdoAuto.IsChecked = !gridWells.Children.OfType<RadioButton>().Any(r => r.IsChecked == true);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var chosen = gridWells.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked == true);
            // The well name is read back from Tag, where it was stored alongside Content.
            SelectedWellName = chosen != null ? (string)chosen.Tag : I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell");
            DialogResult = true;
        }
    }
}
