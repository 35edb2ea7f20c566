using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace PellaRa.BridaRa.Models
{
    /// <summary>XML serialization of model objects: file form and deep copies.</summary>
    internal static class ModelCopy
    {
        /// <summary>
        /// One serializer is built per type and then reused from any thread.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        internal static XmlSerializer Serializer(Type type) => Serializers.GetOrAdd(type, t => new XmlSerializer(t));

        /// <summary>
        /// This copies through an XML round trip with the serializer for T, the static type.
        /// Members the serializer skips, such as XmlIgnore or get-only ones, are not carried over.
        /// </summary>
        internal static T Clone<T>(T model)
        {
            var serializer = Serializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, model);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
