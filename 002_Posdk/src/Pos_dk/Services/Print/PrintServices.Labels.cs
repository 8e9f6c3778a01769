/*
 * Prints small shop labels and short texts with System.Drawing printing, and also turns a
 * payment-terminal JSON result into receipt text. Each print method builds a PrintDocument for a
 * configured printer and attaches a PrintPage handler that draws text lines plus a QR code or a
 * Code 128 image. It then prints, either with Print directly or through TryPrintAsync with a
 * timeout, and catches exceptions by logging them and showing an error dialog. The
 * barcode-and-price methods size a custom paper from the label width and height in millimetres.
 * The static receipt group reads JSON fields tolerantly and lays them out in fixed 42-column lines
 * with small alignment helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Pos_dk.Helper;
using Pos_dk.Services.Barcode;
using Pos_dk.View;

namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {


        #region Print weight barcode

        /// <summary>
        /// Draws two left-aligned text lines and a QR code for the barcode value on the small
        /// printer, all at fixed coordinates in the graphics' default page units.
        /// </summary>
        public void PrintWeightLabel1QROld(string line1, string line2, string barcode)
        {

            try
            {
                // A new document is built on every call, so printer name and handler never carry
                // over between labels.
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;
                // The handler never sets HasMorePages, so it stays at its default false and
                // exactly one page is printed.
                pd.PrintPage += (sender, e) =>
                {



                    String printFont = "Consolas";
                    float fontHeight = 11;
                    Font font = new Font(printFont, fontHeight, System.Drawing.FontStyle.Bold);
                    PointF printPoint = new PointF();
                    float lineHeight = 30;
                    printPoint.X = 8;
                    printPoint.Y = 60;
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;

                    // Y is advanced before the first draw, so the lines land at 90 and 120 rather
                    // than 60 and 90.
                    printPoint.Y += lineHeight;
                    e.Graphics.DrawString(line1, font, Brushes.Black, printPoint);


                    printPoint.Y += lineHeight;
                    e.Graphics.DrawString(line2, font, Brushes.Black, printPoint);

                    BarcodeLib.Barcode barcodeDraw = new BarcodeLib.Barcode();
                    QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                    // ECC level H is the highest QR error-correction level, so a partly smudged
                    // code can still be read.
                    QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(barcode, QRCoder.QRCodeGenerator.ECCLevel.H);
                    QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                    // One pixel per module with quiet zones gives a tiny bitmap, which DrawImage
                    // then stretches to the 100 by 100 rectangle.
                    Bitmap bitmapBarcode = qrCode.GetGraphic(1, Color.Black, Color.White, true);
                    // After the two lines Y is 120, so this step places the QR code's top edge at
                    // 150.
                    printPoint.Y += lineHeight;

                    printPoint.X = 8;
                    // With the default printer page unit of hundredths of an inch, the 100 by 100
                    // rectangle at (8, 150) is a one-inch square.
                    Rectangle imageRect = new Rectangle((int)printPoint.X, (int)printPoint.Y, 100, 100);

                    e.Graphics.DrawImage(bitmapBarcode, imageRect);
                };

                // Print raises PrintPage on this thread and returns after the page is spooled;
                // exceptions from the handler reach the catch below.
                pd.Print();

            }
            catch (Exception ex)
            {
                // The error is logged and shown in a modal dialog, but it is not rethrown, so the
                // caller cannot tell whether printing succeeded.
                GlobalInfo.WriteLog("PrintWeightLabel1QROld", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }

        }

        /// <summary>
        /// Centres both text lines and the QR code horizontally on the page, using the page width
        /// and a centre-aligned StringFormat.
        /// </summary>
        public void PrintWeightLabel1QRWorkingVersion(string line1, string line2, string barcode)
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

                // Each time the handler runs, it rebuilds the font, format and QR bitmap from the
                // captured arguments.
                pd.PrintPage += (sender, e) =>
                {
                    string printFont = "Consolas";
                    float fontHeight = 11;
                    int lineHeight = 30;

                    // Get page dimensions
                    float pageWidth = e.PageBounds.Width;
                    float pageHeight = e.PageBounds.Height;

                    // Center alignment for text
                    using (Font font = new Font(printFont, fontHeight, System.Drawing.FontStyle.Bold))
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        // Starting position
                        float centerX = pageWidth / 2;
                        // With LineAlignment set to Center, each y value is the vertical middle of
                        // the text, so line1 is centred on y 60 and line2 on y 90.
                        float currentY = 60;

                        // Print lines
                        e.Graphics.DrawString(line1, font, Brushes.Black, new PointF(centerX, currentY), sf);
                        currentY += lineHeight;
                        e.Graphics.DrawString(line2, font, Brushes.Black, new PointF(centerX, currentY), sf);
                        // After both lines currentY is 120, which becomes the top edge of the QR
                        // code.
                        currentY += lineHeight;

                        // Generate QR code
                        QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                        QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(barcode, QRCoder.QRCodeGenerator.ECCLevel.H);
                        // Five pixels per module gives a larger source bitmap than one pixel per
                        // module, so it is scaled down rather than up into the 100-unit square.
                        QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                        using Bitmap bitmapBarcode = qrCode.GetGraphic(5, Color.Black, Color.White, true);

                        // Get QR code size
                        int qrSize = 100;
                        // For a page 300 units wide, qrX is (300 - 100) / 2 = 100, so the square
                        // spans 100 to 200.
                        float qrX = (pageWidth - qrSize) / 2;  // Center horizontally
                        float qrY = currentY;

                        // Draw QR code
                        e.Graphics.DrawImage(bitmapBarcode, new RectangleF(qrX, qrY, qrSize, qrSize));
                    }
                };

                // Printing runs synchronously; the using blocks inside the handler dispose the
                // font, format and bitmap after each page.
                pd.Print();
            }
            catch (Exception ex)
            {
                // Same log-and-dialog handling as the other label methods, with this method's name
                // as the log source.
                GlobalInfo.WriteLog("PrintWeightLabel1QRWorkingVersion", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }
        }

        /// <summary>
        /// Like the centred variant, but it also centres the block of two text lines and the QR
        /// code vertically on the page.
        /// </summary>
        public void PrintWeightLabel1QRX(string line1, string line2, string barcode)
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

                pd.PrintPage += (sender, e) =>
                {
                    string printFont = "Consolas";
                    float fontHeight = 11;
                    int lineHeight = 30;

                    // Get page dimensions
                    float pageWidth = e.PageBounds.Width;
                    // Page height is read from PageBounds here, so vertical centring follows the
                    // printer's reported page size.
                    float pageHeight = e.PageBounds.Height;

                    using (Font font = new Font(printFont, fontHeight, System.Drawing.FontStyle.Bold))
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        // Calculate total content height (text + QR)
                        float qrSize = 100;
                        // Two 30-unit lines plus the 100-unit QR code plus 20 padding gives
                        // contentHeight 180.
                        float contentHeight = lineHeight * 2 + qrSize + 20; // 2 lines + QR + padding
                        // On a page 400 units high, startY is (400 - 180) / 2 = 110; on a page
                        // shorter than 180 it goes negative and is reset below.
                        float startY = (pageHeight - contentHeight) / 2; // Center vertically

                        // Ensure we don't go out of bounds
                        if (startY < 0) startY = 20; // Minimum margin

                        // Center alignment for text
                        float centerX = pageWidth / 2;
                        // Text uses vertical centre alignment, so the first line is centred on
                        // startY and half its height sits above that point.
                        float currentY = startY;

                        // Print text lines
                        e.Graphics.DrawString(line1, font, Brushes.Black, new PointF(centerX, currentY), sf);
                        // Line2 is centred 30 units below line1.
                        currentY += lineHeight;
                        e.Graphics.DrawString(line2, font, Brushes.Black, new PointF(centerX, currentY), sf);
                        // The extra 10 makes the QR code start 40 units below line2's centre; for
                        // startY 110, the QR top is at 180.
                        currentY += lineHeight + 10; // Extra space before QR

                        // Generate QR code
                        QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                        QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(barcode, QRCoder.QRCodeGenerator.ECCLevel.H);
                        QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                        // Five pixels per module, later drawn into the fixed 100-unit square at
                        // qrX and qrY.
                        Bitmap bitmapBarcode = qrCode.GetGraphic(5, Color.Black, Color.White, true);

                        // Position QR code horizontally centered, vertically after text
                        float qrX = (pageWidth - qrSize) / 2;
                        // The QR top follows the text, so changing lineHeight or the extra 10
                        // moves the code as well.
                        float qrY = currentY;

                        // Draw QR code
                        e.Graphics.DrawImage(bitmapBarcode, new RectangleF(qrX, qrY, qrSize, qrSize));
                    }
                };

                // The page is spooled synchronously; a failure in the handler falls through to the
                // catch.
                pd.Print();
            }
            catch (Exception ex)
            {
                // Logs with this method's name and shows the message in a modal error dialog.
                GlobalInfo.WriteLog("PrintWeightLabel1QRX", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }
        }

        /// <summary>
        /// Sizes a QR code from the printer DPI and uses its height to centre the layout on a fixed
        /// 150-unit paper height, then draws two text lines and a Code 128 image from
        /// BarcodeService below them.
        /// </summary>
        public void PrintWeightLabel1QRLast(string line1, string line2, string barcode)
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                // The small printer name is used; the fixed 150 for paper height does not come
                // from the printer settings.
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

                // All drawing happens inside the nested using blocks, so the QR bitmap and Code
                // 128 image are disposed after each page.
                pd.PrintPage += (sender, e) =>
                {
                    string printFont = "Consolas";
                    float fontHeight = 11;

                    using (Font font = new Font(printFont, fontHeight, System.Drawing.FontStyle.Bold))
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        // Get page width
                        float pageWidth = e.PageBounds.Width;

                        // Paper height is always 150
                        float paperHeight = 150f;

                        // Calculate DPI-based sizes for better clarity
                        int qrSizePixels = (int)(1.4f * e.Graphics.DpiX);

                        // Create QR code data first to determine actual size
                        QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                        // The QR data is created before the bitmap, because its module count is
                        // needed to choose pixels per module.
                        QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(barcode, QRCoder.QRCodeGenerator.ECCLevel.H);

                        // Calculate appropriate pixels per module to achieve desired size
                        int moduleCount = qrCodeData.ModuleMatrix.Count;
                        // The target width is 1.4 inches in device pixels; at DpiX 203 that is
                        // 284, and with 29 modules per side this gives 284 / 29 = 9 pixels per
                        // module. The floor of 3 applies when the division gives less, for example
                        // with many modules or a low DPI.
                        int pixelsPerModule = Math.Max(3, qrSizePixels / moduleCount);

                        using QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                        // Quiet zones are included, so the bitmap is slightly larger than
                        // moduleCount times pixelsPerModule.
                        using (Bitmap bitmapBarcode = qrCode.GetGraphic(
                            pixelsPerModule: pixelsPerModule,
                            darkColor: Color.Black,
                            lightColor: Color.White,
                            drawQuietZones: true))
                        {
                            // Convert QR code size back to points for layout calculations
                            float qrHeightPoints = (bitmapBarcode.Height / e.Graphics.DpiY) * 100;

                            // Calculate vertical centering with QR code in points
                            float contentHeight = 30 + 40 + qrHeightPoints;
                            // The QR pixel height is converted to hundredths of an inch. A
                            // 261-pixel bitmap at 203 dpi is about 128.6, contentHeight is 30 + 40
                            // + 128.6 = 198.6, and startY is (150 - 198.6) / 2, which is negative
                            // and becomes 20.
                            float startY = (paperHeight - contentHeight) / 2;

                            // Ensure minimum top margin
                            if (startY < 0) startY = 20;

                            // Text positioning - centered horizontally
                            float textCenterX = pageWidth / 2;
                            // Horizontal centre for the text and for the Code 128 image drawn
                            // below it.
                            float currentY = startY;

                            // Use TextRenderingHint for better text rendering
                            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                            // Print text lines
                            e.Graphics.DrawString(line1, font, Brushes.Black,
                                new PointF(textCenterX, currentY), sf);
                            // Line2's centre sits 30 units below line1's centre.
                            currentY += 30;

                            e.Graphics.DrawString(line2, font, Brushes.Black,
                                new PointF(textCenterX, currentY), sf);
                            // The 40-unit step leaves room between the second line and the barcode
                            // image below.
                            currentY += 40;

                            // The Code 128 image is rendered wide at 480 so that downscaling to
                            // the label keeps the bars sharp; it is disposed when the block ends.
                            using (var barcode128 = BarcodeService.GenerateCode128WithText(
                                  barcode,
                                  width: 480, // high resolution for scaling
                                  height: 60,
                                  padding: 10,
                                  fontFamily: "Arial",
                                  barcodeFontSize: 10,
                                  textFontSize: 16,
                                  renderText: true,
                                  showBorder: true)) // optionally add border
                            {
                                // Calculate scale factor to fit width (285 points max)
                                float scaleFactor = Math.Min(285f / barcode128.Width, 1.0f);
                                // A 480-wide image gives scaleFactor 285 / 480 = 0.59375 and
                                // scaledWidth 285; images narrower than 285 keep scale 1.
                                int scaledWidth = (int)(barcode128.Width * scaleFactor);

                                // The left edge is the centre minus half the scaled width. The
                                // drawn height is fixed at 70 units whatever the scale, so the
                                // image's aspect ratio is not kept.
                                e.Graphics.DrawImage(barcode128, new Rectangle(
                                    (int)(textCenterX - scaledWidth / 2f),
                                    (int)currentY,
                                    scaledWidth,
                                    70));
                            }
                        }
                    }
                };

                // Synchronous print; exceptions from the handler or from barcode generation reach
                // the catch below.
                pd.Print();
            }
            catch (Exception ex)
            {
                // Logs with this method's name and reports the message in a modal dialog.
                GlobalInfo.WriteLog("PrintWeightLabel1QRLast", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }
        }

        /// <summary>
        /// Draws two centred text lines and a Code 128 image with human-readable text, vertically
        /// centred on a fixed 150-unit paper height, with smoothing off so the bars stay crisp.
        /// </summary>
        public void PrintWeightLabel1QROK(string line1, string line2, string barcode)
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                // The small printer is used; only its page width enters the layout.
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

                pd.PrintPage += (sender, e) =>
                {
                    string printFont = "Consolas";
                    float fontHeight = 11;

                    // Paper height is always 150
                    float paperHeight = 150f;

                    // The font and format are disposed at the end of each page.
                    using (Font font = new Font(printFont, fontHeight, System.Drawing.FontStyle.Bold))
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        // Get page width only (we don't need page height since we're using fixed 150 for layout)
                        float pageWidth = e.PageBounds.Width;

                        // Create a high-resolution 1D barcode using BarcodeService
                        // Pass a reasonably large width (e.g., 320 px) to ensure crisp scaling later
                        using (var barcodeImage = BarcodeService.GenerateCode128WithText(
                             barcode,
                             width: 320, // high resolution for scaling
                             height: 60,
                             padding: 10,
                             fontFamily: "Arial",
                             barcodeFontSize: 8,
                             textFontSize: 10,
                             renderText: true,
                             showBorder: true)) // optionally add border
                        {
                            // Convert barcode pixel dimensions to points for layout calculation
                            float barcodeWidthPoints = barcodeImage.Width / e.Graphics.DpiX * 150;   // approximate conversion
                            // Width and height use different conversion factors (150 and 100), so
                            // the image is drawn wider relative to its height than its pixel
                            // ratio. A 320-pixel width at 203 dpi gives about 236.5 units; a
                            // 60-pixel height gives about 29.6.
                            float barcodeHeightPoints = barcodeImage.Height / e.Graphics.DpiY * 100;

                            // Calculate vertical centering using fixed paper height (150)
                            float contentHeight = 30 + 40 + barcodeHeightPoints; // line spacing + barcode
                            // With a 29.6-unit image, contentHeight is 99.6 and startY is (150 -
                            // 99.6) / 2, about 25.2.
                            float startY = (paperHeight - contentHeight) / 2;

                            // Ensure minimum top margin
                            if (startY < 0) startY = 20;

                            // Both the text and the barcode are centred on half the page width.
                            float textCenterX = pageWidth / 2;
                            // Text is vertically centred on currentY, so line1's middle sits at
                            // startY.
                            float currentY = startY;

                            // Use TextRenderingHint for better text rendering
                            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                            // Print text lines
                            e.Graphics.DrawString(line1, font, Brushes.Black, new PointF(textCenterX, currentY), sf);
                            // Line2's centre follows 30 units below line1's centre.
                            currentY += 30;
                            e.Graphics.DrawString(line2, font, Brushes.Black, new PointF(textCenterX, currentY), sf);
                            // The barcode's top edge is 40 units below line2's centre.
                            currentY += 40;

                            // Draw barcode without smoothing
                            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                            // Nearest-neighbour sampling keeps bar edges hard when the bitmap is
                            // rescaled; blending would grey the edges and can hurt scanning.
                            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                            // SourceCopy writes image pixels as they are, without blending them
                            // with what is already on the page.
                            e.Graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;

                            // Center barcode horizontally
                            float barcodeX = (pageWidth - barcodeWidthPoints) / 2;

                            // The destination rectangle is in page units while the source
                            // rectangle is the whole bitmap in pixels, which is what scales the
                            // image to the computed size.
                            e.Graphics.DrawImage(barcodeImage,
                                new RectangleF(barcodeX, currentY, barcodeWidthPoints, barcodeHeightPoints),
                                new RectangleF(0, 0, barcodeImage.Width, barcodeImage.Height),
                                GraphicsUnit.Pixel);
                        }
                    }
                };

                // Printing runs synchronously on the caller's thread.
                pd.Print();
            }
            catch (Exception ex)
            {
                // Logs with this method's name and shows a modal dialog; the exception is not
                // rethrown.
                GlobalInfo.WriteLog("PrintWeightLabel1QROK", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }
        }
        #endregion

        #region Print Label


        /// <summary>
        /// Prints a label on the label printer, using a custom paper size from the configured label
        /// width and height: a dot-padded first line and a second line at the top, with a scaled
        /// Code 128 image below them.
        /// </summary>
        public void PrintBarcodeAndPriceLabelX(string line1, string line2, string barcode)
        {
            // Helper function to convert MM to hundredths of an inch
            int MmToHU_Int(float mm) => (int)(mm * (100f / 25.4f));

            // ===== SHARED CONTEXT =====
            Bitmap preRenderedBarcode = null;
            // Label width and height are in millimetres; only the width is clamped below.
            float pageWidthMM = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            float pageHeightMM = GlobalInfo.CompanyInfo.Computer.LabelHeight;

            try
            {
                // The width is clamped to 50 to 100 mm, so 40 becomes 50 and 120 becomes 100; the
                // height is used as configured.
                pageWidthMM = Math.Max(50f, Math.Min(100f, pageWidthMM));
                // MmToHU_Int multiplies by 100 / 25.4 and truncates, so 62 mm gives 244.09, stored
                // as 244 hundredths of an inch.
                int paperWidthHU = MmToHU_Int((float)pageWidthMM);
                int paperHeightHU = MmToHU_Int((float)pageHeightMM);
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.LabelPrinter;
                // The paper name shows the sizes with at most one decimal, for example
                // "Label_62x40mm".
                var paperSizeCustom = new PaperSize($"Label_{pageWidthMM:0.#}x{pageHeightMM:0.#}mm", paperWidthHU, paperHeightHU);
                pd.DefaultPageSettings.PaperSize = paperSizeCustom;
                pd.DefaultPageSettings.Landscape = false;
                // Zero margins with OriginAtMargins put the drawing origin at the page's top-left
                // corner.
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.OriginAtMargins = true;

                pd.PrintPage += (sender, e) =>
                {
                    // PageBounds is in hundredths of an inch, the same unit as the Display page
                    // unit set below for printers, so drawing coordinates match these bounds.
                    float rectangleWidth = e.PageBounds.Width;
                    float rectangleHeight = e.PageBounds.Height;


                    float x = 4;
                    float y = 4;

                    // Display on a printer graphics means hundredths of an inch, so every fixed
                    // coordinate below is in that unit.
                    e.Graphics.PageUnit = GraphicsUnit.Display;



                    // --- 1. PRINT TEXT (UPPERMOST POSITION) ---

                    float BOLD_TEXT_font_sizeL2 = 8.5f;
                    Font font = new Font(GlobalConstants.LABEL_FONT_NAME, BOLD_TEXT_font_sizeL2, System.Drawing.FontStyle.Bold);
                    int w = 7;
                    // Line1 is left-padded with dots to 7 characters, so "12.5" becomes "...12.5";
                    // empty input gives seven spaces, and longer text is left unchanged.
                    string l1 = string.IsNullOrEmpty(line1) ? "".PadLeft(w) : "" + line1.PadLeft(w, '.');
                    string l2 = string.IsNullOrEmpty(line2) ? "" : line2;
                    // Line1 starts at (4, 4) and line2 at x 60 on the same baseline, so a line1
                    // wider than 56 units runs into line2.
                    e.Graphics.DrawString(l1, font, Brushes.Black, x, y, new StringFormat());
                    e.Graphics.DrawString(l2, font, Brushes.Black, 60, y, new StringFormat());

                    // The closure keeps the generated image across pages, so it is built only the
                    // first time the handler runs.
                    if (preRenderedBarcode == null)
                    {
                        preRenderedBarcode = BarcodeService.GenerateCode128WithText(
                             barcode,
                             width: 320, // high resolution for scaling
                             height: 60,
                             padding: 10,
                             fontFamily: "Arial",
                             barcodeFontSize: 8,
                             textFontSize: 10,
                             renderText: true,
                             showBorder: true);

                    }

                    // Barcode dimensions in points
                    float barcodeWidthPoints = 28;
                    // These 28 by 9 units are a base size that the scale below multiplies, not the
                    // image's real pixel size.
                    float barcodeHeightPoints = 9;

                    // Scale to fit page while maintaining aspect ratio
                    float scale = Math.Min(rectangleWidth / barcodeWidthPoints, rectangleHeight / barcodeHeightPoints);


                    // With scale 7 the drawn image is 196 units wide and 63 high.
                    float scaledWidth = barcodeWidthPoints * scale;
                    float scaledHeight = barcodeHeightPoints * scale;

                    // The chained assignment also overwrites x and y, so the barcode starts at
                    // (15, 30).
                    float barcodeX = x = 15;

                    float barcodeY = y = 30;

                    // Draw barcode bitmap scaled to desired size
                    e.Graphics.DrawImage(preRenderedBarcode, new RectangleF(barcodeX, barcodeY, scaledWidth, scaledHeight));

                    // Setting this to false ends the job after the first page.
                    e.HasMorePages = false;
                };

                // Synchronous print to the configured label printer.
                pd.Print();
            }


            catch (Exception ex)
            {
                // Logs with this method's name and shows the message in a modal error dialog.
                GlobalInfo.WriteLog("PrintBarcodeAndPriceLabelX", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }


        }



        /// <summary>
        /// Like the label method above, but the two text lines are drawn into a separate bitmap at
        /// a small font size, rotated 90 degrees, and placed on the label beside the scaled Code
        /// 128 image.
        /// </summary>
        public void PrintBarcodeAndPriceLabel_(string line1, string line2, string barcode)
        {
            // Helper function to convert MM to hundredths of an inch
            int MmToHU_Int(float mm) => (int)(mm * (100f / 25.4f));

            // ===== SHARED CONTEXT =====
            Bitmap preRenderedBarcode = null;
            // Label dimensions in millimetres; the width is clamped to 50 to 100 mm inside the try
            // block.
            float pageWidthMM = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            float pageHeightMM = GlobalInfo.CompanyInfo.Computer.LabelHeight;

            try
            {
                // A clamped width such as 100 mm becomes 393 hundredths of an inch through the
                // conversion below.
                pageWidthMM = Math.Max(50f, Math.Min(100f, pageWidthMM));
                int paperWidthHU = MmToHU_Int((float)pageWidthMM);
                int paperHeightHU = MmToHU_Int((float)pageHeightMM);
                // Targets the label printer rather than the small receipt printer used by the
                // weight-label methods.
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.LabelPrinter;
                var paperSizeCustom = new PaperSize($"Label_{pageWidthMM:0.#}x{pageHeightMM:0.#}mm", paperWidthHU, paperHeightHU);
                pd.DefaultPageSettings.PaperSize = paperSizeCustom;
                pd.DefaultPageSettings.Landscape = false;
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // OriginAtMargins with zero margins keeps the page origin at the label corner.
                pd.OriginAtMargins = true;

                pd.PrintPage += (sender, e) =>
                { // Define the destination rectangle that the label (including rotated line 2) will occupy
                    // The page size in hundredths of an inch drives the barcode scale below.
                    float rectangleWidth = e.PageBounds.Width;
                    float rectangleHeight = e.PageBounds.Height;


                    float x = 4;
                    float y = 4;

                    // Page coordinates below are in hundredths of an inch.
                    e.Graphics.PageUnit = GraphicsUnit.Display;



                    // --- 1. PRINT TEXT BOLD (UPPERMOST POSITION) ---
                    float BOLD_TEXT_font_sizeL = 14;
                    // This 8.5 pt font is used only for measuring; the text is drawn with font2.
                    float BOLD_TEXT_font_sizeL2 = 8.5f;
                    Font font = new Font(GlobalConstants.LABEL_FONT_NAME, BOLD_TEXT_font_sizeL2, System.Drawing.FontStyle.Bold);

                    // The barcode uses smaller fonts and no border, compared with the method
                    // above.
                    if (preRenderedBarcode == null)
                    {
                        preRenderedBarcode = BarcodeService.GenerateCode128WithText(
                            barcode,
                            width: 320, // high resolution for scaling
                            height: 60,
                            padding: 10,
                            fontFamily: "Arial",
                            barcodeFontSize: 6,
                            textFontSize: 8,
                            renderText: true,
                            showBorder: false);
                    }

                    // Prepare to draw
                    SizeF s1 = e.Graphics.MeasureString(line1, font);
                    // Measuring on the page graphics gives sizes in the current page unit,
                    // hundredths of an inch.
                    SizeF s2 = e.Graphics.MeasureString(line2, font);

                    // Determine width = sum of both strings
                    int imgW = (int)(s1.Width + s2.Width);
                    // The bitmap height is the taller of the two measured heights, rounded up so
                    // no row of glyphs is cut off.
                    int imgH = (int)Math.Ceiling(Math.Max(s1.Height, s2.Height));

                    // 14 / 4 gives a 3.5 pt font, much smaller than the 8.5 pt font used to size
                    // the bitmap.
                    float BOLD_TEXT_font_sizeL3 = BOLD_TEXT_font_sizeL / 4f;

                    Font font2 = new Font(GlobalConstants.LABEL_FONT_NAME, BOLD_TEXT_font_sizeL3, System.Drawing.FontStyle.Bold);

                    int w = 6;
                    // Line1 is left-padded with dots to 6 characters; empty input becomes six
                    // spaces.
                    string l11 = string.IsNullOrEmpty(line1) ? "".PadLeft(w) : "" + line1.PadLeft(w, '.');
                    string l22 = string.IsNullOrEmpty(line2) ? "" : "" + line2;

                    // Create the bitmap with transparent background
                    using (Bitmap bmp = new Bitmap(imgW, imgH, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // Line2 is drawn 15 pixels from the left edge of the bitmap, on the same
                        // row as line1.
                        float oriMarL = 15;
                        // After rotation, the bitmap is placed 60 units from the left and 30 from
                        // the top of the page.
                        float oriMarR = 60;

                        // A transparent background lets only the glyphs cover whatever is already
                        // on the page.
                        g.Clear(Color.Transparent);
                        // ClearType hinting applies only to drawing on this bitmap, not to the
                        // page graphics.
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        g.DrawString(l11, font2, Brushes.Black, 0, 0, new StringFormat());
                        g.DrawString(l22, font2, Brushes.Black, oriMarL, 0, new StringFormat());

                        // Rotate the bitmap 90° clockwise
                        bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);

                        // Draw the rotated bitmap onto the real page
                        e.Graphics.DrawImage(bmp, oriMarR, 30);
                    }



                    // The 28 by 8 base makes the height term in the scale slightly larger than the
                    // 28 by 9 base above.
                    float barcodeWidthPoints = 28;
                    float barcodeHeightPoints = (float)8.0;

                    // Scale to fit page while maintaining aspect ratio
                    float scale = Math.Min(rectangleWidth / barcodeWidthPoints, rectangleHeight / barcodeHeightPoints);


                    // For a 196 by 157 page, scale is min(7, 19.6) = 7, giving 196 by 56.
                    float scaledWidth = barcodeWidthPoints * scale;
                    float scaledHeight = barcodeHeightPoints * scale;

                    // The chained assignment also sets x and y; the barcode's top-left is (15,
                    // 30).
                    float barcodeX = x = 15;

                    float barcodeY = y = 30;

                    // Draw barcode bitmap scaled to desired size
                    e.Graphics.DrawImage(preRenderedBarcode, new RectangleF(barcodeX, barcodeY, scaledWidth, scaledHeight));

                    // Single page only.
                    e.HasMorePages = false;
                };

                // Synchronous print; errors go to the catch below.
                pd.Print();
            }


            catch (Exception ex)
            {
                // Logs with this method's name and shows a modal dialog.
                GlobalInfo.WriteLog("PrintBarcodeAndPriceLabel_", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }


        }
        /// <summary>
        /// Prints a label with the two text lines rotated 90 degrees beside a scaled Code 128
        /// image, using a timed print through TryPrintAsync. Because it is async void, callers
        /// cannot await it or see when it finishes.
        /// </summary>
        public async void PrintBarcodeAndPriceLabel(string line1, string line2, string barcode)
        {
            // Helper function to convert MM to hundredths of an inch
            int MmToHU_Int(float mm) => (int)(mm * (100f / 25.4f));

            // ===== SHARED CONTEXT =====
            Bitmap preRenderedBarcode = null;
            // Millimetre label sizes from configuration; only the width is clamped.
            float pageWidthMM = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            float pageHeightMM = GlobalInfo.CompanyInfo.Computer.LabelHeight;

            try
            {
                // The width is limited to 50 to 100 mm; the height is used as configured.
                pageWidthMM = Math.Max(50f, Math.Min(100f, pageWidthMM));

                // StandardPrintController prints without a progress dialog, and the printer name
                // is set through a nested object initializer.
                PrintDocument pd = new PrintDocument
                {
                    PrintController = new StandardPrintController(),
                    PrinterSettings = { PrinterName = GlobalInfo.CompanyInfo.LabelPrinter }
                };

                // --- 1. SET PAGE SETTINGS ---

                var paperWidthHU = MmToHU_Int((float)pageWidthMM);   // width in HU
                // For a 40 mm height, 40 × 100 / 25.4 = 157.48, truncated to 157.
                var paperHeightHU = MmToHU_Int((float)pageHeightMM);  // height in HU
                // The paper name includes both sizes, for example "Label_62x40mm".
                var paperSizeCustom = new PaperSize($"Label_{pageWidthMM:0.#}x{pageHeightMM:0.#}mm", paperWidthHU, paperHeightHU);
                pd.DefaultPageSettings.PaperSize = paperSizeCustom;
                pd.DefaultPageSettings.Landscape = false;
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // Zero margins plus OriginAtMargins place the origin at the label's top-left
                // corner.
                pd.OriginAtMargins = true;
                // The handler shares preRenderedBarcode with the method through the closure.
                pd.PrintPage += (sender, e) =>
                {
                    // Define the destination rectangle that the label (including rotated line 2) will occupy
                    float rectangleWidth = e.PageBounds.Width;
                    // Page bounds in hundredths of an inch feed the barcode scale.
                    float rectangleHeight = e.PageBounds.Height;

                    float x = 4;
                    float y = 4;

                    // On a printer, Display units are hundredths of an inch.
                    e.Graphics.PageUnit = GraphicsUnit.Display;

                    // --- 1. PRINT TEXT BOLD (UPPERMOST POSITION) ---
                    float BOLD_TEXT_font_sizeL2 = 8.5f;
                    using Font font = new Font(GlobalConstants.LABEL_FONT_NAME, BOLD_TEXT_font_sizeL2, System.Drawing.FontStyle.Bold);

                    // The image is built on first use and, because it is disposed and reset at the
                    // end of the handler, built again for any later page.
                    if (preRenderedBarcode == null)
                    {
                        preRenderedBarcode = BarcodeService.GenerateCode128WithText(
                            barcode,
                            width: 320, // high resolution for scaling
                            height: 60,
                            padding: 10,
                            fontFamily: "Arial",
                            barcodeFontSize: 6,
                            textFontSize: 8,
                            renderText: true,
                            showBorder: false);
                    }

                    // Prepare to draw
                    SizeF s1 = e.Graphics.MeasureString(line1, font);
                    // Both strings are measured with the same font used to draw them, so the
                    // bitmap fits the text.
                    SizeF s2 = e.Graphics.MeasureString(line2, font);

                    // Determine width = both strings plus the gap between them
                    int imgW = (int)Math.Ceiling(s1.Width + 15 + s2.Width);
                    // The width adds the same 15-unit gap used when placing line2; for widths 30.2
                    // and 40.1 it is ceil(85.3) = 86.
                    int imgH = (int)Math.Ceiling(Math.Max(s1.Height, s2.Height));

                    using (Bitmap bmp = new Bitmap(imgW, imgH, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        float oriMarL = 15;
                        // After rotation, the text bitmap's top-left sits at (60, 30) on the page.
                        float oriMarR = 60;

                        //Weight
                        g.Clear(Color.Transparent);
                        // Text on the bitmap uses ClearType grid fitting.
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                        // Draw both strings onto bitmap
                        g.DrawString(line1, font, Brushes.Black, 0, 0);
                        // Line2 starts right after line1's measured width plus the 15-unit gap,
                        // matching the width reserved in imgW.
                        g.DrawString(line2, font, Brushes.Black, s1.Width + oriMarL, 0);

                        // Rotate the bitmap 90° clockwise
                        bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);

                        // Draw the rotated bitmap onto the real page
                        e.Graphics.DrawImage(bmp, oriMarR, 30);
                    }



                    float barcodeWidthPoints = 28;
                    float barcodeHeightPoints = (float)8.0;

                    // Scale to fit page while maintaining aspect ratio
                    float scale = Math.Min(rectangleWidth / barcodeWidthPoints, rectangleHeight / barcodeHeightPoints);


                    // For a 196 by 157 page, scale is 7, so the barcode is drawn 196 by 56.
                    float scaledWidth = barcodeWidthPoints * scale;
                    float scaledHeight = barcodeHeightPoints * scale;

                    // x and y are overwritten by the chained assignment, so the barcode sits at
                    // (15, 30).
                    float barcodeX = x = 15;

                    float barcodeY = y = 30;

                    // Draw barcode bitmap scaled to desired size
                    e.Graphics.DrawImage(preRenderedBarcode, new RectangleF(barcodeX, barcodeY, scaledWidth, scaledHeight));

                    // Disposing here frees the bitmap as soon as it has been drawn; resetting it
                    // to null makes any later run regenerate it.
                    preRenderedBarcode.Dispose();
                    preRenderedBarcode = null;

                    // The job ends after this page.
                    e.HasMorePages = false;
                };

                // TryPrintAsync gets five seconds; when it returns false, only a log entry tagged
                // "Print80Kitchen" is written and no dialog is shown.
                if (!await TryPrintAsync(pd, TimeSpan.FromSeconds(5)))
                {
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                        $"Print timed out on. Assuming offline/hung driver.");
                }
            }


            catch (Exception ex)
            {
                // Exceptions from setup or from the awaited print are logged and shown in a modal
                // dialog.
                GlobalInfo.WriteLog("PrintBarcodeAndPriceLabel", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }


        }

        /// <summary>
        /// Prints only the scaled Code 128 image on the configured label paper; the text arguments
        /// are accepted but not drawn.
        /// </summary>
        public void PrintBarcodeAndPriceLabelxxxx(string line1, string line2, string barcode)
        {

            // Helper function to convert MM to hundredths of an inch
            int MmToHU_Int(float mm) => (int)(mm * (100f / 25.4f));

            // ===== SHARED CONTEXT =====
            Bitmap preRenderedBarcode = null;
            float pageWidthMM = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            float pageHeightMM = GlobalInfo.CompanyInfo.Computer.LabelHeight;

            try
            {
                // Width is clamped to 50 to 100 mm before conversion to hundredths of an inch.
                pageWidthMM = Math.Max(50f, Math.Min(100f, pageWidthMM));
                int paperWidthHU = MmToHU_Int((float)pageWidthMM);
                int paperHeightHU = MmToHU_Int((float)pageHeightMM);
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.LabelPrinter;
                var paperSizeCustom = new PaperSize($"Label_{pageWidthMM:0.#}x{pageHeightMM:0.#}mm", paperWidthHU, paperHeightHU);
                pd.DefaultPageSettings.PaperSize = paperSizeCustom;
                pd.DefaultPageSettings.Landscape = false;
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // Zero margins with OriginAtMargins place the origin at the label corner.
                pd.OriginAtMargins = true;

                pd.PrintPage += (sender, e) =>
                {
                    // Page bounds in hundredths of an inch drive the scale below.
                    float rectangleWidth = e.PageBounds.Width;
                    float rectangleHeight = e.PageBounds.Height;


                    float x = 4;
                    float y = 4;

                    e.Graphics.PageUnit = GraphicsUnit.Display;


                    // Built on the first page and kept in the closure for any later page.
                    if (preRenderedBarcode == null)
                    {
                        preRenderedBarcode = BarcodeService.GenerateCode128WithText(
                             barcode,
                             width: 320, // high resolution for scaling
                             height: 60,
                             padding: 10,
                             fontFamily: "Arial",
                             barcodeFontSize: 6,
                             textFontSize: 8,
                             renderText: true,
                             showBorder: false);
                    }



                    float barcodeWidthPoints = 28;
                    // The base size 28 by 8 is multiplied by the fit scale below.
                    float barcodeHeightPoints = (float)8.0;

                    // Scale to fit page while maintaining aspect ratio
                    float scale = Math.Min(rectangleWidth / barcodeWidthPoints, rectangleHeight / barcodeHeightPoints);


                    // On a 196 by 157 page, scale 7 gives 196 by 56.
                    float scaledWidth = barcodeWidthPoints * scale;
                    float scaledHeight = barcodeHeightPoints * scale;

                    // The barcode is placed at (15, 30), and x and y are overwritten with these
                    // values.
                    float barcodeX = x = 15;

                    float barcodeY = y = 30;

                    // Draw barcode bitmap scaled to desired size
                    e.Graphics.DrawImage(preRenderedBarcode, new RectangleF(barcodeX, barcodeY, scaledWidth, scaledHeight));

                    // Exactly one page.
                    e.HasMorePages = false;
                };


                // Synchronous print to the label printer.
                pd.Print();
            }


            catch (Exception ex)
            {
                // Logs with this method's name and shows a modal error dialog.
                GlobalInfo.WriteLog("PrintBarcodeAndPriceLabelxxxx", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }


        }


        /// <summary>
        /// Prints a text string on the small printer
        /// </summary>
        public async System.Threading.Tasks.Task PrintString(string data)
        {
            try
            {
                // Null, empty or whitespace-only data returns before any printer work is done.
                if (string.IsNullOrWhiteSpace(data)) return;


                // StandardPrintController prints without showing a progress dialog.
                var printDocument80 = new PrintDocument
                {
                    PrintController = new StandardPrintController()
                };

                // Output goes to the small printer configured for the company.
                printDocument80.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

                printDocument80.PrintPage += (sender, e) =>
                {
                    String printFont = "Consolas";
                    float fontHeight = 11;
                    int lineHeight = 30;
                    PointF printPoint = new PointF();

                    Font printBigFont = new Font(printFont, 15);
                    Font printFontL = new Font(printFont, fontHeight, System.Drawing.FontStyle.Bold);


                    printPoint.X = 8;
                    printPoint.Y = 60;



                    // The text starts at (8, 90) after the 30-unit step from 60.
                    printPoint.Y += lineHeight;
                    // DrawString at a point does not wrap, but newline characters in data do start
                    // new lines, so multi-line receipt text prints as it is laid out.
                    e.Graphics.DrawString(data, printFontL, Brushes.Black, printPoint);



                };
                // Start async print with 3-second watchdog
                if (!await TryPrintAsync(printDocument80, TimeSpan.FromSeconds(3)))
                {
                    // TryPrintAsync gets three seconds; on false, the printer name is logged and
                    // nothing is shown to the user.
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                        $"Print timed out on '{printDocument80.PrinterSettings.PrinterName}'. Assuming offline/hung driver.");
                }


            }
            catch (Exception ex)
            {
                // Any exception is logged under the tag "Print_Z" and shown in a modal dialog.
                GlobalInfo.WriteLog("Print_Z", "PrintServices", ex.Message);
                MessageBoxCustom mb = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                mb.ShowDialog();
            }


        }


        #endregion

        #region Simulator00

        /// <summary>
        /// Builds plain receipt text from a payment-terminal JSON result. It reads fields
        /// tolerantly (absent means empty or zero), converts cent amounts to currency, decides
        /// approval, and lays out 42-column lines. Invalid JSON makes JsonDocument.Parse throw, and
        /// this method does not catch it.
        /// </summary>
        public static string SwtichIOPrintFormatFormatJson(string json)
        {
            // The document is disposed at method end; all values are copied out as strings or
            // decimals before then.
            using var doc = JsonDocument.Parse(json);
            var r = doc.RootElement;

            // --- felter fra JSON ---
            var transactionId = Get(r, "TransactionId");
            // Get returns an empty string for absent fields, so missing data prints as an empty
            // value.
            var transactionType = Get(r, "TransactionType");
            var aid = Get(r, "Aid");
            var appLabel = Get(r, "AppLabel");
            var authCode = Get(r, "AuthCode");
            var brand = Get(r, "Brand");
            var merchantId = Get(r, "MerchantIdAcquirer");
            var terminalId = Get(r, "TerminalIdAcquirer");
            var pan = Get(r, "Pan");
            var panSeq = Get(r, "PanSequenceNumber");
            var seqNo = Get(r, "SequenceNumber");
            var cardEntry = Get(r, "CardInputType"); // CLESS / CHIP / MAG

            var responseCode = Get(r, "ResponseCode");
            var responseMsg = Get(r, "ResponseMessage");
            var refundId = Get(r, "RefundId");
            // FormatDate normalises parseable dates and passes other text through.
            var dateServer = FormatDate(Get(r, "DateTimeServer"));
            var dateTerminal = FormatDate(Get(r, "DateTimeTerminal"));

            // beløb (Int i 'cent' i din JSON)
            var amountCents = GetDecimal(r, "Amount");
            // GetDecimal gives 0 for absent or unparsable amounts, which also hides the optional
            // lines below.
            var tipCents = GetDecimal(r, "TipAmount");
            var cbCents = GetDecimal(r, "CashbackAmount");
            var surCents = GetDecimal(r, "Surcharge");

            // Cent amounts are divided by 100, so an Amount of 12550 becomes 125.50.
            var totalSaleDkk = (amountCents / 100m);               // som din gamle XML: Amount / 100
            var tipDkk = (tipCents / 100m);
            var cashbackDkk = (cbCents / 100m);
            var surDkk = (surCents / 100m);

            // “Sale” i din nuværende visning trak Surcharge og Tip fra:
            // salePurchase = (Amount - Surcharge - Tip)/100
            // DkkCashbackAmount = CashbackAmount/100 (separat)
            // Her følger jeg det: vis Sale (uafhængigt af Tip osv.):
            var saleDkk = totalSaleDkk - surDkk - tipDkk;

            // EMV response info
            var arc = ""; // AuthorisationResponseCode inde i EmvResponseData
            // ARC is read only when EmvResponseData is a JSON object; otherwise arc stays empty.
            if (r.TryGetProperty("EmvResponseData", out var emv) && emv.ValueKind == JsonValueKind.Object)
            {
                // The nested read uses the same tolerant Get, so a missing code leaves arc empty.
                arc = Get(emv, "AuthorisationResponseCode");
            }

            // “Approved”-status: hvis arc = "00" → approved (ellers check ResponseCode='OK')
            bool approved = string.Equals(arc, "00", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(responseCode, "OK", StringComparison.OrdinalIgnoreCase);

            // Entry method
            string entryPretty = cardEntry switch
            {
                "CLESS" => "CONTACTLESS",
                "CHIP" => "CHIP",
                "MAG" => "MAGSTRIPE",
                _ => cardEntry
            };

            // CVM-list (hvis tilgængelig)
            string cvmList = "";
            // The CVM list is built only when CvmTypeList is an array; JsonElement.GetString
            // throws for elements that are neither strings nor null.
            if (r.TryGetProperty("CvmTypeList", out var cvm) && cvm.ValueKind == JsonValueKind.Array)
            {
                var sb = new StringBuilder();
                foreach (var item in cvm.EnumerateArray())
                {
                    // A comma goes before every item except the first, for example
                    // "PIN,SIGNATURE".
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(item.GetString());
                }
                cvmList = sb.ToString();
            }

            // Kryptogrammer (EMV)
            var cid = Get(r, "Cid");
            // The cryptogram is printed under the "TC" label below, only when it is not empty.
            var cryptogram = Get(r, "AppCryptogram");

            // --- Byg tekst til ESC/POS printning ---
            var sb2 = new StringBuilder();
            // Line('=') gives 42 equals signs, the full receipt width.
            sb2.AppendLine(Line('='));
            // Center pads the header on the left only, up to the middle of the 42 columns.
            sb2.AppendLine(Center("DALVARIO Payment"));
            sb2.AppendLine(Line('='));
            sb2.AppendLine();

            var country = GlobalInfo.CountryLanguage;
            // The currency name comes from the country language table and falls back to "DKK" when
            // the value is null.
            string currency = country["CurrencyName"] ?? "DKK";

            // KV right-aligns each value at column 42.
            sb2.AppendLine(KV("Transaction type", transactionType));
            sb2.AppendLine(KV("Transaction ID", transactionId));
            sb2.AppendLine(Line('-'));

            sb2.AppendLine(KV("AID", aid));
            sb2.AppendLine(KV("Entry", entryPretty));
            // The CVM line appears only when the list is not empty.
            if (!string.IsNullOrWhiteSpace(cvmList)) sb2.AppendLine(KV("CVM", cvmList));

            // F2 formatting follows the current culture, so the decimal separator can be a comma
            // or a point.
            sb2.AppendLine(KV("Sale", $"{currency} {saleDkk:F2}"));
            // Tip, cashback and surcharge lines appear only when nonzero.
            if (tipDkk != 0m) sb2.AppendLine(KV("Tip", $"{currency} {tipDkk:F2}"));
            if (cashbackDkk != 0m) sb2.AppendLine(KV("Cashback", $"{currency} {cashbackDkk:F2}"));
            if (surDkk != 0m) sb2.AppendLine(KV("Surcharge", $"{currency} {surDkk:F2}"));
            // TOTAL is the full Amount, including tip and surcharge.
            sb2.AppendLine(KV("TOTAL", $"{currency} {totalSaleDkk:F2}"));

            sb2.AppendLine();
            sb2.AppendLine(KV("Auth code", authCode));
            // The EMV ARC, TC and CID lines are optional and skipped when empty.
            if (!string.IsNullOrWhiteSpace(arc)) sb2.AppendLine(KV("EMV ARC", arc));
            if (!string.IsNullOrWhiteSpace(cryptogram)) sb2.AppendLine(KV("TC", cryptogram));
            if (!string.IsNullOrWhiteSpace(cid)) sb2.AppendLine(KV("CID", cid));

            sb2.AppendLine();
            sb2.AppendLine(KV("Merchant ID", merchantId));
            sb2.AppendLine(KV("Terminal ID", terminalId));
            sb2.AppendLine(KV("Card", brand));
            sb2.AppendLine(KV("App label", appLabel));
            // The PAN is printed exactly as it appears in the JSON.
            sb2.AppendLine(KV("PAN", pan));
            // Sequence fields and the refund ID appear only when present.
            if (!string.IsNullOrWhiteSpace(panSeq)) sb2.AppendLine(KV("PAN Seq", panSeq));
            if (!string.IsNullOrWhiteSpace(seqNo)) sb2.AppendLine(KV("Sequence", seqNo));
            if (!string.IsNullOrWhiteSpace(refundId)) sb2.AppendLine(KV("Refund ID", refundId));

            sb2.AppendLine();
            sb2.AppendLine(Line('-'));
            // Any result other than approved prints as DECLINED, including a missing ARC together
            // with a missing or non-OK ResponseCode.
            sb2.AppendLine(KV("Response", approved ? "APPROVED" : "DECLINED"));
            sb2.AppendLine(Line('-'));

            // Lines are joined with Environment.NewLine by AppendLine.
            return sb2.ToString();


        }

        /// <summary>
        /// Receipt width in characters, shared by KV, Line and Center; it assumes a monospace font.
        /// </summary>
        private const int W = 42;

        // Brug monospace printerfont for korrekt stil
        private static string KV(string label, string value)
        {
            // Null labels or values are treated as empty strings, so KV never throws on missing
            // data.
            label ??= "";
            value ??= "";
            // "TOTAL" (5) and "DKK 125.50" (10) get 42 - 15 = 27 spaces, which puts the value's
            // last character in column 42.
            var space = W - label.Length - value.Length;
            // When label and value are too long, one space is kept and the line runs past 42
            // characters.
            if (space < 1) space = 1;
            return label + new string(' ', space) + value;
        }

        /// <summary>
        /// Strings come back unquoted; numbers, booleans, objects and arrays come back as their raw
        /// JSON text, JSON null gives an empty string, and an absent property gives an empty
        /// string.
        /// </summary>
        private static string Get(JsonElement r, string name)
            => r.TryGetProperty(name, out var p) ? (p.ValueKind == JsonValueKind.String ? p.GetString() ?? "" : p.ToString()) : "";

        /// <summary>
        /// A JSON number is read directly. A string is parsed with NumberStyles.Any in the
        /// invariant culture, so "12,550" reads as 12550. Anything else, including an absent
        /// property, gives 0.
        /// </summary>
        private static decimal GetDecimal(JsonElement r, string name)
            => r.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.Number && p.TryGetDecimal(out var d)
               ? d
               : (r.TryGetProperty(name, out var p2) && p2.ValueKind == JsonValueKind.String && decimal.TryParse(p2.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d2) ? d2 : 0m);

        /// <summary>
        /// Strings without a time zone are taken as local time.
        /// </summary>
        private static string FormatDate(string isoOrText)
        {
            // dato/format formodes at være allerede: dd-MM-yyyy HH:mm:ss
            if (string.IsNullOrWhiteSpace(isoOrText)) return "";
            // Simpelt fallback
            if (DateTime.TryParse(isoOrText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dt))
                return dt.ToString("dd-MM-yyyy HH:mm:ss");
            // Text that does not parse as a date is returned unchanged, so odd terminal formats
            // still print.
            return isoOrText;
        }

        /// <summary>
        /// A separator line of exactly W copies of the character.
        /// </summary>
        private static string Line(char c) => new string(c, W);

        private static string Center(string text)
        {
            // Text of 42 characters or more is cut to the first 42.
            if (text.Length >= W) return text.Substring(0, W);
            // Padding is only on the left and uses integer division: 16 characters give (42 - 16)
            // / 2 = 13 spaces.
            int pad = (W - text.Length) / 2;
            return new string(' ', pad) + text;
        }

        #endregion




    }

}
