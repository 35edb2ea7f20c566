/*
 * Turns a row's task into whether its task control is enabled; nothing flows back to the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Commons.Converters
{
    /// <summary>A row's task can be changed unless the row is skipped (unticked).</summary>
    public class Task2EnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-AssayTaskType value counts as enabled, so only Skip disables the
            // control.
            return !(value is AssayTaskType task) || task != AssayTaskType.Skip;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DoNothing leaves the bound task unchanged.
            return Binding.DoNothing;
        }
    }
}
