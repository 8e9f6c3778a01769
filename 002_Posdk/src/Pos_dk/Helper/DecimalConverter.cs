/*
 * A binding converter that tests the bound value, as text, against a pattern for an unsigned
 * dot-separated decimal and returns the Regex Match object itself. ConvertBack passes the value
 * through unchanged.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Pos_dk.Helper
{
    public class DecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string configText = System.Convert.ToString(value);
            // "12", "12.5" and ".5" match; "1.2.3" and "-1" give a Match whose Success is false.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            return regex.Match(configText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
