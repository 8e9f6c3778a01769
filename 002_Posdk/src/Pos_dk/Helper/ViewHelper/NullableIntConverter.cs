using System;
using System.Globalization;
using System.Windows.Data;

namespace Pos_dk.Helper.ViewHelper
{
    /// <summary>
    /// Binds an int? to a text box whose code-behind may write a text such as "Ingen vægt" into it:
    /// text that is not a whole number goes back as null instead of failing the conversion.
    /// </summary>
    public class NullableIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return int.TryParse(value as string, NumberStyles.Integer, culture, out var number) ? (object)number : null;
        }
    }
}
