namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class StringHelper
    {
        /// <summary>True for null, empty or blank (white space only) text.</summary>
        public static bool IsNullOrEmptyOrBackspace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
