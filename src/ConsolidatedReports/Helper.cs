/*
 * Static utilities for report charts. They strip listed element types from a ChartPlotter, clear
 * its line and marker graphs, and find the well view model for a well index.
 */
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Effects;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Services;
using System.Windows.Media;
using PellaRa.BridaRa.View.Models.Models;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    public class Helper
    {
        /// <summary>
        /// Element types that RemoveSysControlsFromGraph checks each plotter child against.
        /// </summary>
        static List<Type> typeList2Remove = new List<Type>() {
                typeof(MouseNavigation),
                typeof(KeyboardNavigation),
                typeof(DefaultContextMenu),
                typeof(CustomContextMenu),
                 typeof(AxisNavigation)
            };
        public static void RemoveSysControlsFromGraph(ChartPlotter plotter)
        {
            foreach (Type type in typeList2Remove)
            {
                for (int i = 0; i < plotter.Children.Count; i++)
                {
                    IPlotterElement plotterElement = plotter.Children[i];
                    // An element is removed when the listed type is the element's runtime type or
                    // derives from it.
                    if (plotterElement.GetType().IsAssignableFrom(type))
                    {
                        plotter.Children.Remove(plotterElement);
                        // Removal shifts later children down one slot, so stepping back rechecks
                        // index i; removing child 2 of 5 moves the old child 3 into slot 2.
                        i--;
                    }
                }
            }
        }

        public static void RemoveLineAndPointsFromGrahp(ChartPlotter plotter) {
            for (int i = 0; i < plotter.Children.Count;i++ )
            {
                IPlotterElement plotterElement = plotter.Children[i];
                if (plotterElement is LineGraph || plotterElement is MarkerPointsGraph)
                {
                    plotter.Children.Remove(plotterElement);
                    i--;
                }
            }
        }

        public static WellViewModel GetWellsFromWellViewModel(ExperimentViewModel ExperimentVM, int idx)
        {
            PlateViewModel plateVM = ExperimentVM.PlateSettingViewModel.Wells;
            // GetWellLocation maps the flat index to a point whose Y selects the row and whose X
            // selects the well within that row.
            System.Drawing.Point pt = ExperimentVM.Experiment.Plate.PlateType.GetWellLocation(idx);
            return plateVM[pt.Y].RowWells[pt.X];
        }
    }
}
