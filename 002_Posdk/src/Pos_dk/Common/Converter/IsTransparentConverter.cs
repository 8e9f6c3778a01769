/*
 * Value converter that reports whether a bound Color, or the Color of a SolidColorBrush, equals
 * Colors.Transparent. Any other input becomes a null color and yields false. Converting back turns
 * true into Colors.Transparent and anything else into Binding.DoNothing, so the source keeps its
 * value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Pos_dk.Common.Converter
{
    /// <summary>
    /// Determines if Color is set to Transparent
    /// Converts Color to boolean
    /// </summary>
    public sealed class IsTransparentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equality compares every channel, so a color with zero alpha but a different RGB from
            // Colors.Transparent still gives false.
            var color = value is Color c ? c : (value is SolidColorBrush b ? b.Color : (Color?)null);
            return color == Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Colors.Transparent : Binding.DoNothing;
        }
    }
}
