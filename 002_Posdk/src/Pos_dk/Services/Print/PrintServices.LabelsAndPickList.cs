/*
 * Prints three things: small thermal labels with two right-aligned text lines above a QR code and
 * its text, an A4 pick-list table for an order, and a slip of card-terminal lines on the small
 * printer. PrintLabel picks one of two label layouts from the company's country flag. Both layouts
 * build a 2.3 by 0.8 inch page and do all measuring and drawing inside a PrintPage handler, where
 * local functions choose font sizes from the label text. The pick list keeps a row index outside
 * its PrintPage handler, so each page continues where the previous one stopped, and resets it when
 * a print run begins. The terminal slip runs on a thread-pool task and logs any exception instead
 * of throwing it.
 */
using Pos_dk.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pos_dk.Helper;
using Pos_dk.Services.Barcode;
using static iTextSharp.text.pdf.AcroFields;
using System.Security.Cryptography;

namespace Pos_dk.Services.Print
{
  public partial class PrintServices
  {
    #region Labels


    /// <summary>
    /// Both branches get the same arguments and differ only in layout; neither catches exceptions,
    /// so anything thrown while printing reaches the caller.
    /// </summary>
    public void PrintLabel(string line1, string line2, string barcode)
    {
      if (GlobalInfo.CompanyInfo.IsCountryDk)
      {
        printLabelDk(line1, line2, barcode);
      }
      else
      {
        printLabelNo(line1, line2, barcode);
      }
    }

