/*
 * Formats numbers for display with a comma as decimal separator and a dot between thousands, using
 * a configurable number of decimal places, and parses such text back to decimal. Convert accepts
 * decimal, double or a numeric string and returns anything else unchanged; the place count comes
 * from the binding parameter when one is given, otherwise from DecimalPlaces.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Pos_dk.Helper.ViewHelper
{
    public class DynamicDecimalFormatConverter : IValueConverter
    {
        // Global "Decimal Places" point:
        public static int DecimalPlaces { get; set; } = GlobalInfo.CompanyInfo.DecimalPlace;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameter can override DecimalPlaces if provided
            int places = (parameter != null) ? (int)parameter : DecimalPlaces;

            if (value != null && value is decimal decimalValue)
            {
                // An en-US culture with swapped separators turns, for 1234.5 and 2 places, the
                // format "#,0.00" into the text "1.234,50".
                var customCulture = new CultureInfo("en-US");
                customCulture.NumberFormat.NumberDecimalSeparator = ",";
                customCulture.NumberFormat.NumberGroupSeparator = ".";


                // Format with dynamic decimal places => e.g. "#,0.[0...]"
                return decimalValue.ToString("#,0." + new string('0', places), customCulture);
            }

            // Optional: handle double
            if (value != null && value is double doubleVal)
            {
                var customCulture = new CultureInfo("en-US");
                customCulture.NumberFormat.NumberDecimalSeparator = ",";
                customCulture.NumberFormat.NumberGroupSeparator = ".";
                return doubleVal.ToString("#,0." + new string('0', places), customCulture);
            }

            // Optional: handle string
            if (value is string s)
            {
                // If string looks like a decimal, parse it:
                if (decimal.TryParse(
                        s.Replace(",", "."),
                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                        CultureInfo.InvariantCulture,
                        out decimal parsed))
                {
                    // Commas were turned into points before the invariant parse, so "1234,5"
                    // becomes 1234.5 and shows as "1.234,50" with 2 places; text that does not
                    // parse is returned as given.
                    var customCulture = new CultureInfo("en-US");
                    customCulture.NumberFormat.NumberDecimalSeparator = ",";
                    customCulture.NumberFormat.NumberGroupSeparator = ".";
                    return parsed.ToString("#,0." + new string('0', places), customCulture);
                }

               
                return value; 
            }

            
            return value;
        }

        // For two-way binding - parse string => decimal
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Dots are dropped as thousand separators and the comma becomes the decimal point, so
            // "1.234,56" parses to 1234.56; unparsable or non-string input gives UnsetValue, which
            // the binding treats as no value to write back.
            if (value is string s)
            {
                if (decimal.TryParse(
                        s.Replace(".", "").Replace(",", "."),
                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                        CultureInfo.InvariantCulture,
                        out decimal result))
                {
                    return result;
                }
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
