/*
 * Gives view models property-change notification: Set stores a new value and raises
 * PropertyChanged under the calling property's name, and returns whether anything changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Stores the value and notifies when it differs.</summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with object.Equals, so for reference types without an override only the
            // same instance counts as equal.
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
