/*
 * Negates a bool for one-way bindings. The target type must be bool or an
 * InvalidOperationException is thrown, and converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
namespace Pos_dk.Helper
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");
            return !(bool)value;

        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
