/*
 * WPF binding converters: one negates booleans in both directions, and one turns several colour
 * forms into a brush and a solid brush back into its colour.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace View.Themes
{
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not the boolean true, including null, converts to true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>A colour (WPF or System.Drawing, ARGB int, or text such as "#FF0000") as a brush; a brush back to its colour.</summary>
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case Color c: return new SolidColorBrush(c);
                case System.Drawing.Color d: return new SolidColorBrush(Color.FromArgb(d.A, d.R, d.G, d.B));
                // System.Drawing.Color.FromArgb splits the int into alpha, red, green and blue,
                // and the recursive call handles the result in the case above.
                case int argb: return Convert(System.Drawing.Color.FromArgb(argb), targetType, parameter, culture);
                // Empty text skips parsing and falls to the transparent default.
                case string s when s.Length > 0:
                    try
                    {
                        return new BrushConverter().ConvertFromString(s);
                    }
                    catch (FormatException)
                    {
                        // Text that cannot be parsed yields a transparent brush, and only
                        // FormatException is caught here.
                        return Brushes.Transparent;
                    }
                case Brush b: return b;
                default: return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a solid brush has a single colour to return, so any other value gives
            // transparent.
            return value is SolidColorBrush b ? b.Color : Colors.Transparent;
        }
    }
}
