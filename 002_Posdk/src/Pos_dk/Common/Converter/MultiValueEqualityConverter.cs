/*
 * Multi-binding converter that returns true when every value Equals the first value, or when every
 * value is null. An empty array gives true, because All holds on no items, and a null array gives
 * false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Pos_dk.Common.Converter
{
    /// <summary>
    /// Checks equally for all values
    /// </summary>
    public sealed class MultiValueEqualityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Mixed input such as [null, 5] gives false: the null item fails the first test and
            // the 5 fails the second.
            return values?.All(o => o?.Equals(values[0]) == true) == true || values?.All(o => o == null) == true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
