/*
 * Defines the attached boolean IsDisabled, false by default, which can be set on any
 * DependencyObject. The static Get and Set pair is the accessor form WPF needs to use it in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.Helper
{
    public static class TouchKeyboardOptions
    {
        public static void SetIsDisabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDisabledProperty, value);
        }

        public static bool GetIsDisabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDisabledProperty);
        }

        public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.RegisterAttached("IsDisabled", typeof(bool), typeof(TouchKeyboardOptions), new PropertyMetadata(false));
    }
}
