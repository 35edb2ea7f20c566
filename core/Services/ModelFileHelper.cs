using System.IO;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    public static class ModelFileHelper
    {
        public static ModelFile<T> CreateModelFile<T>(string path) => new ModelFile<T>(path);
    }

    /// <summary>A model object kept in an XML file (the framework's XmlSerializer).</summary>
    public class ModelFile<T>
    {
        public ModelFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Writes the whole file only once the model has been serialized, so a failure leaves the old file.</summary>
        public virtual void Save(T model)
        {
            using (var stream = new MemoryStream())
            {
                ModelCopy.Serializer(typeof(T)).Serialize(stream, model);
                var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(Path, stream.ToArray());
            }
        }

        /// <summary>The model in the file; default(T) when there is no file.</summary>
        public virtual T Load()
        {
            if (!File.Exists(Path))
            {
                return default(T);
            }
            using (var stream = File.OpenRead(Path))
            {
                return (T)ModelCopy.Serializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
