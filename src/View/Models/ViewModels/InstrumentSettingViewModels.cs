/*
 * Edits instrument setting lists as rows of view models. A generic base copies each item of a
 * setting list into a row through a conversion delegate. It tells whether anything changed by
 * comparing each row with its item as per-type int arrays. On Save it replaces the list's contents
 * with items rebuilt from the rows and hands the list to the current instrument. Subclasses for
 * named values, PMT gain and high voltage, and four-value proportion sets supply only the compared
 * values and the row-to-item conversion. A failed write is logged and shown to the user instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// The rows an instrument setting window edits, one per item of the instrument's setting collection. Save puts the
    /// rows back into the collection and writes it to the connected instrument.
    /// </summary>
    public abstract class InstrumentSettingRows<TItem, TRow> : ObservableCollection<TRow>
    {
        /// <summary>
        /// The caller's own list object, not a copy, so Save changes the setting collection in
        /// place and every holder of that collection sees the saved rows.
        /// </summary>
        private readonly List<TItem> items;

        /// <summary>
        /// toRow runs once per item in list order, so row i starts as a copy of items[i];
        /// HasChanged and Save both rely on that index pairing.
        /// </summary>
        protected InstrumentSettingRows(List<TItem> items, Func<TItem, TRow> toRow)
            : base(items.Select(toRow))
        {
            this.items = items;
        }

        /// <summary>
        /// The item and row overloads must return the same fields in the same order, or HasChanged
        /// reports a change for equal data; fields left out (such as Name or Channel) are never
        /// compared.
        /// </summary>
        protected abstract int[] ValuesOf(TItem item);
        protected abstract int[] ValuesOf(TRow row);
        protected abstract TItem ToItem(TRow row);

        public bool HasChanged()
        {
            // A count mismatch returns true before the Where runs, so items[i] is never read past
            // its end. Example: a PMT row whose Gain went from 10 to 12 gives [12, hv] against
            // [10, hv], SequenceEqual is false, and the result is true.
            return Count != items.Count || this.Where((row, i) => !ValuesOf(row).SequenceEqual(ValuesOf(items[i]))).Any();
        }

        public void Save()
        {
            // Clear and AddRange rebuild the list from every row in the rows' current order;
            // ToItem makes new item objects, so references to the old items no longer point into
            // the list.
            items.Clear();
            items.AddRange(this.Select(ToItem));
            try
            {
                // The list is rewritten before the write, so if the write fails the collection in
                // memory still holds the edited values.
                PcrInstrument.Current.WriteSetting(items);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException)
            {
                // Only InvalidOperationException and IOException are handled here; any other
                // exception reaches the caller of Save.
                AppHelper.Logger.Error("Could not write {0} to the instrument: {1}", items.GetType().Name, ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }

    /// <summary>A named value (LED current, inner station); no parameterless constructor, so grids offer no new row.</summary>
    public class NamedValueViewModel : ViewModelBase
    {
        private int value;

        public NamedValueViewModel(NamedValue item)
        {
            Name = item.Name;
            // Name is copied once and has no setter, so only Value is editable and ToItem carries
            // the name over unchanged.
            value = item.Value;
        }

        public string Name { get; }

        public int Value
        {
            get => value;
            set => Set(ref this.value, value);
        }
    }

    public abstract class NamedValueViewModels<TCollection> : InstrumentSettingRows<NamedValue, NamedValueViewModel>
        where TCollection : NamedValueCollection
    {
        protected NamedValueViewModels(TCollection collection) : base(collection, x => new NamedValueViewModel(x)) { }

        /// <summary>
        /// Only Value is compared, since the row's name cannot be edited.
        /// </summary>
        protected override int[] ValuesOf(NamedValue item) => new[] { item.Value };
        protected override int[] ValuesOf(NamedValueViewModel row) => new[] { row.Value };
        protected override NamedValue ToItem(NamedValueViewModel row) => new NamedValue { Name = row.Name, Value = row.Value };
    }

    public class CurrentInfoViewModels : NamedValueViewModels<CurrentCollection>
    {
        public CurrentInfoViewModels(CurrentCollection collection) : base(collection) { }
    }

    public class InnerStationViewModels : NamedValueViewModels<InnerStationCollection>
    {
        public InnerStationViewModels(InnerStationCollection collection) : base(collection) { }
    }

    public class PMTInfoViewModel : ViewModelBase
    {
        private int gain, highVoltage;

        public PMTInfoViewModel(PMTInfo item)
        {
            Channel = item.Channel;
            gain = item.Gain;
            highVoltage = item.HighVoltage;
        }

        public int Channel { get; }

        public int Gain
        {
            get => gain;
            set => Set(ref gain, value);
        }

        public int HighVoltage
        {
            get => highVoltage;
            set => Set(ref highVoltage, value);
        }
    }

    public class PMTInfosViewModel : InstrumentSettingRows<PMTInfo, PMTInfoViewModel>
    {
        public PMTInfosViewModel(PMTInfoCollection collection) : base(collection, x => new PMTInfoViewModel(x)) { }

        /// <summary>
        /// Channel is left out of the comparison because the row exposes it read-only.
        /// </summary>
        protected override int[] ValuesOf(PMTInfo item) => new[] { item.Gain, item.HighVoltage };
        protected override int[] ValuesOf(PMTInfoViewModel row) => new[] { row.Gain, row.HighVoltage };
        protected override PMTInfo ToItem(PMTInfoViewModel row) => new PMTInfo { Channel = row.Channel, Gain = row.Gain, HighVoltage = row.HighVoltage };
    }

    /// <summary>One row of fluorescence proportions; each row is a copy, so rows the window filled with one shared set edit apart.</summary>
    public class ProportionSetViewModel : ViewModelBase
    {
        private int f1, f2, f3, f4;

        public ProportionSetViewModel(ProportionSet item)
        {
            f1 = item.F1;
            f2 = item.F2;
            f3 = item.F3;
            f4 = item.F4;
        }

        public int F1 { get => f1; set => Set(ref f1, value); }
        public int F2 { get => f2; set => Set(ref f2, value); }
        public int F3 { get => f3; set => Set(ref f3, value); }
        public int F4 { get => f4; set => Set(ref f4, value); }
    }

    public class ProportionInfoViewModel : InstrumentSettingRows<ProportionSet, ProportionSetViewModel>
    {
        public ProportionInfoViewModel(ProportionCollection collection) : base(collection, x => new ProportionSetViewModel(x)) { }

        protected override int[] ValuesOf(ProportionSet item) => new[] { item.F1, item.F2, item.F3, item.F4 };
        protected override int[] ValuesOf(ProportionSetViewModel row) => new[] { row.F1, row.F2, row.F3, row.F4 };
        /// <summary>
        /// Each save builds a new ProportionSet from the row's four values, so rows never share a
        /// set object with the list.
        /// </summary>
        protected override ProportionSet ToItem(ProportionSetViewModel row) => new ProportionSet(row.F1, row.F2, row.F3, row.F4);
    }
}
