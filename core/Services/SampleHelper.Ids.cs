using System.Globalization;
using System.Linq;

namespace PellaRa.BridaRa.Services
{
    public static partial class SampleHelper
    {
        /// <summary>
        /// count consecutive sample IDs from start: its trailing number counts up, keeping its width ("S009" → S009, S010);
        /// an ID without a trailing number gets 1, 2, … appended.
        /// </summary>
        public static string[] GenerateSampleId(string start, int count)
        {
            int digits = start.Reverse().TakeWhile(char.IsDigit).Count();
            string prefix = start.Substring(0, start.Length - digits);
            if (digits == 0)
            {
                return Enumerable.Range(1, count).Select(i => prefix + i.ToString(CultureInfo.InvariantCulture)).ToArray();
            }
            string number = start.Substring(prefix.Length);
            long first = long.Parse(number, CultureInfo.InvariantCulture);
            return Enumerable.Range(0, count)
                .Select(i => prefix + (first + i).ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0'))
                .ToArray();
        }
    }
}
