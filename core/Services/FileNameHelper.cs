using System.IO;

namespace PellaRa.BridaRa.Services
{
    public static partial class FileHelper
    {
        /// <summary>The name with the characters a file name cannot hold replaced; empty for a blank name.</summary>
        public static string AsFileName(string name) => ExperimentFileHelper.AsFileName(name) ?? string.Empty;

        /// <summary>The path itself when free, else the first free "name (n).ext" beside it.</summary>
        public static string GetNotExistsFilePath(string path)
        {
            var dir = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            var candidate = path;
            for (int n = 2; File.Exists(candidate) || Directory.Exists(candidate); n++)
            {
                candidate = Path.Combine(dir, $"{name} ({n}){ext}");
            }
            return candidate;
        }
    }
}
