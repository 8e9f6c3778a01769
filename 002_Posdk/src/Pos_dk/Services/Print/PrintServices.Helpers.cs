/*
 * Draws a fiscal QR code on receipts, logs print events, checks that a printer exists, prints a
 * PrintDocument with a timeout, and reshapes sale lines for printing. The two QR methods draw the
 * same code: one onto a PdfSharp page and one onto a System.Drawing print page. Both draw only for
 * a TSS computer with non-blank QR text, and both log and show errors instead of throwing.
 * MergeLinesForPrint sums lines that share item, price, offer flag and unit.
 * MergeNegativeGroupRowsIntoComment folds "+" and "-" rows into the comment of the group head
 * above them, then sums heads that end up identical.
 */
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Windows;
using Dapper;
using Pos_dk.Models;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Pos_dk.Helper;
using Pos_dk.View;
using Caliburn.Micro;
using System.Threading;
using System.Drawing.Printing;
using Pos_dk.Repository;
using Pos_dk.Models.SAFT;
using System.Text.RegularExpressions;
using System.Printing;
using QRCoder;

namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {
        /// <summary>
        /// Encodes the text at error correction level H and renders a bitmap with pixelsPerModule
        /// pixels per module, quiet zone included. The bitmap's side is the total module count
        /// times pixelsPerModule, so 3 pixels per module on a 33-module grid gives a 99×99 image.
        /// </summary>
        static void PrintPDFFiskalyQR
            (bool isTssComputer, string fiskalySaleHeaderQR, int pixelsPerModule,
             PdfSharp.Drawing.XGraphics xGraphics,
            int x, int y)
        {
            if (!isTssComputer || string.IsNullOrWhiteSpace(fiskalySaleHeaderQR))
                return;
            try
            {
                using (var qrGenerator = new QRCodeGenerator())
                using (var qrCodeData = qrGenerator.CreateQrCode(fiskalySaleHeaderQR, QRCodeGenerator.ECCLevel.H))
                using (var writer = new QRCode(qrCodeData))
                using (var qrCodeBitmap = writer.GetGraphic(pixelsPerModule, System.Drawing.Color.Black,
                    System.Drawing.Color.White, drawQuietZones: true))
                {
                    // The bitmap's pixel size is used directly as XGraphics units, so each pixel
                    // becomes one unit and no further scaling is applied.
                    var xRect = new PdfSharp.Drawing.XRect(x,y,qrCodeBitmap.Width,qrCodeBitmap.Height);

                    using (var qrStream = new MemoryStream())
                    {
                        // XImage is loaded from a stream, so the bitmap is written to memory as
                        // PNG first.
                        qrCodeBitmap.Save(qrStream, System.Drawing.Imaging.ImageFormat.Png);
                        // Rewinds the stream, which sits at its end after Save; without this
                        // FromStream would find no data.
                        qrStream.Position = 0;
                        var xImage = PdfSharp.Drawing.XImage.FromStream(qrStream);
                        xGraphics.DrawImage(xImage, xRect);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is not rethrown, so the caller carries on with the rest of the
                // printout once the modal dialog is closed.
                GlobalInfo.WriteLog("PrintPDFFiskalyQR", "PrintServices", ex.Message); // log fejl
                var result = new MessageBoxCustom("Fiskaly QR print error: " + ex.Message, MessageType.Error, MessageButtons.Ok);
                result.ShowDialog();
            }
        }

        /// <summary>
        /// Does the same as PrintPDFFiskalyQR but draws the bitmap straight onto the print page's
        /// Graphics, with no PNG step.
        /// </summary>
        private static void PrintFiskalyQR
    (bool isTssComputer,
     string fiskalySaleHeaderQR,
     int pixelsPerModule,
     System.Drawing.Printing.PrintPageEventArgs e,
     int x, int y)
        {
            if (!isTssComputer || string.IsNullOrWhiteSpace(fiskalySaleHeaderQR))
                return;

            try
            {
                var qrGenerator = new QRCodeGenerator();
                var qrCodeData = qrGenerator.CreateQrCode(fiskalySaleHeaderQR, QRCodeGenerator.ECCLevel.H);
                var writer = new QRCode(qrCodeData);

                using (var qrCodeBitmap = writer.GetGraphic(
                    pixelsPerModule,
                    System.Drawing.Color.Black,
                    System.Drawing.Color.White,
                    drawQuietZones: true
                ))
                {
                    // The rectangle has the bitmap's pixel size, so its printed size depends on
                    // the page unit the Graphics is using.
                    var drawRect = new System.Drawing.Rectangle(x, y, qrCodeBitmap.Width, qrCodeBitmap.Height);
                    e.Graphics.DrawImage(qrCodeBitmap, drawRect);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintFiskalyQR", "PrintServices", ex.Message); // log fejl
                var result = new MessageBoxCustom("Fiskaly QR print error: " + ex.Message, MessageType.Error, MessageButtons.Ok);
                result.ShowDialog();
            }
        }

        /// <summary>
        /// Writes a print event for a sale and picks its type id from the sale. Because the method
        /// is async void, callers cannot await it, and they never see a failure in EventAsync.
        /// </summary>
        private async void AddEvent(SaleHeaderModel salesHeader, string text)
        {
            EventModel _event = new EventModel();
            _event.TransID = salesHeader.Id;
            _event.EventAmount = (decimal)salesHeader.Amount;

            // For invoices, a credit link takes priority over reprint. Example: Id 5 with CreditId
            // 8 gives 11; Id 8 with CreditId 5 that is already printed gives 12; an unprinted
            // invoice without a credit link gives 10.
            if (salesHeader.InvoiceOrOrder == "Invoice")
            {
                _event.EventText = "Faktura" + text;
                //SaleHeaderPosteddata : 10
                //SaleHeaderCreditNotaPosted :11
                //SaleHeaderReprinted:12
                if (salesHeader.CreditId > 0 && salesHeader.Id < salesHeader.CreditId)
                    _event.EventTypeID = 11;
                else if (salesHeader.IsPrinted)
                    _event.EventTypeID = 12;
                else
                    _event.EventTypeID = 10;
            }
            else
            {
                // For non-invoices, Kommentar2 becomes the text prefix, and the exact value
                // "Følgeseddel" selects type 14; any other value selects 16.
                _event.EventText = salesHeader.Kommentar2 +  text;
                if (salesHeader.Kommentar2 == "Følgeseddel")
                    _event.EventTypeID = 14;
                else
                    _event.EventTypeID = 16;
            }

            await _addData.EventAsync(_event);
        }

        /// <summary>
        /// Only checks that the name resolves to an installed printer through
        /// PrinterSettings.IsValid. It does not check whether the printer is online; any exception
        /// counts as unusable.
        /// </summary>
        static bool IsPrinterUsable(string printerName)
        {
            try
            {
                var ps = new PrinterSettings { PrinterName = printerName };
                if (!ps.IsValid)
                {
                    // ikke til stede / ingen driver
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("IsPrinterUsable", "PrintServices", $"General exception for '{printerName}': {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Races the print against a timer, and whichever sets the task first wins. An exception
        /// before the timeout faults the task. If the timeout wins, the worker thread is not
        /// stopped and keeps printing, and its later result or exception is discarded by TrySet. As
        /// a background thread it does not keep the process alive.
        /// </summary>
        public static Task<bool> TryPrintAsync(PrintDocument doc, TimeSpan timeout)
        {
            // Continuations run asynchronously, so awaiting code does not resume on the print
            // thread or on the timer's thread.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // kør alt printet på en STA-baggrundstråd, så vi ikke blokerer UI-tråden
            var t = new Thread(() =>
            {
                try
                {
                    doc.Print();
                    tcs.TrySetResult(true); // blev accepteret til spool
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            })
            { IsBackground = true, Name = "PrintDocumentWorker" };
            // The apartment state must be set before Start; it cannot be changed once the thread
            // is running.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The timer task is discarded on purpose. It only completes the task with false if
            // printing has not already set a result.
            _ = Task.Delay(timeout).ContinueWith(_ => tcs.TrySetResult(false), TaskScheduler.Default);
            return tcs.Task;   // true = accepteret, false = timeout/hang
        }

        /// <summary>
        /// Lines are sorted by Id before grouping, so each group's first line is its lowest Id and
        /// supplies the description, comment and unit prices. Gift card lines put their own Id in
        /// the key, so they are never merged. Example: item 100 at price 10 with Ids 3 (quantity 1)
        /// and 7 (quantity 2) becomes one line with Id 3 and quantity 3, with totals and VAT
        /// summed.
        /// </summary>
        static List<SaleLineModel> MergeLinesForPrint(List<SaleLineModel> lines)
        {
            return lines.OrderBy(x => x.Id).GroupBy(x => new { x.ItemNumber, x.DecimalPriceAsIs, x.IsOffer, x.UnitId, modId = x.ItemNumber == (int)Enums.SupportedSaleItems.GiftCard ? x.Id :0 }) // modifier lines are not merged, so we need to include the line id in the group key
                                                        .Select(g =>
                                                        {
                                                            var first = g.First();
                                                            return new SaleLineModel
                                                            {
                                                                Id = first.Id,
                                                                ItemNumber = first.ItemNumber,
                                                                Description = first.Description,
                                                                Comment = first.Comment,
                                                                UnitId = first.UnitId,
                                                                IsOffer = first.IsOffer,

                                                                PriceAsIs = first.PriceAsIs,      // === Brug samme DecimalPriceAsIs
                                                                PriceWithTax = first.PriceWithTax,

                                                                Quantity = g.Sum(x => x.Quantity),
                                                                UnitQuantity = g.Sum(x => x.UnitQuantity),
                                                                TotalPriceAsIs = g.Sum(x => x.TotalPriceAsIs),
                                                                TotalPriceWithTax = g.Sum(x => x.TotalPriceWithTax),
                                                                VatValue = g.Sum(x => x.VatValue)
                                                            };
                                                        })
                                                        .OrderBy(x => x.Id)
                                                    .ToList();
        }
/// <summary>
/// Here current is the input line itself, so the Comment appends change the caller's objects.
/// Unlike the newer overload, there is no second pass that merges identical heads.
/// </summary>
public static List<SaleLineModel> MergeNegativeGroupRowsIntoCommentOld(List<SaleLineModel> items)
{
    var result = new List<SaleLineModel>();
    SaleLineModel current = null;
    var usedPlus = new List<string>();

    foreach (var it in items)
    {
        // Lines with UnitId 9 are dropped entirely.
        if (it.UnitId == 9)
            continue;

        // Rows that come before the first group head are dropped because current is still null. A
        // head is any row with GroupId above 0 whose description starts with neither "+" nor "-".
        var desc = (it.Description ?? "").Trim();

        // Hovedlinje: GroupId>0 og ikke starter med + eller -
        if (it.GroupId > 0 && !desc.StartsWith("+") && !desc.StartsWith("-"))
        {
            current = it;
            result.Add(current);
            usedPlus = new List<string>();
            continue;
        }

        // + linjer i gruppen:
        if (current != null && it.GroupId > 0 && desc.StartsWith("+"))
        {
            string compare = (it.Description ?? "").Trim();
            // Replace removes every "+ " in the text, not just the leading one.
            compare = compare.Replace("+ ", "");

            // usedPlus is reset for each head, so the same modifier text appears once per head
            // even when its quantities differ.
            if (!string.IsNullOrWhiteSpace(compare) && !usedPlus.Contains(compare))
            {
                usedPlus.Add(compare);

                if (!string.IsNullOrWhiteSpace(current.Comment))
                    current.Comment += Environment.NewLine;

                // Example: "+ Bacon" with quantity 2 becomes "    2 x Bacon"; a quantity of 1 adds
                // no prefix.
                string preText1 = it.Quantity > 1 && !compare.StartsWith("-") ? it.Quantity.ToString() + " x " : "";
                current.Comment += "    " + preText1 + compare;
            }
        }
        // + - fra alm. vare med + (kun tilføjes én gang):
        else if (current != null)
        {
            // This branch handles every non-head row after a head: GroupId 0 rows and "-" rows.
            // These keep their sign, so "+ Ost" with quantity 3 becomes "+ 3 x Ost", while "-"
            // text is kept unchanged.
            var compare = (it.Description ?? "").Trim();

            if (compare.StartsWith("+ ") && it.Quantity > 1)
                compare = compare.Replace("+ ", "+ " + it.Quantity.ToString() + " x ");

                if (!string.IsNullOrWhiteSpace(compare) && !usedPlus.Contains(compare))
            {
                usedPlus.Add(compare);

                if (!string.IsNullOrWhiteSpace(current.Comment))
                    current.Comment += Environment.NewLine;

                current.Comment += "    " + compare;
            }
        }
    }
    return result;
}

        public static List<SaleLineModel> MergeNegativeGroupRowsIntoComment(List<SaleLineModel> items, string printer)
        {
            var result = new List<SaleLineModel>();
            SaleLineModel current = null;
            var usedPlus = new List<string>();

            foreach (var it in items)
            {
                if (it.UnitId == 9)
                    continue;

                var desc = (it.Description ?? "").Trim();

                // Hovedlinje: GroupId>0 og ikke starter med + eller -
                if (it.GroupId > 0 && !desc.StartsWith("+") && !desc.StartsWith("-"))
                {
                    // Cloning the head keeps the Comment appends below from changing the caller's
                    // line.
                    current = it.Clone();
                    result.Add(current);
                    usedPlus = new List<string>();
                    continue;
                }

                // + linjer i gruppen:
                if (current != null && it.GroupId > 0 && desc.StartsWith("+"))
                {
                    string compare = (it.Description ?? "").Trim();
                    compare = compare.Replace("+ ", "");

                    if (!string.IsNullOrWhiteSpace(compare) && !usedPlus.Contains(compare))
                    {
                        usedPlus.Add(compare);

                        if (!string.IsNullOrWhiteSpace(current.Comment))
                            current.Comment += Environment.NewLine;

                        string preText1 = it.Quantity > 1 && !compare.StartsWith("-") ? it.Quantity.ToString() + " x " : "";
                        current.Comment += "    " + preText1 + compare;
                    }
                }
                // + - fra alm. vare med + (kun tilføjes én gang):
                else if (current != null)
                {
                    var compare = (it.Description ?? "").Trim();

                    if (compare.StartsWith("+ ") && it.Quantity > 1)
                        compare = compare.Replace("+ ", "+ " + it.Quantity.ToString() + " x ");

                    if (!string.IsNullOrWhiteSpace(compare) && !usedPlus.Contains(compare))
                    {
                        usedPlus.Add(compare);

                        if (!string.IsNullOrWhiteSpace(current.Comment))
                            current.Comment += Environment.NewLine;

                        current.Comment += "    " + compare;
                    }
                }
            }

            // Second pass: heads with equal ItemId, trimmed description, trimmed comment and
            // PriceAsIs are merged. GroupBy keeps the order in which each key first appears.
            var finalResult = new List<SaleLineModel>();

            // 2) Group identical lines and merge quantities/prices
            foreach (var group in result.GroupBy(x => new
            {
                x.ItemId,
                Desc = (x.Description ?? "").Trim(),
                Comment = (x.Comment ?? "").Trim(),
                x.PriceAsIs
            }))
            {
                // The first clone of each group receives the sums in place. Example: two "Burger"
                // heads, each with comment "    Bacon" and quantity 1, become one line with
                // quantity 2.
                var first = group.First();

                if (group.Count() > 1)
                {
                    // Sum values
                    first.Quantity = group.Sum(x => x.Quantity);
                    first.TotalPriceWithTax = group.Sum(x => x.TotalPriceWithTax);
                    first.TotalPriceAsIs = group.Sum(x => x.TotalPriceAsIs);
                    first.UnitQuantity = group.Sum(x => x.UnitQuantity);
                    first.VatValue = group.Sum(x => x.VatValue);
                }

                finalResult.Add(first);
            }

            return finalResult;
        }

        /// <summary>
        /// Splits text into hard chunks by character count, ignoring word boundaries, and the last
        /// chunk may be shorter. Example: "abcdefg" with width 3 gives "abc", "def", "g". As an
        /// iterator, it does no work until it is enumerated.
        /// </summary>
        static IEnumerable<string> WrapFixed(string text, int width)
        {
            // Null or empty text yields no lines at all, not a single empty line.
            if (string.IsNullOrEmpty(text)) yield break;
            for (int i = 0; i < text.Length; i += width)
                yield return text.Substring(i, Math.Min(width, text.Length - i));
        } 
    }
}
