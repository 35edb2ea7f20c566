/*
 * Finds a dye's display color by taking the first assay across all of the experiment's detectors
 * whose dye name matches, then converting that assay's render back color to a WPF color.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using System.Linq;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI
{
    public class DyeColorHelper
    {
        public static Color GetDyeColor(Experiment exp, Dye dye)
        {
            int colorIndex = DyeHelper.UsedDyes.Select(d => d.Name).ToList().IndexOf(dye.Name);

            var allAssays = exp.Detector_Collection.SelectMany(d => d.Assays).ToList();

            // First throws InvalidOperationException when no assay uses this dye name.
            var dyeAssay = allAssays.First(a => a.DyeName == dye.Name);
            return ColorHelper.DrawingColor2MediaColor(dyeAssay.RenderSetting.BackColor); ;
        }
    }
}
