/*
 * Turns several bound values into one Visibility for a WPF multi-binding: the element shows only
 * when every value is a true bool, and conversion runs in one direction only.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Pos_dk.Helper
{
    public class AndBooleanToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// An empty array or any null, unset or non-bool value gives Collapsed; for example {true,
        /// true} gives Visible and {true, null} gives Collapsed.
        /// </summary>
        public object Convert(object[] values, System.Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns Visible only when ALL bound booleans are true
            return values.Length > 0 && values.All(v => v is bool b && b)
                   ? Visibility.Visible
                   : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes,
                                    object parameter, System.Globalization.CultureInfo culture)
            => throw new System.NotSupportedException();
    }
}
