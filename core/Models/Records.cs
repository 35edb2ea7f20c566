using System;
using System.Collections.Generic;

namespace PellaRa.BridaRa.Models
{
    // One experiment file in the experiment management list.
    public class ExperFileInfo
    {
        public int ExperID { get; set; }
        public string ExperType { get; set; }
        public string ExperName { get; set; }
        public string ExperFullPath { get; set; }
        public string Notes { get; set; }
        public string SerialNo { get; set; }
        public DateTime StartTime { get; set; }
        // DateTime.MinValue = not finished.
        public DateTime EndTime { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public bool Deleted { get; set; }
        // "Normal" or the name of a measurement purpose.
        public string Purpose { get; set; } = "Normal";
    }

    public class TemplateInfo
    {
        public int TemplateID { get; set; }
        public string TemplateCategory { get; set; }
        public string TemplateName { get; set; }
        public string TemplateFullPath { get; set; }
        // Well count of the plate.
        public int PlateType { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    // Name: a column name; Operator: "like", "=", ">", ">=", "<" or "<="; Value: text, number or DateTime.
    public class QueryCond
    {
        public string Name { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }
    }

    public class UpperExperQueryCond
    {
        public List<QueryCond> queryConds = new List<QueryCond>();
        public bool isDeleted;
    }
}
