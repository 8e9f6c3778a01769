/*
 * Prints kitchen chits on 80 mm receipt printers for an order or invoice. It loads the print data
 * and picks the invoice or order kitchen-printer mapping, then renders one page per usable printer
 * listing that printer's unprinted lines. Data flows through GetInvoiceData, the _getData printer
 * queries, MergeNegativeGroupRowsIntoComment, WrapByWidth and DrawRightAndLeftText, with
 * TryPrintAsync limiting each job to 15 seconds. Lines are marked printed through _updateData in a
 * background task, and only when TryPrintAsync reports success. A skipped or timed-out printer
 * therefore leaves its lines pending for the next call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.View;
using Formatting = Newtonsoft.Json.Formatting;

namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {
        /// <summary>
        /// deletedLines replaces the loaded lines and turns the chit into a "Deleted" slip. rePrint
        /// first clears IsPrinted in memory. A non-null printComment prints only that text on each
        /// printer and returns without marking lines. Errors outside the page handlers are logged
        /// and shown in a message box rather than rethrown.
        /// </summary>
        public async Task Print80Kitchen(int BilagId, SupportedPrint supportedPrint,
                                 List<SaleLineModel> deletedLines = null, bool rePrint = false,
                                 string printComment = null)
{
    List<string> printers;
    PrintInvoiceModel data;
    List<ItemKitchenPrinterModel> kitchenPrinterOrderItems;
    try
    {
        #region Get Order
        data = await GetInvoiceData(BilagId, supportedPrint, false);
        if (data == null) return;

        DateTime maxDate;
        if (deletedLines != null)
        {
            // For deleted lines the chit is stamped with the current time instead of the lines'
            // creation times.
            data.Lines = deletedLines;
            maxDate = DateTime.Now;
        }
        else
        {
            // The nullable cast makes Max return null for an empty list, and GetValueOrDefault
            // turns that into DateTime.MinValue instead of throwing. The page handler later raises
            // it to at least the header date.
            maxDate = data.Lines.Max(x => (DateTime?)x.Created).GetValueOrDefault();
        }

        // Clearing the flag makes the unprinted filters below treat every loaded line as pending.
        if (rePrint)
            data.Lines.Update(x => x.IsPrinted = false);

        // Returns early only when the list exists and has no unprinted lines; a null list yields
        // null, which is not equal to 0.
        if (data.Lines?.Where(x => x.IsPrinted == false).Count() == 0)
            return;

        // The header's InvoiceOrOrder text overrides the caller's choice: exactly "Invoice"
        // selects the invoice mapping, any other value the order mapping.
        if (data.Header.InvoiceOrOrder == "Invoice")
            supportedPrint = SupportedPrint.Invoice;
        else
            supportedPrint = SupportedPrint.Order;

        // The header Id replaces BilagId as the key passed to the kitchen-printer queries.
        BilagId = data.Header.Id;
        #endregion

        if (supportedPrint == SupportedPrint.Invoice)
            kitchenPrinterOrderItems = await _getData.KitchenPrinterInvoiceItemsAsync(BilagId);
        else
            kitchenPrinterOrderItems = await _getData.KitchenPrinterOrderItemsAsync(BilagId);

        // Each distinct printer named in the mapping gets at most one chit per call.
        printers = kitchenPrinterOrderItems.Select(x => x.Printer).Distinct().ToList();

        // Lines with a negative DecimalPriceAsIs or an ItemNumber in excludedItems never reach any
        // printer.
        var lines = data.Lines
            .Where(x => x.DecimalPriceAsIs >= 0 && !excludedItems.Contains(x.ItemNumber))
            .ToList();

        if (printComment != null)
        {
            foreach (var printer in printers)
            {
                if (!IsPrinterUsable(printer))
                {
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                        $"Printer '{printer}' not usable (invalid/offline). Skipping.");
                    continue;
                }

                // PaperSize is in hundredths of an inch, so 315 is about 80 mm wide and 3600 is a
                // 36-inch page. Zero margins let drawing start at the strip edge.
                var printDoc = new PrintDocument
                {
                    PrintController = new StandardPrintController(),
                    PrinterSettings = { PrinterName = printer },
                    DefaultPageSettings =
                    {
                        Margins = new Margins(0, 0, 0, 0),
                        PaperSize = new PaperSize("80mm Receipt", 315, 3600)
                    }
                };

                printDoc.PrintPage += (sender, e) =>
                {
                    try
                    {
                        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                        using (var printFont = new Font("Arial", 14, FontStyle.Bold))
                        {
                            var size = e.Graphics.MeasureString(printComment, printFont);
                            // Centres the comment on the 302-unit strip: a 102-unit text starts at
                            // x = 100. Text wider than 302 gets a negative x.
                            float x = (302 - size.Width) / 2;
                            e.Graphics.DrawString(printComment, printFont, Brushes.Black, x, 20);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                            $"PrintPage event error for '{printer}': {ex.Message}");
                    }
                };

                // The TryPrintAsync result is not checked in this mode. After the loop the method
                // returns, so no item lines are printed or marked.
                await TryPrintAsync(printDoc, TimeSpan.FromSeconds(15));
            }
            return;
        }

        foreach (var printer in printers)
        {
            if (!IsPrinterUsable(printer))
            {
                GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                    $"Printer '{printer}' not usable (invalid/offline). Skipping.");
                continue;
            }

            var printerItemIds = kitchenPrinterOrderItems
                .Where(x => x.Printer == printer)
                .Select(x => x.ItemId)
                .Distinct()
                .ToList();

            // basePrinterLines, not the merged list, is what gets marked printed later, so rows
            // folded into comments are marked as well.
            var basePrinterLines = lines.Where(x => !x.IsPrinted && printerItemIds.Contains(x.ItemId)).ToList();

            var linesWithComment = MergeNegativeGroupRowsIntoComment(basePrinterLines, printer).ToList();

            // A printer with nothing left to print gets no page and no database update.
            if (linesWithComment.Count == 0)
                continue;

            var printDoc = new PrintDocument
            {
                PrintController = new StandardPrintController(),
                PrinterSettings = { PrinterName = printer },
                DefaultPageSettings =
                {
                    Margins = new Margins(0, 0, 0, 0),
                    PaperSize = new PaperSize("80mm Receipt", 315, 3600)
                }
            };

            // The handler reads data, linesWithComment, maxDate and deletedLines from the
            // enclosing method. On any drawing error it logs and sets e.Cancel to abort the job.
            printDoc.PrintPage += (sender, e) =>
            {
                try
                {
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                    using (var printFont = new Font("Arial", 60, FontStyle.Bold))
                    using (var subFont = new Font("Arial", 18, FontStyle.Bold))
                    using (var commentFont = new Font("Arial", 13, FontStyle.Regular))
                    using (var boldItemFont = new Font("Arial", 13, FontStyle.Bold))
                    using (var valueFont = new Font("Arial", GlobalInfo.CompanyInfo.KitchenPrintTextSize, FontStyle.Bold))
                    using (var commentTextFont = new Font("Arial", GlobalInfo.CompanyInfo.KitchenPrintTextSize - 2, FontStyle.Regular))
                    using (var underlineFont = new Font("Arial", GlobalInfo.CompanyInfo.KitchenPrintTextSize - 3, FontStyle.Regular))
                    {
                        float x = 8;
                        float y = 20;
                        // x1Width evaluates to 302, the strip width. Item text wraps at 286, and
                        // comments wrap at 272 so their 22-unit indent still fits.
                        float x1Width = 460 - 158;
                        float pageWidth = 302;

                        string textId;
                        // The large heading is taken in order from three sources. First is
                        // TryParse.GetLast with 2 on the first '|' segment of the header comment.
                        // Next comes the customer name, and last TryParse.GetLast with 2 on the
                        // header Id.
                        if (!string.IsNullOrEmpty(data.Header.Kommentar))
                            textId = TryParse.GetLast(data.Header.Kommentar.Split('|')[0] ?? "", 2);
                        else if (!string.IsNullOrWhiteSpace(data.Customer.Name))
                            textId = data.Customer.Name;
                        else
                            textId = TryParse.GetLast(data.Header.Id.ToString(), 2);
                        var stringFormat = new StringFormat { Alignment = StringAlignment.Center };
                        var rect = new RectangleF(0, y, pageWidth, printFont.GetHeight(e.Graphics));
                        e.Graphics.DrawString(textId, printFont, Brushes.Black, rect, stringFormat);
                        y += rect.Height;
                        // The paid flag under the heading comes from the header's
                        // IsOrderPayedInWPBoolean.
                        string isPayedChit = data.Header.IsOrderPayedInWPBoolean ? "Betalt" : "Ikke betalt";
                        using (var payedFont = new Font("Arial", 12, FontStyle.Bold))
                        {
                        rect = new RectangleF(0, y, pageWidth, payedFont.GetHeight(e.Graphics));
                        e.Graphics.DrawString(isPayedChit, payedFont, Brushes.Black, rect, stringFormat);
                        y += rect.Height;
                        }
                        stringFormat.Dispose();

                        // For normal chits the time is recomputed from the lines at render time,
                        // then never allowed below the header date. Deleted chits keep the current
                        // time unless the header date is later.
                        if (deletedLines == null)
                            maxDate = data.Lines.Max(l => (DateTime?)l.Created).GetValueOrDefault();

                        if (maxDate < data.Header.Date)
                            maxDate = data.Header.Date;

                        // DrawRightAndLeftText returns the y below its right-hand block. It also
                        // switches the Graphics to anti-aliased text, so everything drawn after
                        // this point uses AntiAliasGridFit rather than the single-bit hint set
                        // above.
                        y = DrawRightAndLeftText(e.Graphics, y, e.MarginBounds, maxDate.ToString("dd-MM-yyyy"),
                            maxDate.ToString("HH:mm"), 16);

                        // Together with the y - 10 in the DrawLine call, the separator sits 20
                        // units above the returned y. The first row starts 10 units above that
                        // returned y.
                        y -= 10;

                        // Separator line between the per-chit header (ID + time) and the product rows.
                        float lineWidth = e.MarginBounds.Width - 12;
                        using (Pen pen = new Pen(Color.Black, 2))
                        {
                            e.Graphics.DrawLine(pen, x, y - 10, x + lineWidth, y - 10);

                            bool isDeleted = false;
                            if (deletedLines != null && deletedLines.Any())
                            {
                                isDeleted = true;
                                string deletedText = "***Deleted***";
                                var deletedSize = e.Graphics.MeasureString(deletedText, valueFont);
                                float deletedX = (pageWidth - deletedSize.Width) / 2;
                                e.Graphics.DrawString(deletedText, valueFont, Brushes.Black, deletedX, y);
                                y += valueFont.GetHeight(e.Graphics) + 2;
                            }

                            // i counts down from the last index, so an underline follows every
                            // item except the final one. With three items, i is 2, 1, 0 and two
                            // underlines are drawn.
                            int i = linesWithComment.Count - 1;
                            string underline = new string('_', 48);
                            foreach (var item in linesWithComment)
                            {
                                string lineText = string.Format("{0} x {1}", item.Quantity, item.Description);

                                foreach (string line in WrapByWidth(e.Graphics, lineText, valueFont, x1Width - 16))
                                {
                                    var wSize = e.Graphics.MeasureString(line, valueFont);
                                    // On deleted chits each wrapped row is drawn as white text on
                                    // a black box sized to that row.
                                    if (isDeleted)
                                    {
                                        e.Graphics.FillRectangle(Brushes.Black, x, y, wSize.Width, wSize.Height);
                                        e.Graphics.DrawString(line, valueFont, Brushes.White, x, y);
                                    }
                                    else
                                    {
                                        e.Graphics.DrawString(line, valueFont, Brushes.Black, x, y);
                                    }

                                    y += valueFont.GetHeight(e.Graphics) + 2;
                                }

                                if (!string.IsNullOrWhiteSpace(item.Comment))
                                {
                                    // Comments are split on any line-break style, and blank
                                    // segments are skipped so empty lines add no vertical space.
                                    string[] commentSegments = item.Comment
                                        .Replace("\r\n", "\n").Replace('\r', '\n')
                                        .Split(new[] { '\n' }, StringSplitOptions.None);
                                    foreach (string segRaw in commentSegments)
                                    {
                                        string seg = segRaw.Trim();
                                        if (string.IsNullOrWhiteSpace(seg)) continue;
                                        foreach (string line in WrapByWidth(e.Graphics, seg, commentTextFont, x1Width - 30))
                                        {
                                            e.Graphics.DrawString(line, commentTextFont, Brushes.Black, x + 22, y);
                                            y += commentTextFont.GetHeight(e.Graphics) + 1;
                                        }
                                    }
                                }

                                if (GlobalInfo.CompanyInfo.IsShowUnderlineInKitchen && i > 0)
                                {
                                    e.Graphics.DrawString(underline, valueFont, Brushes.Black, 0, y);
                                    y += valueFont.GetHeight(e.Graphics) + 2;
                                }
                                i--;
                                // Fixed 10-unit gap between items, added after any underline.
                                y += 10;
                            }

                            e.Graphics.DrawString(new string('-', 62), commentFont, Brushes.Black, x, y);
                            y += commentFont.GetHeight(e.Graphics) + 1;

                            if (!string.IsNullOrWhiteSpace(data.Customer.Comment))
                            {
                                foreach (string line in WrapByWidth(e.Graphics, data.Customer.Comment, underlineFont, x1Width - 16))
                                {
                                    e.Graphics.DrawString(line, underlineFont, Brushes.Black, x, y);
                                    y += underlineFont.GetHeight(e.Graphics) + 1;
                                }
                            }
                            // The returned y is not used because nothing is drawn after the
                            // footer. HasMorePages false keeps the chit on one page whatever its
                            // length.
                            DrawRightAndLeftText(e.Graphics, y, e.MarginBounds, "Order: " + data.Header.Id,
                                data.Header.SalerName, 10);
                            e.HasMorePages = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices", ex.Message);
                    e.Cancel = true;
                }
            };

            // A false result skips this printer and leaves its lines unprinted, so a later call
            // tries them again.
            bool printed = await TryPrintAsync(printDoc, TimeSpan.FromSeconds(15));
            printDoc.Dispose();
            if (!printed)
            {
                GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                    $"Print timed out on '{printer}'. Assuming offline/hung driver.");
                continue;
            }

            // The IsPrinted update runs in the background without being awaited, so the next
            // printer is not delayed. Failures are only logged, which leaves those lines pending.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _updateData.ImmediateBilagLineIsPrintedByIdAsync(
                        basePrinterLines.Select(x => x.Id).ToList());
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices",
                        $"Post-print DB update failed: {ex}");
                }
            });
        }
    }
    catch (Exception e)
    {
        GlobalInfo.WriteLog("Print80Kitchen", "PrintServices", e.Message);
        // ShowDialog blocks until the user closes the message box.
        new MessageBoxCustom(e.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
    }
}
}
}
