using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// Plate geometry. Wells are numbered row by row from 0 and named by row letter and 1-based column ("A1", "B12").
    /// Written to files as its well count.
    /// </summary>
    public sealed class PlateType : IEquatable<PlateType>, IXmlSerializable
    {
        /// <summary>
        /// Shared instances. Equality compares rows and columns, so a plate type read from XML
        /// equals these though it is another object.
        /// </summary>
        public static readonly PlateType Pt16 = new PlateType(2, 8);
        public static readonly PlateType Pt48 = new PlateType(6, 8);
        public static readonly PlateType Pt96 = new PlateType(8, 12);

        private PlateType()
        {
        }

        private PlateType(int rows, int columns)
        {
            RowCount = rows;
            ColumnCount = columns;
        }

        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }
        public int WellCount => RowCount * ColumnCount;

        public static PlateType FromWellCount(int wellCount)
        {
            var type = new[] { Pt16, Pt48, Pt96 }.FirstOrDefault(t => t.WellCount == wellCount);
            if (type == null)
            {
                throw new ArgumentException("Unknown plate with " + wellCount + " wells");
            }
            return type;
        }

        /// <summary>X is the column, Y the row.</summary>
        public Point GetWellLocation(int index)
        {
            // No range check; for 96 wells index 13 gives (1, 1), well B2.
            return new Point(index % ColumnCount, index / ColumnCount);
        }

        public string GetWellName(int index)
        {
            if (index < 0 || index >= WellCount)
            {
                return null;
            }
            // The row letter is 'A' plus the row; for 96 wells index 13 gives "B2".
            return ((char)('A' + index / ColumnCount)).ToString() + (index % ColumnCount + 1);
        }

        /// <summary>Returns -1 for a name that is no well of this plate.</summary>
        public int GetWellIndex(string wellName)
        {
            // The first character is the row (either case) and the rest the 1-based column, so
            // "b2" on 96 wells gives 1 * 12 + 2 - 1 = 13.
            if (string.IsNullOrEmpty(wellName) || wellName.Length < 2)
            {
                return -1;
            }
            int row = char.ToUpperInvariant(wellName[0]) - 'A';
            if (row < 0 || row >= RowCount || !int.TryParse(wellName.Substring(1), out int column) || column < 1 || column > ColumnCount)
            {
                return -1;
            }
            return row * ColumnCount + column - 1;
        }

        public bool AreEqual(PlateType other) => Equals(other);

        public bool Equals(PlateType other) => !ReferenceEquals(other, null) && RowCount == other.RowCount && ColumnCount == other.ColumnCount;

        public override bool Equals(object obj) => Equals(obj as PlateType);

        /// <summary>
        /// Uses the same fields as Equals, so equal plate types hash alike.
        /// </summary>
        public override int GetHashCode() => RowCount * 31 + ColumnCount;

        /// <summary>
        /// Handles null on either side without calling Equals on null.
        /// </summary>
        public static bool operator ==(PlateType a, PlateType b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(PlateType a, PlateType b) => !(a == b);

        public override string ToString() => "Pt" + WellCount;

        XmlSchema IXmlSerializable.GetSchema() => null;

        /// <summary>
        /// The element content is the well count. An unknown count throws ArgumentException, and
        /// the size is copied into this instance being read.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            var type = FromWellCount(reader.ReadElementContentAsInt());
            RowCount = type.RowCount;
            ColumnCount = type.ColumnCount;
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Only the well count is written; rows and columns follow from it on read.
            writer.WriteValue(WellCount);
        }
    }

    public class Plate
    {
        public Plate()
        {
        }

        /// <summary>
        /// One well per index, each named from the plate type. The parameterless constructor leaves
        /// PlateType null and Wells empty for XML reading.
        /// </summary>
        public Plate(PlateType plateType)
        {
            PlateType = plateType;
            for (int i = 0; i < plateType.WellCount; i++)
            {
                Wells.Add(new Well((short)i) { Name = plateType.GetWellName(i) });
            }
        }

        public PlateType PlateType { get; set; }
        public List<Well> Wells { get; set; } = new List<Well>();

        public string GetWellName(int wellIndex) => PlateType.GetWellName(wellIndex);

        public int GetWellIndex(string wellName) => PlateType.GetWellIndex(wellName);

        /// <summary>Every assay set on some well, once each, in plate order.</summary>
        public IEnumerable<Assay> GetUsedAssays()
        {
            // Duplicates are found with AreEqual rather than by reference, and the first
            // occurrence keeps its place.
            var used = new List<Assay>();
            foreach (var task in Wells.SelectMany(w => w.Tasks).SelectMany(t => t.AssayTasks))
            {
                if (task.Assay != null && !used.Any(a => a.AreEqual(task.Assay)))
                {
                    used.Add(task.Assay);
                }
            }
            return used;
        }
    }

    public class Well
    {
        public Well()
        {
        }

        public Well(short wellIndex)
        {
            WellIndex = wellIndex;
        }

        public short WellIndex { get; set; }
        public string Name { get; set; }
        public string SampleId { get; set; }
        public bool Omit { get; set; }
        /// <summary>One task group per target (detector) set on the well.</summary>
        public List<WellTask> Tasks { get; set; } = new List<WellTask>();

        /// <summary>
        /// Returns the first matching task in task order, or null.
        /// </summary>
        public AssayTask FindAssayTask(Assay assay)
        {
            return FindAssayTasks(t => t.Assay != null && t.Assay.AreEqual(assay)).FirstOrDefault();
        }

        public IEnumerable<AssayTask> FindAssayTasks(Func<AssayTask, bool> predicate)
        {
            return Tasks.SelectMany(t => t.AssayTasks).Where(predicate);
        }
    }

    public class WellTask
    {
        public string DetectorName { get; set; }
        public List<AssayTask> AssayTasks { get; set; } = new List<AssayTask>();

        /// <summary>The assays of this group's tasks.</summary>
        [XmlIgnore]
        public List<Assay> Assays => AssayTasks.Where(t => t.Assay != null).Select(t => t.Assay).ToList();
    }

    public class AssayTask
    {
        public Assay Assay { get; set; }
        public AssayTaskType TaskType { get; set; }
        public double KnownConcentration { get; set; }
        /// <summary>0-based.</summary>
        public int ChannelIndex { get; set; }
    }
}
