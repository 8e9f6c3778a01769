using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Pos_dk.Helper.ViewHelper
{
    public class DynamicStringFormatConverter : IValueConverter
    {
        public static int DecimalPlaces { get; set; } = GlobalInfo.CompanyInfo.DecimalPlace;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return value;

            // Determine decimal format
            int decimalPlaces = parameter != null ? (int)parameter : DecimalPlaces;

            // Try to parse as a decimal number with invariant culture
            if (decimal.TryParse(
                value.ToString().Replace(",", "."),
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out decimal decimalValue))
            {
                var enCulture = new CultureInfo("en-US")
                {
                    NumberFormat =
                    {
                        NumberDecimalSeparator = ",",  // Use comma for decimal point
                        NumberGroupSeparator = "."    // Use period for thousand separator                   
                    }
                };

                // Format the decimal value according to the format string
                return decimalValue.ToString("#,0." + new string('0', decimalPlaces), enCulture);
            }

            // Return the original value if it's not a valid number
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue &&
                decimal.TryParse(
                    strValue.Replace(".", "").Replace(",", "."),
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture,
                    out decimal result))
            {
                return result;
            }
            return DependencyProperty.UnsetValue;
        }
    }

 

}
