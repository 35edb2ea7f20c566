/*
 * Fills a WPF ComboBox with target-selection entries built from an experiment's detectors and the
 * assays used on its plate, then tries to keep the user's previous choice. Both public extension
 * methods hand off to one private builder, which walks the detectors, adds detector and assay
 * entries depending on how many used assays each detector has, and puts an "all" entry first when
 * more than one detector is in use. After the new list is bound, the old selection is matched
 * again by kind and identity.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.Commons.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class ComboBoxHelper
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        public static void BindTargetSelectComboBox(this ComboBox box, Experiment exper, bool includeAssay = true)
        {
            _BindTargetSelectComboBox(box, exper, includeAssay, false);
        }

        public static void BindTargetSelectComboBoxForRun(this ComboBox box, Experiment exper)
        {
            _BindTargetSelectComboBox(box, exper, true, true);
        }

        private static void _BindTargetSelectComboBox(ComboBox box, Experiment exper, bool includeAssay, bool forRun)
        {
            // The selection is read before ItemsSource is replaced so it can be matched against
            // the new list below; the cast throws if the current item is not a TargetSelectItem.
            var oldItem = (TargetSelectItem)box.SelectedItem;

            var list = new List<TargetSelectItem>();

            var assayList = exper.Plate.GetUsedAssays().ToList();
            var detectors = exper.Detector_Collection.ToList();

            int detectorCount = 0;
            // Detectors with no used assay on the plate add nothing and are not counted.
            foreach (var detector in detectors)
            {
                    if (assayList.Any(x => x.Detector == detector))
                    {
                        detectorCount++;

                        var assays = assayList.Where(x => x.Detector == detector).ToArray();
                        // Example: a detector with two assays gives a detector entry followed by
                        // both assay entries; a detector with one assay gives just that assay
                        // entry; with includeAssay false each detector gives only its own entry.
                        if (assays.Count() > 1 || !includeAssay)
                        {
                            list.Add(new TargetSelectItem(detector));
                            if (includeAssay)
                            {
                                foreach (var assay in assays)
                                {
                                    list.Add(new TargetSelectItem(assay));
                                }
                            }
                        }
                        else
                        {
                            list.Add(new TargetSelectItem(assays[0]));
                        }
                    }
            }

            // The "all" entry wraps every detector in the collection, including ones without
            // assays, and appears only when at least two detectors have used assays.
            if (detectorCount > 1)
                list.Insert(0, new TargetSelectItem(detectors));

            box.DisplayMemberPath = nameof(TargetSelectItem.Text);
            box.SelectedValuePath = nameof(TargetSelectItem.Value);
            box.ItemsSource = list;

            // If no new entry matches the old one, FirstOrDefault yields null and the box ends up
            // with nothing selected.
            if (oldItem != null)
            {
                if (oldItem.IsAll)
                    box.SelectedItem = list.FirstOrDefault(x => x.IsAll);
                else if (oldItem.IsDetector)
                    box.SelectedItem = list.FirstOrDefault(x => x.Detector == oldItem.Detector);
                else
                    box.SelectedItem = list.FirstOrDefault(x => x.Assay == oldItem.Assay);
            }
        }
    }
}
