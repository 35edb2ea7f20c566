/*
 * Caps typed values above the int range: text that parses as a double whose floor exceeds
 * int.MaxValue becomes int.MaxValue before base conversion, e.g. 3e10 becomes 2147483647.
 */
using System;
using System.Windows;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class MyIntegerUpDown : IntegerUpDown
    {

        protected override int? ConvertTextToValue(string text)
        {
            double dValue;
            if (double.TryParse(text, out dValue))
            {
                double floored = Math.Floor(dValue);
                if (floored > int.MaxValue)
                    text = int.MaxValue.ToString();
            }
            return base.ConvertTextToValue(text);
        }
    }
}