    /// <summary>
    /// Danish layout: the two text lines sit top right and the QR sits below them on the right. The
    /// barcode text sits left of the QR at the QR's height, in a font fitted to that space.
    /// </summary>
    private void printLabelDk(string line1, string line2, string barcode)
    {
      // Empty or whitespace arguments are replaced with fixed text, so every measurement below
      // works on non-empty strings.
      if (string.IsNullOrWhiteSpace(line1)) { line1 = "AFD -  2DREN"; }
      if (string.IsNullOrWhiteSpace(line2)) { line2 = "okt 22"; }
      if (string.IsNullOrWhiteSpace(barcode)) { barcode = ".26884557"; }

      // Labelsize (mm) – dette er TRIMBALET papirets størrelse
      #region  Measurements 

      float olwinchesToMM = 25.4F;
      // The label is 0.8 by 2.3 inches, which becomes 20.32 by 58.42 mm after the conversion
      // below.
      double olwHeightInches = 0.8;
      double olwWidthInches = 2.3;

      float pageWidthMM = (float)olwWidthInches * olwinchesToMM;
      float pageHeightMM = (float)olwHeightInches * olwinchesToMM;

      #endregion

      PrintDocument pd = new PrintDocument();
      pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

      // Papirstørrelse i 1/100 tommer
      // 29mm -> 1.14", 62mm -> 2.44"
      int wHund = (int)Math.Round(olwWidthInches * 100.0);
      int hHund = (int)Math.Round(olwHeightInches * 100.0);
      // PaperSize takes hundredths of an inch, so the 2.3 by 0.8 inch label becomes 230 by 80.
      PaperSize custom = new PaperSize("ThermalLabel", wHund, hHund);
      pd.DefaultPageSettings.PaperSize = custom;

      // Zero margins make MarginBounds cover the whole page, so the layout below is measured from
      // the paper edge.
      pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

      pd.PrintPage += (object s, PrintPageEventArgs e) =>
      {
        // Arbejdsområde inkl. margins – tillader lille sikkerhedsmargen
        var mb = e.MarginBounds;

        // Sørg for at vi ikke ligger ud over sidens faktiske MM-størrelse
        float safeW = Math.Min(MmToUnitsDk(pageWidthMM), mb.Width);
        // Example with a MarginBounds of 230 by 80: MmToUnitsDk gives 220.8 for the width and 76.8
        // for the height, both smaller than the bounds, so safeW is 220.8 and safeH is 76.8.
        float safeH = Math.Min(MmToUnitsDk(pageHeightMM), mb.Height);

        // Flyt betragtningsfeltet helt hen til højre kant (op til fysisk bredde)
        float left = mb.Left + (mb.Width - safeW);
        // With those numbers, left is 230 - 220.8 = 9.2, which puts the box flush against the
        // right edge, and top is (80 - 76.8) / 2 = 1.6.
        float top = mb.Top + (mb.Height - safeH) / 2f; // vertikal centrering

        // Vores “virkelige” højre grænse på siden
        float right = left + safeW;

        // Små paddings for læsbarhed/sikkerhed
        float innerPadR = MmToUnitsDk(2f);   // luft i højre kant
        // In MmToUnitsDk units, 2 mm converts to about 7.56 and 1.5 mm to about 5.67.
        float innerPadT = MmToUnitsDk(1.5f); // luft i top
                                     // innerPadL er ikke brugt til centreret tekst (vi bruger Far)
        float innerPadB = MmToUnitsDk(2f);   // ekstra luft i bund så QR ikke rammer kanten

        // This is the width both text lines must fit in: the right padding is taken off twice,
        // giving about 220.8 - 15.12 = 205.68 in the example.
        float usableW_HU = safeW - innerPadR * 2;

        // Returns the largest bold Consolas size from 18 down to 8 at which both text lines fit
        // usableW_HU. The bodyPt call below has the same inputs, so it returns the same size.
        float headerPt = Measure1Line(e.Graphics);

        using (var headerFont = new Font("Consolas", headerPt, FontStyle.Bold))
        using (var sf = new StringFormat
        {
          Alignment = StringAlignment.Far,      // HØJREJUSTERET
          LineAlignment = StringAlignment.Near  // top
        })
        {
          // Skarp tekst uden anti-aliasing
          e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
          e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
          e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
          e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

          float bodyPt = Measure1Line(e.Graphics);
          using (var bodyFont = new Font("Consolas", bodyPt, FontStyle.Bold))
          {
            // Top-tekst højrejustereret
            float line1H = e.Graphics.MeasureString(line1, headerFont).Height;
            // Both line heights are measured in the header font so the QR block can be placed
            // beneath the two lines.
            float line2H = e.Graphics.MeasureString(line2, headerFont).Height;

            float y = top + innerPadT;
            float xRight = right - innerPadR; // <- højre anker

            e.Graphics.DrawString(line1, headerFont, Brushes.Black, new PointF(xRight, y), sf);
            // The second line starts 6 units above the first line's full height. headerBlockBottom
            // repeats this offset, so the QR placement follows the same spacing.
            y += line1H - 6;
            e.Graphics.DrawString(line2, headerFont, Brushes.Black, new PointF(xRight, y), sf);

            // --- Bundhøjde til barcode-afsnit -------------------------
            // mindst 10mm, maks 24mm, men ellers fyldt passende
            float availableForBarcodeBlockH = safeH - (innerPadT + line1H + line2H + innerPadB);
            // The space left under the text is raised to at least 10 mm (about 37.8 units), even
            // when the text fills the label.
            if (availableForBarcodeBlockH < MmToUnitsDk(10f)) availableForBarcodeBlockH = MmToUnitsDk(10f);

            // Clamps to the 16–24 mm range (about 60.5 to 90.7 units); because the lower bound is
            // applied last, the result never falls below 16 mm. Example: text taking 40 units
            // leaves 76.8 - 53.2 = 23.6, which is raised to 37.8 and then to 60.5.
            float barcodeH_mm = Math.Max(MmToUnitsDk(16f), Math.Min(availableForBarcodeBlockH, MmToUnitsDk(24f)));
            float barcodeW_mm = barcodeH_mm; // kvadratisk QR

            // barcodeW_mm and barcodeH_mm already hold MmToUnitsDk units (1/96 inch).
            int qrPxW = (int)(barcodeW_mm / 96f * e.Graphics.DpiX);
            // Converts to a bitmap pixel size at the printer's resolution. At 300 dpi, a
            // 60.47-unit side gives (int)(60.47 / 96 * 300) = 188 pixels.
            int qrPxH = (int)(barcodeH_mm / 96f * e.Graphics.DpiY);

            // Requests the larger of the two pixel sizes. The returned bitmap's own size, not the
            // request, decides the drawn size below.
            using (var bmp = BarcodeService.GenerateQrCodeWithText(barcode, Math.Max(qrPxW, qrPxH), "Arial", 12, 0, false))
            {
              // Converts the pixels back, at printer dpi, into hundredths of an inch. A 188-pixel
              // bitmap at 300 dpi becomes 62.67, and that value now sizes both the QR and the text
              // box beside it.
              barcodeW_mm = ((float)bmp.Width / e.Graphics.DpiX) * 100f;
              barcodeH_mm = ((float)bmp.Height / e.Graphics.DpiY) * 100f;

              float headerBlockBottom =
                top + innerPadT + line1H - 6 + line2H + innerPadB - 6;

              // Height of the band below the header: no larger than the barcode block allowed
              // earlier, nor than the space left to the label's bottom edge.
              float maxBottom = Math.Min(availableForBarcodeBlockH, (top + safeH) - headerBlockBottom);

              float qrX = (right - innerPadR) - barcodeW_mm;
              // Centres the QR vertically in that band. If the QR is taller than the band, the
              // offset is negative and the QR starts above headerBlockBottom.
              float qrY = headerBlockBottom + (maxBottom - barcodeH_mm) / 2f;

              // Draws the whole bitmap, given by its pixel source rectangle, into the destination
              // rectangle, right-aligned to the same inner edge as the text lines.
              e.Graphics.DrawImage(
                bmp,
                new RectangleF(qrX, qrY, barcodeW_mm, barcodeH_mm),
                new RectangleF(0, 0, bmp.Width, bmp.Height),
                GraphicsUnit.Pixel);


              // ---------- Tekst i QR-højde ved siden af ----------
              float gap = MmToUnitsDk(2f);
              float textX = (left + innerPadR);
              // Width runs from the left padding to 2 mm before the QR. It is kept at least 1 so
              // the rectangle never has zero or negative width when the QR reaches the left side.
              float textW = Math.Max(1f, (qrX - gap) - textX);
              float textH = barcodeH_mm;
              var textRect = new RectangleF(textX, qrY, textW, textH);

              // Fit tekst til højden og bredden (faldende skala, check for overflow)
              float maxFont = FitBodyFontToHeight(e.Graphics);
              // Draws in regular style at the fitted size minus 4 points, but never below 6, even
              // though the fit was measured in bold. A fit of 14 draws at 10; a fit of 8 draws at
              // 6.
              using (var bodyFont2 = new Font("Consolas", Math.Max(6f, maxFont - 4f)))
              using (var tsf = new StringFormat
              {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
              })
              {
                e.Graphics.DrawString(barcode, bodyFont2, Brushes.Black, textRect, tsf);
              }

              // This local function is declared after its call. It reads textW, textH and headerPt
              // from the enclosing scope, all of which are assigned before the call above.
              float FitBodyFontToHeight(Graphics g)
              {
                // Tries bold sizes from headerPt + 2 down to 8 and returns the first one whose
                // wrapped, trimmed measurement fits both the width and the height of the text box.
                // For a headerPt of 12, it starts at 14.
                for (int size = (int)headerPt + 2; size >= 8; size--)
                {
                  using (var f = new Font("Consolas", size, FontStyle.Bold))
                  using (var measureSf = new StringFormat
                  {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter
                  })
                  {
                    // mål med bredde+højde, så teksten ikke “løber” til højre/ned
                    var measured = g.MeasureString(barcode, f, new SizeF(textW, textH), measureSf);
                    if (measured.Width <= textW && measured.Height <= textH)
                      return size; // den første (største), der passer
                  }
                }
                return 8f; // absolut minimum hvis intet passer
              }
            }

          }
        }

        // Reads line1, line2 and usableW_HU from the handler, all assigned before the first call.
        // If no size fits, 8 is returned even though the text is then wider than the space.
        float Measure1Line(Graphics g)
        {
          for (int size = 18; size >= 8; size--)
          {
            using (var f = new Font("Consolas", size, FontStyle.Bold, GraphicsUnit.Point))
            {
              if (g.MeasureString(line1, f).Width <= usableW_HU &&
                  g.MeasureString(line2, f).Width <= usableW_HU) return size;
            }
          }
          return 8f;
        }
      };

      // Print runs the handler for the one label page. The handler never sets HasMorePages, so
      // exactly one page is printed.
      pd.Print();
    }

