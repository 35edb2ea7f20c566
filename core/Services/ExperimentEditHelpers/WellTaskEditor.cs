using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.ExperimentEditHelpers
{
    /// <summary>Edits the assay tasks and contents of plate wells (the plate setup page's edits).</summary>
    public static class WellTaskEditor
    {
        /// <summary>Gives the well a task for the assay (in its target's group, added when new) with the type and known quantity.</summary>
        public static AssayTask SetAssayTask(Well well, Assay assay, AssayTaskType taskType, double quantity)
        {
            var task = well.FindAssayTask(assay);
            if (task == null)
            {
                string detector = assay.Detector?.Name;
                var group = well.Tasks.FirstOrDefault(t => t.DetectorName == detector);
                if (group == null) well.Tasks.Add(group = new WellTask { DetectorName = detector });
                group.AssayTasks.Add(task = new AssayTask { Assay = assay, ChannelIndex = assay.ChannelIndex });
            }
            task.TaskType = taskType;
            task.KnownConcentration = quantity;
            return task;
        }

        /// <summary>Takes the assay's task off the well; a target group left empty goes too.</summary>
        public static void RemoveAssayTask(Well well, Assay assay)
        {
            foreach (var group in well.Tasks) group.AssayTasks.RemoveAll(t => t.Assay != null && t.Assay.AreEqual(assay));
            well.Tasks.RemoveAll(g => g.AssayTasks.Count == 0);
        }

        /// <summary>
        /// Moves the contents (sample, tasks, omit) of the given wells by rows and columns; wells they leave are emptied.
        /// Returns false, changing nothing, when a well would leave the plate.
        /// </summary>
        public static bool MoveWells(Plate plate, IEnumerable<int> wellIndexes, int rowChange, int colChange)
        {
            var type = plate.PlateType;
            var from = wellIndexes.Distinct().Select(i => plate.Wells.First(w => w.WellIndex == i)).ToList();
            var moves = new List<KeyValuePair<Well, Well>>();
            foreach (var well in from)
            {
                var p = type.GetWellLocation(well.WellIndex);
                int row = (int)p.Y + rowChange, col = (int)p.X + colChange;
                if (row < 0 || col < 0 || row >= type.RowCount || col >= type.ColumnCount) return false;
                moves.Add(new KeyValuePair<Well, Well>(well, plate.Wells.First(w => w.WellIndex == row * type.ColumnCount + col)));
            }
            var contents = moves.Select(m => new { m.Key.SampleId, m.Key.Tasks, m.Key.Omit }).ToList();
            foreach (var well in from)
            {
                well.SampleId = null;
                well.Tasks = new List<WellTask>();
                well.Omit = false;
            }
            for (int i = 0; i < moves.Count; i++)
            {
                moves[i].Value.SampleId = contents[i].SampleId;
                moves[i].Value.Tasks = contents[i].Tasks;
                moves[i].Value.Omit = contents[i].Omit;
            }
            return true;
        }
    }
}
