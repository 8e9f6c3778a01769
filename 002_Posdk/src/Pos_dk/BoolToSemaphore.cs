/*
 * Converts a bool to a Red brush for true and a DarkGray brush for false, for one-way bindings
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Pos_dk
{
    public class BoolToSemaphore : IValueConverter
    {
        /// <summary>
        /// A null or non-bool value throws on the unboxing cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Red when true, dark gray when false
            return (bool)value ? Brushes.Red : Brushes.DarkGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
