/*
 * Holds process-wide static state for the UI layer: a shared document collection, the current
 * plate type, the derivative-method choices, and a touch-keyboard model built from user
 * configuration. All members are public statics, so every caller reads, and can replace, the same
 * instances.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using System.Collections.Generic;

namespace PellaRa.BridaRa.View.UI
{
    public class AppCommon
    {
        /// <summary>
        /// document manager
        /// </summary>
        public static PcrDocumentCollection PcrDocuments = new PcrDocumentCollection();

        /// <summary>
        /// 板类型
        /// </summary>
        public static PlateType PlateType;

        /// <summary>
        /// Code 1 is shown as "-dF/dT" and code -1 as "dF/dT"; the list is a shared, mutable
        /// instance.
        /// </summary>
        public static List<KeyValuePair<short, string>> DerivativeMethods = new List<KeyValuePair<short, string>>
                                                                            {
                                                                                new KeyValuePair<short, string>(1, "-dF/dT"),
                                                                                new KeyValuePair<short, string>(
                                                                                    -1, "dF/dT")
                                                                            }; 

        /// <summary>
        /// Builds a new model on every read, so a configuration change shows up on the next access,
        /// while anything holding an earlier instance keeps the old value. Only the exact string
        /// "true" turns the flag on; a missing or empty value, or text such as "True", leaves it
        /// off.
        /// </summary>
        public static TouchKeyboardModel tkm { get {
                bool isShow = false;
                string tkmFlag = Services.AppHelper.UserConfig.GetValue("is_touchkeyborad_mode");
                if(!string.IsNullOrEmpty(tkmFlag))
                {
                    isShow = "true".Equals(tkmFlag);
                }
                return new TouchKeyboardModel(isShow);
            } }
    }
}
