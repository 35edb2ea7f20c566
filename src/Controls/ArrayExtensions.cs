/*
 * Small array helpers for tick handling: the last element, an array filled with one value, and the
 * ranges between neighbouring elements.
 */
using System;
using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace PellaRa.BridaRa.View.UI.Controls
{
    internal static class ArrayExtensions
    {
        internal static T Last<T>(this T[] array)
        {
            return array[array.Length - 1];
        }

        internal static T[] CreateArray<T>(int length, T defaultValue)
        {
            T[] arr = new T[length];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = defaultValue;
            }
            return arr;
        }

        /// <summary>
        /// Yields Length - 1 neighbour ranges, so {1, 2, 5} gives (1,2) and (2,5); arrays of zero
        /// or one element yield nothing.
        /// </summary>
        internal static IEnumerable<Range<T>> GetPairs<T>(this T[] array)
        {
            for (int i = 0; i < array.Length - 1; i++)
            {
                yield return new Range<T>(array[i], array[i + 1]);
            }
        }
    }
}
