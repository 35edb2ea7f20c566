/*
 * Event argument types carrying the old and new value of a change, or a list of selected or added
 * items. Their properties have no setters and are filled once by the constructor.
 */
using System;
using System.Collections.Generic;

namespace PellaRa.BridaRa.View.Models.Events
{
    /// <summary>A value changed from OldValue to NewValue.</summary>
    public class ChangedEventArgs<T> : EventArgs
    {
        public ChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }
        public T NewValue { get; }
    }

    public class SelectedEventArgs<T> : EventArgs
    {
        public SelectedEventArgs(List<T> selected)
        {
            // The list reference is stored as given, so later changes to that list by the sender
            // show through Selected.
            Selected = selected;
        }

        public List<T> Selected { get; }
    }

    public class AddedEventArgs<T> : EventArgs
    {
        public AddedEventArgs(List<T> items)
        {
            Items = items;
        }

        public List<T> Items { get; }
    }
}
