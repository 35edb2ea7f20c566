using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Commons
{
    public static class ArrayHelper
    {
        /// <summary>Same length and equal items in the same order; two nulls are equal, null and an array are not.</summary>
        public static bool AreEqual<T>(T[] a, T[] b)
        {
            if (a == null || b == null) return a == null && b == null;
            return a.SequenceEqual(b, EqualityComparer<T>.Default);
        }
    }
}
