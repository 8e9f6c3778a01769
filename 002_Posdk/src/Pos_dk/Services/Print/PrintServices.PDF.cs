/*
 * Renders a sale invoice or order as a multi-page PDF with PdfSharp, saves it under
 * GlobalInfo.EvmeBexPdfPath named after the header Id, and returns that path, or an empty string
 * when nothing is saved. CreateSaleInvoicePDF loads the invoice through GetInvoiceData and
 * estimates the page count from the lines' wrapped rows using CountInvoiceTextRows. It then draws
 * one page per loop pass, removing the drawn lines from data.Lines so that the next pass starts
 * where the last one stopped. Totals, the tax summary, a fiscal QR code and an optional FlatPay
 * page are added only at the end of the document. After the pages are done, the header is marked
 * printed, the untouched copy of the lines is passed to SendInoviceToPosPlusAndLog, and an event
 * is recorded. The wrapping loops in the drawing code and CountInvoiceTextRows split text by the
 * same rules and must be changed together, or the page estimate and the real layout will disagree.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.View;

namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {
        /// <summary>
        /// Returns the saved PDF path. It returns an empty string when BilagId is 0 without
        /// LastSaved, when GetInvoiceData yields null, or when no page is saved. Exceptions from
        /// the print-flag update and the posting after the pages are caught, logged and shown in a
        /// dialog, so the caller still receives the path.
        /// </summary>
        public async Task<string> CreateSaleInvoicePDF(int BilagId, SupportedPrint supportedPrint)
        {
            string path = "";
            PrintInvoiceModel data;
            // A zero BilagId is accepted only for LastSaved, where the zero is passed on to
            // GetInvoiceData as it is. Any other print type with id 0 falls through to the empty
            // return at the end.
            if (BilagId != 0 || supportedPrint == SupportedPrint.LastSaved)
            {
                data = await GetInvoiceData(BilagId, supportedPrint, false);
                if (data == null)
                    return "";

                // SaleTotalRows, reciptRows and Sidetal are set only when there are lines. With an
                // empty line list, reciptRows stays 0, the page loop never runs and no file is
                // saved, but the header is still marked printed and posted below.
                int SaleTotalRows = 0;
                // reciptRows counts the pages still to draw and drives the loop. i counts the
                // pages drawn and is printed as the current page number. Sidetal is the page total
                // printed beside it.
                int reciptRows = 0, i = 0, Sidetal = 0;

                // The same Kommentar2 text is read here as a gift card amount and is also printed
                // in the title row. The amount appears in the totals only when it is nonzero.
                decimal giftCard = data.Header.Kommentar2.Return2DecimalFromText();
                // The item count for the totals row sums UnitQuantity, not Quantity. It is taken
                // before the page loop removes any lines.
                int ItemQuantity = data.Lines.Sum(x => x.UnitQuantity);
                // ToList builds a separate list, so this keeps every line for
                // SendInoviceToPosPlusAndLog after the page loop has removed the drawn lines from
                // data.Lines.
                var invoiceLines = data.Lines.ToList();
                if (data.Lines != null && data.Lines.Count > 0)
                {
                    double totalPayment = data.Header.Dankort + data.Header.Kontant;
                    // The estimate starts at 33 rows per page. It drops one row when both card and
                    // cash were paid, one more when any payment was made, and one more when tax is
                    // off, matching rows the totals block adds.
                    int RowsCountInPage = 33;

                    if (data.Header.Dankort > 0 && data.Header.Kontant > 0)
                        RowsCountInPage -= 1;
                    if (totalPayment != 0)
                        RowsCountInPage -= 1;
                    if (data.CompanyInfo.Tax == false)
                        RowsCountInPage -= 1;
                    var longLineCount = 0;
                    foreach (var item in data.Lines)
                    {
                        // Each line takes max(1, description rows + comment rows). Only the rows
                        // beyond the first are added here, because Lines.Count already counts one
                        // row per line. Example: a 50-character description with no comment takes
                        // 2 rows and adds 1.
                        longLineCount += Math.Max(0, CountInvoiceTextRows(item.Description, 36) + CountInvoiceTextRows(item.Comment, 36) - 1);
                    }
                    SaleTotalRows = data.Lines.Count() + longLineCount;
                    // Integer division plus one. With 31 rows per page, 40 rows give 40 / 31 + 1 =
                    // 2 pages, 31 rows also give 2, and 30 rows give 1. The totals block is not
                    // counted, so the loop can still add a page later.
                    reciptRows = SaleTotalRows / RowsCountInPage + 1;
                    // Sidetal starts at the estimated total and is printed as the page total. It
                    // grows when an extra page is added.
                    Sidetal = reciptRows;
                }

                PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
                // A return inside the using block still disposes the document on the way out.
                using (document)
                {
                    PdfSharp.Pdf.PdfPage page = default(PdfSharp.Pdf.PdfPage);
                    PdfSharp.Drawing.XGraphics gfx = default(PdfSharp.Drawing.XGraphics);
                    // One pass draws one page. reciptRows reaches 0 only on the pass that saves
                    // the file. A header without a positive Id draws nothing and saves nothing.
                    while (data.Header?.Id > 0 && reciptRows > 0)
                    {
                        // Each pass redraws the rules, logo, company block, title and column
                        // headings, so every page carries the full header.
                        page = document.AddPage();
                        // All x and y constants below are absolute positions in points on this 827
                        // x 1169 page, with y growing downward.
                        page.Width = 827;
                        page.Height = 1169;
                        gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);

                        var FromLeft = 30;
                        // The two rules at y 248 and 264 frame the column headings, which are
                        // drawn at rowStart - 20 = 248.
                        var liniePosition = 248;
                        // The footer sits below this rule. The tax summary, receipt footer text
                        // and fiscal QR code are placed from about y 1022 downward, and the page
                        // number at y 1050.
                        var bottomLineY = 1028;
                        var logoX = 240;
                        var logoY = 30;
                        var fontCalibri = "Times New Roman";
                        var fontSizeBase = 14;
                        var col = 40;
                        var col2 = 550;
                        // Header row n is drawn at y 20 + 22n, so row 1 is at 42 and row 9 at 218.
                        // raxDistance is also the height of every invoice row.
                        var rax = 20;
                        var raxDistance = 22;
                        // Invoice row sx is drawn at y 268 + 22 * sx.
                        var rowStart = 268;
                        var colPriceStart = 40;
                        var colDescriptionStart = 200;
                        var colUnitStart = 520;
                        var colQuantityStart = 590;
                        var colAmountStart = 680;
                        var colAmountEndStart = 770;
                        var BottonCountStart = 740;
                        var BottonCountPageStart = 1050;

                        XFont font = new XFont(fontCalibri, fontSizeBase);
                        XPen xBlackLinePen = new XPen(PdfSharp.Drawing.XColor.FromArgb(0, 0, 0), 2);
                        gfx.DrawLine(xBlackLinePen, 30, liniePosition, 790, liniePosition);
                        gfx.DrawLine(xBlackLinePen, 30, liniePosition + 16, 790, liniePosition + 16);

                        // Images of 5 bytes or fewer are skipped. The logo is drawn scaled to 300
                        // x 150 whatever its own size.
                        if (data.CompanyInfo.Image?.Length > 5)
                        {
                            using (MemoryStream ms = new MemoryStream(data.CompanyInfo.Image))
                            using (PdfSharp.Drawing.XImage img = PdfSharp.Drawing.XImage.FromStream(ms))
                            {
                                gfx.DrawImage(img, logoX, logoY, 300, 150);
                            }
                        }

                        gfx.DrawLine(xBlackLinePen, FromLeft, bottomLineY, 790, bottomLineY);
                        // The company block fills the left column, one field per row from row 1 to
                        // row 8. Labels come from GlobalInfo.CountryLanguage.
                        gfx.DrawString(data.CompanyInfo.Navn, font, XBrushes.Black, col,
                         rax + raxDistance);
                        gfx.DrawString(data.CompanyInfo.CombinationAdresse, font, XBrushes.Black, col,
                        rax + raxDistance * 2);
                        gfx.DrawString(data.CompanyInfo.Postnr + "  " + data.CompanyInfo.City, font, XBrushes.Black, col,
                        rax + raxDistance * 3);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Phone"] + data.CompanyInfo.PhoneNumber, font, XBrushes.Black, col,
                       rax + raxDistance * 4);
                        gfx.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + data.CompanyInfo.CVR, font, XBrushes.Black, col,
                        rax + raxDistance * 5);
                        gfx.DrawString(data.CompanyInfo.Hjemmeside, font, XBrushes.Black, col,
                        rax + raxDistance * 6);
                        gfx.DrawString(data.CompanyInfo.CompanyEmail, font, XBrushes.Black, col,
                        rax + raxDistance * 7);
                        gfx.DrawString(data.CompanyInfo.Banknavn + "  " + data.CompanyInfo.Regnr + "  " + data.CompanyInfo.Kontonr, font, XBrushes.Black, col,
                        rax + raxDistance * 8);

                        // This country test reads GlobalInfo.CompanyInfo, not data.CompanyInfo.
                        // Swedish receipts show the cash register name, the receipt number and the
                        // control unit serial on row 10. Others show the license value as the
                        // register id.
                        if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                        {
                            gfx.DrawString("Kassa ID.: " + GlobalInfo.PosPlusBaseInfo.CashRegisterName, font, XBrushes.Black, col,
                            rax + raxDistance * 9);
                        }
                        else
                        {
                            gfx.DrawString("Kasse ID.: " + GlobalInfo.EvmeBexPosLicense, font, XBrushes.Black, col,
                            rax + raxDistance * 9);
                        }

                        if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                        {
                            gfx.DrawString(GlobalInfo.CountryLanguage["ReceiptNumber"]?.ToString() + ".: " + data.Header.ReceiptNumber, font, XBrushes.Black, col2,
                            rax + raxDistance * 9);

                            gfx.DrawString("controlUnitSerial: " + GlobalInfo.PosPlusBaseInfo.ControlUnitSerial, font, XBrushes.Black, col,
                            rax + raxDistance * 10);
                        }


                        // Carriage returns are dropped and each footer line gets its own row. The
                        // y value is raised before each draw. From 1030, the first line lands at
                        // 1052. On the planned last page with more than one tax defined, it starts
                        // at 1052 so the first line lands at 1074, leaving y 1052 for the tax
                        // summary.
                        if (!string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.ReceiptFoder))
                        {
                            var reseiptFolderText = GlobalInfo.CompanyInfo.ReceiptFoder.Replace("\r", "").Split('\n');
                            int reseiptFolderStart = reciptRows == 1 && GlobalInfo.Taxs.Count > 1 ? 1022 + 30 : 1022 + 8;
                            foreach (var item in reseiptFolderText)
                            {
                                reseiptFolderStart += raxDistance;
                                gfx.DrawString(item, font, XBrushes.Black, col,
                               reseiptFolderStart);
                            }
                        }

                        // The customer block fills the right column, rows 1 to 5, and only for a
                        // positive customer id.
                        if (data.Customer?.CustomerId > 0)
                        {
                            gfx.DrawString(GlobalInfo.CountryLanguage["CustomerNo"] + data.Customer.CustomerId, font, XBrushes.Black, col2,
                            rax + raxDistance);
                            gfx.DrawString(data.Customer.Name, font, XBrushes.Black, col2,
                            rax + raxDistance * 2);
                            gfx.DrawString(data.Customer.Address, font, XBrushes.Black, col2,
                            rax + raxDistance * 3);
                            gfx.DrawString(data.Customer.PostalCode + " " + data.Customer.City, font, XBrushes.Black, col2,
                            rax + raxDistance * 4);
                            gfx.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + data.Customer.PersonalId, font, XBrushes.Black, col2,
                            rax + raxDistance * 5);
                        }
                        // The row 6 title is chosen in this order: Kommentar2 text with the header
                        // Id; then, for an already printed header, credit note or copy; otherwise
                        // credit note or invoice. A positive CreditId smaller than Id marks the
                        // header as the credit note.
                        if (!string.IsNullOrEmpty(data.Header.Kommentar2))
                        {
                            gfx.DrawString(data.Header.Kommentar2 + GlobalInfo.CountryLanguage["No"] + data.Header.Id, font, XBrushes.Black, col2,
                            rax + raxDistance * 6);
                        }
                        else if (data.Header.IsPrinted)
                        {
                            if (data.Header.CreditId > 0 && data.Header.Id > data.Header.CreditId)
                            {
                                gfx.DrawString(GlobalInfo.CountryLanguage["CreditNote"] + data.Header.Id, font, XBrushes.Black, col2,
                                  rax + raxDistance * 6);
                            }
                            else
                            {
                                gfx.DrawString(GlobalInfo.CountryLanguage["CopyInvoiceNo"] + data.Header.Id, font, XBrushes.Black, col2,
                                rax + raxDistance * 6);
                            }
                        }
                        else if (data.Header.CreditId > 0 && data.Header.Id > data.Header.CreditId)
                        {
                            gfx.DrawString(GlobalInfo.CountryLanguage["CreditNote"] + data.Header.Id, font, XBrushes.Black, col2,
                           rax + raxDistance * 6);
                        }
                        else
                        {
                            gfx.DrawString(GlobalInfo.CountryLanguage["InvliceNo"] + data.Header.Id, font, XBrushes.Black, col2,
                              rax + raxDistance * 6);
                        }

                        // Takes the first 10 characters of the culture-formatted date and time
                        // string.
                        gfx.DrawString(GlobalInfo.CountryLanguage["Date"] + data.Header.Date.ToString().Substring(0, 10), font, XBrushes.Black, col2,
                       rax + raxDistance * 7);
                        gfx.DrawString(GlobalInfo.CountryLanguage["ProcessedBy"] + data.Header.SalerName, font, XBrushes.Black, col2,
                        rax + raxDistance * 8);

                        // The heading anchors use the same x values as the line columns below, so
                        // moving a column here means moving it in the line drawing too.
                        XPoint colPrice = new XPoint(colPriceStart, rowStart - 20);
                        XPoint colDescription = new XPoint(colDescriptionStart, rowStart - 20);
                        XPoint colUnit = new XPoint(colUnitStart, rowStart - 20);
                        XPoint colQuantity = new XPoint(colQuantityStart, rowStart - 20);
                        XPoint colAmount = new XPoint(colAmountStart, rowStart - 20);
                        XPoint colAmountEnd = new XPoint(colAmountEndStart, rowStart - 20);

                        // left and middle are both Near; right and end are both Far.
                        // stringFormat_middle is reused and its Alignment is switched throughout
                        // the totals block, so each use there sets it first.
                        XStringFormat stringFormat_left = new XStringFormat();
                        stringFormat_left.Alignment = XStringAlignment.Near;
                        XStringFormat stringFormat_middle = new XStringFormat();
                        stringFormat_middle.Alignment = XStringAlignment.Near;
                        XStringFormat stringFormat_center = new XStringFormat();
                        stringFormat_center.Alignment = XStringAlignment.Center;
                        XStringFormat stringFormat_right = new XStringFormat();
                        stringFormat_right.Alignment = XStringAlignment.Far;
                        XStringFormat stringFormat_end = new XStringFormat();
                        stringFormat_end.Alignment = XStringAlignment.Far;

                        // The headings use a bold font. The regular font is recreated after them
                        // for the lines.
                        font = new XFont(fontCalibri, fontSizeBase, XFontStyleEx.Bold);
                        // The first heading comes from a language key built from the company's
                        // VarenrStegkodeModelnr setting. It falls back to ModelNo when the setting
                        // is empty or the key is missing.
                        if (!string.IsNullOrEmpty(data.CompanyInfo.VarenrStegkodeModelnr) && GlobalInfo.CountryLanguage.ContainsKey("VarenrStegkodeModelnr_" + data.CompanyInfo.VarenrStegkodeModelnr))
                        {
                            gfx.DrawString(GlobalInfo.CountryLanguage["VarenrStegkodeModelnr_" + data.CompanyInfo.VarenrStegkodeModelnr], font, XBrushes.Black, colPrice, stringFormat_left);
                        }
                        else
                        {
                            gfx.DrawString(GlobalInfo.CountryLanguage["ModelNo"], font, XBrushes.Black, colPrice, stringFormat_left);
                        }
                        gfx.DrawString(GlobalInfo.CountryLanguage["Description"], font, XBrushes.Black, colDescription, stringFormat_middle);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Unit"], font, XBrushes.Black, colUnit, stringFormat_center);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Quantity"], font, XBrushes.Black, colQuantity, stringFormat_center);
                        // Both amount headings use the same label. The one at 680 heads the unit
                        // price and the one at 770 heads the line total.
                        gfx.DrawString(GlobalInfo.CountryLanguage["Amount"], font, XBrushes.Black, colAmount, stringFormat_right);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Amount"], font, XBrushes.Black, colAmountEnd, stringFormat_end);

                        // sx is the row index on this page across every drawn row. sy counts the
                        // rows that are not the first row of an invoice line: wrapped rows and the
                        // discount, credit and totals rows. So sx - sy is the number of invoice
                        // lines finished on this page.
                        var sx = 0;
                        var sy = 0;

                        font = new XFont(fontCalibri, fontSizeBase);
                        XStringFormat stringFormatQuantity = new XStringFormat();
                        stringFormatQuantity.Alignment = XStringAlignment.Far;
                        XStringFormat stringFormatUnit = new XStringFormat();
                        stringFormatUnit.Alignment = XStringAlignment.Center;
                        XStringFormat stringFormatDestion = new XStringFormat();
                        stringFormatDestion.Alignment = XStringAlignment.Near;

                        double totalCashDankort = data.Header.Dankort + data.Header.Kontant;

                        // This is the row capacity used while drawing. For a single-page estimate
                        // it starts at 34 and loses a row for each payment or net-subtotal
                        // condition; for example, card only with tax on gives 33. A multi-page
                        // document uses a flat 33.
                        var RowCount = 34;
                        if (data.Header.Dankort > 0 && data.Header.Kontant > 0)
                            RowCount -= 1;
                        if (totalCashDankort != 0)
                            RowCount -= 1;
                        if (data.CompanyInfo.Tax == false)
                            RowCount -= 1;
                        if (Sidetal > 1)
                            RowCount = 33;

                        // Because of the sx > 0 test, the first line on a page is always drawn
                        // even if its rows exceed RowCount, so the loop cannot stall. Example:
                        // with RowCount 33 and sx 31, a line needing 3 rows gives 34 > 33 and
                        // waits for the next page.
                        foreach (var o in data.Lines)
                        {
                            // As in the printed A4: a line moves to the next page unless all its wrapped rows fit.
                            if (sx > 0 && sx + Math.Max(1, CountInvoiceTextRows(o.Description, 36) + CountInvoiceTextRows(o.Comment, 36)) > RowCount)
                                break;

                            // All columns of a line share the y of its first row. Only the
                            // description and comment wrap onto further rows.
                            XPoint colArtNr = new XPoint(colPriceStart, rowStart + (raxDistance * sx));
                            XPoint colPrisEkMoms = new XPoint(colUnitStart, rowStart + (raxDistance * sx));
                            XPoint colAntal = new XPoint(colQuantityStart + 10, rowStart + (raxDistance * sx));
                            XPoint colTotalPrice = new XPoint(colAmountStart, rowStart + (raxDistance * sx));
                            XPoint colTotalPriceVal = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                            gfx.DrawString((o.VarenrStegkodeModelnrValue ?? ""), font, XBrushes.Black, colArtNr, stringFormatDestion);
                            gfx.DrawString(o.PriceAsIs.NumberFormat(), font, XBrushes.Black, colTotalPrice, stringFormatQuantity);
                            gfx.DrawString(o.UnitName, font, XBrushes.Black, colPrisEkMoms, stringFormatUnit);
                            // Weight units store the quantity in thousandths, so 1250 is passed to
                            // NumberFormat as 1.25. Other units print the raw integer.
                            var quantity = o.UnitId == (int)SupportedUnits.Weight ? ((decimal)o.Quantity / 1000).NumberFormat() : o.Quantity + "";
                            gfx.DrawString(quantity, font, XBrushes.Black, colAntal, stringFormatQuantity);
                            gfx.DrawString(o.TotalPriceAsIs.NumberFormat(), font, XBrushes.Black, colTotalPriceVal, stringFormatQuantity);

                            // Each chunk is the text up to a newline found at positions 1 to 36,
                            // else a 36-character cut, else the remainder. For example, "Red
                            // shirt", newline, "size L" gives two rows, and 50 characters without
                            // a newline give 36 then 14. A newline at position 0 stays inside the
                            // chunk.
                            string apVar = "";
                            apVar = o.Description;
                            int pos = 0;
                            string SpiltString = "";
                            var count_line = 0;
                            int SpiltLength = 36;

                            while (apVar != "")
                            {
                                pos = apVar.IndexOf(Environment.NewLine);
                                if (pos > 0 && pos < SpiltLength + 1)
                                {
                                    SpiltString = apVar.Substring(0, pos);
                                    apVar = apVar.Substring(pos + Environment.NewLine.Length);
                                }
                                else if (apVar.Length > SpiltLength)
                                {
                                    SpiltString = apVar.Substring(0, SpiltLength);
                                    apVar = apVar.Substring(SpiltLength, apVar.Length - SpiltLength);
                                }
                                else if (apVar.Length > 0)
                                {
                                    SpiltString = apVar;
                                    apVar = "";
                                }
                                if (SpiltString != "")
                                {
                                    // count_line is shared with the comment loop. The line's first
                                    // chunk stays on row sx, and each later chunk, from
                                    // description or comment, moves down a row and adds to sy. So
                                    // sx - sy grows by exactly one per line.
                                    if (count_line > 0)
                                    {
                                        sx += 1;
                                        sy += 1;
                                    }
                                    XPoint position = new XPoint(colDescriptionStart, rowStart + (raxDistance * sx));
                                    gfx.DrawString(SpiltString, font, XBrushes.Black, position, stringFormatDestion);
                                    count_line++;
                                }
                            }

                            // The comment continues on the row after the last description row.
                            // With an empty description, its first chunk takes the line's first
                            // row.
                            string kommentar = "";
                            kommentar = o.Comment;
                            SpiltString = "";
                            while (kommentar != "")
                            {
                                pos = kommentar.IndexOf(Environment.NewLine);
                                if (pos > 0 && pos < SpiltLength + 1)
                                {
                                    SpiltString = kommentar.Substring(0, pos);
                                    kommentar = kommentar.Substring(pos + Environment.NewLine.Length);
                                }
                                else if (kommentar.Length > SpiltLength)
                                {
                                    SpiltString = kommentar.Substring(0, SpiltLength);
                                    kommentar = kommentar.Substring(SpiltLength, kommentar.Length - SpiltLength);
                                }
                                else if (kommentar.Length > 0)
                                {
                                    SpiltString = kommentar;
                                    kommentar = "";
                                }
                                if (SpiltString != "")
                                {
                                    if (count_line > 0)
                                    {
                                        sx += 1;
                                        sy += 1;
                                    }
                                    XPoint position = new XPoint(colDescriptionStart, rowStart + (raxDistance * sx));
                                    gfx.DrawString(SpiltString, font, XBrushes.Black, position, stringFormatDestion);
                                    count_line++;
                                }
                            }

                            gfx.DrawString("", font, XBrushes.Black, colAmountEndStart, rowStart + (raxDistance * sx));
                            // Closes the line's last row. A line with no description and no
                            // comment still uses one row.
                            sx += 1;
                        }
                        // The discount row needs a free row. The label and percent go in the
                        // description column, and the amount is right-aligned at 680.
                        if (data.Header.DiscountPercent != 0 && sx < RowCount)
                        {
                            sy += 1;

                            XPoint position = new XPoint(colDescriptionStart, rowStart + (raxDistance * sx));
                            gfx.DrawString(GlobalInfo.CountryLanguage["Discount"] + TryParse.NumberFormat(data.Header.DiscountPercent) + " %", font, XBrushes.Black, position, stringFormatDestion);

                            colAmountEnd = new XPoint(colAmountStart, rowStart + (raxDistance * sx));
                            gfx.DrawString(TryParse.NumberFormat(data.Header.Discount), font, XBrushes.Black, colAmountEnd, stringFormatQuantity);
                            sx += 1;
                        }
                        // When Id < CreditId, this invoice has a credit note and its CreditId is
                        // printed. When Id > CreditId, this header is the credit note and the
                        // label is followed by its own Id. Either row is drawn only when a row is
                        // free.
                        if (data.Header.CreditId > 0 && data.Header.Id < data.Header.CreditId && sx < RowCount)
                        {
                            XPoint position = new XPoint(colDescriptionStart, rowStart + (raxDistance * sx));
                            gfx.DrawString(GlobalInfo.CountryLanguage["CreditedinvoiceNote"] + data.Header.CreditId, font, XBrushes.Black, position, stringFormatDestion);
                            sx += 1;
                            sy += 1;
                        }
                        else if (data.Header.CreditId > 0 && data.Header.Id > data.Header.CreditId && sx < RowCount)
                        {
                            XPoint position = new XPoint(colDescriptionStart, rowStart + (raxDistance * sx));
                            gfx.DrawString(GlobalInfo.CountryLanguage["CreditNoteOfinvoice"] + data.Header.Id, font, XBrushes.Black, position, stringFormatDestion);
                            sx += 1;
                            sy += 1;
                        }
                        // The totals are drawn only on the planned last page (reciptRows == 1),
                        // only when every remaining line was drawn here (Lines.Count == sx - sy),
                        // and only with sx still within RowCount. Each totals row advances sx and
                        // sy together, so sx - sy does not change.
                        if (data.Lines.Count() == sx - sy && sx <= RowCount && reciptRows == 1)
                        {
                            // A rule crosses the page above the totals. The item count goes on the
                            // left; on the right goes the net subtotal when tax is off, or the
                            // VAT-inclusive total when it is on.
                            gfx.DrawLine(xBlackLinePen, FromLeft, rowStart + (raxDistance * sx), 790, rowStart + (raxDistance * sx));
                            XPoint position = new XPoint(colPriceStart, rowStart + (raxDistance * sx));
                            stringFormat_middle.Alignment = XStringAlignment.Near;
                            gfx.DrawString(GlobalInfo.CountryLanguage["ItemQuantity"] + ItemQuantity, font, XBrushes.Black, position, stringFormat_middle);

                            var rightTextTotals = string.Empty;
                            double rightAmountTotals = 0;
                            if (!data.CompanyInfo.Tax)
                            {
                                rightTextTotals = GlobalInfo.CountryLanguage["SubtotalNet"];
                                rightAmountTotals = data.Header.NetAmount;
                            }
                            else
                            {
                                rightTextTotals = GlobalInfo.CountryLanguage["TotalinclVAT"];
                                rightAmountTotals = data.Header.Amount;
                            }
                            stringFormat_middle.Alignment = XStringAlignment.Far;
                            position = new XPoint(colAmountEndStart - 130, rowStart + (raxDistance * sx));
                            gfx.DrawString(rightTextTotals.Trim() + ":", font, XBrushes.Black, position, stringFormat_middle);
                            position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                            gfx.DrawString(TryParse.NumberFormat(rightAmountTotals), font, XBrushes.Black, position, stringFormat_middle);

                            sx += 1;
                            sy += 1;

                            // The next row holds the weight on the left, only when it is nonzero,
                            // and the VAT amount on the right.
                            if (data.Header.Weight != 0)
                            {
                                position = new XPoint(colPriceStart, rowStart + (raxDistance * sx));
                                stringFormat_middle.Alignment = XStringAlignment.Near;

                                gfx.DrawString(GlobalInfo.CountryLanguage["TotalWeight"] + TryParse.NumberFormat(data.Header.Weight), font, XBrushes.Black, position, stringFormat_middle);
                            }

                            position = new XPoint(colAmountEndStart - 125, rowStart + (raxDistance * sx));
                            stringFormat_middle.Alignment = XStringAlignment.Far;
                            gfx.DrawString(GlobalInfo.CountryLanguage["Vat"], font, XBrushes.Black, position, stringFormat_middle);
                            position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                            gfx.DrawString(TryParse.NumberFormat(data.Header.VatAmount), font, XBrushes.Black, position, stringFormat_middle);
                            // With tax off, an extra row shows the VAT-inclusive amount under the
                            // net subtotal and VAT.
                            if (!data.CompanyInfo.Tax)
                            {
                                sx += 1;
                                sy += 1;
                                stringFormat_middle.Alignment = XStringAlignment.Far;
                                rightTextTotals = GlobalInfo.CountryLanguage["TotalinclVAT"];
                                position = new XPoint(colAmountEndStart - 130, rowStart + (raxDistance * sx));
                                gfx.DrawString(rightTextTotals.Trim() + ":", font, XBrushes.Black, position, stringFormat_middle);
                                position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                                gfx.DrawString(TryParse.NumberFormat(data.Header.Amount), font, XBrushes.Black, position, stringFormat_middle);
                            }
                            // Each payment row (cash, card, refund, credit, gift card) is added
                            // only when its amount is nonzero, and each takes its own row.
                            if (data.Header.Kontant != 0)
                            {
                                sx += 1;
                                sy += 1;
                                position = new XPoint(colAmountEndStart - 125, rowStart + (raxDistance * sx));
                                gfx.DrawString(GlobalInfo.CountryLanguage["Cash"], font, XBrushes.Black, position, stringFormat_middle);
                                position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                                gfx.DrawString(TryParse.NumberFormat(data.Header.Kontant), font, XBrushes.Black, position, stringFormat_middle);
                            }
                            if (data.Header.Dankort != 0)
                            {
                                sx += 1;
                                sy += 1;
                                position = new XPoint(colAmountEndStart - 125, rowStart + (raxDistance * sx));
                                // The card label is the name of the first active payment with type
                                // id 2, or the Card text when there is none.
                                var pay = GlobalInfo.ActivePayments.FirstOrDefault(x => x.PaymentTypeId == 2)?.Name ?? GlobalInfo.CountryLanguage["Card"];
                                gfx.DrawString(pay, font, XBrushes.Black, position, stringFormat_middle);
                                position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                                gfx.DrawString(TryParse.NumberFormat(data.Header.Dankort), font, XBrushes.Black, position, stringFormat_middle);
                            }

                            if (data.Header.Refund != 0)
                            {
                                sx += 1;
                                sy += 1;
                                position = new XPoint(colAmountEndStart - 125, rowStart + (raxDistance * sx));
                                gfx.DrawString(GlobalInfo.CountryLanguage["Refund"], font, XBrushes.Black, position, stringFormat_middle);
                                position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                                gfx.DrawString(TryParse.NumberFormat(data.Header.Refund), font, XBrushes.Black, position, stringFormat_middle);
                            }

                            if (data.Header.CreditAmount != 0)
                            {
                                sx += 1;
                                sy += 1;
                                position = new XPoint(colAmountEndStart - 125, rowStart + (raxDistance * sx));
                                gfx.DrawString(GlobalInfo.CountryLanguage["Credit"], font, XBrushes.Black, position, stringFormat_middle);
                                position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                                gfx.DrawString(TryParse.NumberFormat(data.Header.CreditAmount), font, XBrushes.Black, position, stringFormat_middle);
                            }

                            if (giftCard != 0)
                            {
                                sx += 1;
                                sy += 1;
                                position = new XPoint(colAmountEndStart - 125, rowStart + (raxDistance * sx));
                                gfx.DrawString(GlobalInfo.CountryLanguage["GiftCard"], font, XBrushes.Black, position, stringFormat_middle);
                                position = new XPoint(colAmountEndStart, rowStart + (raxDistance * sx));
                                gfx.DrawString(TryParse.NumberFormat(giftCard), font, XBrushes.Black, position, stringFormat_middle);
                            }

                            // Leaves one blank row after the totals.
                            sx += 1;
                            sy += 1;
                        }

                        // Removes the lines finished on this page, so the next pass starts with
                        // the first undrawn line. Example: 5 lines using 9 rows, 4 of them
                        // wrapped, give sx 9 and sy 4, so 5 lines are removed. Min keeps the count
                        // within the list.
                        int rangeToRemove = Math.Min(data.Lines.Count, sx - sy);
                        data.Lines.RemoveRange(0, rangeToRemove);
                        if (reciptRows > 0)
                        {
                            i += 1;
                            // The page number is printed as current(total), for example 2(3), at
                            // (740, 1050).
                            gfx.DrawString(i.ToString() + "(" + Sidetal.ToString() + ")", font, XBrushes.Black, BottonCountStart, BottonCountPageStart);
                            // On the planned last page with more than one tax defined, each
                            // nonzero amount in data.Taxs is printed on one line at y 1052. Its
                            // name is looked up by key in GlobalInfo.Taxs.
                            if (reciptRows == 1 && GlobalInfo.Taxs.Count > 1)
                            {
                                var str_Tax = "";
                                foreach (var tax in data.Taxs.Where(x => x.Value != 0))
                                {
                                    str_Tax += GlobalInfo.Taxs.FirstOrDefault(x => x.Id == tax.Key).Name + "  " + TryParse.NumberFormat(tax.Value) + "        ";
                                }
                                gfx.DrawString(str_Tax, font, XBrushes.Black, col, 1022 + raxDistance + 8);
                            }
                        }
                        // When the planned last page ends with lines still undrawn, one more page
                        // is added and the page total raised. The totals, QR code and save then
                        // move to that page.
                        if (reciptRows == 1 && data.Lines.Count > 0)
                        {
                            reciptRows += 1;
                            Sidetal += 1;
                        }
                        // Reaching 0 marks this page as the last one. The QR code, any FlatPay
                        // page and the save follow.
                        reciptRows -= 1;
                        if (reciptRows == 0)
                        {
                            // The QR code is placed at (660, 1032) in the footer. The header's
                            // IsTss flag and QR data are passed on unchanged.
                            PrintServices.PrintPDFFiskalyQR(data.Header.IsTss, data.Header.FiskalySaleHeaderQR, 1, gfx, 660, 1022 + 10);

                            if (data.Header.InvoiceOrOrder == "Invoice")
                            {
                                // For invoices with a FlatPay record of positive Id, a separate
                                // page is appended. PrintFlatPayPDF draws it from (300, 268) with
                                // the regular font.
                                if (data.FlatPay?.Id > 0)
                                {

                                    page = document.AddPage();
                                    page.Width = 827;
                                    page.Height = 1169;
                                    gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                                    var off = new XPoint()
                                    {
                                        X = colDescriptionStart + 100,
                                        Y = rowStart
                                    };
                                    PrintFlatPayPDF(gfx, off, font, data.FlatPay);
                                }
                            }

                            // The file name is the header Id plus .pdf under EvmeBexPdfPath.
                            path = GlobalInfo.EvmeBexPdfPath + data.Header?.Id + ".pdf";
                            document.Save(path);
                            // The counters are reset. reciptRows is already 0, so the loop ends
                            // after this pass.
                            i = 0;
                            Sidetal = 0;
                        }
                    }

                    try
                    {
                        // Runs once after the loop. Only "Invoice" headers set the sale header's
                        // printed flag; any other value sets the immediate bilag header's flag.
                        if (data.Header.InvoiceOrOrder == "Invoice")
                            await _updateData.SaleHeaderIsPrintedAsync(data.Header.Id);
                        else
                            await _updateData.ImmediateBilagHeaderIsPrintedAsync(data.Header.Id);

                        // Passes invoiceLines, the full list captured before the page loop,
                        // because data.Lines has had its drawn lines removed by now.
                        await SendInoviceToPosPlusAndLog(data.Header, invoiceLines);

                    }
                    catch (Exception ex)
                    {
                        // A failure in the flag update or the posting is logged and shown in a
                        // dialog. The saved path is still returned.
                        GlobalInfo.WriteLog("CreateSaleInvoicePDF", "PrintServices", ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                    // The event is recorded whether or not the updates above succeeded.
                    AddEvent(data.Header, " email PDF A4");
                    return path;
                }
            }
            return "";
        }

        /// <summary>
        /// Counts the rows the drawing loops produce for a text, using the same rules: a newline at
        /// positions 1 to splitLength, else a splitLength cut, else the rest. Null or empty text
        /// gives 0. Example with splitLength 36: 80 characters without newlines give 36, 36 and 8,
        /// so 3 rows.
        /// </summary>
        private static int CountInvoiceTextRows(string text, int splitLength)
        {
            int rows = 0;
            while (!string.IsNullOrEmpty(text))
            {
                int pos = text.IndexOf(Environment.NewLine);
                if (pos > 0 && pos < splitLength + 1)
                    text = text.Substring(pos + Environment.NewLine.Length);
                else if (text.Length > splitLength)
                    text = text.Substring(splitLength);
                else
                    text = "";
                rows++;
            }
            return rows;
        }
    }
}
