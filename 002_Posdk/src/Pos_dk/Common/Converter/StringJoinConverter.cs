using System;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace Pos_dk.Common.Converter
{
    /// <summary>
    /// Joins all values from All values from valueitem in binding with Separator, value of Separator must be set from xaml.
    /// </summary>
    public sealed class StringJoinConverter : IValueConverter
    {
        public string Separator { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = value as IEnumerable ?? Array.Empty<object>();
            return String.Join(Separator ?? "", items.OfType<object>());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
