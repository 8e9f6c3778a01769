/*
 * Builds a fixed-width text Z report from terminal batch totals, and prints an order's pick list
 * either on an 80 mm receipt roll or as an A4 table. Both pick-list methods load the order through
 * GetInvoiceData, print nothing when the order has no lines, and keep a line index outside the
 * PrintPage handler so each page resumes where the previous one stopped. Shared helpers draw
 * bordered cells, centred text, solid and dotted rules and a quantity box, and build an item's
 * description with its unit and volume or weight. PrintPickListV2 also uses DrawCell and
 * GetItemDescription.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Services.DALVARIO.SwitchIo;

namespace Pos_dk.Services.Print
{
public partial class PrintServices
{
    #region "System print"

    // Formatér Z-rapporten som en ren tekst-blok
    private static string BuildZReportString(SwitchIoGsaApi.ZReportResponseModel? zReport)
    {
        // A null report, or one without BatchTotals, yields a short "NO DATA" text instead of
        // throwing.
        if (zReport?.BatchTotals == null)
        {
            return "Z REPORT\n\nNO DATA\n";
        }

        var totals = zReport.BatchTotals;

        var sb = new StringBuilder();
        sb.AppendLine("================================");
        sb.AppendLine("            Z REPORT             ");
        sb.AppendLine("================================");

        // Each timestamp line is written only when its text form is not blank.
        if (!string.IsNullOrWhiteSpace(zReport.DateTimeTerminal.ToString()))
        {
            sb.AppendLine($"Terminal: {zReport.DateTimeTerminal}");
        }

        if (!string.IsNullOrWhiteSpace(zReport.DateTimeServer.ToString()))
        {
            sb.AppendLine($"Server  : {zReport.DateTimeServer}");
        }

        sb.AppendLine($"Batch   : {totals.BatchNumber}");
        sb.AppendLine($"Shift   : {totals.ShiftNumber}");
        sb.AppendLine("--------------------------------");
        sb.AppendLine("TRANSACTIONS");
        sb.AppendLine("--------------------------------");
        // Each row is a label, a count and an amount in fixed columns; FormatLine sets the widths.
        sb.AppendLine(FormatLine("Sales",     totals.DebitsCount,  totals.DebitsAmount));
        sb.AppendLine(FormatLine("Refunds",   totals.CreditsCount, totals.CreditsAmount));
        sb.AppendLine(FormatLine("Adjustments", totals.AdjsCount,  totals.AdjsAmount));
        sb.AppendLine("--------------------------------");

        // Net total in minor units: sales minus refunds plus adjustments. For example, 125000 -
        // 5000 + (-250) = 119750, printed as 1197.50.
        long netAmountMinor = totals.DebitsAmount - totals.CreditsAmount + totals.AdjsAmount;

        sb.AppendLine(FormatAmountLine("NET TOTAL", netAmountMinor));
        sb.AppendLine("================================");
        sb.AppendLine("          END Z REPORT           ");
        sb.AppendLine("================================");

        return sb.ToString();
    }

    /// <summary>
    /// Pads to 12 + 1 + 4 + 3 + 10 = 30 characters when the values fit, inside the 32-character
    /// rules. For example, "Sales", 3 and 12550 give "Sales" plus 7 spaces, a space, "   3", three
    /// spaces and "    125.50". Longer values widen the line rather than being cut.
    /// </summary>
    private static string FormatLine(string label, int count, long amountMinor)
    {
        return string.Format(
            CultureInfo.InvariantCulture,
            "{0,-12} {1,4}   {2,10}",
            label,
            count,
            FormatAmount(amountMinor));
    }

    /// <summary>
    /// The label is left-aligned in 16 characters and the amount right-aligned in 12, for 29
    /// characters when both fit.
    /// </summary>
    private static string FormatAmountLine(string label, long amountMinor)
    {
        return string.Format(
            CultureInfo.InvariantCulture,
            "{0,-16} {1,12}",
            label,
            FormatAmount(amountMinor));
    }

    /// <summary>
    /// Divides the minor units by 100 as a decimal, so there is no floating-point error: 12345
    /// becomes 123.45, -5 becomes -0.05 and 0 becomes 0.00. The invariant culture always uses a dot
    /// as the separator.
    /// </summary>
    private static string FormatAmount(long amountMinor)
    {
        decimal amount = amountMinor / 100m;
        return amount.ToString("0.00", CultureInfo.InvariantCulture);
    }
    #endregion

    #region "Picklist"
    /// <summary>
    /// Prints one order's pick list on the small roll printer with no progress dialog. An order
    /// that cannot be loaded, or has no lines, prints nothing.
    /// </summary>
    public async Task PrintLocationItemList80mm(int orderId, Enums.SupportedPrint supportedPrint)
    {
        PrintInvoiceModel? items = await GetInvoiceData(orderId, supportedPrint, true);

        if (items == null || items.Lines.Count == 0)
            return;

        // The paper is 290 by 3600 hundredths of an inch (a 2.9-inch roll with 36-inch pages),
        // with only a 15-unit bottom margin.
        var printDoc = new PrintDocument
        {
            PrintController = new StandardPrintController(),
            PrinterSettings = { PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall },
            DocumentName = "PickList_" + orderId.ToString(),
            DefaultPageSettings =
            {
                PaperSize = new PaperSize("80mm", 290, 3600),
                Margins = new Margins(0, 0, 0, 15)
            }
        };

        // Shared with the handler so that a second page continues from the first unprinted line.
        int currentIndex = 0;

        // Each page repeats the company, order and customer header before the item lines. The
        // totals footer is reached only after the last line, so it appears once, on the final
        // page.
        printDoc.PrintPage += (sender, e) =>
        {
            using Font header = new Font("Arial Narrow", 12F, FontStyle.Bold);
            using Font bold = new Font("Arial Narrow", 10F, FontStyle.Bold);
            using Font normal = new Font("Arial Narrow", 9F);

            int left = e.MarginBounds.Left;
            int y = e.MarginBounds.Top;
            int width = e.MarginBounds.Width;
            int h = 18;

            DrawCenter(e.Graphics, items.CompanyInfo.Navn, header, left, y, width);
            y += h + 4;

            DrawCenter(e.Graphics, items.CompanyInfo.Adresse + " " + items.CompanyInfo.Number, normal, left, y, width);
            y += h;

            DrawCenter(e.Graphics, items.CompanyInfo.Postnr + " " + items.CompanyInfo.City, normal, left, y, width);
            y += h + 8;

            DrawLine(e.Graphics, left, y, width);
            y += 8;

            e.Graphics.DrawString($"Ordre nr.   {items.Header.Id}", bold, Brushes.Black, left, y);
            y += h;

            e.Graphics.DrawString($"Dato        {items.Header.Date:dd-MM-yyyy HH:mm}", normal, Brushes.Black, left, y);
            y += h;

            e.Graphics.DrawString("Kunde       " + items.Customer.Name, normal, Brushes.Black, left, y);
            y += h;

            e.Graphics.DrawString($"Kunde ID    {items.Customer.CustomerId}", normal, Brushes.Black, left, y);
            y += h + 6;

            DrawLine(e.Graphics, left, y, width);
            y += 10;

            DrawCenter(e.Graphics, "PLUKLISTE", header, left, y, width);
            y += h + 8;

            DrawDashLine(e.Graphics, left, y, width);
            y += 8;

            while (currentIndex < items.Lines.Count)
            {
                SaleLineModel item = items.Lines[currentIndex];

                // Space reserved for each item before drawing it: 46 for the description and
                // quantity box, up to 18 for the barcode, 24 for the item number and 10 for the
                // rule, 98 in total.
                int neededHeight = 105;

                // If the item would pass the bottom margin, the page ends with currentIndex
                // unchanged, so the item is drawn first on the next page.
                if (y + neededHeight > e.MarginBounds.Bottom)
                {
                    e.HasMorePages = true;
                    return;
                }

                // The description wraps within the width minus 65, which leaves room for the
                // quantity box, and is clipped at 40 units, about two lines.
                RectangleF descRect = new RectangleF(
                    left,
                    y,
                    width - 65,
                    40
                );

                e.Graphics.DrawString(
                    GetItemDescription(item),
                    bold,
                    Brushes.Black,
                    descRect
                );

                // The 50-wide box starts 58 units from the right margin edge, leaving 8 units of
                // space.
                int qtyX = e.MarginBounds.Right - 58;
                int qtyY = y + 2;

                DrawQtyBox(e.Graphics, item.Quantity.ToString(), bold, qtyX, qtyY);

                if (!string.IsNullOrWhiteSpace(item.Location))
                {
                    // Centres the location under the box: qtyX + 25 is the box's centre, and qtyY
                    // + 34 is 6 units below its 28-unit height.
                    SizeF locSize = e.Graphics.MeasureString(item.Location, bold);

                    e.Graphics.DrawString(
                        item.Location,
                        bold,
                        Brushes.Black,
                        qtyX + 25 - locSize.Width / 2,
                        qtyY + 34
                    );
                }

                y += 46;

                // A blank barcode skips its line, which makes that item 18 units shorter.
                if (!string.IsNullOrWhiteSpace(item.Barcode))
                {
                    e.Graphics.DrawString($"{item.Barcode}", normal, Brushes.Black, left, y);
                    y += h;
                }

                e.Graphics.DrawString($"Varenr: {item.ItemNumber}", normal, Brushes.Black, left, y);
                y += h + 6;

                DrawDashLine(e.Graphics, left, y, width);

                if (currentIndex != items.Lines.Count - 1)
                {
                    DrawDashLine(e.Graphics, left, y, width);
                    y += 10;
                }

                currentIndex++;
            }

            DrawLine(e.Graphics, left, y, width);
            y += 10;

            // Each quantity is converted to int before summing, so quantities 2, 1 and 3 give 6. A
            // fractional quantity counts as its converted whole number.
            int totalQty = items.Lines.Sum(x => Convert.ToInt32(x.Quantity));

            e.Graphics.DrawString($"Antal varelinjer      {items.Lines.Count}", bold, Brushes.Black, left, y);
            y += h;

            e.Graphics.DrawString($"Antal stk total       {totalQty}", bold, Brushes.Black, left, y);
            y += h + 8;

            DrawDashLine(e.Graphics, left, y, width);
            y += 12;

            // Prints GlobalInfo.Fuldnavn as the picker's name.
            e.Graphics.DrawString("*** Plukket af: " + GlobalInfo.Fuldnavn + " ***", normal, Brushes.Black, left, y);

            e.HasMorePages = false;
        };

        printDoc.Print();
    }

    /// <summary>
    /// Prints an A4 pick list with a customer header, a six-column table of up to 30 lines per
    /// page, and a footer on every page with totals and the page number.
    /// </summary>
    public async Task PrintLocationItemListA4(int orderId, Enums.SupportedPrint supportedPrint)
    {
        PrintInvoiceModel? items = await GetInvoiceData(orderId, supportedPrint,true);

        if (items == null || items.Lines.Count == 0)
            return;

        // An order id of 0 also prints nothing.
        if (orderId == 0 || items.Lines.Count == 0)
            return;

        // Margins are set to 40, but the handler lays the page out from fixed coordinates starting
        // at 25, not from MarginBounds.
        var printDoc = new PrintDocument
        {
            PrintController = new StandardPrintController(),
            PrinterSettings = { PrinterName = GlobalInfo.CompanyInfo.PrinterNameA4 },
            DocumentName = "OrderItems_" + orderId.ToString(),
            DefaultPageSettings =
            {
                PaperSize = new PaperSize("A4", 827, 1169),
                Margins = new Margins(40, 40, 40, 40)
            }
        };

        int rowsPerPage = 30;
        // Pages are counted at 30 lines each, matching the row loop: 65 lines give ceil(65 / 30) =
        // 3 pages, labelled 1/3 to 3/3.
        int totalPages = (int)Math.Ceiling(items.Lines.Count / (double)rowsPerPage);
        int currentPage = 1;

        int currentIndex = 0;

        printDoc.PrintPage += (sender, e) =>
        {
            using Font headerFont = new Font("Arial", 10, FontStyle.Bold);
            using Font normalFont = new Font("Arial", 9, FontStyle.Regular);
            using Font itemNumberFont = new Font("Arial", 14, FontStyle.Bold);

            // The header cells form three columns: a 100-wide label at x 25, a 100-wide value at
            // 125 and a 110-wide customer field at 225.
            int left = 25;
            int top = 25;
            int width = 100;
            int height = 20;

            int offset = 20;
            int y = top + offset;
            int originalW = width;

            // Header box
            DrawCell(e.Graphics, "Date", headerFont, left, y, width, height);
            DrawCell(e.Graphics, items.Header.Date.ToString("dd-MM-yyyy HH:mm"), normalFont, left + width, y, width, height);

            width = 110;
            DrawCell(e.Graphics, items.Customer.Name, normalFont, left + 2 * originalW, y, width, height);
            y += height;

            width = originalW;
            DrawCell(e.Graphics, "Order Nr.", headerFont, left, y, width, height);
            DrawCell(e.Graphics, items.Header.Id.ToString(), normalFont, left + width, y, width, height);

            width = 110;
            DrawCell(e.Graphics, items.Customer.Address, normalFont, left + 2 * originalW, y, width, height);
            y += height;

            width = originalW;
            DrawCell(e.Graphics, "Customer ID", headerFont, left, y, width, height);
            DrawCell(e.Graphics, items.Customer.CustomerId.ToString(), normalFont, left + width, y, width, height);

            width = 110;
            DrawCell(e.Graphics, items.Customer.PostalCode + " " + items.Customer.City, normalFont, left + 2 * originalW, y, width, height);
            y += height;

            width = 100;
            DrawCell(e.Graphics, "Customer reference", headerFont, left, y, width, height);
            DrawCell(e.Graphics, items.Header.DeliveryAddressName, normalFont, left + width, y, width, height);

            width = 110;
            DrawCell(e.Graphics, items.Customer.Email, normalFont, left + 2 * originalW, y, width, height);
            y += height * 2;

            // Table header
            Brush oldBrush = Brushes.Black;
            Font oldFont = headerFont;

            // Column x offsets from left: Quantity 0, Picked 60, Description 120, Location 340,
            // Item number 460 and Barcode from 580 to 710, so the table ends at x 735.
            width = 60;
            DrawCell(e.Graphics, "Quantity", headerFont, left, y, width, height);

            width = 60;
            DrawCell(e.Graphics, "Picked", headerFont, left + 60, y, width, height);

            width = 220;
            DrawCell(e.Graphics, "Description", headerFont, left + 120, y, width, height);

            width = 120;
            DrawCell(e.Graphics, "Location", headerFont, left + 340, y, width, height);

            width = 120;
            DrawCell(e.Graphics, "Item number", headerFont, left + 460, y, width, height);

            width = 130;
            DrawCell(e.Graphics, "Barcode", headerFont, left + 580, y, width, height);

            width = originalW;
            y += height;

            // Table rows
            for (int row = 0; row < 30 && currentIndex < items.Lines.Count; row++)
            {
                SaleLineModel item = items.Lines[currentIndex];

                width = 60;
                DrawCell(e.Graphics, item.Quantity.ToString(), normalFont, left, y, width, height);

                using Pen pen = new Pen(Brushes.Gray);

                width = 60;
                // The Picked cell is left empty in every row.
                DrawCell(e.Graphics, "", normalFont, left + width, y, width, height);

                width = 226;
                // With width 226, the grey line runs from left + 113 to left + 452 along the
                // bottom of the row, which is x 138 to 477.
                e.Graphics.DrawLine(pen, left + (width / 2), y + height, left + (width * 2), y + height);

                width = 220;
                DrawCell(e.Graphics, GetItemDescription(item), normalFont, left + 120, y, width, height);

                width = 120;
                DrawCell(e.Graphics, item.Location, normalFont, left + 340, y, width, height);

                width = 120;
                DrawCell(e.Graphics, item.ItemNumber.ToString(), normalFont, left + 460, y, width, height);

                width = 130;
                DrawCell(e.Graphics, item.Barcode, normalFont, left + 580, y, width, height);

                width = originalW;
                y += height;

                currentIndex++;
            }

            // Footer
            y += 20;
            DrawCell(e.Graphics, "Note", normalFont, left, y, 10, 30);

            y += 30;

            width = 100;
            // The line count and total quantity cover the whole order, so every page shows the
            // same figures.
            int totalQuantity = items.Lines.Sum(x => Convert.ToInt32(x.Quantity));

            DrawCell(e.Graphics, items.Lines.Count.ToString(), headerFont, left, y, width, height);
            DrawCell(e.Graphics, "Lines", headerFont, left + width, y, width, height);

            y += height;

            DrawCell(e.Graphics, totalQuantity.ToString(), headerFont, left, y, width, height);
            DrawCell(e.Graphics, "Qty.", headerFont, left + width, y, width, height);

            y += 10;

            DrawCell(
                e.Graphics,
                $"{currentPage}/{totalPages}",
                headerFont,
                left,
                y,
                width,
                height
            );

            // A 200 by 100 box at x 325, drawn on every page.
            DrawCell(
                e.Graphics,
                "Note",
                headerFont,
                left + 300,
                y,
                width * 2,
                height * 5
            );

            // Advances once per page. The document is printed once below, so the pages are
            // numbered 1 to totalPages.
            currentPage++;

            // Hvis der er flere items tilbage -> næste side
            e.HasMorePages = currentIndex < items.Lines.Count;
        };

        printDoc.Print();
    }
    /// <summary>
    /// Draws a black border, then the text inset 4 units on each side, vertically centred and cut
    /// with an ellipsis when too long. Null text draws as empty.
    /// </summary>
    private void DrawCell(Graphics g, string text, Font font, int x, int y, int width, int height)
    {
        Rectangle rect = new Rectangle(x, y, width, height);

        g.DrawRectangle(Pens.Black, rect);

        Rectangle textRect = new Rectangle(x + 4, y, width - 8, height);

        using StringFormat format = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter
        };

        g.DrawString(text ?? "", font, Brushes.Black, textRect, format);
    }

    /// <summary>
    /// Adds the unit in brackets only when UnitName is not blank. For example, "Juice", "Box" and
    /// volume 1000 give "Juice (Box 1,000.00 ml)" in an English culture; the N2 and N0 formats
    /// follow the current culture.
    /// </summary>
    private string GetItemDescription(SaleLineModel item)
    {
        string description = item.Description ?? "";

        if (!string.IsNullOrWhiteSpace(item.UnitName))
        {
            description += $" ({item.UnitName}";

            // Volume takes precedence, so weight is shown only when volume is zero or less. When
            // both are zero, only the unit name is bracketed.
            if (item.Volume > 0)
            {
                description += $" {item.Volume:N2} ml";
            }
            else if (item.Weight > 0)
            {
                description += $" {item.Weight:N0} g";
            }

            description += ")";
        }

        return description;
    }
    /// <summary>
    /// Centres the text horizontally in a fixed 25-unit-high box of the given width, with y as the
    /// top of that box.
    /// </summary>
    private void DrawCenter(Graphics g, string text, Font font, int x, int y, int width)
    {
        using StringFormat format = new StringFormat();
        format.Alignment = StringAlignment.Center;

        g.DrawString(text ?? "", font, Brushes.Black, new RectangleF(x, y, width, 25), format);
    }

    private void DrawLine(Graphics g, int x, int y, int width)
    {
        g.DrawLine(Pens.Black, x, y, x + width, y);
    }

    /// <summary>
    /// Draws a dotted rule with its own pen, which is disposed when the method returns.
    /// </summary>
    private void DrawDashLine(Graphics g, int x, int y, int width)
    {
        using Pen pen = new Pen(Color.Black);
        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

        g.DrawLine(pen, x, y, x + width, y);
    }

    /// <summary>
    /// Draws a fixed 50 by 28 box at x, y with the quantity centred both ways.
    /// PrintLocationItemList80mm positions the location text from these sizes.
    /// </summary>
    private void DrawQtyBox(Graphics g, string qty, Font font, int x, int y)
    {
        Rectangle rect = new Rectangle(x, y, 50, 28);
        g.DrawRectangle(Pens.Black, rect);

        using StringFormat format = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };

        g.DrawString(qty ?? "", font, Brushes.Black, rect, format);
    }
    #endregion
}
}
