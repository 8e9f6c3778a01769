/*
 * Computes one square button size that fits a given number of buttons into a panel, from a
 * multi-binding supplying width, height and item count. Every column count is tried, the rows
 * needed are derived, Spacing is subtracted around and between cells, and the largest cell fitting
 * both ways is kept, never below MinSize. Missing or non-positive inputs yield Binding.DoNothing,
 * leaving the target unchanged.
 */
using System;
using System.Windows.Data;

namespace Pos_dk.Helper.ViewHelper
{
    public class ButtonSizeMultiConverter : IMultiValueConverter
    {
        public double MinSize { get; set; } = 70;   // minimum button size
        public double Spacing { get; set; } = 10;   // spacing between buttons

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Validate values: available width, available height, item count
            if (values == null || values.Length < 3) return Binding.DoNothing;

            double width, height;
            if (values[0] is double w && w > 0) width = w; else return Binding.DoNothing;
            if (values[1] is double h  && h>0) height = h; else return Binding.DoNothing;

            int itemCount;
            if (values[2] is int c) itemCount = c;
            else if (values[2] is double d) itemCount = (int)d;
            else itemCount = 0;

            if (itemCount <= 0) return Binding.DoNothing;

            double bestSize = 0;

            // Example with width 300, height 200, 4 items and Spacing 10: 1 column gives 37.5, 2
            // columns give min(135, 85) = 85, 3 give 85, 4 give 62.5, so 85 is returned.
            for (int cols = 1; cols <= itemCount; cols++)
            {
                int rows = (int)Math.Ceiling((double)itemCount / cols);

                double availW = width - (cols + 1) * Spacing;
                double availH = height - (rows + 1) * Spacing;
                if (availW <= 0 || availH <= 0) continue;

                double sizeW = availW / cols;
                double sizeH = availH / rows;

                double size = Math.Min(sizeW, sizeH);
                if (size > bestSize) bestSize = size;
            }

            if (bestSize <= 0) bestSize = MinSize;

            return Math.Max(bestSize, MinSize);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
