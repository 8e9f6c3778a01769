/*
 * Holds three independent WPF helpers: a converter that lets a text box accept only numbers
 * written with a decimal comma, a utility that re-encodes a bitmap as PNG and scales it to a 200
 * by 200 image, and a validation rule that rejects blank input. They share no state, and each is
 * used on its own from bindings or callers.
 */
using System;
using System.Data.Linq;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pos_dk.Helper
{
    public class CommaDecimalTextConverter : IValueConverter
    {
        /// <summary>
        /// Passes the bound value through as text; null stays null, so the target shows nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        /// <summary>
        /// Filters typed text on its way back to the source. The result is either the text itself,
        /// when it is a comma-decimal number, or an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value !=null)
            {
                // A lone comma becomes "0,", so a user can start typing a fraction; "0," matches
                // the first pattern branch (digits, a comma, then optional digits).
                value = value.ToString() == "," ? "0" + value?.ToString() : value;
            }
            var textNumber = System.Convert.ToString(value);
            // Accepts digits with at most one comma, e.g. "12", "12,5", "12," and ",5". Anything
            // else fails, such as "12.5", "1,2,3" or "-3". Null also fails, because
            // Convert.ToString turns it into an empty string.
            System.Text.RegularExpressions.Regex objNotIntPattern = new System.Text.RegularExpressions.Regex("^(\\d+[,]\\d*|\\d*[,]?\\d+)$");
            return objNotIntPattern.IsMatch(textNumber) ? textNumber : "";
        }
    }

    public static class ImageUtils
    {
        /// <summary>
        /// Encodes the image to PNG bytes first, then decodes and redraws them at 200 by 200. The
        /// source aspect ratio is not kept, so a 400 by 100 image is stretched to a square.
        /// </summary>
        public static byte[] ConvertAndResizeImage(BitmapImage bitmapImage)
        {
            byte[] resizedData = ResizeAndRemoveEmptySpace(ConvertBitmapImageToByteArray(bitmapImage), 200, 200);

            return resizedData;

        }

        private static byte[] ConvertBitmapImageToByteArray(BitmapImage bitmapImage)
        {
            byte[] imageBytes;
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(stream);
                imageBytes = stream.ToArray();
            }
            return imageBytes;
        }

        private static byte[] ResizeAndRemoveEmptySpace(byte[] imageData, int newWidth, int newHeight)
        {
            using (MemoryStream ms = new MemoryStream(imageData))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                BitmapFrame frame = decoder.Frames[0];
                DrawingVisual drawingVisual = new DrawingVisual();

                // Resize the image
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    // Drawing into this fixed rectangle is what scales the frame, whatever its
                    // original size.
                    drawingContext.DrawImage(frame, new Rect(0, 0, newWidth, newHeight));
                }

                // Convert the drawing visual to a bitmap source
                RenderTargetBitmap renderTarget = new RenderTargetBitmap(newWidth, newHeight, 96, 96, PixelFormats.Default);
                renderTarget.Render(drawingVisual);

                // Convert the bitmap source to an image
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTarget));

                using (MemoryStream resizedStream = new MemoryStream())
                {
                    encoder.Save(resizedStream);
                    return resizedStream.ToArray();
                }
            }
        }
    }

    public class RequiredValidationRule : ValidationRule
    {
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Fails for null, empty or whitespace-only values such as "  ", reporting ErrorMessage;
        /// any other value passes.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(value?.ToString()))
            {
                return new ValidationResult(false, ErrorMessage);
            }
            return ValidationResult.ValidResult;
        }
    }
}
