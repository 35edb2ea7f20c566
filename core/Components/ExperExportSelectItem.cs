/*
 * Bindable row for the export window, with a fixed item and label set once at construction.
 * Setting IsSelected or FileName raises PropertyChanged, which lets bound views follow the change.
 */
using System.ComponentModel;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Components
{
    /// <summary>An export item offered in the text export window: ticked or not, and the file it goes to.</summary>
    public class ExperExportSelectItem : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _fileName;

        public ExperExportSelectItem(ExperExportItems item, string text, bool isSelected)
        {
            Item = item;
            Text = text;
            // The field is set directly here, so the initial state raises no PropertyChanged.
            _isSelected = isSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ExperExportItems Item { get; }
        public string Text { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The event fires on every set, even when the value is unchanged.
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
            }
        }
    }
}
