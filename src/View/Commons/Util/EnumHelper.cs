using System;

namespace PellaRa.BridaRa.View.Commons.Util
{
    public static class EnumHelper
    {
        /// <summary>The member's text from the message table ("EnumType.Member").</summary>
        public static string GetLocalizationString(this Enum value)
        {
            return I18nHelper.GetEnumText(value);
        }
    }
}
