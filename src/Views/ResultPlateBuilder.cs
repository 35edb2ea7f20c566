/*
 * Builds the clickable plate of result tiles for the analysis pages and keeps which wells are
 * picked. Build clears and resizes the panel, drops picks for wells no longer present, and adds
 * one bordered tile per well; the caller's fill delegate (FillCt or FillMelt) adds each well's
 * result lines. Clicking a tile toggles its well, recolours the tile and passes a copy of the
 * picked list to the page's callback. Clear empties the list, recolours every tile and also calls
 * back. The page reads Selected when it draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// The result plate of the analysis pages: one tile per well (PadWellNew with the well and sample, AnalysisWell with a
    /// result line per assay). Clicking tiles picks wells; the picked wells are reported to the page.
    /// </summary>
    internal sealed class ResultPlateBuilder
    {
        private readonly UniformGrid panel;
        private readonly Action<IList<WellViewModel>> onSelectionChanged;
        /// <summary>
        /// The picks survive a rebuild for as long as the same WellViewModel objects are still on
        /// the plate.
        /// </summary>
        private readonly List<WellViewModel> selected = new List<WellViewModel>();

        public ResultPlateBuilder(UniformGrid panel, Action<IList<WellViewModel>> onSelectionChanged)
        {
            this.panel = panel;
            this.onSelectionChanged = onSelectionChanged;
        }

        /// <summary>
        /// The live list is returned, not a copy, so callers see each later toggle.
        /// </summary>
        public IList<WellViewModel> Selected => selected;

        /// <summary>Rebuilds the tiles; fill adds a well's result lines (Ct results or melt peaks) to its cell.</summary>
        public void Build(ExperimentViewModel evm, Action<Well, AnalysisWellCellDspViewModel> fill)
        {
            var exp = evm.Experiment;
            panel.Children.Clear();
            panel.Rows = exp.Plate.PlateType.RowCount;
            panel.Columns = exp.Plate.PlateType.ColumnCount;
            var wells = evm.PlateSettingViewModel.Wells.SelectMany(r => r.RowWells).ToList();
            // Picks whose WellViewModel is no longer among the plate's wells are dropped before
            // the tiles are made.
            selected.RemoveAll(w => !wells.Contains(w));
            // UniformGrid places children row by row in the order they are added, so the tiles
            // follow the well index across each row.
            foreach (var well in wells.OrderBy(w => w.WellIndex))
            {
                var cell = new AnalysisWellCellDspViewModel(well.Well)
                {
                    Experiment = exp,
                    DisplayedTaskType = Enum.GetValues(typeof(AssayTaskType)).Cast<AssayTaskType>().ToList(),
                    DisplayedDyes = exp.Dye_Collection.Select(d => d.Name).ToList()
                };
                fill(well.Well, cell);
                var tile = new StackPanel();
                tile.Children.Add(new PadWellNew { WellDetail = new AnalysisResultWellViewModel(well, true) });
                tile.Children.Add(new AnalysisWell { WellDetail = cell, MinHeight = 30 });
                // Tag holds the WellViewModel; Toggle and Mark read it back from there.
                var border = new Border { Child = tile, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1), Margin = new Thickness(1), Tag = well };
                border.MouseLeftButtonUp += (s, e) => Toggle((Border)s);
                // Mark runs at build time so that wells still picked keep their highlight after a
                // rebuild.
                Mark(border);
                panel.Children.Add(border);
            }
        }

        /// <summary>Result lines for the well's assay tasks with the Ct result of each.</summary>
        public static void FillCt(Experiment exp, Well well, AnalysisWellCellDspViewModel cell)
        {
            foreach (var task in well.FindAssayTasks(t => t.Assay != null))
            {
                cell.Add(new AnalysisWellCellRowDspViewModel(cell)
                {
                    Assay = task.Assay,
                    AnalysisResult = exp.Analysis.Result.WcResults.FirstOrDefault(r => r.WellIndex == well.WellIndex && r.ChannelIndex == task.Assay.ChannelIndex)
                });
            }
        }

        /// <summary>Result lines for the well's assay tasks with the melt peaks of each.</summary>
        public static void FillMelt(Experiment exp, Well well, AnalysisWellCellDspViewModel cell)
        {
            var results = exp.Analysis.Result.MeltResult.AssayResults.SelectMany(a => a.WcResults);
            foreach (var task in well.FindAssayTasks(t => t.Assay != null))
            {
                // The first melt result with this well and channel is taken across all melt
                // assays. Without one, MeltPeaks is null.
                var wc = results.FirstOrDefault(r => r.WellIndex == well.WellIndex && r.ChannelIndex == task.Assay.ChannelIndex);
                cell.Add(new AnalysisWellCellRowDspViewModel(cell) { Assay = task.Assay, MeltPeaks = wc?.Peaks.ToArray() });
            }
        }

        private void Toggle(Border border)
        {
            var well = (WellViewModel)border.Tag;
            // Remove returns false when the well was not picked, and the well is added then, so
            // each click flips the pick.
            if (!selected.Remove(well)) selected.Add(well);
            Mark(border);
            // A copy is passed so that the callback cannot change the builder's own list.
            onSelectionChanged(selected.ToList());
        }

        private void Mark(Border border)
        {
            // Picked tiles get a light blue background and the others a transparent one.
            border.Background = selected.Contains((WellViewModel)border.Tag) ? new SolidColorBrush(Color.FromRgb(0xCF, 0xE0, 0xF7)) : Brushes.Transparent;
        }

        public void Clear()
        {
            selected.Clear();
            // Every child is cast to Border, which holds because Build adds only Borders to the
            // panel.
            foreach (Border b in panel.Children) Mark(b);
            onSelectionChanged(selected.ToList());
        }
    }
}
