/*
 * Renders text into Code 128 and QR images with ZXing, then copies each raw image onto a larger
 * white 32-bit System.Drawing canvas. The barcode method can add a centred human-readable line
 * under the bars, and the label method places a QR code and its text in the middle of a fixed-size
 * label. Each method builds encoding options, lets BarcodeWriter produce a bitmap, and disposes
 * that bitmap once it has been drawn. The caller owns and must dispose the returned canvas. The
 * label size is read from the shared GlobalInfo company settings, so those must be loaded before a
 * label is made.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.OneD;
using System.Text.RegularExpressions;
using Pos_dk.Helper;

namespace Pos_dk.Services.Barcode
{
    internal static class BarcodeService
    {
        /// <summary>
        /// Code128 barcode (B) don’t place any text in making barcode as this is just making barcode not final design.
        /// </summary>

        public static Bitmap GenerateCode128WithText(
            string data,
            int barcodeWidth = 600,
            int barcodeHeight = 180,
            int margin = 5,
            string fontName = "Arial",
            int fontSize = 14,
            int bottomPadding = 12,
            bool showText = true,
            bool textDigitsOnly = true) // keep true to omit "Verifone" etc.
        {
            // If textDigitsOnly is true, extract only digits as shown text.
            string shownText = textDigitsOnly ? Regex.Match(data, @"\d+").Value : data;

            // PureBarcode keeps ZXing from printing its own caption, and ForceCodesetB keeps every
            // character in code set B, so digits are encoded one per symbol rather than in pairs.
            var opts = new Code128EncodingOptions
            {
                Width = barcodeWidth,
                Height = barcodeHeight,
                Margin = margin,
                PureBarcode = true, // IMPORTANT: no printed text under bars
                ForceCodesetB = true
            };
            opts.Hints[EncodeHintType.CHARACTER_SET] = "ISO-8859-1";
            opts.Hints[EncodeHintType.GS1_FORMAT] = false; // plain Code 128, no leading FNC1

            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = opts,
                Renderer = new ZXing.Rendering.BitmapRenderer()
            };

            // The ZXing bitmap only serves as a drawing source: the using block disposes it after
            // copying, while finalBmp leaves the method undisposed.
            using (Bitmap barcodeBmp = writer.Write(data))
            {
                // Extra space ONLY for your manual human-readable text
                int textAreaHeight = showText ? (fontSize + bottomPadding * 2) : 0;

                // The canvas keeps the real barcode width and adds textAreaHeight below it; with
                // the defaults that is 14 + 12 × 2 = 38 pixels, so a 600x180 barcode becomes a
                // 600x218 image.
                Bitmap finalBmp = new Bitmap(barcodeBmp.Width, barcodeBmp.Height + textAreaHeight, PixelFormat.Format32bppArgb);

                using (Graphics g = Graphics.FromImage(finalBmp))
                {
                    // The fill is needed because a new 32bpp ARGB bitmap starts transparent, which
                    // would leave the text band see-through.
                    g.Clear(Color.White);
                    g.InterpolationMode = InterpolationMode.NearestNeighbor; // crisp
                    g.SmoothingMode = SmoothingMode.None;                   // no AA
                    g.PixelOffsetMode = PixelOffsetMode.Half;               // avoid fringes

                    // Draw barcode 1:1
                    g.DrawImage(barcodeBmp, new Rectangle(0, 0, barcodeBmp.Width, barcodeBmp.Height));

                    if (showText)
                    {
                        using (var font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.Point))
                        using (var brush = new SolidBrush(Color.Black))
                        using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near })
                        {
                            // The text box starts half a padding below the bars and is fontSize +
                            // bottomPadding tall; with the defaults it spans y = 186 to 212 under
                            // a 180-pixel barcode. The font is sized in points, while the band is
                            // sized in pixels.
                            var textRect = new RectangleF(0, barcodeBmp.Height + bottomPadding / 2f, barcodeBmp.Width, fontSize + bottomPadding);
                            // Regex.Match keeps only the first run of digits, so "AB12CD34" shows
                            // "12"; when data has no digits at all the match is empty and the full
                            // data string is printed instead.
                            var text = (textDigitsOnly && string.IsNullOrEmpty(shownText)) ? data : shownText;
                            g.DrawString(text, font, brush, textRect, sf);
                        }
                    }
                }

                return finalBmp;
            }
        }

        /// <summary>
        /// The printouts' form: bars of width × height with padding at the sides; when renderText
        /// is set, the text under them is drawn in fontFamily at textFontSize; showBorder frames
        /// the image with a black line. The bars are drawn by ZXing to width × height, so no font
        /// sizes them and barcodeFontSize is not used.
        /// </summary>
        public static Bitmap GenerateCode128WithText(string data, string fontFamily, int width, int height, int padding, int barcodeFontSize, int textFontSize, bool renderText, bool showBorder)
        {
            Bitmap bmp = GenerateCode128WithText(data, width, height, padding, fontFamily, textFontSize, showText: renderText);
            if (showBorder)
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (var pen = new Pen(Color.Black))
                {
                    g.DrawRectangle(pen, 0, 0, bmp.Width - 1, bmp.Height - 1);
                }
            }
            return bmp;
        }

        /// <summary>
        /// The price sign's form: bars of width × height with leftMargin at the sides; the text under
        /// them at fontSize, none when fontSize is 0. The sign asks for no top margin, so topMargin
        /// is not used.
        /// </summary>
        public static Bitmap GenerateCode128WithText(string data, string fontFamily, int width, int height, int fontSize, int leftMargin, int topMargin)
        {
            return GenerateCode128WithText(data, width, height, leftMargin, fontFamily, fontSize, showText: fontSize > 0);
        }

        /// <summary>
        /// The offer label's form: bars lineHeight tall with marginX at the sides. The labels ask for
        /// no digits under the bars (sizeFont 0), so the text parameters are not used.
        /// </summary>
        public static Bitmap GenerateCode128WithText(string data, int lineHeight, int gap, int marginX, string familyName, FontStyle weightFont, int sizeFont, bool splitEvery4, bool useSpaceSeparator)
        {
            return GenerateCode128WithText(data, barcodeHeight: lineHeight, margin: marginX, showText: false);
        }

        public static Bitmap? GenerateQrCodeWithText(
            string data,
            int size = 300,
            string fontName = "Arial",
            int fontSize = 16,
            int bottomPadding = 10,
            bool showText = true)
        {
            // Requested sizes below 100 are raised to 100, so asking for 50 encodes at 100x100.
            if (size < 100)
                size = 100;

            // Margin 1 keeps the quiet zone to a single module, and level M is a middle
            // error-correction setting between L and Q.
            var opts = new QrCodeEncodingOptions
            {
                Width = size,
                Height = size,
                Margin = 1, // minimal quiet zone
                CharacterSet = "UTF-8",
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.M
            };

            opts.Hints[EncodeHintType.GS1_FORMAT] = false;

            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = opts,
                Renderer = new ZXing.Rendering.BitmapRenderer()
            };

            using (Bitmap bmp = writer.Write(data))
            {
                // When showText is set, the canvas grows by fontSize + 2 × bottomPadding (16 + 20
                // = 36 with the defaults); the only drawing below is the QR code placed at the
                // top-left corner at its own size.
                int textAreaHeight = showText ? (fontSize + bottomPadding * 2) : 0;
                Bitmap finalBmp = new Bitmap(bmp.Width, bmp.Height + textAreaHeight, PixelFormat.Format32bppArgb);

                using (Graphics g = Graphics.FromImage(finalBmp))
                {
                    g.Clear(Color.White);
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;

                    g.DrawImageUnscaled(bmp, 0, 0);
                }
                return finalBmp;
            }
        }

        /// <summary>
        /// Builds a label of the configured width and height with the QR code and the data text
        /// centred as one block; a zero or negative label size makes the Bitmap constructor throw
        /// ArgumentException.
        /// </summary>
        public static Bitmap? GenerateCenteredLabel(string data, int qrSize = 200, string fontName = "Arial", int fontSize = 24, int spacing = 20)
        {
            // Get label size from CompanyInfo
            int labelWidth = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            int labelHeight = GlobalInfo.CompanyInfo.Computer.LabelHeight;

            // Plain EncodingOptions has no CharacterSet property, so UTF-8 is passed through Hints
            // instead.
            var options = new EncodingOptions
            {
                Width = qrSize,
                Height = qrSize,
                Margin = 1,
                PureBarcode = true
            };
            options.Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = options,
                Renderer = new ZXing.Rendering.BitmapRenderer()
            };

            using (Bitmap qrBmp = writer.Write(data))
            {
                Bitmap labelBmp = new Bitmap(labelWidth, labelHeight, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(labelBmp))
                {
                    g.Clear(Color.White);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    // Center the QR code vertically and horizontally
                    float qrX = (labelWidth - qrBmp.Width) / 2f;
                    // The centred block is the QR height plus spacing plus fontSize. For a 400x300
                    // label with a 200-pixel code: qrX = (400 - 200) / 2 = 100, the block is 200 +
                    // 20 + 24 = 244, and qrY = (300 - 244) / 2 = 28. A block taller than the label
                    // makes qrY negative, so the top is cut off.
                    float totalContentHeight = qrBmp.Height + spacing + fontSize;
                    float qrY = (labelHeight - totalContentHeight) / 2f;
                    g.DrawImage(qrBmp, qrX, qrY, qrBmp.Width, qrBmp.Height);

                    // Draw text below the QR code, centered
                    using (var font = new Font(fontName, fontSize, FontStyle.Bold, GraphicsUnit.Point))
                    using (var brush = new SolidBrush(Color.Black))
                    using (var sf = new StringFormat
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    })
                    {
                        // The text band starts spacing pixels below the code, spans the full label
                        // width and is fontSize + 10 tall; in the example it runs from 248 to 282.
                        float textY = qrY + qrBmp.Height + spacing;
                        g.DrawString(data, font, brush, new RectangleF(0, textY, labelWidth, fontSize + 10), sf);
                    }
                }
                return labelBmp;
            }
        }
    }

}
