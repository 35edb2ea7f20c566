/*
 * Holds edit buffers for the melt analysis settings of one assay. Each buffer copies values from
 * its setting on construction and lets bindings change the copies. IsChanged tells whether the
 * copies differ from the setting as it is now, and AcceptChange writes them back. The HRM buffer
 * holds its four temperature bounds as text formatted with the current culture, so the change
 * check compares text with text and numbers are parsed only on accept.
 */
using System.Globalization;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>Edit buffer of the melt setting of one assay.</summary>
    public class MeltAssayAnalysisSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// The setting is kept and read again by DisplayName and IsChanged, so the comparison is
        /// always against its current values, not those seen at construction.
        /// </summary>
        private readonly MeltAssayAnalysisSetting setting;
        private bool used;

        public MeltAssayAnalysisSettingViewModel(MeltAssayAnalysisSetting setting)
        {
            this.setting = setting;
            used = setting.Used;
        }

        public string DisplayName => setting.DetectorName;

        public bool Used
        {
            get { return used; }
            set { Set(ref used, value); }
        }

        /// <summary>
        /// Compares with setting.Used as it is now, so the buffer counts as unchanged again once
        /// the setting is changed elsewhere to match.
        /// </summary>
        public bool IsChanged() => Used != setting.Used;

        public void AcceptChange()
        {
            setting.Used = Used;
        }
    }

    /// <summary>
    /// Edit buffer of the HRM setting of one assay: advanced fitting, and the pre- and post-melt
    /// temperature regions as typed (validated by the settings page before they are accepted).
    /// </summary>
    public class HRMAssayAnalysisSettingViewModel : ViewModelBase
    {
        private readonly HRMAssayAnalysisSetting setting;
        private bool used;
        /// <summary>
        /// Kept as text so an entry the user is still typing, or one that does not parse, is held
        /// without loss until it is accepted.
        /// </summary>
        private string preMeltStart, preMeltStop, postMeltStart, postMeltStop;

        public HRMAssayAnalysisSettingViewModel(HRMAssayAnalysisSetting setting)
        {
            this.setting = setting;
            used = setting.Used;
            preMeltStart = Format(setting.PreMeltStart);
            preMeltStop = Format(setting.PreMeltStop);
            postMeltStart = Format(setting.PostMeltStart);
            postMeltStop = Format(setting.PostMeltStop);
        }

        public string DisplayName => setting.DetectorName;

        public bool Used
        {
            get { return used; }
            set { Set(ref used, value); }
        }

        public string PreMeltStart
        {
            get { return preMeltStart; }
            set { Set(ref preMeltStart, value); }
        }

        public string PreMeltStop
        {
            get { return preMeltStop; }
            set { Set(ref preMeltStop, value); }
        }

        public string PostMeltStart
        {
            get { return postMeltStart; }
            set { Set(ref postMeltStart, value); }
        }

        public string PostMeltStop
        {
            get { return postMeltStop; }
            set { Set(ref postMeltStop, value); }
        }

        public bool IsChanged()
        {
            // The comparison is by text against freshly formatted values, so an equal number typed
            // differently counts as a change: with the setting at 60, typing "60.0" gives "60.0"
            // != "60" and the result is true.
            return Used != setting.Used || PreMeltStart != Format(setting.PreMeltStart) || PreMeltStop != Format(setting.PreMeltStop)
                || PostMeltStart != Format(setting.PostMeltStart) || PostMeltStop != Format(setting.PostMeltStop);
        }

        public void AcceptChange()
        {
            setting.Used = Used;
            // A text that does not parse keeps the setting's old value; for example "abc" leaves
            // PreMeltStart as it was while Used and the other bounds are still written.
            setting.PreMeltStart = Parse(PreMeltStart, setting.PreMeltStart);
            setting.PreMeltStop = Parse(PreMeltStop, setting.PreMeltStop);
            setting.PostMeltStart = Parse(PostMeltStart, setting.PostMeltStart);
            setting.PostMeltStop = Parse(PostMeltStop, setting.PostMeltStop);
        }

        /// <summary>
        /// Uses the current culture, so under a culture with a comma decimal separator 72.5 formats
        /// as "72,5".
        /// </summary>
        private static string Format(double value) => value.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// This TryParse overload also uses the current culture, so text written by Format parses
        /// back to the same number.
        /// </summary>
        private static double Parse(string text, double old) => double.TryParse(text, out var v) ? v : old;
    }
}
