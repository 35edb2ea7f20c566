using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// Fingerprint of a model object: a hash of its XML serialization (the form files are written
    /// in), so two states compare equal exactly when they would be saved alike.
    /// </summary>
    internal static class ModelSnapshot
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static string Of(object model)
        {
            if (model == null) return string.Empty;
            var serializer = serializers.GetOrAdd(model.GetType(), t => new XmlSerializer(t));
            using (var stream = new MemoryStream())
            using (var sha = SHA256.Create())
            {
                serializer.Serialize(stream, model);
                return Convert.ToBase64String(sha.ComputeHash(stream.ToArray()));
            }
        }
    }
}
