/*
 * Two-way converter between a decimal and text-box text that accepts either separator while the
 * user types. Convert formats the value with the binding culture and turns anything that is not a
 * decimal into an empty string. ConvertBack normalises the separator, skips partial input, and
 * parses the rest; whenever it cannot produce a number, it returns Binding.DoNothing, so the
 * source keeps its last value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Pos_dk.Helper.ViewHelper
{
    public class DecimalAcceptConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is decimal decimalValue)
            {
                return decimalValue.ToString(culture);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string ?? string.Empty;
            var decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
            // Example with a "," culture: typing "1.5" becomes "1,5" and parses to 1.5. A grouped
            // entry such as "1.234,5" becomes "1,234,5", fails to parse, and changes nothing.
            var altSeparator = decimalSeparator == "," ? "." : ",";

            // Replace wrong separator with current one
            text = text.Replace(altSeparator, decimalSeparator).Trim();

            // 🔐 Prevent parsing incomplete inputs while typing
            if (text == "" || text == "-" || text == decimalSeparator || text == "-" + decimalSeparator ||
                text.EndsWith(decimalSeparator))
            {
                return Binding.DoNothing;
            }

            // Inputs such as "-", "5," or an empty box stop at the check above, so the source
            // updates only once the text is a complete number.
            if (decimal.TryParse(text, NumberStyles.Number, culture, out var result))
            {
                return result;
            }

            return Binding.DoNothing;
        }
    }
}
