/*
 * Holds the remaining receipt-printer routines and the layout helpers they share. They cover
 * kitchen slips printed one line per page, the Z report, payment-terminal receipts, FlatPay card
 * sections for printed and PDF receipts, and barcode weight labels. Each routine creates a
 * System.Drawing PrintDocument for a named printer and draws inside a PrintPage handler, advancing
 * a y coordinate row by row. WrapByWidth and DrawRightAndLeftText serve the kitchen slips here and
 * in the 80 mm kitchen chit. TryPrintAsync guards the kitchen and Z jobs with a timeout, while
 * terminal and label jobs call Print directly. Errors are logged through GlobalInfo.WriteLog and
 * most are also shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using System.Threading.Tasks;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.FlatPay;
using Pos_dk.Repository;
using Pos_dk.View;

namespace Pos_dk.Services.Print
{
    /// <summary>
    /// POS printer layout uses fixed X offsets and mixes fonts. We use SingleBitPerPixelGridFit
    /// for the whole kitchen slip so strokes stay consistent; margins are set to zero so the
    /// full 302pt strip matches measured text.
    /// </summary>
    public partial class PrintServices
    {
        /// <summary>
        /// 80mm kitchen slip: one <see cref="PrintDocument"/> per line, grouped by kitchen printer.
        /// </summary>
        public async Task Print80KitchenSeperatedItems(int BilagId, SupportedPrint supportedPrint)
        {
            // Uses the same loading, printer selection and line filtering as Print80Kitchen but
            // has no deleted, reprint or comment modes. Each remaining line becomes its own page
            // numbered "n / total" within its printer's group.
            try
            {
                var data = await GetInvoiceData(BilagId, supportedPrint, false);

                if (data == null)
                {
                    return;
                }

                // Returns only when the line list exists and every line is already printed; a null
                // list does not return here.
                if (data.Lines?.Where(x => !x.IsPrinted).Count() == 0)
                {
                    return;
                }

                // The header text overrides the caller's choice between invoice and order mapping.
                if (data.Header.InvoiceOrOrder == "Invoice")
                {
                    supportedPrint = SupportedPrint.Invoice;
                }
                else
                {
                    supportedPrint = SupportedPrint.Order;
                }

                var Id = data.Header.Id;

                List<ItemKitchenPrinterModel> kitchenPrinterOrderItems;
                if (supportedPrint == SupportedPrint.Invoice)
                {
                    kitchenPrinterOrderItems = await _getData.KitchenPrinterInvoiceItemsAsync(Id);
                }
                else
                {
                    kitchenPrinterOrderItems = await _getData.KitchenPrinterOrderItemsAsync(Id);
                }

                var printers = kitchenPrinterOrderItems.Select(x => x.Printer).Distinct().ToList();

                // Filter out lines with negative prices and excluded items
                var lines = data.Lines
                    .Where(x => x.DecimalPriceAsIs >= 0 && !excludedItems.Contains(x.ItemNumber))
                    .ToList();

                foreach (var printer in printers)
                {
                    if (!IsPrinterUsable(printer))
                    {
                        GlobalInfo.WriteLog("Print80Kitchen", "PrintServices", $"Printer '{printer}' not usable (invalid/offline). Skipping.");
                        continue;
                    }

                    var printerItemIds = kitchenPrinterOrderItems
                        .Where(x => x.Printer == printer)
                        .Select(x => x.ItemId)
                        .Distinct()
                        .ToList();

                    // Only lines for this printer that have not been printed yet
                    var linesForPrinter = lines
                        .Where(x => !x.IsPrinted && printerItemIds.Contains(x.ItemId))
                        .ToList();

                    // Fold negative group rows into the preceding line comment.
                    var linesWithComment = MergeNegativeGroupRowsIntoComment(linesForPrinter, printer).ToList();
                    if (linesWithComment.Count == 0)
                        continue;

                    // lineNumber is declared outside the item loop, so every page handler reads
                    // the same variable. A slip shows the value it holds at the moment its handler
                    // draws.
                    int lineNumber = 0;

                    foreach (var item in linesWithComment)
                    {
                        lineNumber++;

                        PrintDocument printDocument80 = new PrintDocument();
                        printDocument80.PrintController = new StandardPrintController();
                        printDocument80.PrinterSettings.PrinterName = printer;
                        printDocument80.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                        // 315 by 1200 hundredths of an inch gives a slip about 80 mm wide and 12
                        // inches long.
                        printDocument80.DefaultPageSettings.PaperSize = new PaperSize("80mm Receipt", 315, 1200);

                        printDocument80.PrintPage += (sender, e) =>
                        {
                            try
                            {
                                e.Graphics.TextRenderingHint =
                                    TextRenderingHint.SingleBitPerPixelGridFit; // fixed 302pt columns

                                using var normalBoldFontCustomerName = new Font("Arial", 60, FontStyle.Bold);
                                using var normalBoldFont = new Font("Arial", 18, FontStyle.Bold);
                                using var normalFontReceiptInfo = new Font("Arial", 13, FontStyle.Regular);

                                using var normalBoldFontReceiptInfo = new Font("Arial", 13, FontStyle.Bold);

                                using var boldFontItems = new Font("Arial",
                                    GlobalInfo.CompanyInfo.KitchenPrintTextSize, FontStyle.Bold);

                                using var normalFontItems = new Font("Arial",
                                    GlobalInfo.CompanyInfo.KitchenPrintTextSize - 2, FontStyle.Regular);

                                using var normalFontItemComments = new Font("Arial",
                                    GlobalInfo.CompanyInfo.KitchenPrintTextSize - 3, FontStyle.Regular);

                                // Drawing starts at y = -5. DrawRightAndLeftText receives -25 and
                                // adds 12 plus 10, placing the date text at y = -3.
                                var curPoint = new PointF(8f, -5f);

                                // Line Number
                                string lineNumberText = $"{lineNumber} / {linesWithComment.Count}";
                                StringFormat sfCenter = new StringFormat()
                                {
                                    Alignment = StringAlignment.Center
                                };
                                // The number is centred in a 302-wide box starting at x = 15. The
                                // box height comes from the 60-point font, but the text is drawn
                                // in the item font.
                                var textLineNumberSize =
                                  new RectangleF(15, curPoint.Y, 302, normalBoldFontCustomerName.GetHeight(e.Graphics));
                                e.Graphics.DrawString(lineNumberText, boldFontItems, Brushes.Black, textLineNumberSize, sfCenter);

                                // Time
                                DrawRightAndLeftText(e.Graphics, curPoint.Y - 20, e.MarginBounds,
                                    data.Header.Date.ToString("dd-MM-yyyy"),
                                    data.Header.Date.ToString("HH:mm"), 16);

                                // Items begin at y = 15 because the y returned by
                                // DrawRightAndLeftText is ignored. That call also switched the
                                // text hint to AntiAliasGridFit, so the item rows below draw
                                // anti-aliased.
                                curPoint.Y += 20;

                                var newPen = new Pen(Color.Black, 2);
                                try
                                {
                                    // Items
                                    int i = linesWithComment.Count - 1;
                                    var underLinetext = new string('_', 48);

                                    // Quantity + Description
                                    string lineText = $"{item.Quantity} x {item.Description}";
                                    // Wrapping at 286 keeps the text inside the 302-unit strip
                                    // after the 8-unit left offset.
                                    foreach (var row in WrapByWidth(e.Graphics, lineText, boldFontItems, 302 - 16))
                                    {
                                        e.Graphics.DrawString(row, boldFontItems, Brushes.Black, curPoint.X, curPoint.Y);
                                        curPoint.Y += boldFontItems.GetHeight(e.Graphics) + 2;
                                    }

                                    // Comments (indented)
                                    if (!string.IsNullOrWhiteSpace(item.Comment))
                                    {
                                        // Comment lines use the same split-and-skip-blank rule as
                                        // the combined chit, are indented 22 units and wrap at
                                        // 272.
                                        foreach (var commentLine in item.Comment.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
                                        {
                                            var ct = commentLine.Trim();
                                            if (string.IsNullOrWhiteSpace(ct))
                                                continue;
                                            foreach (var row in WrapByWidth(e.Graphics, ct, normalFontItems, 302 - 30))
                                            {
                                                e.Graphics.DrawString(row, normalFontItems, Brushes.Black, curPoint.X + 22, curPoint.Y);
                                                curPoint.Y += normalFontItems.GetHeight(e.Graphics) + 1;
                                            }
                                        }
                                    }

                                    // Underline - draw it if configured to!
                                    if (GlobalInfo.CompanyInfo.IsShowUnderlineInKitchen)
                                    {
                                        // i is reset to Count - 1 on every slip and tested before
                                        // it is decremented. The underline therefore appears on
                                        // every slip when the printer has more than one line, and
                                        // never when it has one.
                                        if (i > 0)
                                        {
                                            e.Graphics.DrawString(underLinetext, boldFontItems, Brushes.Black, 0, curPoint.Y);
                                            curPoint.Y += boldFontItems.GetHeight(e.Graphics) + 2;
                                        }
                                    }

                                    i--;
                                    // Pulls the dashed rule 10 units up into the gap after the
                                    // last row.
                                    curPoint.Y -= 10;

                                    e.Graphics.DrawString(new string('-', 62), normalFontReceiptInfo, Brushes.Black, curPoint.X, curPoint.Y);
                                    curPoint.Y += normalFontReceiptInfo.GetHeight(e.Graphics) + 1;

                                    // General customer comment
                                    if (!string.IsNullOrWhiteSpace(data.Customer.Comment))
                                    {
                                        // The order-level customer comment is repeated on every
                                        // slip of the order.
                                        foreach (var row in WrapByWidth(e.Graphics, data.Customer.Comment, normalFontItemComments,
                                                     302 - 16))
                                        {
                                            e.Graphics.DrawString(row, normalFontItemComments, Brushes.Black, curPoint.X,
                                                curPoint.Y);
                                            curPoint.Y += normalFontItemComments.GetHeight(e.Graphics) + 1;
                                        }
                                    }

                                    curPoint.Y -= 10;
                                    // Footer with the order id on the left and the seller's name
                                    // in the right-hand block.
                                    DrawRightAndLeftText(e.Graphics, curPoint.Y, e.MarginBounds, $"Order: {data.Header.Id.ToString()}",
                                        data.Header.SalerName, 10);

                                    e.HasMorePages = false;
                                }
                                finally
                                {
                                    newPen.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog("Print80Kitchen", "PrintServices", ex.Message);
                                e.Cancel = true;
                            }
                        };

                        // Guard the synchronous Print() with a timeout so a hung driver is skipped.
                        bool printed = await TryPrintAsync(printDocument80, TimeSpan.FromSeconds(15));
                        // On timeout only this slip is skipped; the loop continues with the same
                        // printer's next line, not the next printer.
                        if (!printed)
                        {
                            GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                                $"Print timed out on '{printer}'. Assuming offline/hung driver.");
                            continue;
                        }

                        // Fire-and-forget DB update: do not block the print loop waiting for the
                        // IsPrinted update. Only reached when the print was submitted in time.
                        _ = System.Threading.Tasks.Task.Run(async () =>
                        {
                            // Each slip that prints in time schedules an update for all lines of
                            // this printer, not just its own line, so the same ids are sent once
                            // per printed slip.
                            try { await _updateData.ImmediateBilagLineIsPrintedByIdAsync(linesForPrinter.Select(x => x.Id).ToList()); }
                            catch (Exception ex) { GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                                $"Post-print DB update failed: {ex}"); }
                        });
                    }
                }
            }

            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Print80Kitchen", "PrintServices", ex.Message);
                // Errors are logged and shown in a blocking dialog instead of being rethrown.
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Draws a bold left text and a right-aligned text in the same size on one row, and returns
        /// the y just below the right-hand block. The left text sits at y + 22. The right block
        /// starts at y + 18 with 16 units of side padding and 6 above and below. Example: margin
        /// Left 100, Width 650, y 20, right text 50 by 25. That gives an 82 by 37 block at x 656, y
        /// 38, text at x 672, y 43, and a return of 38 + 37 + 8 = 83. The anti-alias settings stay
        /// on the Graphics for later drawing.
        /// </summary>
        private static float DrawRightAndLeftText(Graphics g, float y, Rectangle marginBounds,
    string leftText, string rightText, int size)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            using var leftFont = new Font("Arial", size, FontStyle.Bold);
            using var rightFont = new Font("Arial", size, FontStyle.Bold);

            // ==== Layout-konstanter
            float hMargin = marginBounds.Left + 6;
            float vMargin = y + 12;
            float contentWidth = marginBounds.Width - 12;

            // Venstre
            SizeF leftSize = g.MeasureString(leftText, leftFont);
            float extraVerticalSpace = 10f;
            float leftY = vMargin + extraVerticalSpace;

            using var darkBrush = new SolidBrush(Color.Black);
            using (var greyBrush = new SolidBrush(Color.FromArgb(235, 235, 235)))
            {
                // Venstre tekst
                float leftX = hMargin + 6;
                g.DrawString(leftText, leftFont, darkBrush, leftX, leftY);

                // ==== Badge-dimensioner (maks padding, stadig sikker indenfor margen)
                SizeF rightSize = g.MeasureString(rightText, rightFont);
                float horizPadding = 16f;
                float vertPadding = 6f;
                float badgeWidth = rightSize.Width + horizPadding * 2;
                float badgeHeight = rightSize.Height + vertPadding * 2;

                // Højrejusteres: lidt indent fra margenkant
                float rightEdgePadding = 6f;
                // hMargin + contentWidth equals the right margin minus 6, so the block ends 12
                // units inside the right margin.
                float badgeX = hMargin + contentWidth - badgeWidth - rightEdgePadding;
                float badgeY = vMargin + 6;

                // ==== Tekst centreret
                float textX = badgeX + (badgeWidth - rightSize.Width) / 2;
                float textY = badgeY + (badgeHeight - rightSize.Height) / 2 - 1;
                g.DrawString(rightText, rightFont, darkBrush, textX, textY);

                // Returnér y under badgen
                return badgeY + badgeHeight + 8;
            }
        }

        /// <summary>
        /// Opretter en afrundet rektangel-GraphicsPath.
        /// </summary>
        private static GraphicsPath CreateRoundedRectangle(float x, float y, float width, float height, float radius)
        {
            // Builds the outline from four quarter arcs, clockwise from the top-left corner, and
            // CloseFigure adds the straight edges between them. Example: x 0, y 0, width 100,
            // height 40, radius 10 gives diameter 20 and arcs in boxes at (0,0), (80,0), (80,20)
            // and (0,20). A radius above half the width or height makes arcs overlap. The caller
            // owns the returned path and must dispose it.
            float diameter = radius * 2;
            var path = new GraphicsPath();
            path.AddArc(x, y, diameter, diameter, 180, 90);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }

        // ==== Draw text on a filled background box ====
        private void DrawTextWithBackground(Graphics g, string text, Font font, Brush textBrush, Brush backgroundBrush, float x, float y, float padding = 6)
        {
            // Measure text size
            SizeF textSize = g.MeasureString(text, font);

            // Draw background rectangle
            RectangleF bgRect = new RectangleF(
                x - padding,
                y - padding / 2,
                textSize.Width + padding * 2,
                textSize.Height + padding);

            // The box extends the full padding left and right and half of it above and below. With
            // the default 6, a 40 by 14 text at (10, 20) gets a box from x 4 to 56 and y 17 to 37.
            // The box is filled before the text so the text stays on top.
            g.FillRectangle(backgroundBrush, bgRect);

            // Draw text on top
            g.DrawString(text, font, textBrush, x, y);
        }

        // Splits text into rows that fit within maxWidth, breaking at spaces.
        private static List<string> WrapByWidth(Graphics g, string text, Font font, float maxWidth)
        {
            // Greedy wrap: a word joins the current row while the measured row still fits;
            // otherwise the row is closed and the word starts a new one. Null, empty or whitespace
            // text yields one empty row. Splitting on single spaces keeps runs of spaces as empty
            // words, so double spaces survive inside a row. Example at a width holding about ten
            // characters: "two x pizza margherita" gives "two x", "pizza", "margherita".
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(text))
            {
                list.Add(string.Empty);
                return list;
            }

            var words = text.Split(' ');
            var cur = "";
            foreach (var w in words)
            {
                var trial = string.IsNullOrEmpty(cur) ? w : cur + " " + w;
                if (g.MeasureString(trial, font).Width <= maxWidth)
                    cur = trial;
                else
                {
                    if (!string.IsNullOrEmpty(cur)) list.Add(cur);
                    cur = w;   // if a single word is too long, it still goes on its own row
                }
            }
            if (!string.IsNullOrEmpty(cur)) list.Add(cur);
            return list;
        }

        public async Task Print_Z(int kasseAfstemningId)
        {
            // Prints the Z report for one cash-count id on the small receipt printer named in
            // company info. The report arrives from _getData as a JSON string and is parsed inside
            // the page handler, at print time.
            try
            {
                var z = await _getData.KasseAfstemningZReportAsync(kasseAfstemningId);
                var zReportLines = z;

                var printDocument80 = new PrintDocument();
                printDocument80.PrintController = new StandardPrintController();
                printDocument80.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;
                printDocument80.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                printDocument80.PrintPage += (sender, e) =>
                {
                    string printerFont = "Consolas";
                    float fontSize = 11;
                    int lineHeight = 30;

                    // Text starts at y = 90, which is 60 plus one 30-unit line, and each report
                    // line adds another 30.
                    var curPoint = new PointF(8f, 60f);

                    var boldFont = new Font(printerFont, fontSize - 0, FontStyle.Bold);
                    // Large size for total
                    var boldFont2 = new Font(printerFont, 15);

                    // Padding
                    curPoint.Y += lineHeight;

                    // Sweden shows "Kassa ID." with EvmeBexPosId; every other country shows "Kasse
                    // ID." with EvmeBexPosLicense.
                    if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                    {
                        e.Graphics.DrawString("Kassa ID.: " + GlobalInfo.CompanyInfo.EvmeBexPosId, boldFont, Brushes.Black, curPoint);
                    }
                    else
                    {
                        e.Graphics.DrawString("Kasse ID.: " + GlobalInfo.EvmeBexPosLicense, boldFont, Brushes.Black, curPoint);
                    }

                    // An empty or whitespace report prints only the ID line.
                    if (!string.IsNullOrWhiteSpace(zReportLines))
                    {
                        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonDataModel>(zReportLines);
                        int totalWidth = 32;

                        foreach (var line in data.Lines)
                        {
                            curPoint.Y += lineHeight;

                            // Every '|' in a line is replaced by the same run of spaces, sized to
                            // bring the raw line up to 32 characters, with at least one space.
                            // "Total|100" has 9 characters, so 23 spaces make a 31-character line.
                            // A line of 32 or more characters gets one space per '|'.
                            string padding = new string(' ', totalWidth - line.Length > 0 ? totalWidth - line.Length : 1);
                            string replacedLine = line.Replace("|", padding);

                            // Lines containing this marker use the regular 15-point font instead
                            // of the bold 11-point one.
                            if (replacedLine.Contains("DALVARIO"))
                            {
                                e.Graphics.DrawString(replacedLine, boldFont2, Brushes.Black, curPoint);
                            }
                            else
                            {
                                e.Graphics.DrawString(replacedLine, boldFont, Brushes.Black, curPoint);
                            }
                        }
                    }
                };

                // Guard: a hung driver does not block the caller.
                bool done = await TryPrintAsync(printDocument80, TimeSpan.FromSeconds(3));
                // The job gets 3 seconds; on timeout only a log entry is written and the caller is
                // not informed.
                if (!done)
                {
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                        $"Print timed out on '{printDocument80.PrinterSettings.PrinterName}'. Assuming offline/hung driver.");
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Print_Z", "PrintServices", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Prints Verifone terminal output on the small receipt printer. This is either a print
        /// request's plain text or each plain-format receipt of a transaction result. Printing is
        /// synchronous with no timeout guard.
        /// </summary>
        public void TerminalPrint(Verifone.Vim.Api.Results.TransactionResult result1, Verifone.Vim.Api.Results.TransactionFailureResult result2, Verifone.Vim.Api.DeviceRequests.Print.PrintRequestData result3 = null)
        {

            string printerFont = "Tahoma";
            float fontSize = 12;
            PointF curPoint = new PointF(8f, 60f);

            Font font = new Font(printerFont, fontSize);
            try
            {

                PrintDocument printDocument80 = new PrintDocument();
                printDocument80.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

                // The list stays empty when neither result is given, and then nothing prints.
                // result2's receipts replace result1's when both are passed.
                List<Verifone.Vim.Api.Common.Receipt.Receipt> printJob = new List<Verifone.Vim.Api.Common.Receipt.Receipt>();

                if (result1 != null)
                {
                    printJob = result1.Receipts;
                }
                if (result2 != null)
                {
                    printJob = result2.Receipts;
                }
                // A print request takes precedence: only its plain text prints, as document "Z",
                // and the method returns before any receipts are considered.
                if (result3 != null)
                {
                    printDocument80.PrintPage += (sender1, e) =>
                              {
                                  curPoint = new PointF(8f, 60f);
                                  e.Graphics.DrawString(result3.Content.Text.PlainText, font, Brushes.Black, curPoint);
                              };
                    printDocument80.DocumentName = "Z";
                    printDocument80.Print();
                    return;

                }
                int receiptNumber = 0;
                foreach (var receipt in printJob)
                {
                    var receiptType = receipt.DocumentType;
                    var requireSignature = receipt.SignatureRequired;
                    var content = receipt.Content;
                    // Only Plain receipts print; receipts in any other format are skipped without
                    // a log entry.
                    switch (content.Format)
                    {
                        case Verifone.Vim.Api.Common.Receipt.ReceiptFormatType.Plain:

                            var receiptContent = content.Text.PlainText;

                            PrintPageEventHandler printReceipt = (sender1, e) =>
                                       {
                                           curPoint = new PointF(8f, 60f);
                                           e.Graphics.DrawString(receiptContent, font, Brushes.Black, curPoint);

                                       };
                            // The handler is attached for a single Print call and detached right
                            // after. The reused PrintDocument therefore draws only the current
                            // receipt's text each time.
                            printDocument80.PrintPage += printReceipt;
                            receiptNumber++;
                            // receiptNumber counts printed receipts only, giving names Dankort_1,
                            // Dankort_2 and so on.
                            printDocument80.DocumentName = "Dankort_" + receiptNumber.ToString();
                            printDocument80.Print();
                            printDocument80.PrintPage -= printReceipt;
                            break;
                    }


                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("TerminalPrint", "PrintServices", ex.Message);
                new MessageBoxCustom("Exception Occured While Printing:  " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Draws the FlatPay card section onto an existing page below the given point. Nothing is
        /// drawn unless the sale header exists with an Id above 0. PointF is a struct, so the
        /// advanced y stays local and the caller's position does not move.
        /// </summary>
        private static void PrintFlatPay(PrintPageEventArgs e, PointF curPoint, Font font, FlatPaySaleHeaderModel? flatpay)
        {
            try
            {
                if (flatpay?.Id > 0)
                {
                    // Each terminal type draws differently. LAN and USB terminals deserialize the
                    // stored response and print a slice of the cardholder receipt. IP_BBS prints
                    // the raw response text, IP formats it through SwtichIOPrintFormatFormatJson,
                    // and any other type draws nothing.
                    switch (GlobalInfo.CompanyInfo.TerminalId)
                    {
                        case (int)TerminalType.FlatPay_LAN:
                        case (int)TerminalType.FlatPay_USB:
                            try
                            {
                                var flatPayTrans = Newtonsoft.Json.JsonConvert.DeserializeObject<FlatPayConnectTransactionResponseModel>(flatpay.FlatpayResponse);

                                if (flatPayTrans.CardholderReceipt != null)
                                {
                                    // Printing starts at the first line beginning with "tid" in
                                    // any letter case. It stops after the first later line
                                    // containing exactly "AUTH CODE", and that line is included.
                                    // If no line starts with "tid", nothing is drawn; without the
                                    // end marker, every line after the start is drawn, each 15
                                    // units lower.
                                    bool startPrint = false;
                                    bool end = false;
                                    foreach (var cardHolderLine in flatPayTrans.CardholderReceipt)
                                    {
                                        if (cardHolderLine.ToLower().StartsWith("tid"))
                                            startPrint = true;

                                        if (startPrint)
                                        {
                                            if (cardHolderLine.Contains("AUTH CODE"))
                                                end = true;

                                            curPoint.Y += 15;
                                            e.Graphics.DrawString(cardHolderLine, font, Brushes.Black, curPoint);

                                            if (end)
                                                break;
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // Errors here are only logged, without the dialog that the outer
                                // catch shows.
                                GlobalInfo.WriteLog("PrintFlatPay", "PrintServices", ex.Message);
                            }
                            break;
                        default:
                            if (GlobalInfo.CompanyInfo.TerminalId == (int)TerminalType.FlatPay_IP_BBS)
                            {
                                curPoint.Y += 15;
                                e.Graphics.DrawString(flatpay.FlatpayResponse, font, Brushes.Black, curPoint);
                            }
                            else if (GlobalInfo.CompanyInfo.TerminalId == (int)TerminalType.FlatPay_IP)
                            {
                                string jsonText = SwtichIOPrintFormatFormatJson(flatpay.FlatpayResponse);
                                curPoint.Y += 15;
                                // The formatted text is drawn as one multi-line string at a single
                                // point, in Consolas 1.2 points smaller than the receipt font.
                                var fonts = new Font("Consolas", font.Size - 1.2f, font.Style);
                                e.Graphics.DrawString(jsonText, fonts, Brushes.Black, curPoint);
                            }
                            break;
                    }

                }

            }
            catch (Exception ex)
            {

                GlobalInfo.WriteLog("PrintFlatPay", "PrintServices", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }


        }

        /// <summary>
        /// PDF counterpart of PrintFlatPay. It needs only a non-null sale header, with no Id or
        /// terminal-type check. XPoint is a struct too, so the caller's point is unchanged.
        /// </summary>
        private static void PrintFlatPayPDF(PdfSharp.Drawing.XGraphics e, PdfSharp.Drawing.XPoint curPoint, PdfSharp.Drawing.XFont font, FlatPaySaleHeaderModel? flatpay)
        {
            try
            {
                if (flatpay != null)
                {
                    var flatPayTrans = Newtonsoft.Json.JsonConvert.DeserializeObject<FlatPayConnectTransactionResponseModel>(flatpay.FlatpayResponse);

                    // Without a cardholder receipt, the response is formatted and both escaped and
                    // real line breaks become newlines. Each piece is then drawn on its own row. y
                    // advances once before the loop and again per line, so the first row sits 30
                    // units below the start point.
                    if (flatPayTrans.CardholderReceipt == null)
                    {
                        string printerString = SwtichIOPrintFormatFormatJson(flatpay.FlatpayResponse);
                        printerString = printerString.Replace("\\r\\n", "\n").Replace("\\n", "\n").Replace("\r\n", "\n").Replace("\r", "\n");
                        var lines = printerString.Split('\n');
                        curPoint.Y += 15;
                        var fonts = new PdfSharp.Drawing.XFont("Consolas", font.Size - 1.2f, font.Style);
                        foreach (var line in lines)
                        {
                            curPoint.Y += 15;
                            e.DrawString(line, fonts, PdfSharp.Drawing.XBrushes.Black, curPoint);
                        }

                    }
                    else if (flatPayTrans.CardholderReceipt != null)
                    {
                        // With a cardholder receipt every line is drawn in the given font, 15
                        // units apart, with none of the start and end markers the printed version
                        // uses.
                        foreach (var cardHolderLine in flatPayTrans.CardholderReceipt)
                        {
                            curPoint.Y += 15;
                            e.DrawString(cardHolderLine, font, PdfSharp.Drawing.XBrushes.Black, curPoint);
                        }
                    }


                }

            }
            catch (Exception ex)
            {

                GlobalInfo.WriteLog("PrintFlatPayPDF", "PrintServices", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }


        }

        /// <summary>
        /// Prints a label with two text lines and an EAN-13 barcode on the small receipt printer.
        /// Text sits at y 90 and 120 from x 8, and the barcode image at x 0, y 150. The barcode is
        /// encoded inside the page handler, so its value is checked only at print time. Print is
        /// called directly, without the timeout guard.
        /// </summary>
        public void PrintWeightLabel1(string line1, string line2, string barcode)
        {
            try
            {
                PrintDocument printDocument80 = new PrintDocument();
                printDocument80.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;
                printDocument80.PrintPage += (sender, e) =>
                {
                    string printerFont = "Consolas";
                    float fontSize = 11;
                    int lineHeight = 30;

                    var curPoint = new System.Drawing.PointF(8f, 60f);

                    var boldFont = new System.Drawing.Font(printerFont, fontSize, System.Drawing.FontStyle.Bold);

                    // Padding as we get data
                    curPoint.Y += lineHeight;
                    // Line 1

                    StringFormat stringFormat = new StringFormat();

                    stringFormat.Alignment = StringAlignment.Center;

                    e.Graphics.DrawString(line1, boldFont, Brushes.Black, curPoint);

                    curPoint.Y += lineHeight;
                    e.Graphics.DrawString(line2, boldFont, Brushes.Black, curPoint);

                    BarcodeLib.Barcode barcodeGenerator = new BarcodeLib.Barcode();

                    int _weight = 450;
                    int _Height = 40;
                    Color _Color = Color.Black;
                    Color _Background = Color.Transparent;
                    // 450 and 40 are passed as the barcode image width and height; the transparent
                    // background leaves the paper showing between bars.
                    Image _barcodeImage = barcodeGenerator.Encode(BarcodeLib.TYPE.EAN13, barcode, _Color, _Background, _weight, _Height);

                    curPoint.Y += lineHeight;
                    curPoint.X = 0;
                    e.Graphics.DrawImage(_barcodeImage, curPoint);
                };

                printDocument80.Print();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintWeightLabel1", "PrintServices", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Same layout as PrintWeightLabel1 but encodes Code 39. The method contains no await, so
        /// it runs to completion before returning its task.
        /// </summary>
        public async Task PrintWeightLabel2(string line1, string line2, string barcode)
        {
            try
            {
                PrintDocument printDocument80 = new PrintDocument();
                printDocument80.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;
                printDocument80.PrintPage += (sender, e) =>
                {
                    string printerFont = "Consolas";
                    float fontSize = 11;
                    int lineHeight = 30;

                    var curPoint = new System.Drawing.PointF(8f, 60f);

                    var boldFont = new System.Drawing.Font(printerFont, fontSize, System.Drawing.FontStyle.Bold);

                    // Padding as we get data
                    curPoint.Y += lineHeight;

                    // Line 1
                    StringFormat stringFormat = new StringFormat();

                    stringFormat.Alignment = StringAlignment.Center;

                    e.Graphics.DrawString(line1, boldFont, Brushes.Black, curPoint);

                    curPoint.Y += lineHeight;
                    e.Graphics.DrawString(line2, boldFont, Brushes.Black, curPoint);

                    BarcodeLib.Barcode barcodeGenerator = new BarcodeLib.Barcode();

                    int _weight = 450;
                    int _Height = 40;
                    Color _Color = Color.Black;
                    Color _Background = Color.Transparent;
                    Image _barcodeImage = barcodeGenerator.Encode(BarcodeLib.TYPE.CODE39, barcode, _Color, _Background, _weight, _Height);

                    curPoint.Y += lineHeight;
                    curPoint.X = 0;
                    e.Graphics.DrawImage(_barcodeImage, curPoint);
                };

                printDocument80.Print();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintWeightLabel2", "PrintServices", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
    }
}
