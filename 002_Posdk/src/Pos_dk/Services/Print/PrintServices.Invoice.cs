/*
 * Builds invoice, reprint, balance and test printouts. Each one loads a print model and hands it
 * to GeneratePdf with a layout code and a print target. The invoice, reprint and balance paths
 * also give SaveInvoiceToFile a PdfSharp document holding the invoice's title, author, subject and
 * keywords, and return that call's string. Before rendering, PrintInvoice enriches the model: it
 * flags copies, attaches the payment, recomputes line IntegrationPercentage values and maps tax
 * percentages to tax group values. After saving it updates the invoice state and, for Danish
 * stores with the Databane service on, queues the model and document through ApiServices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Pos_dk.Enums;
using Pos_dk.Models;
using System.Linq;
using System.Drawing.Printing;
using System.Printing;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Threading.Tasks;


using PrintDialog = System.Windows.Controls.PrintDialog;
using PdfSharpDocument = PdfSharp.Pdf.PdfDocument;
using PdfSharpPage = PdfSharp.Pdf.PdfPage;
using PdfSharpFontStyle = PdfSharp.Drawing.XFontStyle;
using PdfSharpBrush = PdfSharp.Drawing.XBrushes;
using PdfSharpRect = PdfSharp.Drawing.XRect;
using PdfSharpGraphics = PdfSharp.Drawing.XGraphics;
using PdfSharpFont = PdfSharp.Drawing.XFont;
using QRCoder;
using PointF = System.Drawing.PointF;
using PdfSharpPageOrientation = PdfSharp.PageOrientation;
using System.Text.RegularExpressions;
using System.Windows.Interop;


namespace Pos_dk.Services.Print
{
    public partial class PrintServices
    {
        /// <summary>
        /// Returns an empty string when no print model exists for the id; otherwise it returns
        /// SaveInvoiceToFile's result. The steps run in a fixed order: enrichment, then
        /// GeneratePdf, save, state update and queueing. A failing await therefore stops every
        /// later step.
        /// </summary>
        public async Task<string> PrintInvoice(int BilagId, SupportedPrint supportedPrint)
        {
            var data = await GetPrintInvoiceModelAsync(BilagId);
            if (data == null) return "";

            // IsCopy is decided here, before UpdateInvoiceState runs further down, so this print's
            // own state update cannot affect it.
            data.IsCopy = Operations.InvoiceServices.IsInvoiceStoredInDatabase(data.InvoiceGGuid);

            // Payment stays null when no entry in StoreManager.paymentsList has the header's
            // PaymentId.
            data.Payment = StoreManager.paymentsList.Where(x => x.Id == data.Header.PaymentId).FirstOrDefault();
            
            // Build tax group lookup from FieldValues.taxes
            var taxGroupByPercent = new Dictionary<int,int>();
            // Keys are the percentage cast to int, which truncates, and taxes are visited in
            // ascending order. When two taxes truncate to the same key (12.5 and 12.9 both give
            // 12), the one visited last wins.
            foreach (var tax in  FieldValueManager.taxes.ToList().OrderBy(x=>x.TaxPercentage))
            {
                // For each tax, the taxGroups entry whose Id equals the tax's Id and has the
                // largest Value is chosen. A tax with no such group adds no key, so later lookups
                // for it fall back to 0.
                var taxGroup = FieldValueManager.taxGroups.ToList()
                            .Where(x => x.Id == tax.Id)
                            .OrderByDescending(x => x.Value)
                            .FirstOrDefault();

                if (taxGroup != null)
                {
                    taxGroupByPercent[(int) tax.TaxPercentage] = taxGroup.Value;
                }
            }

            // Overwrite IntegrationPercentage for each print line
            if (data.Sales != null)
            {
                foreach (var item in data.Sales)
                {
                    // Each sale line's IntegrationPercentage is recalculated from its two line
                    // totals and its tax percentage, replacing the loaded value.
                    item.IntegrationPercentage = CalculateIntegrationPercentage(item.ArtLinTot,
                                                            item.ArtLinTotM, item.TaxPercentage);
                }
            }
            if(data.SalesGlobalItemDiscounted != null)
            {
                data.SalesGlobalItemDiscounted.IntegrationPercentage = CalculateIntegrationPercentage(data.SalesGlobalItemDiscounted.ArtLinTot,
                                                                        data.SalesGlobalItemDiscounted.ArtLinTotM, data.SalesGlobalItemDiscounted.TaxPercentage);
            }


            // Normalize taxes list:
            // - Set TaxGroupId from FieldValues.taxGroups mapping
            if (data.Taxes != null)
            {
                // The lookup also truncates, so 25.0 and 25.9 both resolve through key 25;
                // unmatched percentages get TaxGroupId 0.
                foreach (var tax in data.Taxes)
                {
                    // Set tax group id if we can resolve it from the tax percentage
                    tax.TaxGroupId = taxGroupByPercent.ContainsKey((int)tax.TaxPercentage) ? taxGroupByPercent[(int)tax.TaxPercentage] : 0;
                }
            }

            if(data.TaxSummaryCategoryList != null)
            {
            // Each Key is treated as a tax Id and each Value as that tax's amount. The percentage
            // found for the Key decides which footer row receives the amount.
            foreach (KeyValuePair<int, decimal> tax in data.TaxSummaryCategoryList)
            {
                // Find the tax with the matching ID in FieldValues
                var taxModel = FieldValueManager.taxes.ToList().FirstOrDefault(x => x.Id == tax.Key);
            
                // Determine the percentage
                decimal percentage = 0m;
            
                // When no tax has this Id, the percentage is read from the first number in the
                // amount's text. Under a culture that writes 37,50 this yields 37; if nothing
                // parses, the percentage stays 0.
                if (taxModel != null)
                {
                    // Priority 1: Use the property if available
                    percentage = taxModel.TaxPercentage;
                }
                else
                {
                    // Priority 2: Try to parse the number from the summary value
                    var match = Regex.Match(tax.Value.ToString(), @"\d+(\.\d+)?");
                    if (match.Success)
                        decimal.TryParse(match.Value,out percentage);
                }
            
                // Update the row or add a new one
                var row = data.InvoiceFooter.FirstOrDefault(x => x.Amount == percentage);
                // Only the first footer row whose Amount equals the percentage is updated. Nothing
                // is added when no row matches.
                if (row != null)
                {
                    row.TaxLedgerForMarkingItWithTaxRate = taxGroupByPercent.ContainsKey((int)percentage) ? taxGroupByPercent[(int)percentage] : 0;
                    row.Tax = tax.Value;
                }
            }
            }
           

           

            // Only the info fields are set here. Rendering goes through GeneratePdf with the
            // model, layout "D'" and the caller's target, and its result is discarded.
            PdfSharpDocument document = new PdfSharpDocument();
            document.Info.Title = $"{data.InvoiceCGuid}";
            document.Info.Author = data.Org == null ? "Nordlys POS" : data.Org.Navn;
            document.Info.Subject = data.InvoiceCGuid;
            document.Info.Keywords = data.InvoiceCGuid;
            _ = await GeneratePdf(data, "D'", supportedPrint);

            var invoiceBilagId = await SaveInvoiceToFile(document, BilagId);
            await Operations.InvoiceServices.UpdateInvoiceState(data.InvoiceGGuid, true);

            // The Databane queue is used only when the store country resolves to Denmark and the
            // service flag is true; a null country skips it.
            SupportedCountry? _SupportedCountry = ParameterHelper.SupportedCountry_for_store();
            if (_SupportedCountry.HasValue && _SupportedCountry.Value == SupportedCountry.Denmark)
            {
                var IsDatabanePrintServiceActive = ParameterHelper.Databane_PrintService_ISActiveAsync();
                if (IsDatabanePrintServiceActive == true)
                {
                    // The payload carries the whole print model and the document converted to
                    // bytes and then to a string. It also holds the amount from
                    // ArticleFunctions.Calc_amount over the sales and Denmark as the market.
                    int databaneId = await ApiServices.SaveInvoiceReceivedPrintQueueAsync(new Models.APIModels.Print_DataModel()
                    {
                        amount = ArticleFunctions.Calc_amount(data.Sales),
                        data_print = data,
                        freestring = Functions.ByteArrayToString(PdfToByteConvertor(document)),
                        InvoiceGGuid = data.InvoiceGGuid,
                        is_copy = data.IsCopy,
                        IsDocument = false,
                        Market = (int)SupportedCountry.Denmark,
                        Method = APIMethode.SaveInvoicePrint_Document.ToString(),
                        MethodPayment = (PaymentModel)data.Payment,
                        payment_timestamp = (DateTime)data.Header.BuildDate,
                        PosID = data.POSStoreNumber,
                        StoreID = data.StoreGGuid,
                        StoreName = data.Org == null ? "" : data.Org.Navn,
                    });
                }
            }

            return invoiceBilagId;
        }
        /// <summary>
        /// Reprints the id from InvoiceServices.lastInvoiceGet with layout "C" and
        /// SupportedPrint.Directly. Unlike PrintInvoice, it neither enriches the model, updates
        /// invoice state nor contacts Databane.
        /// </summary>
        public async Task<string> ReprintLastInvoice()
        {
            string lastBilagId = Operations.InvoiceServices.lastInvoiceGet();

            var data = await GetPrintInvoiceModelAsync(lastBilagId);
            if (data == null) return "";

            PdfSharpDocument document = new PdfSharpDocument();
            document.Info.Title = $"{data.InvoiceCGuid}";
            document.Info.Author = data.Org == null ? "Nordlys POS" : data.Org.Navn;
            document.Info.Subject = data.InvoiceCGuid;
            document.Info.Keywords = data.InvoiceCGuid;
            _ = await GeneratePdf(data, "C", SupportedPrint.Directly);

            return await SaveInvoiceToFile(document, lastBilagId);
        }

        /// <summary>
        /// Works like the parameterless overload for a given id; a null or empty id returns an
        /// empty string before anything is loaded.
        /// </summary>
        public async Task<string> ReprintLastInvoice(string BilagId)
        {
            if(string.IsNullOrEmpty(BilagId)) return "";

            var data = await GetPrintInvoiceModelAsync(BilagId);
            if (data == null) return "";

            PdfSharpDocument document = new PdfSharpDocument();
            document.Info.Title = $"{data.InvoiceCGuid}";
            document.Info.Author = data.Org == null ? "Nordlys POS" : data.Org.Navn;
            document.Info.Subject = data.InvoiceCGuid;
            document.Info.Keywords = data.InvoiceCGuid;
            _ = await GeneratePdf(data, "C", SupportedPrint.Directly);

            return await SaveInvoiceToFile(document, BilagId);
        }
        /// <summary>
        /// The balance's TS value goes into the title, subject, keywords and the name passed to
        /// SaveInvoiceToFile, so two balances with equal TS share a name. GeneratePdf gets layout
        /// "Z" and no print target.
        /// </summary>
        public async Task<string> PrintBalance()
        {
            var data = await GetPrintBalanceModelAsync();
            PdfSharpDocument document = new PdfSharpDocument();
            document.Info.Title = $"Balance{data.TS}";
            document.Info.Author = "Nordlys POS";
            document.Info.Subject = $"Balance{data.TS}";
            document.Info.Keywords = $"Balance{data.TS}";
            _ = await GeneratePdf(data, "Z");

            return await SaveInvoiceToFile(document, $"Balance{data.TS}");
        }

        /// <summary>
        /// Renders a test invoice with layout "D'" and returns its Bilagsnr; nothing is saved and
        /// no invoice state changes.
        /// </summary>
        public async Task<string> PrintTestInvoice(SupportedPrint supportedPrint)
        {
            var data = await GetPrintTestInvoiceAsync();

            PdfSharpDocument document = new PdfSharpDocument();
            document.Info.Title = $"{data.InvoiceCGuid}";
            document.Info.Author = data.Org == null ? "Nordlys POS" : data.Org.Navn;
            document.Info.Subject = data.InvoiceCGuid;
            document.Info.Keywords = data.InvoiceCGuid;
            _ = await GeneratePdf(data, "D'", supportedPrint);
            return data.Bilagsnr;
        }
        /// <summary>
        /// Same flow as PrintTestInvoice, but the model comes from GetPrintDocumentInvoiceAsync.
        /// </summary>
        public async Task<string> PrintTestDocument(SupportedPrint supportedPrint)
        {
            var data = await GetPrintDocumentInvoiceAsync();

            PdfSharpDocument document = new PdfSharpDocument();
            document.Info.Title = $"{data.InvoiceCGuid}";
            document.Info.Author = data.Org == null ? "Nordlys POS" : data.Org.Navn;
            document.Info.Subject = data.InvoiceCGuid;
            document.Info.Keywords = data.InvoiceCGuid;
            _ = await GeneratePdf(data, "D'", supportedPrint);

            return data.Bilagsnr;
        }
        /// <summary>
        /// Only logs an error and completes at once; nothing is printed.
        /// </summary>
        public Task PrintAll()
        {
            log.Error("PrintServices/printAll - Printing All disabled!");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Instance field shared by every part of the partial PrintServices class; it starts as an
        /// empty string.
        /// </summary>
        string lastFilePath = "";
      
     }
}