    /// <summary>
    /// Layout used when the company is not Danish. Page size, measurements, header and QR placement
    /// match printLabelDk. Differences: no default text for empty arguments, header sizes tried
    /// from 22 down, the QR scaled without a source rectangle, and barcode text sized from the
    /// header instead of a fitting loop.
    /// </summary>
    private void printLabelNo(string line1, string line2, string barcode)
    {
      // Labelsize (mm) – dette er TRIMBALET papirets størrelse
      float olwinchesToMM = 25.4F;
      double olwHeightInches = 0.8;
      double olwWidthInches = 2.3;

      float pageWidthMM = (float)olwWidthInches * olwinchesToMM;
      float pageHeightMM = (float)olwHeightInches * olwinchesToMM;

      PrintDocument pd = new PrintDocument();
      pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

      // Papirstørrelse i 1/100 tommer
      // 29mm -> 1.14", 62mm -> 2.44"
      int wHund = (int)Math.Round(olwWidthInches * 100.0);
      int hHund = (int)Math.Round(olwHeightInches * 100.0);
      PaperSize custom = new PaperSize("ThermalLabel", wHund, hHund);
      pd.DefaultPageSettings.PaperSize = custom;

      pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

      pd.PrintPage += (object s, PrintPageEventArgs e) =>
      {
        // Arbejdsområde inkl. margins – tillader lille sikkerhedsmargen
        var mb = e.MarginBounds;

        // Sørg for at vi ikke ligger ud over sidens faktiske MM-størrelse
        float safeW = Math.Min(MmToUnitsNo(pageWidthMM), mb.Width);
        float safeH = Math.Min(MmToUnitsNo(pageHeightMM), mb.Height);

        // Flyt betragtningsfeltet helt hen til højre kant (op til fysisk bredde)
        float left = mb.Left + (mb.Width - safeW);
        float top = mb.Top + (mb.Height - safeH) / 2f; // vertikal centrering

        // Vores “virkelige” højre grænse på siden
        float right = left + safeW;

        // Små paddings for læsbarhed/sikkerhed
        float innerPadR = MmToUnitsNo(2f);   // luft i højre kant
        float innerPadT = MmToUnitsNo(1.5f); // luft i top
                                     // innerPadL er ikke brugt til centreret tekst (vi bruger Far)
        float innerPadB = MmToUnitsNo(2f);   // ekstra luft i bund så QR ikke rammer kanten

        float usableW_HU = safeW - innerPadR * 2;

        float headerPt = Measure1Line(e.Graphics);

        using (var headerFont = new Font("Consolas", headerPt, FontStyle.Bold))
        using (var sf = new StringFormat
        {
          Alignment = StringAlignment.Far,      // HØJREJUSTERET
          LineAlignment = StringAlignment.Near  // top
        })
        {
          // Skarp tekst uden anti-aliasing
          e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
          e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
          e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
          e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

          float bodyPt = Measure1Line(e.Graphics);
          using (var bodyFont = new Font("Consolas", bodyPt, FontStyle.Bold))
          {
            // Top-tekst højrejustereret
            float line1H = e.Graphics.MeasureString(line1, headerFont).Height;
            float line2H = e.Graphics.MeasureString(line2, headerFont).Height;

            float y = top + innerPadT;
            float xRight = right - innerPadR; // <- højre anker

            e.Graphics.DrawString(line1, headerFont, Brushes.Black, new PointF(xRight, y), sf);
            y += line1H - 6;
            e.Graphics.DrawString(line2, headerFont, Brushes.Black, new PointF(xRight, y), sf);

            // --- Bundhøjde til barcode-afsnit -------------------------
            // mindst 10mm, maks 24mm, men ellers fyldt passende
            float availableForBarcodeBlockH = safeH - (innerPadT + line1H + line2H + innerPadB);
            if (availableForBarcodeBlockH < MmToUnitsNo(10f)) availableForBarcodeBlockH = MmToUnitsNo(10f);

            float barcodeH_mm = Math.Max(MmToUnitsNo(16f), Math.Min(availableForBarcodeBlockH, MmToUnitsNo(24f)));
            float barcodeW_mm = barcodeH_mm; // kvadratisk QR

            // barcodeW_mm and barcodeH_mm already hold MmToUnitsNo units (1/96 inch).
            int qrPxW = (int)(barcodeW_mm / 96f * e.Graphics.DpiX);
            int qrPxH = (int)(barcodeH_mm / 96f * e.Graphics.DpiY);

            // There are no empty-text defaults here, so an empty barcode string reaches the QR
            // generator unchanged.
            using (var bmp = BarcodeService.GenerateQrCodeWithText(barcode, Math.Max(qrPxW, qrPxH), "Arial", 12, 0, false))
            {
              barcodeW_mm = ((float)bmp.Width / e.Graphics.DpiX) * 100f;
              barcodeH_mm = ((float)bmp.Height / e.Graphics.DpiY) * 100f;

              float headerBlockBottom =
                top + innerPadT + line1H - 6 + line2H + innerPadB - 6;

              float maxBottom = Math.Min(availableForBarcodeBlockH, (top + safeH) - headerBlockBottom);

              float qrX = (right - innerPadR) - barcodeW_mm;
              float qrY = headerBlockBottom + (maxBottom - barcodeH_mm) / 2f;

              // This overload scales the whole bitmap to the destination rectangle, whose size was
              // just set from the bitmap's pixels at printer dpi.
              e.Graphics.DrawImage(
                bmp,
                new RectangleF(qrX, qrY, barcodeW_mm, barcodeH_mm));


              // ---------- Tekst i QR-højde ved siden af ----------
              float gap = MmToUnitsNo(2f);
              float textX = (left + innerPadR);
              float textW = Math.Max(1f, (qrX - gap) - textX);
              float textH = barcodeH_mm;
              var textRect = new RectangleF(textX, qrY, textW, textH);

              // Brødtekst-størrelse ud fra header-størrelsen
              float bodyFontSize = Math.Max(6f, headerPt * 0.6f);
              // Example: an 18 pt header gives 10.8 pt bold text, and an 8 pt header gives 4.8,
              // which is raised to 6. Text that does not fit textRect is cut with an ellipsis.
              using (var bodyFont2 = new Font("Consolas", bodyFontSize, FontStyle.Bold))
              using (var tsf = new StringFormat
              {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
              })
              {
                e.Graphics.DrawString(barcode, bodyFont2, Brushes.Black, textRect, tsf);
              }
            }

          }
        }

        float Measure1Line(Graphics g)
        {
          // Starts at 22 points, four more than the Danish layout, so short text can print larger
          // here.
          for (int size = 22; size >= 8; size--)
          {
            using (var f = new Font("Consolas", size, FontStyle.Bold, GraphicsUnit.Point))
            {
              if (g.MeasureString(line1, f).Width <= usableW_HU &&
                  g.MeasureString(line2, f).Width <= usableW_HU) return size;
            }
          }
          return 8f;
        }
      };

      pd.Print();
    }
    #endregion


