/*
 * Reads and writes whole Experiment and GeneStudyInfo models as files, and makes default save
 * names from their names. Experiment loading checks the file exists, reads it through
 * ExperimentFile, then stamps the path into the model and relinks it. Saving stamps the path after
 * the write. Gene studies use the same name cleaning but get no path stamp or relink.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// Experiment files: the whole Experiment written by XmlSerializer. The tablet file (.abfq) holds the same model.
    /// </summary>
    public static class ExperimentFileHelper
    {
        public static ExperimentFile GetFile(string path) => new ExperimentFile(path);

        public static Experiment Load(string path)
        {
            // A missing path fails here with a FileNotFoundException that carries the path, before
            // any model file is created.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + path, path);
            }
            return GetFile(path).Load();
        }

        public static void Save(string path, Experiment experiment)
        {
            GetFile(path).Save(experiment);
        }

        public static void SaveAndroidExperiment(string path, Experiment experiment)
        {
            GetFile(path).Save(experiment);
        }

        /// <summary>Default file name, without extension: the experiment name made safe for a file name.</summary>
        public static string GetSaveFileName(Experiment experiment)
        {
            // AsFileName returns null for a blank name, so `??` picks "Experiment_" plus the local
            // time in yyyyMMddHHmmss form. `??` binds looser than `+`.
            return AsFileName(experiment.Experiment_Property.Name) ?? "Experiment_" + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        internal static string AsFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            var invalid = Path.GetInvalidFileNameChars();
            // The name is trimmed, then each invalid character becomes '_', so "  Run/1  " gives
            // "Run_1" with no characters dropped.
            return new string(name.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }

    public class ExperimentFile : ModelFile<Experiment>
    {
        public ExperimentFile(string path) : base(path)
        {
        }

        public override void Save(Experiment model)
        {
            base.Save(model);
            // This is set only after base.Save returns, so a write that throws leaves FileName
            // unchanged.
            model.FileName = Path;
        }

        public override Experiment Load()
        {
            var experiment = base.Load();
            // A null from base.Load is returned as it is, with no path set and no relink.
            if (experiment != null)
            {
                experiment.FileName = Path;
                experiment.Relink();
            }
            return experiment;
        }
    }

    public static class GeneStudyFileHelper
    {
        public static string GetSaveFileName(GeneStudyInfo study)
        {
            return ExperimentFileHelper.AsFileName(study.StudyName) ?? "Study_" + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        public static void Save(string path, GeneStudyInfo study)
        {
            ModelFileHelper.CreateModelFile<GeneStudyInfo>(path).Save(study);
        }

        public static GeneStudyInfo Load(string path)
        {
            return ModelFileHelper.CreateModelFile<GeneStudyInfo>(path).Load();
        }
    }
}
