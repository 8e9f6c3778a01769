/*
 * Draws an A4 invoice or order one page at a time. PrintPage is the page handler of the print run
 * and is called once per page. It draws the company and customer header, a block of sale lines
 * and, on the last page, the totals. The fields carry state between calls: data.Lines shrinks by
 * the lines each page printed, so the next call continues with the rest, and pageAntal counts the
 * pages still to come and can grow by one when lines overflow. After the last page a FlatPay block
 * may follow on a page of its own. MarkPrintedAndSendAsync then marks the header as printed and
 * sends it on.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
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
        private sealed partial class A4PrintJob
        {
            // The state PrintA4 hands over to its page handler.
            internal PrintServices owner;
            /// <summary>
            /// The document being printed. PrintPage removes printed entries from data.Lines and
            /// clears data.FlatPay after its page, so both change during the run.
            /// </summary>
            internal PrintInvoiceModel data;
            /// <summary>
            /// Pages left, including the current one. A value of 1 marks the last page, which gets
            /// the totals and the tax summary; the count is decremented on every page that draws a
            /// header.
            /// </summary>
            internal int pageAntal;
            /// <summary>
            /// Incremented before it is drawn, so the first page shows 1. It is set back to 0 after
            /// the last page, together with totalPages.
            /// </summary>
            internal int pageNumber;
            /// <summary>
            /// The total shown after the page number; it grows by one when an overflow page is
            /// appended.
            /// </summary>
            internal int totalPages;
            internal decimal giftCardAmount;
            internal double invoiceItemsQuntity;
            /// <summary>
            /// Set true after the last invoice page when a FlatPay record exists. The next
            /// PrintPage call then draws only that block.
            /// </summary>
            internal bool printFlatPay;

            /// <summary>
            /// Coordinates are in the page units of e.Graphics. Rules run from x 30 to 790, the
            /// heading band lies between y 260 and 279, sale rows start at y 280 and are 22 apart,
            /// and the footer rule is at y 1028.
            /// </summary>
            internal void PrintPage(object sender, PrintPageEventArgs e)
            {
                int leftMargin = 30;
                int headerLineY = 260;
                int footerLineY = 1028;
                int logoX = 240;
                int logoY = 40;
                string fontName = "Times New Roman";
                float fontSize = 12f;
                int leftColumnX = 40;
                int rightColumnX = 550;
                int topY = 20;
                int lineHeight = 22;
                int linesTopY = 280;
                int itemNoX = 40;
                int descriptionX = 200;
                int unitX = 520;
                int quantityX = 590;
                int priceX = 680;
                int amountX = 770;
                int pageNumberX = 740;
                int pageNumberY = 1040;
                Font font = new Font(fontName, fontSize);

                // The FlatPay page draws only the FlatPay block, ends the run with HasMorePages
                // false and clears data.FlatPay so it is not printed again. It can only run after
                // printFlatPay was set on the last page.
                if (data.FlatPay?.Id > 0 && printFlatPay)
                {
                    PointF flatPayPoint = new PointF(descriptionX + 100, linesTopY + lineHeight);
                    PrintServices.PrintFlatPay(e, flatPayPoint, font, data.FlatPay);
                    font.Dispose();
                    e.HasMorePages = false;
                    data.FlatPay = null;
                    return;
                }

                Pen pen = new Pen(Brushes.Black, 2f);
                // Without a header (null, or Id 0 or less) nothing is drawn, no lines are consumed
                // and pageAntal is left as it was; HasMorePages is not set here.
                if (!(data.Header?.Id > 0))
                {
                    pen.Dispose();
                    font.Dispose();
                    return;
                }

                // Two rules frame the column headings, which are drawn at y 260 (linesTopY - 20).
                e.Graphics.DrawLine(pen, 30, headerLineY, 790, headerLineY);
                e.Graphics.DrawLine(pen, 30, headerLineY + 19, 790, headerLineY + 19);

                // The logo is drawn only when the image holds more than five bytes, scaled to 300
                // by 150 at (240, 40).
                if (data.CompanyInfo.Image?.Length > 5)
                {
                    using (MemoryStream stream = new MemoryStream(data.CompanyInfo.Image))
                    using (Image logo = Image.FromStream(stream))
                    {
                        e.Graphics.DrawImage(logo, logoX, logoY, 300, 150);
                    }
                }

                e.Graphics.DrawLine(pen, leftMargin, footerLineY, 790, footerLineY);
                // Company rows sit at topY + lineHeight * n, from y 42 for n = 1 down to y 218 for
                // the register id row, n = 9.
                e.Graphics.DrawString(data.CompanyInfo.Navn, font, Brushes.Black, leftColumnX, topY + lineHeight);
                e.Graphics.DrawString(data.CompanyInfo.CombinationAdresse, font, Brushes.Black, leftColumnX, topY + lineHeight * 2);
                e.Graphics.DrawString(data.CompanyInfo.Postnr + "  " + data.CompanyInfo.City, font, Brushes.Black, leftColumnX, topY + lineHeight * 3);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Phone"] + data.CompanyInfo.PhoneNumber, font, Brushes.Black, leftColumnX, topY + lineHeight * 4);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + data.CompanyInfo.CVR, font, Brushes.Black, leftColumnX, topY + lineHeight * 5);
                e.Graphics.DrawString(data.CompanyInfo.Hjemmeside, font, Brushes.Black, leftColumnX, topY + lineHeight * 6);
                e.Graphics.DrawString(data.CompanyInfo.CompanyEmail, font, Brushes.Black, leftColumnX, topY + lineHeight * 7);
                e.Graphics.DrawString(data.CompanyInfo.Banknavn + "  " + data.CompanyInfo.Regnr + "  " + data.CompanyInfo.Kontonr, font, Brushes.Black, leftColumnX, topY + lineHeight * 8);

                // Sweden prints the register name here. In the branch below it also prints the
                // receipt number in the right column of the same row and the control unit serial
                // on row 10 (y 240). Other countries print the license instead.
                if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden)
                {
                    e.Graphics.DrawString("Kassa ID.: " + GlobalInfo.PosPlusBaseInfo.CashRegisterName, font, Brushes.Black, leftColumnX, topY + lineHeight * 9);
                }
                else
                {
                    e.Graphics.DrawString("Kasse ID.: " + GlobalInfo.EvmeBexPosLicense, font, Brushes.Black, leftColumnX, topY + lineHeight * 9);
                }

                if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden)
                {
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["ReceiptNumber"]?.ToString() + ".: " + data.Header.ReceiptNumber.ToString(), font, Brushes.Black, rightColumnX, topY + lineHeight * 9);
                    e.Graphics.DrawString("controlUnitSerial: " + GlobalInfo.PosPlusBaseInfo.ControlUnitSerial, font, Brushes.Black, leftColumnX, topY + lineHeight * 10);
                }

                // On the last planned page with more than one tax rate, the footer text moves down
                // one row to y 1052, because the tax summary takes y 1030 on that page.
                if (pageAntal == 1 && GlobalInfo.Taxs.Count > 1)
                {
                    e.Graphics.DrawString(GlobalInfo.CompanyInfo.ReceiptFoder, font, Brushes.Black, leftColumnX, 1030 + lineHeight);
                }
                else
                {
                    e.Graphics.DrawString(GlobalInfo.CompanyInfo.ReceiptFoder, font, Brushes.Black, leftColumnX, 1030f);
                }

                // The customer block is drawn only for a customer id above 0, in rows 1 to 5 of
                // the right column at x 550.
                if (data.Customer?.CustomerId > 0)
                {
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["CustomerNo"] + data.Customer.CustomerId.ToString(), font, Brushes.Black, rightColumnX, topY + lineHeight);
                    e.Graphics.DrawString(data.Customer.Name, font, Brushes.Black, rightColumnX, topY + lineHeight * 2);
                    e.Graphics.DrawString(data.Customer.Address, font, Brushes.Black, rightColumnX, topY + lineHeight * 3);
                    e.Graphics.DrawString(data.Customer.PostalCode + " " + data.Customer.City, font, Brushes.Black, rightColumnX, topY + lineHeight * 4);
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + data.Customer.PersonalId, font, Brushes.Black, rightColumnX, topY + lineHeight * 5);
                }

                // Kommentar2 overrides the title. Otherwise an Id above a positive CreditId gives
                // the credit note title, printed before or not; a printed header otherwise gets
                // the copy title and an unprinted one the invoice title. E.g. Id 120 with CreditId
                // 100 gives the CreditNote text followed by 120; Id 100 with CreditId 120, already
                // printed, gives the CopyInvoiceNo text followed by 100.
                string documentTitle;
                if (!string.IsNullOrEmpty(data.Header.Kommentar2))
                {
                    documentTitle = data.Header.Kommentar2 + GlobalInfo.CountryLanguage["No"] + data.Header.Id.ToString();
                }
                else if (data.Header.IsPrinted)
                {
                    if (data.Header.CreditId > 0 && data.Header.Id > data.Header.CreditId)
                    {
                        documentTitle = GlobalInfo.CountryLanguage["CreditNote"] + data.Header.Id.ToString();
                    }
                    else
                    {
                        documentTitle = GlobalInfo.CountryLanguage["CopyInvoiceNo"] + data.Header.Id.ToString();
                    }
                }
                else if (data.Header.CreditId > 0 && data.Header.Id > data.Header.CreditId)
                {
                    documentTitle = GlobalInfo.CountryLanguage["CreditNote"] + data.Header.Id.ToString();
                }
                else
                {
                    documentTitle = GlobalInfo.CountryLanguage["InvliceNo"] + data.Header.Id.ToString();
                }
                e.Graphics.DrawString(documentTitle, font, Brushes.Black, rightColumnX, topY + lineHeight * 6);

                // The date is the first ten characters of the header date's default text in the
                // current culture.
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Date"] + data.Header.Date.ToString().Substring(0, 10), font, Brushes.Black, rightColumnX, topY + lineHeight * 7);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["ProcessedBy"] + data.Header.SalerName, font, Brushes.Black, rightColumnX, topY + lineHeight * 8);

                PointF itemNoHeader = new PointF(itemNoX, linesTopY - 20);
                PointF descriptionHeader = new PointF(descriptionX, linesTopY - 20);
                PointF unitHeader = new PointF(unitX, linesTopY - 20);
                PointF quantityHeader = new PointF(quantityX, linesTopY - 20);
                PointF priceHeader = new PointF(priceX, linesTopY - 20);
                PointF amountHeader = new PointF(amountX, linesTopY - 20);
                StringFormat itemNoFormat = new StringFormat();
                itemNoFormat.Alignment = StringAlignment.Near;
                StringFormat descriptionFormat = new StringFormat();
                descriptionFormat.Alignment = StringAlignment.Near;
                StringFormat centerFormat = new StringFormat();
                centerFormat.Alignment = StringAlignment.Center;
                StringFormat priceFormat = new StringFormat();
                priceFormat.Alignment = StringAlignment.Far;
                StringFormat amountFormat = new StringFormat();
                amountFormat.Alignment = StringAlignment.Far;

                // Each Font replaced in this method is disposed first, so only the one held at the
                // end needs disposing.
                font.Dispose();
                font = new Font(fontName, fontSize, FontStyle.Bold);
                // The item number heading is looked up under "VarenrStegkodeModelnr_" plus the
                // company's setting. An empty setting, or a key not in CountryLanguage, falls back
                // to ModelNo.
                string itemNoKey = "VarenrStegkodeModelnr_" + data.CompanyInfo.VarenrStegkodeModelnr;
                if (!string.IsNullOrEmpty(data.CompanyInfo.VarenrStegkodeModelnr) && GlobalInfo.CountryLanguage.ContainsKey(itemNoKey))
                {
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage[itemNoKey], font, Brushes.Black, itemNoHeader, itemNoFormat);
                }
                else
                {
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["ModelNo"], font, Brushes.Black, itemNoHeader, itemNoFormat);
                }
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Description"], font, Brushes.Black, descriptionHeader, descriptionFormat);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Unit"], font, Brushes.Black, unitHeader, centerFormat);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Quantity"], font, Brushes.Black, quantityHeader, centerFormat);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Amount"], font, Brushes.Black, priceHeader, priceFormat);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Amount"], font, Brushes.Black, amountHeader, amountFormat);

                int lineIndex = 0;
                int extraLines = 0;
                font.Dispose();
                font = new Font(fontName, fontSize);
                StringFormat rightFormat = new StringFormat();
                rightFormat.Alignment = StringAlignment.Far;
                StringFormat unitFormat = new StringFormat();
                unitFormat.Alignment = StringAlignment.Center;

                // maxLines is the row limit for this page: 34, minus one when both card and cash
                // are paid, minus one when the paid sum is not 0, minus one when the company has
                // Tax off. E.g. card 100 and cash 50 with Tax off gives 34 - 3 = 31. A page with
                // more pages after it always uses 33.
                double card = data.Header.Dankort;
                double cash = data.Header.Kontant;
                double paid = card + cash;
                int maxLines = 34;
                if (card > 0d && cash > 0d)
                {
                    maxLines--;
                }
                if (paid != 0d)
                {
                    maxLines--;
                }
                if (!data.CompanyInfo.Tax)
                {
                    maxLines--;
                }
                if (pageAntal > 1)
                {
                    maxLines = 33;
                }

                foreach (SaleLineModel line in data.Lines)
                {
                    // A line goes to the next page unless all its wrapped rows fit above maxLines;
                    // the page's first line is always printed, so a line too long for any page still ends.
                    if (lineIndex > 0 && lineIndex + Math.Max(1, CountInvoiceTextRows(line.Description, 36) + CountInvoiceTextRows(line.Comment, 36)) > maxLines)
                    {
                        // Stopping leaves this line and all lines after it in data.Lines, since
                        // only the lines printed on this page are removed below. E.g. at lineIndex
                        // 30 with maxLines 33, a line needing 5 rows (30 + 5 > 33) waits for the
                        // next page. Rows are counted at width 36, the same width the wrap loops
                        // use.
                        break;
                    }
                    // Row y is 280 + 22 * lineIndex, e.g. 346 for lineIndex 3. The quantity point
                    // sits 10 units right of its heading.
                    PointF unitPoint = new PointF(unitX, linesTopY + lineHeight * lineIndex);
                    PointF quantityPoint = new PointF(quantityX + 10, linesTopY + lineHeight * lineIndex);
                    PointF pricePoint = new PointF(priceX, linesTopY + lineHeight * lineIndex);
                    PointF amountPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                    e.Graphics.DrawString(line.VarenrStegkodeModelnrValue, font, Brushes.Black, itemNoX, linesTopY + lineHeight * lineIndex);
                    e.Graphics.DrawString(line.UnitName, font, Brushes.Black, unitPoint, unitFormat);
                    string quantity;
                    // Weight quantities are shown divided by 1000, e.g. a stored 1250 prints as
                    // NumberFormat of 1.25.
                    if (line.UnitId != (int)Enums.SupportedUnits.Weight)
                    {
                        quantity = line.Quantity.ToString();
                    }
                    else
                    {
                        quantity = TryParse.NumberFormat((decimal)line.Quantity / 1000m);
                    }
                    e.Graphics.DrawString(quantity, font, Brushes.Black, quantityPoint, rightFormat);
                    e.Graphics.DrawString(TryParse.NumberFormat(line.PriceAsIs), font, Brushes.Black, pricePoint, rightFormat);
                    e.Graphics.DrawString(TryParse.NumberFormat(line.TotalPriceAsIs), font, Brushes.Black, amountPoint, rightFormat);

                    // The description is cut into rows of at most 36 characters: at the first line
                    // break when it lies at index 1 to 36, otherwise by a hard cut at 36. The
                    // first row shares the row of the other columns; each further row moves
                    // lineIndex and extraLines on by one. E.g. 80 characters without a break print
                    // as 36 + 36 + 8, two extra rows.
                    string description = line.Description;
                    int newLineIndex = 0;
                    string textPart = "";
                    int partCount = 0;
                    int maxChars = 36;
                    while (description != "")
                    {
                        newLineIndex = description.IndexOf(Environment.NewLine);
                        // A break at index 0 is not used as a split point; such text is cut at 36
                        // characters, or printed as it is when shorter.
                        if (newLineIndex > 0 && newLineIndex < maxChars + 1)
                        {
                            textPart = description.Substring(0, newLineIndex);
                            description = description.Substring(newLineIndex + Environment.NewLine.Length);
                        }
                        else if (description.Length > maxChars)
                        {
                            textPart = description.Substring(0, maxChars);
                            description = description.Substring(maxChars, description.Length - maxChars);
                        }
                        else if (description.Length > 0)
                        {
                            textPart = description;
                            description = "";
                        }
                        if (textPart != "")
                        {
                            if (partCount > 0)
                            {
                                lineIndex++;
                                extraLines++;
                            }
                            e.Graphics.DrawString(textPart, font, Brushes.Black, descriptionX, linesTopY + lineHeight * lineIndex);
                            partCount++;
                        }
                    }

                    // partCount is not reset, so the comment's first row goes on a new row below
                    // the description instead of sharing its last row. The same wrap rules apply.
                    string comment = line.Comment;
                    textPart = "";
                    while (comment != "")
                    {
                        newLineIndex = comment.IndexOf(Environment.NewLine);
                        if (newLineIndex > 0 && newLineIndex < maxChars + 1)
                        {
                            textPart = comment.Substring(0, newLineIndex);
                            comment = comment.Substring(newLineIndex + Environment.NewLine.Length);
                        }
                        else if (comment.Length > maxChars)
                        {
                            textPart = comment.Substring(0, maxChars);
                            comment = comment.Substring(maxChars, comment.Length - maxChars);
                        }
                        else if (comment.Length > 0)
                        {
                            textPart = comment;
                            comment = "";
                        }
                        if (textPart != "")
                        {
                            if (partCount > 0)
                            {
                                lineIndex++;
                                extraLines++;
                            }
                            e.Graphics.DrawString(textPart, font, Brushes.Black, descriptionX, linesTopY + lineHeight * lineIndex);
                            partCount++;
                        }
                    }
                    e.Graphics.DrawString("", font, Brushes.Black, amountX, linesTopY + lineHeight * lineIndex);
                    // Moves past this line's last row. Each wrapped row beyond the first was also
                    // counted in extraLines, so lineIndex - extraLines stays equal to the number
                    // of sale lines drawn on this page.
                    lineIndex++;
                }

                // The discount, credit reference and totals rows count in extraLines too, so that
                // difference stays the sale line count. Each is drawn only while lineIndex is
                // below maxLines.
                if (data.Header.Discount != 0d && lineIndex < maxLines)
                {
                    extraLines++;
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["Discount"] + TryParse.NumberFormat(data.Header.DiscountPercent) + " %", font, Brushes.Black, descriptionX, linesTopY + lineHeight * lineIndex);
                    PointF discountPoint = new PointF(priceX, linesTopY + lineHeight * lineIndex);
                    e.Graphics.DrawString(TryParse.NumberFormat(data.Header.Discount), font, Brushes.Black, discountPoint, rightFormat);
                    lineIndex++;
                }

                // A positive CreditId above or below this Id picks one of two reference texts,
                // each followed by CreditId. Equal ids print neither.
                if (data.Header.CreditId > 0 && data.Header.Id < data.Header.CreditId && lineIndex < maxLines)
                {
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["CreditedinvoiceNote"] + data.Header.CreditId.ToString(), font, Brushes.Black, descriptionX, linesTopY + lineHeight * lineIndex);
                    lineIndex++;
                    extraLines++;
                }
                else if (data.Header.CreditId > 0 && data.Header.Id > data.Header.CreditId && lineIndex < maxLines)
                {
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["CreditNoteOfinvoice"] + data.Header.CreditId.ToString(), font, Brushes.Black, descriptionX, linesTopY + lineHeight * lineIndex);
                    lineIndex++;
                    extraLines++;
                }

                // Totals print only when every remaining sale line was drawn on this page, the
                // rows did not pass maxLines, and this is the last planned page. E.g. 5 lines with
                // 3 wrapped rows and a discount row give lineIndex 9 and extraLines 4, and 9 - 4 =
                // 5 matches the 5 lines.
                if (data.Lines.Count == lineIndex - extraLines && lineIndex <= maxLines && pageAntal == 1)
                {
                    e.Graphics.DrawLine(pen, 30, linesTopY + lineHeight * lineIndex, 790, linesTopY + lineHeight * lineIndex);
                    PointF totalsPoint = new PointF(itemNoX, linesTopY + lineHeight * lineIndex);
                    // rightFormat is reused for both alignments; each draw below takes whichever
                    // alignment was set just before it.
                    rightFormat.Alignment = StringAlignment.Near;
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["ItemQuantity"] + invoiceItemsQuntity.ToString(), font, Brushes.Black, totalsPoint, rightFormat);
                    string totalLabel = string.Empty;
                    double totalAmount = 0d;
                    // With Tax off, the first total is the net subtotal and a total including VAT
                    // follows under the VAT row. With Tax on, the first total already includes
                    // VAT.
                    if (!data.CompanyInfo.Tax)
                    {
                        totalLabel = GlobalInfo.CountryLanguage["SubtotalNet"];
                        totalAmount = data.Header.NetAmount;
                    }
                    else
                    {
                        totalLabel = GlobalInfo.CountryLanguage["TotalinclVAT"];
                        totalAmount = data.Header.Amount;
                    }
                    rightFormat.Alignment = StringAlignment.Far;
                    // Labels are right-aligned to x 645 (amountX - 125) and amounts to x 770.
                    totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                    e.Graphics.DrawString(totalLabel + ":", font, Brushes.Black, totalsPoint, rightFormat);
                    totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                    e.Graphics.DrawString(TryParse.NumberFormat(totalAmount), font, Brushes.Black, totalsPoint, rightFormat);
                    lineIndex++;
                    extraLines++;

                    totalsPoint = new PointF(itemNoX, linesTopY + lineHeight * lineIndex);
                    rightFormat.Alignment = StringAlignment.Near;
                    if (data.Header.Weight != 0d)
                    {
                        e.Graphics.DrawString(GlobalInfo.CountryLanguage["TotalWeight"] + TryParse.NumberFormat(data.Header.Weight), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                    rightFormat.Alignment = StringAlignment.Far;
                    e.Graphics.DrawString(GlobalInfo.CountryLanguage["Vat"], font, Brushes.Black, totalsPoint, rightFormat);
                    totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                    e.Graphics.DrawString(TryParse.NumberFormat(data.Header.VatAmount), font, Brushes.Black, totalsPoint, rightFormat);

                    if (!data.CompanyInfo.Tax)
                    {
                        lineIndex++;
                        extraLines++;
                        rightFormat.Alignment = StringAlignment.Far;
                        totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                        totalLabel = GlobalInfo.CountryLanguage["TotalinclVAT"];
                        e.Graphics.DrawString(totalLabel + ":", font, Brushes.Black, totalsPoint, rightFormat);
                        totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(TryParse.NumberFormat(data.Header.Amount), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    if (data.Header.Kontant != 0d)
                    {
                        lineIndex++;
                        extraLines++;
                        totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(GlobalInfo.CountryLanguage["Cash"], font, Brushes.Black, totalsPoint, rightFormat);
                        totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(TryParse.NumberFormat(data.Header.Kontant), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    if (data.Header.Dankort != 0d)
                    {
                        lineIndex++;
                        extraLines++;
                        totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                        // The card row is labelled with the name of the active payment whose Id
                        // matches the header's PaymentId, or with the Card text when none does.
                        string paymentName = GlobalInfo.ActivePayments.FirstOrDefault(x => x.Id == data.Header.PaymentId)?.Name ?? GlobalInfo.CountryLanguage["Card"];
                        e.Graphics.DrawString(paymentName, font, Brushes.Black, totalsPoint, rightFormat);
                        totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(TryParse.NumberFormat(data.Header.Dankort), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    if (data.Header.Refund != 0d)
                    {
                        lineIndex++;
                        extraLines++;
                        totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(GlobalInfo.CountryLanguage["Refund"], font, Brushes.Black, totalsPoint, rightFormat);
                        totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(TryParse.NumberFormat(data.Header.Refund), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    if (data.Header.CreditAmount != decimal.Zero)
                    {
                        lineIndex++;
                        extraLines++;
                        totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(GlobalInfo.CountryLanguage["Credit"], font, Brushes.Black, totalsPoint, rightFormat);
                        totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(TryParse.NumberFormat(data.Header.CreditAmount), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    if (giftCardAmount != decimal.Zero)
                    {
                        lineIndex++;
                        extraLines++;
                        totalsPoint = new PointF(amountX - 125, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(GlobalInfo.CountryLanguage["GiftCard"], font, Brushes.Black, totalsPoint, rightFormat);
                        totalsPoint = new PointF(amountX, linesTopY + lineHeight * lineIndex);
                        e.Graphics.DrawString(TryParse.NumberFormat(giftCardAmount), font, Brushes.Black, totalsPoint, rightFormat);
                    }
                    // Steps past the last totals row. Counting it in extraLines keeps the removal
                    // below from taking a sale line for it.
                    lineIndex++;
                    extraLines++;
                }

                // These are the sale lines drawn on this page. Math.Min keeps RemoveRange within
                // the list, and removing them makes the next call start at the first line not yet
                // printed.
                int printedLines = lineIndex - extraLines;
                int linesToRemove = Math.Min(data.Lines.Count, printedLines);
                data.Lines.RemoveRange(0, linesToRemove);

                if (pageAntal > 0)
                {
                    // pageNumber is incremented first and drawn as page(total), e.g. "2(3)", at
                    // (740, 1040).
                    pageNumber++;
                    e.Graphics.DrawString(pageNumber.ToString() + "(" + totalPages.ToString() + ")", font, Brushes.Black, pageNumberX, pageNumberY);
                    // The tax summary appears only on the last planned page, and only with more
                    // than one tax rate.
                    if (pageAntal == 1 && GlobalInfo.Taxs.Count > 1)
                    {
                        string taxLine = "";
                        // Taxes pass StaticLambdas.Instance.TaxFilter first. Each name comes from
                        // the first GlobalInfo.Taxs entry that lookup.IsMatch accepts, followed by
                        // the amount and a spacer.
                        foreach (KeyValuePair<int, decimal> tax in data.Taxs.Where(StaticLambdas.Instance.TaxFilter))
                        {
                            TaxNameLookup lookup = new TaxNameLookup();
                            lookup.tax = tax;
                            taxLine = taxLine + GlobalInfo.Taxs.FirstOrDefault(lookup.IsMatch).Name + "  " + TryParse.NumberFormat(lookup.tax.Value) + "        ";
                        }
                        e.Graphics.DrawString(taxLine, font, Brushes.Black, leftColumnX, 1030f);
                    }
                }

                // Lines that did not fit on the last planned page get one more page, which prints the totals.
                if (pageAntal == 1 && data.Lines.Count > 0)
                {
                    // E.g. pageAntal 1 with 3 lines left becomes 2, and totalPages grows by one.
                    // The decrement below brings it back to 1, so the next page is the last one
                    // and prints the totals.
                    pageAntal++;
                    totalPages++;
                }
                pageAntal--;
                // The print run continues while pages remain.
                e.HasMorePages = pageAntal > 0;
                if (pageAntal == 0)
                {
                    // After the last page the fiscal QR is drawn at (660, 1032). An invoice with a
                    // FlatPay record then asks for one more page, which the FlatPay branch at the
                    // top draws; orders never get it.
                    PrintServices.PrintFiskalyQR(data.Header.IsTss, data.Header.FiskalySaleHeaderQR, 1, e, 660, 1032);
                    if (data.Header.InvoiceOrOrder == "Invoice")
                    {
                        if (data.FlatPay?.Id > 0)
                        {
                            printFlatPay = true;
                            e.HasMorePages = true;
                        }
                    }
                    // Both counters return to 0 once the run is complete.
                    pageNumber = 0;
                    totalPages = 0;
                }
                // Frees every drawing object made in this call; the two early returns free their
                // own.
                font.Dispose();
                pen.Dispose();
                itemNoFormat.Dispose();
                descriptionFormat.Dispose();
                centerFormat.Dispose();
                priceFormat.Dispose();
                amountFormat.Dispose();
                rightFormat.Dispose();
                unitFormat.Dispose();
            }

            /// <summary>
            /// Invoices are marked through SaleHeaderIsPrintedAsync, any other InvoiceOrOrder value
            /// through ImmediateBilagHeaderIsPrintedAsync; then the header and data.Lines go to
            /// SendInoviceToPosPlusAndLog. A failure in either step is logged under PrintA4 and
            /// shown in a message box, not rethrown. A failed mark skips the sending.
            /// </summary>
            internal async Task MarkPrintedAndSendAsync()
            {
                try
                {

                    if (data.Header.InvoiceOrOrder == "Invoice")
                    {
                        await owner._updateData.SaleHeaderIsPrintedAsync(data.Header.Id);
                    }
                    else
                    {
                        await owner._updateData.ImmediateBilagHeaderIsPrintedAsync(data.Header.Id);
                    }
                    await owner.SendInoviceToPosPlusAndLog(data.Header, data.Lines);
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("PrintA4", "PrintServices", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }
        }

    }
}
