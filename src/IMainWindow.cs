/*
 * Contract for the main window: resetting the document path, showing or clearing the
 * analysis-setting-changed message, the status image and its double-click handler, instrument
 * information and the status panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI
{
    public interface IMainWindow
    {
        void ResetDocumentPath();
        void SetAnalysisSettingChangedMsg();
        void ClearAnalysisSettingChangedMsg();
        void setImgLabelDoubleClickHandler(MouseButtonEventHandler handler);
        void ShowInstrumentInformation();
        void setImgStatusInfo(string toolTip, ImageSource source);

        Panel StatusPanel { get; }
    }
}
