/*
 * Declares a bool attached property, IgnoreAutoHide, that defaults to false and can be set on any
 * WPF element, read and written through the static Get and Set wrappers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.Services.TouchKeyboardService
{
    public static class KeyboardAutoHide
    {
        public static readonly DependencyProperty IgnoreAutoHideProperty =
            DependencyProperty.RegisterAttached("IgnoreAutoHide", typeof(bool), typeof(KeyboardAutoHide), new PropertyMetadata(false));

        public static void SetIgnoreAutoHide(DependencyObject element, bool value)
        {
            element.SetValue(IgnoreAutoHideProperty, value);
        }

        public static bool GetIgnoreAutoHide(DependencyObject element)
        {
            return (bool)element.GetValue(IgnoreAutoHideProperty);
        }
    }
}
