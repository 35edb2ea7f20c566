/*
 * Contract for one analysis settings panel: category, initialization, change detection, accepting
 * changes, validation.
 */
using PellaRa.BridaRa.View.Models;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public interface IAnalysisSettingControl
    {
        AnalysisSettingCategory SettingCategory { get; }
        void Initialize();
        bool IsChanged();
        void AcceptChange();
        bool ValidateBeforeSave();
    }
}
