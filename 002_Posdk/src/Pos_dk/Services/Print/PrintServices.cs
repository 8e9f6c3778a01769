/*
 * Builds and prints sales documents on the A4 printer. GetInvoiceData loads the header and picks
 * its lines, customer, company, card terminal data and per-tax totals from the repository into one
 * PrintInvoiceModel. PrintA4 turns that model into a page count and hands it to an A4PrintJob page
 * handler, then starts the print with a time cap. A background task waits for the job to leave the
 * Windows print queues before it disposes the document. An optional card terminal page goes out
 * through the same queue-name and timeout pattern.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.FlatPay;
using Pos_dk.Services.PosPlus;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;

namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {
        private readonly Repository.GetData _getData;
        private readonly Repository.UpdateData _updateData;
        private readonly Repository.AddData _addData;
        private readonly PosPlusApi _posPlusApi;
        public readonly int[] excludedItems = { 101, 103, 104, 105, 106, 107 };

        public PrintServices()
        {
            _getData = new Repository.GetData();
            _updateData = new Repository.UpdateData();
            _addData = new Repository.AddData();
            _posPlusApi = new PosPlusApi();
        }



        /// <summary>
        /// Returns null when no header is found, when printing is refused, or when any step throws.
        /// The refusal case is a Swedish company's invoice with PrintCount of 2 or more. In every
        /// null case the user has already seen a message box.
        /// </summary>
        private async Task<PrintInvoiceModel?> GetInvoiceData(int BilagId, SupportedPrint supportedPrint, bool isItemLocationNeeded = false)
        {
            PrintInvoiceModel printInvoiceModel = new PrintInvoiceModel();
            try
            {
                SaleHeaderModel? saleHeader = null;
                Dictionary<int, decimal>? Taxs = new Dictionary<int, decimal>();
                FlatPaySaleHeaderModel? flatPay = null;

                if (supportedPrint == SupportedPrint.Invoice)
                {
                    saleHeader = await _getData.SaleHeaderAsync(BilagId);
                    if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden && saleHeader != null && saleHeader.PrintCount >= 2)
                    {
                        // The warning goes through the WPF dispatcher because this code can resume
                        // after an await on a thread other than the UI thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            new MessageBoxCustom("Du kan inte skriva ut en ny kopia av kvittot.", MessageType.Warning, MessageButtons.Ok).ShowDialog();

                        }));
                        return null;
                    }
                }
                else if (supportedPrint == SupportedPrint.Order)
                {
                    saleHeader = await _getData.ImmediateBilagHeaderAsync(BilagId);
                }
                else if (supportedPrint == SupportedPrint.LastSaved)
                {
                    // LastSaved ignores BilagId and loads the latest header for this computer.
                    // That is why PrintA4 lets a zero id through for this case.
                    saleHeader = await _getData.HeaderLastSavedAsync(GlobalInfo.ComputerId);
                    // LastSaved can return either an invoice or an order, so the copy limit is
                    // applied only when the header says "Invoice".
                    if (saleHeader != null && saleHeader.InvoiceOrOrder == "Invoice" && GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden && saleHeader.PrintCount >= 2)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            new MessageBoxCustom("Du kan inte skriva ut en ny kopia av kvittot.", MessageType.Warning, MessageButtons.Ok).ShowDialog();

                        }));
                        return null;
                    }
                }

                if (saleHeader == null)
                    return null;


                CompanyModel? companyInfo;
                // A sale can belong to a company other than the one currently loaded. Its details
                // are then fetched, so the receipt shows the issuing company.
                if (saleHeader.CompanyInformationId != GlobalInfo.CompanyInfo.Id)
                {
                    companyInfo = await _getData.CompanyByIdAsync(saleHeader.CompanyInformationId);
                }
                else
                {
                    companyInfo = GlobalInfo.CompanyInfo;
                }

                List<SaleLineModel>? saleLines;
                if (isItemLocationNeeded == true)
                {
                    // The print type's numeric value is passed as the second argument of the
                    // location query.
                    saleLines = await _getData.SaleLineByLocationAsync(saleHeader.Id, (int)supportedPrint);
                }
                else
                {
                    if (saleHeader.InvoiceOrOrder == "Invoice")
                    {
                        saleLines = await _getData.SaleLinesAsync(saleHeader.Id);
                    }
                    else
                    {
                        saleLines = await _getData.ImmediateBilagLinesAsync(saleHeader.Id);
                    }
                }


                CustomerModel? CustomerLine = await _getData.CustomerByIdAsync(saleHeader.CustomerLineId);

                if (saleHeader.InvoiceOrOrder == "Invoice")
                {
                    flatPay = await _getData.FlatPaySaleHeaderAsync(saleHeader.Id);
                }

                // Builds a TaxId to tax-total map. For example, lines (TaxId 1, tax 2.50), (1,
                // 1.50) and (2, 3.00) give {1: 4.00, 2: 3.00}. A null line list throws here and
                // ends in the catch.
                foreach (int taxId in saleLines.GroupBy(x => x.TaxId).Select(x => x.Key))
                {
                    Taxs.Add(taxId, saleLines.Where(x => x.TaxId == taxId).Sum(x => x.TotalTaxValue));
                }

                if (saleHeader.InvoiceOrOrder != "Invoice")
                {
                    double total = (double)saleLines.Sum(x => x.Total);
                    double totalTax = (double)saleLines.Sum(x => x.TotalTaxValue);

                    // Order headers are corrected only when they differ from the line sum by more
                    // than 0.05. For example, an Amount of 100.00 with lines summing to 100.04 is
                    // kept, but with lines summing to 100.10 it becomes 100.10 and VatAmount is
                    // reset too.
                    if (Math.Abs(saleHeader.Amount - total) > 0.05)
                    {
                        saleHeader.Amount = total;
                        saleHeader.VatAmount = totalTax;
                    }
                }

                printInvoiceModel.Header = saleHeader;
                printInvoiceModel.Lines = saleLines;
                printInvoiceModel.Customer = CustomerLine;
                printInvoiceModel.FlatPay = flatPay;
                printInvoiceModel.Taxs = Taxs;
                printInvoiceModel.CompanyInfo = companyInfo;

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetInvoiceData", "PrintServices", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return null;
            }

            return printInvoiceModel;

        }


        /// <summary>
        /// This is async void, so callers cannot await it or catch its exceptions. It returns once
        /// printing has started and the background cleanup has been scheduled.
        /// </summary>
        public async void PrintA4(int BilagId, SupportedPrint supportedPrint)
        {
            if (BilagId == 0 && supportedPrint != SupportedPrint.LastSaved)
                return;

            PrintInvoiceModel? data = await GetInvoiceData(BilagId, supportedPrint);

            if (data == null)
                return;

            int pageAntal = 0;
            int pageNumber = 0;
            int totalPages = 0;

            // The gift card amount is read from the header's Kommentar2 text and passed to the
            // page handler.
            decimal giftCardAmount = TryParse.Return2DecimalFromText(data.Header.Kommentar2);
            double invoiceItemsQuntity = data.Lines.Sum(x => x.UnitQuantity);



            if (data.Lines?.Count > 0)
            {

                double dankort = data.Header.Dankort;
                double kontant = data.Header.Kontant;
                double cash = dankort + kontant;

                // Usable body lines start at 33. One is lost when both card and cash were paid,
                // one when any payment is nonzero, and one when the company has no Tax flag.
                int maxLineOnPage = 33;
                if (dankort > 0 && kontant > 0)
                {
                    maxLineOnPage--;
                }
                if (cash != 0)
                {
                    maxLineOnPage--;
                }

                if (!data.CompanyInfo.Tax)
                {
                    maxLineOnPage--;
                }

                int biggerDescriotioCount = 0;
                foreach (var line in data.Lines)
                {
                    // Each line adds its wrapped rows beyond the first. Description rows plus
                    // comment rows are counted at width 36, minus 1, never below 0.
                    biggerDescriotioCount += Math.Max(0, CountInvoiceTextRows(line.Description, 36) + CountInvoiceTextRows(line.Comment, 36) - 1);
                }


                // Integer division plus one. For example, 40 lines with 5 extra rows and both
                // payment types give 31 lines per page, so 45 / 31 + 1 = 2 pages.
                pageAntal = (data.Lines.Count() + biggerDescriotioCount) / maxLineOnPage + 1;
                totalPages = pageAntal;
            }

            bool printFlatPay = false;

            PrintDocument printDocumentA4 = new PrintDocument();

            // StandardPrintController sends the job without the printing-status dialog that
            // PrintDocument shows by default.
            printDocumentA4.PrintController = new StandardPrintController();


            printDocumentA4.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameA4;

            // WaitUntilNotPrintingAsync later looks for the queued job by this exact name.
            printDocumentA4.DocumentName = "Invoice_" + data.Header.Id;

            // The page handler gets the counters and amounts as initial values of its own fields.
            A4PrintJob job = new A4PrintJob { owner = this, data = data, pageAntal = pageAntal, pageNumber = pageNumber, totalPages = totalPages, giftCardAmount = giftCardAmount, invoiceItemsQuntity = invoiceItemsQuntity };
            printDocumentA4.PrintPage += job.PrintPage;
            printDocumentA4.PrintPage += (sender, e) =>
            {
                var gfx = e.Graphics;
                if (gfx is null) return;

                gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit; // crisp B/W
                gfx.PageUnit = GraphicsUnit.Point;
                gfx.PageScale = 1f;

                // Printable area (hardware margins removed by Windows)
                var bounds = e.MarginBounds;            // points
                double mLeftMm = bounds.Left;
                double mTopMm = bounds.Top;
                double mRight = bounds.Right;
                var maxWidth = mRight - mLeftMm;

                return;
            };

            // ---- Do the actual printing with a hard cap ----
            bool done = await TryPrintAsync(printDocumentA4, TimeSpan.FromSeconds(3));
            // A false result is logged and treated as an offline or hung driver. Cleanup is still
            // scheduled.
            if (!done)
            {
                GlobalInfo.WriteLog(
                    "PrintA4",
                    "PrintServices",
                    $"Print timed out on '{printDocumentA4.PrinterSettings.PrinterName}'. Assuming offline/hung driver."
                );
            }

            // ---- Fire the cleanup in the background (no Wait!) ----
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    // The card terminal page is printed only when printFlatPay is true. It then
                    // uses the pageNumber local for its page label.
                    if (printFlatPay)
                        await PrintFlatPayInvoiceAsync(data.Header.Id, pageNumber);

                    await WaitUntilNotPrintingAsync(printDocumentA4.DocumentName, TimeSpan.FromSeconds(30));
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("PrintA4", "PrintServices", "Background finalize error: " + ex.Message);
                }
                finally
                {
                    // Safe to dispose here; everything else has been captured into locals.
                    printDocumentA4.Dispose();
                }
            });

            // log and return immediately
            AddEvent(data.Header, " print A4");

        }


        /// <summary>
        /// Shrinks the font in 0.5-point steps until the text fits maxWidth or the size reaches
        /// minSize. Each replaced font is disposed, including startFont itself when any shrink
        /// happens. Callers must use only the returned font and dispose it. For example, a 12-point
        /// start that needs three steps comes back as 10.5 points.
        /// </summary>
        private Font FitFontToWidth(Graphics graphics, string text, Font startFont, float maxWidth, float minSize)
        {
            Font font = startFont;
            SizeF textSize = graphics.MeasureString(text, font);

            while (textSize.Width > maxWidth && font.Size > minSize)
            {
                font.Dispose();
                // Create a new Font object with the updated size
                font = new Font(font.FontFamily, font.Size - 0.5f, font.Style);
                textSize = graphics.MeasureString(text, font);
            }

            return font;
        }

        // Prints the card terminal receipt kept with the sale as a page of its own on the A4 printer.
        private async Task PrintFlatPayInvoiceAsync(int saleHeaderId, int pageNumber)
        {
            FlatPaySaleHeaderModel? flatPay = await _getData.FlatPaySaleHeaderAsync(saleHeaderId);
            // Returns without printing when no card terminal record exists or its Id is not
            // positive.
            if (!(flatPay?.Id > 0))
                return;

            PrintDocument printDocument = new PrintDocument();
            printDocument.PrintController = new StandardPrintController();
            printDocument.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.PrinterNameA4;
            printDocument.DocumentName = "FlatPay_" + saleHeaderId;
            printDocument.PrintPage += (sender, e) =>
            {
                Font font = new Font("Times New Roman", 12f);
                // These coordinates are in the default page unit of hundredths of an inch. The
                // page number near the bottom right is one more than the pageNumber passed in.
                PrintFlatPay(e, new PointF(300, 302), font, flatPay);
                e.Graphics.DrawString((pageNumber + 1).ToString(), font, Brushes.Black, 740, 1040);
            };

            // The same 3-second cap is used as for the invoice. A timeout is only logged.
            if (!await TryPrintAsync(printDocument, TimeSpan.FromSeconds(3)))
                GlobalInfo.WriteLog("PrintFlatPayInvoiceAsync", "PrintServices", $"Print timed out on '{printDocument.PrinterSettings.PrinterName}'.");
        }

        // Waits until no print queue holds a job of this document name any more, or until the timeout.
        private static async Task WaitUntilNotPrintingAsync(string documentName, TimeSpan timeout)
        {
            // The deadline uses local clock time. The queues are polled every 500 ms until the
            // deadline passes.
            DateTime end = DateTime.Now + timeout;
            while (DateTime.Now < end)
            {
                bool printing;
                // A new LocalPrintServer is opened and disposed on every poll, and both local and
                // connected printer queues are searched. Exceptions from these calls propagate to
                // the caller.
                using (var server = new System.Printing.LocalPrintServer())
                {
                    var queues = server.GetPrintQueues(new[] { System.Printing.EnumeratedPrintQueueTypes.Local, System.Printing.EnumeratedPrintQueueTypes.Connections });
                    printing = queues.Any(q => q.GetPrintJobInfoCollection().Any(j => j.Name == documentName));
                }
                if (!printing)
                    return;
                await Task.Delay(500);
            }
            // Reached only when the deadline passes while a job of this name is still queued. The
            // method then logs and returns normally, so the caller goes on to dispose the document
            // anyway.
            GlobalInfo.WriteLog("WaitUntilNotPrintingAsync", "PrintServices", $"'{documentName}' still printing after {timeout.TotalSeconds} s.");
        }


    }

}