    /// <summary>
    /// Converts millimetres to 1/96-inch units: 25.4 mm gives 96 and 2 mm gives about 7.56.
    /// MmToUnitsNo computes the same value.
    /// </summary>
    private static float MmToUnitsDk(float mm)
    { return mm / 25.4f * 96f; }

    private static float MmToUnitsNo(float mm)
    { return mm / 25.4f * 96f; }

    /// <summary>
    /// Prints the order's lines as an A4 table below the company and order details, either straight
    /// to the A4 printer or through a maximized preview dialog.
    /// </summary>
    public void PrintPickListV2(PrintInvoiceModel items, bool showAsPopUp, bool printFlatPay)
    {
      int pageAntal = 100;

      int invoiceItemsQuntity = items.Lines.Count;

      int currentPage = 1;

      int currentIndex = 0;

      // totalPages only feeds the "Page x of y" text: it is the line count divided by 100, rounded
      // up, so 250 lines give 3. Actual page breaks come from the row-height check below.
      int totalPages = (int)Math.Ceiling((double)invoiceItemsQuntity / pageAntal);

      // One document pages through every line, so a second one would hold no rows.
      while (currentIndex < invoiceItemsQuntity)
      {
        PrintDocument pd = new PrintDocument();
        // A preview renders every page first, so printing from it starts again at the first line.
        pd.BeginPrint += (sender, e) => { currentIndex = 0; currentPage = 1; };
        // Draws one page: the header block, the column headers, then rows from currentIndex until
        // the next row would pass the bottom margin. currentIndex lives outside the handler, so
        // the next page continues from it.
        pd.PrintPage += (sender, e) =>
        {
          Font titleFont = new Font("Arial", 14, FontStyle.Bold);
          Font headerFont = new Font("Arial", 9, FontStyle.Bold);
          Font normalFont = new Font("Arial", 9);
          // The page number sits 10 units below MarginBounds, inside the bottom margin, starting
          // 100 units left of the right margin edge.
          e.Graphics.DrawString($"Page {currentPage} of {totalPages}", normalFont, Brushes.Black, e.MarginBounds.Right - 100, e.MarginBounds.Bottom + 10);

          int startX = e.MarginBounds.Left;
          int startY = e.MarginBounds.Top;

          // Company and order text is placed at fixed x positions of 50 and 450, while the table
          // starts at MarginBounds.Left.
          e.Graphics.DrawString(items.CompanyInfo.Navn, titleFont, Brushes.Black, 50, startY);
          startY += 22;
          e.Graphics.DrawString(items.CompanyInfo.Adresse + " " + items.CompanyInfo.Number, normalFont, Brushes.Black, 50, startY);
          startY += 18;
          e.Graphics.DrawString(items.CompanyInfo.Postnr + " " + items.CompanyInfo.City, normalFont, Brushes.Black, 50, startY);
          startY += 40;

          e.Graphics.DrawString($"Order No.: {items.Header.Id}", headerFont, Brushes.Black, 50, startY);
          e.Graphics.DrawString($"Customer: {items.Customer.Name}", headerFont, Brushes.Black, 450, startY);
          startY += 20;
          e.Graphics.DrawString($"Order Date: {items.Header.Date:dd-MM-yyyy HH:mm}", normalFont, Brushes.Black, 50, startY);
          e.Graphics.DrawString($"Customer ID: {items.Customer.CustomerId}", normalFont, Brushes.Black, 450, startY);
          startY += 35;
          e.Graphics.DrawLine(Pens.Black, 50, startY, e.MarginBounds.Right, startY);
          startY += 15;


          const int rowHeight = 28;

          int totalWidth = e.MarginBounds.Width;

          const int colWItem = 90;
          const int colWBarcode = 140;
          const int colWQty = 50;
          const int colWLocation = 100;
          // The name column takes what the four fixed columns (380 in total) leave. With the
          // default one-inch margins on 827-wide paper, that is 627 - 380 = 247.
          int colWName = totalWidth - colWItem - colWBarcode - colWQty - colWLocation;

          e.Graphics.DrawString("Order Items", titleFont, Brushes.Black, startX, startY);
          startY += 35;

          DrawCell(e.Graphics, "Item No.", headerFont, startX, startY, colWItem, rowHeight);
          startX += colWItem;

          DrawCell(e.Graphics, "Barcode", headerFont, startX, startY, colWBarcode, rowHeight);
          startX += colWBarcode;

          DrawCell(e.Graphics, "Name", headerFont, startX, startY, colWName, rowHeight);
          startX += colWName;

          DrawCell(e.Graphics, "Qty", headerFont, startX, startY, colWQty, rowHeight);
          startX += colWQty;

          DrawCell(e.Graphics, "Location", headerFont, startX, startY, colWLocation, rowHeight);
          // Column headers are redrawn on every page because each PrintPage call draws them before
          // the row loop.
          startY += rowHeight;

          while (currentIndex < items.Lines.Count)
          {
            // If the next 28-unit row would cross the bottom margin, the page ends without
            // advancing currentIndex, so that row opens the next page.
            if (startY + rowHeight > e.MarginBounds.Bottom)
            {
              e.HasMorePages = true;
              return;
            }

            SaleLineModel item = items.Lines[currentIndex];

            // Each row starts back at the left margin, because drawing the header cells moved
            // startX along.
            startX = e.MarginBounds.Left;

            DrawCell(e.Graphics, item.ItemNumber.ToString() ?? "", normalFont, startX, startY, colWItem, rowHeight);
            startX += colWItem;

            DrawCell(e.Graphics, item.Barcode, normalFont, startX, startY, colWBarcode, rowHeight);
            startX += colWBarcode;

            DrawCell(e.Graphics, GetItemDescription(item), normalFont, startX, startY, colWName, rowHeight);
            startX += colWName;

            DrawCell(e.Graphics, item.Quantity.ToString(), normalFont, startX, startY, colWQty, rowHeight);
            startX += colWQty;

            // Location is drawn in the bold header font; the other row cells use the regular font.
            DrawCell(e.Graphics, item.Location, headerFont, startX, startY, colWLocation, rowHeight);

            startY += rowHeight;
            currentIndex += 1;
          }

          if (currentIndex < items.Lines.Count)
          {
            currentPage = currentPage + 1;
            e.HasMorePages = true;
          }
          else
          {
            e.HasMorePages = false;
          }
        };
        pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameA4;
        // A4 in hundredths of an inch (8.27 by 11.69 inches), printed in portrait.
        pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);

        pd.DefaultPageSettings.Landscape = false;
        // ShowDialog blocks until the preview window closes. TopMost keeps the window above other
        // windows.
        if (showAsPopUp)
        {
          PrintPreviewDialog p = new PrintPreviewDialog();
          p.Document = pd;
          p.WindowState = FormWindowState.Maximized;
          p.TopMost = true;
          p.ShowDialog();
        }
        else
        {
          pd.Print();
        }

        currentPage += 1;
      }
    }

