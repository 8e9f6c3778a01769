using System;
using System.Windows.Media;

namespace Pos_dk.Helper
{
    /// <summary>
    /// Turns a colour text ("#FF0000", "Red") into a brush; an empty or unreadable text gives the fallback.
    /// </summary>
    public static class ColorHelper
    {
        public static Brush ToBrush(string color, Brush fallback)
        {
            if (string.IsNullOrWhiteSpace(color))
            {
                return fallback;
            }
            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            catch (FormatException)
            {
                return fallback;
            }
        }
    }
}
