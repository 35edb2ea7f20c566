using System;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Events;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>
    /// Tells whether the analysis settings, the plate layout or the passive reference changed
    /// since the results were computed, i.e. whether the results are stale. OnSettingChanged is
    /// raised when that answer flips.
    /// </summary>
    public class AnalysisSettingInfoModel
    {
        private readonly Experiment experiment;
        private bool needAnalyzeAgain, lastChanged;
        private string settingState, passiveState;
        private string[] wellStates;

        public AnalysisSettingInfoModel(Experiment experiment)
        {
            this.experiment = experiment;
            needAnalyzeAgain = experiment.Analysis != null && experiment.Analysis.IsNeedAnalyzeAgain;
            TakeState();
            lastChanged = IsSettingChanged();
        }

        public event EventHandler<ChangedEventArgs<bool>> OnSettingChanged;

        /// <summary>True while an experiment with results has settings not yet analysed.</summary>
        public bool IsSettingChanged()
        {
            return experiment.HasResult() && (needAnalyzeAgain
                || ModelSnapshot.Of(experiment.Analysis?.Setting) != settingState
                || IsPlateSettingChanged(-1) || IsPassiveChanged());
        }

        /// <summary>Whether the well (or with -1 any well) changed since the last analysis.</summary>
        public bool IsPlateSettingChanged(int wellIndex)
        {
            var wells = experiment.Plate.Wells;
            if (wellIndex >= 0)
                return wellIndex >= wells.Count || wellIndex >= wellStates.Length || ModelSnapshot.Of(wells[wellIndex]) != wellStates[wellIndex];
            return wells.Count != wellStates.Length || wells.Where((w, i) => ModelSnapshot.Of(w) != wellStates[i]).Any();
        }

        public bool IsPassiveChanged()
        {
            return (experiment.Calibration?.PassiveReferenceDyeName ?? string.Empty) != passiveState;
        }

        /// <summary>Raises OnSettingChanged when IsSettingChanged differs from its last reported value.</summary>
        internal void CheckChanged()
        {
            bool now = IsSettingChanged();
            if (now == lastChanged) return;
            bool old = lastChanged;
            lastChanged = now;
            OnSettingChanged?.Invoke(this, new ChangedEventArgs<bool>(old, now));
        }

        /// <summary>The current settings have just been analysed.</summary>
        internal void AcceptAnalysis()
        {
            needAnalyzeAgain = false;
            TakeState();
            CheckChanged();
        }

        private void TakeState()
        {
            settingState = ModelSnapshot.Of(experiment.Analysis?.Setting);
            passiveState = experiment.Calibration?.PassiveReferenceDyeName ?? string.Empty;
            wellStates = experiment.Plate.Wells.Select(w => ModelSnapshot.Of(w)).ToArray();
        }
    }
}
