/*
 * Prints a sale or order receipt on the small receipt printer set in the company info, then
 * records that it was printed and, in some cases, posts the sale to PosPlus. Print80 loads the
 * receipt data and may merge its lines. It then builds a PrintDocument whose PrintPage handler
 * draws the whole receipt from top to bottom by moving one shared PointF cursor down, mostly in
 * 15-unit rows. The document goes to TryPrintAsync with a three-second limit, and only when that
 * succeeds does a background task mark the header printed and call SendInoviceToPosPlusAndLog.
 * DrawWrapedString is the helper for header text that may wrap, and it advances the cursor by the
 * height it measured.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.PosPlus;
using Pos_dk.Services.Barcode;
using Pos_dk.Services.PosPlus;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {
        /// <summary>
        /// Does all its work inside Task.Run, so the caller's thread is not blocked while data
        /// loads and the job prints. The returned task completes once printing has been attempted
        /// and AddEvent has run; it does not wait for the printed-flag update or the PosPlus call.
        /// </summary>
        public async Task Print80(int BilagId, SupportedPrint supportedPrint)
        {
            // Read once before the task starts; the drawing loop uses it to skip lines whose
            // PriceWithTax is exactly 0.
            bool doNotPrintItemsWithZeroPrice = GlobalInfo.CompanyInfo.DoNotPrintItemsWithZeroPrice;
            await Task.Run(async () =>
            {
                // An id of 0 is accepted only together with SupportedPrint.LastSaved; with any
                // other mode an id of 0 returns without printing or logging.
                if (BilagId == 0 && supportedPrint != SupportedPrint.LastSaved)
                {
                    return;
                }
                // A null result ends the method silently, and nothing is printed or marked.
                var _data = await GetInvoiceData(BilagId, supportedPrint);
                if (_data == null) return;
                var lines = _data.Lines;

                // Lines are merged only when this computer has the merge setting on, the list is
                // non-empty and the country is neither Germany nor Sweden. The merged list
                // replaces _data.Lines, so the drawing loop, the item total and the later status
                // update all see it.
                if (GlobalInfo.CompanyInfo.Computer.MergeInvoiceLinesInPrint)
                {
                    if (_data.Lines?.Count > 0)
                        if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Germany && GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden)
                            _data.Lines = MergeLinesForPrint(_data.Lines);
                }

                var Disc_SesoningPercent = TryParse.Return2DecimalFromText(_data.Header.Kommentar2);
                int TotalItem = _data.Lines.Sum(x => x.UnitQuantity);
                if (_data.Lines?.Count > 0)
                {
                    double Card = _data.Header.Dankort;
                    double Cash = _data.Header.Kontant;
                    double CardCash = Card + Cash;

                    int lineLength = 33;
                    if (Card > 0 && Cash > 0)
                        lineLength -= 1;
                    if (CardCash != 0)
                        lineLength -= 1;

                    int longDescriptions = 0;
                    foreach (var line in _data.Lines)
                    {
                        if (doNotPrintItemsWithZeroPrice && line.PriceWithTax == 0)
                            continue;

                        if (line.Description.Length > 36)
                            longDescriptions++;
                        if (!string.IsNullOrWhiteSpace(line.Comment))
                        {
                            longDescriptions++;
                            if (line.Comment.Length > 36)
                                longDescriptions++;
                        }
                    }
                    var result = ((_data.Lines.Count() + longDescriptions) / lineLength) + 1;
                }

                // StandardPrintController sends the job without the status dialog that the default
                // PrintDocument controller shows.
                PrintDocument printDocument80 = new PrintDocument()
                {
                    PrintController = new StandardPrintController()
                };

                // With all margins 0, MarginBounds covers the whole printable page, so the widths
                // used below are the full paper width.
                printDocument80.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;
                printDocument80.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // The handler never sets e.HasMorePages, so the whole receipt is drawn as one
                // page, and its length depends on how far the cursor moves.
                printDocument80.PrintPage += new PrintPageEventHandler((sender, e) =>
                {
                    // This outer try logs a drawing error and shows it in a dialog. The inner try
                    // around the order number and logo keeps a bad image from stopping the rest of
                    // the receipt.
                    try
                    {
                        
                        string fontName = "Tahoma";
                        float fontSize = 9;
                        PointF curPoint;
                        // lineHieght is the usual step between rows. printXPosition holds a
                        // vertical offset: it starts at 10 and grows by 80 for the order number
                        // and by 200 for the logo.
                        int lineHieght = 15;
                        int printXPosition = 10;
                        curPoint = new PointF(8, printXPosition);
                        try
                        {
                            int availableWidth = e.MarginBounds.Width;

                            if (GlobalInfo.CompanyInfo.Computer.PrintOrderNo)
                            {
                                // The scale is capped at 1, so the 60-unit order-number width
                                // never grows. With a 280-unit page, 280/80 = 3.5 becomes 1, so
                                // newWidth is 60 and xOrderNoPosition is Left + (280 - 60) / 2 =
                                // Left + 110. The text is then drawn 10 units left of that.
                                float scaleWidthOrderNo = Math.Min((float)availableWidth / 80, 1); // Ensure it doesn't scale up
                                int newWidthOrderNo = (int)(60 * scaleWidthOrderNo);

                                // Calculate new X position in order to send image at the middle of print paper
                                int xOrderNoPosition = e.MarginBounds.Left + (availableWidth - newWidthOrderNo) / 2;
                                // The big order number is the customer name when there is one,
                                // otherwise the last two digits of the header id. Id 12345 has
                                // length 5 and gives Substring(3) = "45", while id 7 gives
                                // Substring(0) = "7".
                                string orderNo = "";
                                if (!string.IsNullOrWhiteSpace(_data.Customer?.Name))
                                    orderNo = _data.Customer.Name;
                                else
                                {
                                    var getLastDigit = _data.Header.Id.ToString().Length;
                                    orderNo = _data.Header.Id.ToString().Substring(Math.Max(0, getLastDigit - 2));
                                }
                                // A 40-point font is used for this single string, and it is
                                // disposed right after drawing. Moving printXPosition down 80
                                // keeps the logo and the company text below it.
                                System.Drawing.Font fontOrderNo = new System.Drawing.Font("Tahoma", 40);
                                curPoint.X = xOrderNoPosition - 10;
                                e.Graphics.DrawString(orderNo, fontOrderNo, System.Drawing.Brushes.Black, curPoint);
                                fontOrderNo.Dispose();
                                printXPosition += 80;
                            }
                            // The logo is drawn only when the image holds more than 5 bytes; a
                            // null image makes the lifted comparison false.
                            if (_data.CompanyInfo.Image?.Length > 5)
                            {
                                using (MemoryStream ms = new MemoryStream(_data.CompanyInfo.Image))
                                {
                                    // GDI+ needs the source stream to stay open for as long as the
                                    // Image exists, so the stream and the image are disposed
                                    // together at the end of the nested using blocks.
                                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                                    {
                                        // Calculate scaling factor if image is too wide
                                        float scaleWidth = Math.Min((float)availableWidth / img.Width, 1); // Ensure it doesn't scale up
                                        int newWidth = (int)(300 * scaleWidth);

                                        // Calculate new X position in order to send image at the middle of print paper
                                        int xPosition = e.MarginBounds.Left + (availableWidth - newWidth) / 2;
                                        // Print image
                                        e.Graphics.DrawImage(img, 10, printXPosition, 300, 200);
                                        // The logo is drawn at a fixed 300 x 200, so the company
                                        // text starts 200 units further down.
                                        printXPosition += 200;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the message is logged. Printing carries on from whatever
                            // vertical offset was reached before the failure.
                            GlobalInfo.WriteLog("Print80", "PrintServices", ex.Message);
                        }
                        // The cursor restarts at X 8 and Y = printXPosition. For example, with
                        // both the order number and the logo it starts at 10 + 80 + 200 = 290.
                        curPoint = new PointF(8, printXPosition);
                        // This 9-point Tahoma is the body font for all regular rows and is
                        // disposed at the end of the handler.
                        System.Drawing.Font font = new System.Drawing.Font(fontName, fontSize);
                        // Company block. DrawWrapedString skips blank text without moving the
                        // cursor, so an empty website leaves no gap. The address row made only of
                        // the joining spaces is skipped in the same way.
                        DrawWrapedString(_data.CompanyInfo.Navn, font, ref e, ref curPoint);
                        DrawWrapedString(_data.CompanyInfo.CombinationAdresse + "  " + _data.CompanyInfo.Postnr + "  " + _data.CompanyInfo.City, font, ref e, ref curPoint);
                        DrawWrapedString(GlobalInfo.CountryLanguage["RegistrationNo"]?.ToString() + _data.CompanyInfo.CVR + "    " + _data.CompanyInfo.PhoneNumber, font, ref e, ref curPoint);
                        DrawWrapedString(_data.CompanyInfo.Hjemmeside, font, ref e, ref curPoint);

                        string printName = "";
                        // The customer block appears only for a positive CustomerId. Ids below
                        // 1000 print as a table label with the name; larger ids print the customer
                        // number and then the name on separate rows.
                        if (_data.Customer?.CustomerId > 0)
                        {
                            if (_data.Customer?.CustomerId < 1000)
                                DrawWrapedString(GlobalInfo.CountryLanguage["Table"]?.ToString() + " " + _data.Customer.Name, font, ref e, ref curPoint);
                            else
                            {
                                DrawWrapedString(GlobalInfo.CountryLanguage["CustomerNo"]?.ToString() + _data.Customer.CustomerId.ToString(), font, ref e, ref curPoint);
                                DrawWrapedString(_data.Customer.Name, font, ref e, ref curPoint);
                            }
                            DrawWrapedString(_data.Customer.Address + " " + _data.Customer.PostalCode + " " + _data.Customer.City, font, ref e, ref curPoint);
                            // The personal id and the phone are each left out when blank. If both
                            // are blank, the string is empty and DrawWrapedString draws nothing.
                            DrawWrapedString((string.IsNullOrWhiteSpace(_data.Customer.PersonalId) ? "" : GlobalInfo.CountryLanguage["RegistrationNo"]?.ToString() + _data.Customer.PersonalId) + (string.IsNullOrWhiteSpace(_data.Customer.PhoneNo) ? "" : "  " + _data.Customer.PhoneNo), font, ref e, ref curPoint);
                        }

                        curPoint.X = 8;
                        // Choosing the title: Kommentar2 is used as the title text when it is
                        // non-empty and ReturnDecimalFromText reads it as 0, with a copy prefix if
                        // the header was already printed. Otherwise a header whose Id is greater
                        // than a positive CreditId is titled as a credit note. For example, Id 120
                        // with CreditId 100 is a credit note, while Id 100 with CreditId 120 keeps
                        // the invoice title.
                        if (!string.IsNullOrEmpty(_data.Header.Kommentar2) && TryParse.ReturnDecimalFromText(_data.Header.Kommentar2) == 0)
                        {
                            if (_data.Header.IsPrinted)
                                printName = GlobalInfo.CountryLanguage["Copy"] + " " + _data.Header.Kommentar2 + GlobalInfo.CountryLanguage["No"]?.ToString();
                            else
                                printName = _data.Header.Kommentar2 + GlobalInfo.CountryLanguage["No"]?.ToString();
                        }
                        else if (_data.Header.IsPrinted)
                        {
                            if (_data.Header.CreditId > 0 && _data.Header.Id > _data.Header.CreditId)
                                printName = GlobalInfo.CountryLanguage["Copy"] + " " + GlobalInfo.CountryLanguage["CreditNote"];
                            else
                                printName = GlobalInfo.CountryLanguage["Copy"] + " " + GlobalInfo.CountryLanguage["InvliceNo"];
                        }
                        else if (_data.Header.CreditId > 0 && _data.Header.Id > _data.Header.CreditId)
                        {
                            printName = GlobalInfo.CountryLanguage["CreditNote"]?.ToString();
                        }
                        else printName = GlobalInfo.CountryLanguage["InvliceNo"]?.ToString();


                        // The title starts at twice the body size (18 points) and is replaced by
                        // the font FitFontToWidth returns for the page width less 30 units of
                        // padding, with the 9-point base size also passed.
                        System.Drawing.Font fontInvoiceOrderNo = new System.Drawing.Font(fontName, fontSize * 2);
                        string InvoiceOrderNo = printName + _data.Header.Id.ToString();
                        float availableWidthInvoiceOrderNo = e.MarginBounds.Width - 30; // Leave some padding

                        fontInvoiceOrderNo = FitFontToWidth(e.Graphics, InvoiceOrderNo, fontInvoiceOrderNo, availableWidthInvoiceOrderNo, fontSize);
                        DrawWrapedString(InvoiceOrderNo, fontInvoiceOrderNo, ref e, ref curPoint);
                        fontInvoiceOrderNo.Dispose();
                        // The rows that refer to a credit use a +15 / -15 pair. The text lands one
                        // row lower, but the cursor's net advance is only the measured height; the
                        // later single 15-unit step supplies the gap. Id below CreditId means this
                        // invoice was credited, and Id above CreditId means this is the credit
                        // note.
                        if (_data.Header.CreditId > 0 && _data.Header.Id < _data.Header.CreditId)
                        {
                            curPoint.Y += lineHieght;
                            DrawWrapedString(GlobalInfo.CountryLanguage["CreditedinvoiceNote"]?.ToString() + ".: " + _data.Header.CreditId.ToString(), font, ref e, ref curPoint);
                            curPoint.Y -= lineHieght;
                        }
                        else if (_data.Header.CreditId > 0 && _data.Header.Id > _data.Header.CreditId)
                        {
                            curPoint.Y += lineHieght;
                            DrawWrapedString(GlobalInfo.CountryLanguage["CreditNoteOfinvoice"]?.ToString() + ".: " + _data.Header.CreditId.ToString(), font, ref e, ref curPoint);
                            curPoint.Y -= lineHieght;
                        }
                        // Swedish receipts add the PosPlus receipt number and the control unit
                        // serial, using the same one-row shift.
                        if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                        {
                            curPoint.Y += lineHieght;
                            DrawWrapedString(GlobalInfo.CountryLanguage["ReceiptNumber"]?.ToString() + ".: " + _data.Header.ReceiptNumber.ToString(), font, ref e, ref curPoint);
                            DrawWrapedString("controlUnitSerial: " + GlobalInfo.PosPlusBaseInfo.ControlUnitSerial, font, ref e, ref curPoint);
                            curPoint.Y -= lineHieght;
                        }
                        curPoint.Y += lineHieght;
                        // The register id row shows the PosPlus cash register name for Sweden and
                        // the license value for every other country.
                        if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                        {
                            DrawWrapedString("Kassa ID.: " + GlobalInfo.PosPlusBaseInfo.CashRegisterName, font, ref e, ref curPoint);
                            
                        }
                        else
                        {
                            DrawWrapedString("Kasse ID.: " + GlobalInfo.EvmeBexPosLicense, font, ref e, ref curPoint);
                        }

                        // The date and the seller share one row, drawn 20 units above the current
                        // cursor rather than on a new row. The date keeps the first 16 characters
                        // of its default ToString text, so that text must be at least 16
                        // characters long.
                        DrawRightAndLeftText(e.Graphics, curPoint.Y - lineHieght - 5, e.MarginBounds, _data.Header.Date.ToString().Substring(0, 16), _data.Header.SalerName, (int)fontSize);

                        curPoint.X = 8;
                        curPoint.Y += lineHieght;
                        e.Graphics.DrawString("----------------------------------------------------------------------", font, Brushes.Black, curPoint);

                        // Far alignment with a point makes the text end at that X. Every amount
                        // drawn with this format at X 272 is right-aligned to the same edge.
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Far;

                        string str = "";
                        int dpos = 0;
                        string subStr = "";

                        // Items print in Id order, whatever order the list holds after any merge.
                        foreach (var line in _data.Lines.OrderBy(x => x.Id))
                        {
                            if (doNotPrintItemsWithZeroPrice && line.PriceWithTax == 0)
                                continue;

                            // A line described "rabat" in any letter case prints as one bold row,
                            // with no wrapping and no comment: the upper-case text at X 8,
                            // quantity × price at X 72 and the total right-aligned at 272.
                            if (line.Description.ToLower() == "rabat")
                            {
                                curPoint.X = 8;
                                System.Drawing.Font boldFont = new System.Drawing.Font(fontName, fontSize, FontStyle.Bold);
                                curPoint.Y += lineHieght;
                                e.Graphics.DrawString(line.Description.ToUpper(), boldFont, Brushes.Black, curPoint);
                                curPoint.X = 72;
                                e.Graphics.DrawString(line.Quantity + " x " + TryParse.NumberFormat(line.PriceAsIs), boldFont, Brushes.Black, curPoint);
                                curPoint.X = 272;
                                e.Graphics.DrawString(TryParse.NumberFormat(line.TotalPriceAsIs), boldFont, Brushes.Black, curPoint, format);
                                boldFont.Dispose();
                                continue;
                            }

                            curPoint.X = 8;
                            str = line.Description;
                            // Descriptions wrap at 30 characters per row. A newline at positions 1
                            // to 30 ends the row there; otherwise the text is cut hard at 30. A
                            // 70-character description with no newline gives rows of 30, 30 and
                            // 10. A newline at index 0 is not treated as a break.
                            int descriptionMaxLength = 30;
                            while (str != "")
                            {
                                curPoint.Y += lineHieght;
                                dpos = str.IndexOf(Environment.NewLine);
                                if (dpos > 0 && dpos < descriptionMaxLength + 1)
                                {
                                    subStr = str.Substring(0, dpos);
                                    str = str.Substring(dpos + Environment.NewLine.Length);
                                }
                                else if (str.Length > descriptionMaxLength)
                                {
                                    subStr = str.Substring(0, descriptionMaxLength);
                                    str = str.Substring(descriptionMaxLength, str.Length - descriptionMaxLength);
                                }
                                else if (str.Length > 0)
                                {
                                    subStr = str;
                                    str = "";
                                }
                                // The cursor moves down before this check, so a blank piece still
                                // uses up a row.
                                if (!string.IsNullOrWhiteSpace(subStr))
                                    e.Graphics.DrawString(subStr, font, Brushes.Black, curPoint);
                            }
                            // The comment wraps with the same 30-character rule; a null comment
                            // gives an empty string and no rows.
                            str = line.Comment ?? "";
                            while (str != "")
                            {
                                curPoint.Y += lineHieght;
                                dpos = str.IndexOf(Environment.NewLine);
                                if (dpos > 0 && dpos < descriptionMaxLength + 1)
                                {
                                    subStr = str.Substring(0, dpos);
                                    str = str.Substring(dpos + Environment.NewLine.Length);
                                }
                                else if (str.Length > descriptionMaxLength)
                                {
                                    subStr = str.Substring(0, descriptionMaxLength);
                                    str = str.Substring(descriptionMaxLength, str.Length - descriptionMaxLength);
                                }
                                else if (str.Length > 0)
                                {
                                    subStr = str;
                                    str = "";
                                }
                                if (!string.IsNullOrWhiteSpace(subStr))
                                    e.Graphics.DrawString(subStr, font, Brushes.Black, curPoint);
                            }

                            curPoint.Y += lineHieght;
                            curPoint.X = 8;
                            // For weight units the stored quantity is in thousandths and is
                            // divided by 1000 before NumberFormat. For example, 1250 becomes 1.25.
                            // Other units print the raw integer.
                            string PrintQuantity = line.UnitId == (int)SupportedUnits.Weight ? TryParse.NumberFormat((decimal)line.Quantity / 1000) : line.Quantity.ToString();
                            e.Graphics.DrawString(PrintQuantity + " x " + TryParse.NumberFormat(line.PriceAsIs), font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(line.TotalPriceAsIs), font, Brushes.Black, curPoint, format);
                            // Gift card lines also print the line comment as a Code 128 barcode,
                            // stretched into a fixed 280 x 40 rectangle under the price row. The
                            // cursor then moves 30 units, and the next row's own 15-unit step
                            // clears the 40-unit image.
                            if (line.ItemNumber == (int)SupportedSaleItems.GiftCard)
                            {
                                curPoint.Y += lineHieght;
                                curPoint.X = 15;
                                int barcodeMaxWidth = 70;
                                using (Bitmap barcode = BarcodeService.GenerateCode128WithText(line.Comment, 270, 40, 20, "Arial", 1, 16))
                                {
                                    float scaleWidth = Math.Min((float)barcodeMaxWidth / barcode.Width, 1); // Ensure it doesn't scale up
                                    int newWidth = (int)(barcode.Width * scaleWidth);

                                    // Calculate new X position in order to send image at the middle of print paper
                                    int xPosition = e.MarginBounds.Left + (barcodeMaxWidth - newWidth) / 2;
                                    // Print image
                                    e.Graphics.DrawImage(barcode, new System.Drawing.Rectangle(8, (int)curPoint.Y, 280, 40));
                                }
                                curPoint.X = 8;
                                curPoint.Y += lineHieght;
                                curPoint.Y += lineHieght;
                            }

                        }
                        curPoint.Y += lineHieght;
                        curPoint.X = 8;
                        // The order discount row appears only when the discount is non-zero: the
                        // label at X 8, the percent at 8 + 53 = 61 and the amount right-aligned at
                        // 61 + 199 = 260.
                        if (_data.Header.Discount != 0)
                        {
                            curPoint.X = 8;
                            e.Graphics.DrawString(GlobalInfo.CountryLanguage["Discount"]?.ToString(), font, Brushes.Black, curPoint);
                            curPoint.X += 53;
                            e.Graphics.DrawString(TryParse.NumberFormat(_data.Header.DiscountPercent) + " %", font, Brushes.Black, curPoint);
                            curPoint.X += 199;
                            e.Graphics.DrawString(" " + TryParse.NumberFormat(_data.Header.Discount), font, Brushes.Black, curPoint, format);
                            curPoint.Y += lineHieght;
                        }
                        curPoint.X = 8;
                        e.Graphics.DrawString("----------------------------------------------------------------------", font, Brushes.Black, curPoint);
                        curPoint.Y += lineHieght + 2;
                        string subTotalText = string.Empty;
                        double subTotal = 0;
                        // When CompanyInfo.Tax is false, the first total is the net amount under
                        // the net label, and the VAT-inclusive total follows the tax rows. When it
                        // is true, only the VAT-inclusive amount is shown here. Sweden also adds a
                        // net row in both cases.
                        if (!_data.CompanyInfo.Tax)
                        {
                            subTotalText = GlobalInfo.CountryLanguage["SubtotalNet"]?.ToString();
                            subTotal = _data.Header.NetAmount;
                        }
                        else
                        {
                            subTotalText = GlobalInfo.CountryLanguage["TotalinclVAT"]?.ToString();
                            subTotal = _data.Header.Amount;
                        }
                        curPoint.Y += 2;
                        curPoint.X = 8;
                        e.Graphics.DrawString(subTotalText + " " + GlobalInfo.CountryLanguage["Currency"], font, Brushes.Black, curPoint);
                        curPoint.X = 272;
                        e.Graphics.DrawString(TryParse.NumberFormat(subTotal), font, Brushes.Black, curPoint, format);
                        curPoint.X = 8;
                        if (_data.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                        {
                            curPoint.Y += lineHieght + 2;
                            curPoint.X = 8;
                            e.Graphics.DrawString(GlobalInfo.CountryLanguage["SubtotalNet"] + " " + GlobalInfo.CountryLanguage["Currency"], font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(_data.Header.NetAmount), font, Brushes.Black, curPoint, format);
                            curPoint.X = 8;
                        }
                        // One row per entry in _data.Taxs. The name comes from GlobalInfo.Taxs by
                        // matching id, and the amount is right-aligned at 272.
                        foreach (KeyValuePair<int, decimal> tax in _data.Taxs)
                        {
                            curPoint.X = 8;
                            curPoint.Y += lineHieght;
                            e.Graphics.DrawString(GlobalInfo.Taxs.FirstOrDefault(X => X.Id == tax.Key).Name + " ", font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(tax.Value), font, Brushes.Black, curPoint, format);
                        }
                        if (!_data.CompanyInfo.Tax)
                        {
                            curPoint.Y += lineHieght + 2;
                            curPoint.X = 8;
                            subTotalText = GlobalInfo.CountryLanguage["TotalinclVAT"]?.ToString();
                            e.Graphics.DrawString(subTotalText + " " + GlobalInfo.CountryLanguage["Currency"], font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(_data.Header.Amount), font, Brushes.Black, curPoint, format);
                        }
                        double Cash = _data.Header.Kontant;
                        double Card = _data.Header.Dankort;
                        curPoint.X = 8;
                        curPoint.Y += lineHieght;
                        curPoint.Y += 2;
                        // LineCounter starts at 4 and drops by one for each cash, card, refund and
                        // item-quantity row drawn. The leftover is added as blank rows before the
                        // barcode, so the barcode lands at the same height. For example, cash only
                        // leaves 4 - 1 - 1 = 2, which adds 30 units of padding.
                        int LineCounter = 4;
                        if (_data.Header.Kontant > 0)
                        {
                            e.Graphics.DrawString(GlobalInfo.CountryLanguage["Cash"] + " " + GlobalInfo.CountryLanguage["Currency"], font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(_data.Header.Kontant), font, Brushes.Black, curPoint, format);
                            curPoint.X = 8;
                            curPoint.Y += lineHieght;
                            LineCounter--;
                        }
                        if (_data.Header.Dankort > 0)
                        {
                            // The card row is labelled with the active payment method whose Id
                            // matches the header's PaymentId. If none matches, it falls back to
                            // the country's card text.
                            string paymentMethodName = GlobalInfo.ActivePayments.FirstOrDefault(x => x.Id == _data.Header.PaymentId)?.Name ?? GlobalInfo.CountryLanguage["Card"];
                            e.Graphics.DrawString(paymentMethodName + " " + GlobalInfo.CountryLanguage["Currency"], font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(_data.Header.Dankort), font, Brushes.Black, curPoint, format);
                            curPoint.X = 8;
                            curPoint.Y += lineHieght;
                            LineCounter--;
                        }

                        if (_data.Header.Refund > 0)
                        {
                            e.Graphics.DrawString(GlobalInfo.CountryLanguage["Refund"] + " " + GlobalInfo.CountryLanguage["Currency"], font, Brushes.Black, curPoint);
                            curPoint.X = 272;
                            e.Graphics.DrawString(TryParse.NumberFormat(_data.Header.Refund), font, Brushes.Black, curPoint, format);
                            curPoint.Y += lineHieght;
                            LineCounter--;
                        }
                        // The quantity counts UnitQuantity over every line, including zero-price
                        // lines that were skipped when drawing.
                        int totalQty = _data.Lines.Sum(x => x.UnitQuantity);
                        curPoint.X = 8;

                        e.Graphics.DrawString(GlobalInfo.CountryLanguage["ItemQuantity"] + " " + totalQty, font, Brushes.Black, curPoint);
                        curPoint.Y += lineHieght;
                        LineCounter--;

                        //Draw Barcode
                        if (!GlobalInfo.CompanyInfo.Computer.IsDisableBarcodePrint)
                        {
                            // The barcode encodes "invoice" or "order" followed by the header id.
                            // It is shrunk only when wider than the page and centred. For example,
                            // a 400-unit barcode on a 280-unit page scales by 0.7 to 280 at X Left
                            // + 0, while a 200-unit barcode stays 200 wide at Left + 40.
                            curPoint.Y += LineCounter * lineHieght;
                            curPoint.X = 8;
                            int availableWidth = e.MarginBounds.Width;
                            // Insert Barcode
                            using (Bitmap barcode = BarcodeService.GenerateCode128WithText((_data.Header.InvoiceOrOrder == "Invoice" ? "invoice" : "order") + _data.Header.Id.ToString(), 150, 80, 10, "Arial", 10, 16, true))
                            {
                                // Calculate scaling factor if image is too wide
                                float scaleWidth = Math.Min((float)availableWidth / barcode.Width, 1); // Ensure it doesn't scale up
                                int newWidth = (int)(barcode.Width * scaleWidth);

                                // Calculate new X position in order to send image at the middle of print paper
                                int xPosition = e.MarginBounds.Left + (availableWidth - newWidth) / 2;
                                // Print image
                                e.Graphics.DrawImage(barcode, new System.Drawing.Rectangle(xPosition, (int)curPoint.Y, newWidth, 70));
                            }
                            // The barcode is drawn 70 units high. Advancing 60 here plus the
                            // following 15 puts the next text 75 units below its top.
                            curPoint.Y += (lineHieght * 4);
                        }

                        curPoint.Y += lineHieght;
                        curPoint.X = 8;
                        int extraLine = 0;

                        dpos = 0;
                        subStr = "";
                        // The footer text wraps at 47 characters per row. Unlike the item loops, a
                        // newline at index 0 also ends a row, giving an empty row that is not
                        // drawn but still advances 15 units. Each row counted in extraLine moves
                        // the QR code further down.
                        int bottomLength = 47;
                        str = GlobalInfo.CompanyInfo.ReceiptFoder ?? "";
                        while (str != "")
                        {
                            dpos = str.IndexOf(Environment.NewLine);
                            if (dpos > -1 && dpos < bottomLength + 1)
                            {
                                subStr = str.Substring(0, dpos);
                                str = str.Substring(dpos + Environment.NewLine.Length);
                            }
                            else if (str.Length > bottomLength)
                            {
                                subStr = str.Substring(0, bottomLength);
                                str = str.Substring(bottomLength, str.Length - bottomLength);
                            }
                            else if (str.Length > 0)
                            {
                                subStr = str;
                                str = "";
                            }
                            if (!string.IsNullOrWhiteSpace(subStr))
                            {
                                e.Graphics.DrawString(subStr, font, Brushes.Black, curPoint);
                            }
                            curPoint.Y += lineHieght;
                            extraLine++;
                        }
                        // The QR code sits 15 × (5 + extraLine) units below the cursor; two footer
                        // rows put it 105 units down. PrintFiskalyQR receives the header's IsTss
                        // flag and QR text and X 35.
                        int QRPointY = (int)curPoint.Y + (lineHieght * (5 + extraLine));
                        PrintFiskalyQR(_data.Header.IsTss, _data.Header.FiskalySaleHeaderQR, 2, e, 35, QRPointY);
                        // FlatPay details print only on invoices, and only when the FlatPay record
                        // has a positive Id.
                        if (_data.Header.InvoiceOrOrder == "Invoice")
                        {
                            if (_data.FlatPay?.Id > 0)
                            {
                                curPoint.X = 8;
                                PrintFlatPay(e, curPoint, font, _data.FlatPay);
                            }
                        }
                        font.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // A drawing error is logged and shown in a modal dialog. The job still
                        // ends with whatever was drawn before the exception.
                        GlobalInfo.WriteLog("Print80", "PrintServices", ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                });

                // TryPrintAsync gets a three-second limit. A false result is logged and returns
                // early, so the header is not marked printed, nothing goes to PosPlus and AddEvent
                // is skipped.
                var printTask = TryPrintAsync(printDocument80, TimeSpan.FromSeconds(3));

                if (!await printTask)
                {
                    // Timeout occurred
                    GlobalInfo.WriteLog("Print80Kitchen", "PrintServices", $"Print timed out on '{printDocument80.PrinterSettings.PrinterName}'. Assuming offline/hung driver.");
                    return;
                }


                // This task is started and not awaited, so Print80 can complete before the header
                // is marked printed. Errors here are logged and shown in a dialog instead of
                // reaching the caller.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Invoices update the sale header's printed flag. Every other
                        // InvoiceOrOrder value updates the immediate bilag header instead.
                        if (_data.Header.InvoiceOrOrder == "Invoice")
                            await _updateData.SaleHeaderIsPrintedAsync(_data.Header.Id);
                        else
                            await _updateData.ImmediateBilagHeaderIsPrintedAsync(_data.Header.Id);

                        // Runs only after the printed-flag update has completed, so the two happen
                        // in that order.
                        await SendInoviceToPosPlusAndLog(_data.Header, _data.Lines);
                        
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("Print80", "PrintServices", ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                });

                // Records the print event right after the background task starts, without waiting
                // for it.
                AddEvent(_data.Header, " print 80mm");
            });
        }

        /// <summary>
        /// Posts a printed Swedish sale to PosPlus. It acts only when the country is Sweden,
        /// PosPlus is active on this computer and the header passed in has IsPrinted set; in every
        /// other case it returns false. It checks that the API is reachable, reads the stored
        /// PosPlus header to get the receipt number, posts the lines with the sale date and a
        /// credit flag, and shows a warning when a call fails.
        /// </summary>
        private async Task<bool> SendInoviceToPosPlusAndLog(SaleHeaderModel saleHeader, List<SaleLineModel> lines)
        {
            if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden && GlobalInfo.CompanyInfo.Computer.IsPosPlusActive && saleHeader.IsPrinted)
            {
                var check = await _posPlusApi.IsApiAvailableAsync();
                // An unreachable API shows its status code in a warning and returns false before
                // anything is posted.
                if (!check.IsSuccessStatusCode)
                {
                    new MessageBoxCustom("PosPlus is not available: " + check.StatusCode, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return false;
                }

                // Uses the same rule as the receipt title: a positive CreditId lower than this
                // header's Id marks a credit note.
                bool isCreditInvoice = saleHeader.CreditId > 0 && saleHeader.Id > saleHeader.CreditId;
                // The receipt number posted comes from the PosPlus header stored for this sale id,
                // not from the sale header itself.
                PosPlusSaleHeader posPlusHeader = await _getData.PosPlusSaleHeaderByHeaderIdAsync(saleHeader.Id);
                var response = await _posPlusApi.PostTransactionAsync(posPlusHeader.ReceiptNumber, lines, saleHeader.Date, isCreditInvoice);
                string text = response.Content;
                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom("_Unable to contact Srv4pos server. [Try again]/[Cancel purchase]", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                }
                // Returns true only when the post succeeded; on failure the warning above has
                // already been shown.
                return response.IsSuccessStatusCode;
            }
            return false;
        }

        // Draws text at curPoint, wrapped to the width left on the page, and moves curPoint below it.
        private static void DrawWrapedString(string text, Font font, ref PrintPageEventArgs e, ref PointF curPoint)
        {
            // Blank or null text draws nothing and leaves the cursor where it was.
            if (string.IsNullOrWhiteSpace(text))
                return;

            // The width runs from the cursor's X to MarginBounds.Width. With zero margins this is
            // the space to the right edge; for example, a 280-unit page at X 8 gives 272.
            float width = e.MarginBounds.Width - curPoint.X;
            // MeasureString with that width returns the wrapped height. Drawing into a rectangle
            // of the same width and height wraps the text the same way, and the cursor then moves
            // down by exactly that height.
            SizeF size = e.Graphics.MeasureString(text, font, (int)width);
            e.Graphics.DrawString(text, font, Brushes.Black, new RectangleF(curPoint.X, curPoint.Y, width, size.Height));
            curPoint.Y += size.Height;
        }
    }
}