    #region Print Bag card in bulk

    /// <summary>
    /// Prints card-terminal result lines on the small printer without blocking the caller's thread.
    /// A null or empty list prints nothing.
    /// </summary>
    public async Task PrintCardTerminalResultBackground(List<string> lines)
    {
      // The work runs on a thread-pool thread. The awaited task completes only after Print returns
      // or the exception has been logged.
      await Task.Run(async () =>
      {
        if (lines == null || lines.Count == 0)
        {
          return;
        }

        // Any exception from building or printing the page is caught and only its message is
        // logged, so the caller's await does not fail because of printing.
        try
        {
          // create a PrintDocument instance
          PrintDocument pd = new PrintDocument();
          pd.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameSmall;

          pd.PrintPage += (object sender, PrintPageEventArgs e) =>
          {
            string fontName = "Consolas";
            float fontSize = 9F;
            int lineHeight = 30;

            // Text starts 8 units from the left. The y start of 60 plus one line step puts the
            // till id at 90 and the first list line at 120.
            PointF startPoint = new PointF(8, 60);
            Font logoFont = new Font(fontName, 15);
            Font receiptFont = new Font(fontName, fontSize, FontStyle.Bold);

            startPoint.Y = startPoint.Y + lineHeight;


            // Swedish companies get EvmeBexPosId under the "Kassa" label; every other country gets
            // EvmeBexPosLicense.
            if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden)
            {
              e.Graphics.DrawString($"Kassa ID.: {GlobalInfo.CompanyInfo.EvmeBexPosId}", receiptFont, Brushes.Black, startPoint);
            }
            else
            {
              e.Graphics.DrawString($"Kasse ID.: {GlobalInfo.EvmeBexPosLicense}", receiptFont, Brushes.Black, startPoint);
            }

            // Target line width in characters. Consolas is monospaced, so padding to a character
            // count lines up the columns.
            int totalWidth = 32;

            foreach (var pair in lines)
            {
              startPoint.Y = startPoint.Y + lineHeight;

              // The padding is 32 minus the whole line length, and at least one space.
              // "Total|100,00" (12 characters) gets 20 spaces and becomes 31 characters; a line of
              // 32 characters or more gets one space.
              string difference = new string(' ', (totalWidth - pair.Length > 0) ? (totalWidth - pair.Length) : 1);
              // Every "|" in the line is replaced by the same padding, so a line with two
              // separators grows by the padding twice.
              string text = pair.Replace("|", difference);

              // Lines containing that marker text use the 15 pt font instead of the 9 pt bold
              // receipt font.
              if (text.Contains("DALVARIO"))
              {
                e.Graphics.DrawString(text, logoFont, Brushes.Black, startPoint);
              }
              else
              {
                e.Graphics.DrawString(text, receiptFont, Brushes.Black, startPoint);
              }
            }
          };

          pd.Print();
        }
        catch (Exception ex)
        {
          // Only the exception message is logged, together with this method and class name; the
          // stack trace is not kept.
          GlobalInfo.WriteLog(nameof(PrintCardTerminalResultBackground), nameof(PrintServices), ex.Message);
        }
      });
    }

    #endregion
  }
}
