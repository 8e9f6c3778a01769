/*
 * Builds SIE type 4 accounting files from account sales lines and emails them to the company's
 * accountant. SendEmailToAccountent picks the most recent fully ended reporting period, sized by
 * the configured month interval. SendEmail then skips periods already recorded as sent, loads the
 * period's lines, writes the daily SIE file and attaches it to an email. Only after a successful
 * send does it record the period and log an event. Both generators group lines with TaxId 0 into
 * general accounts and lines with TaxId above 0 into VAT accounts. They book each VAT account
 * against its tax account from TaxsAsync and balance every voucher with a rounding difference
 * account.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.Email;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Pos_dk.Services.Accountant
{
    public class SwedishAccountingReportService
    {
        /// <summary>
        /// Each service instance creates its own data, email and helper objects. Nothing is shared
        /// between instances.
        /// </summary>
        private AddData _addData;
        private GetData _getData;
        private readonly EmailService _emailService;
        private readonly GlobalFunctions gf;
        public SwedishAccountingReportService()
        {
            _addData = new AddData();
            _getData = new GetData();
            _emailService = new EmailService();

            gf = new GlobalFunctions();
        }

        /// <summary>
        /// Writes one voucher for the whole period with per-account totals, unlike
        /// SieGeneratorDaily, which writes one voucher per sales date.
        /// </summary>
        private async Task<string> SieGeneratorMonthly(DateTime lastPeriodStart, DateTime lastPeriodEnd, List<AccountCSVModel> lines)
        {
            var filePathAndName = $"{GlobalInfo.EvmeBexPdfPath}SalesReport_{lastPeriodStart:yyyyMMdd}_to_{lastPeriodEnd:yyyyMMdd}.si"; // File output path
            var generatedDate = DateTime.Now;                        // #GEN
            var taxes = await _getData.TaxsAsync();

            string accountNumberForDifference = "3740"; // Faktura öresavrundning
            string accountNameForDifference = "Öres- och kronutjämning";        // Faktura öresavrundning

            // Code page 437 matches the #FORMAT PC8 header written below. The file is overwritten
            // if it already exists.
            using (var writer = new StreamWriter(filePathAndName, false, Encoding.GetEncoding(437)))
            {
                // --- File header ---
                writer.WriteLine("#FLAGGA 1");

                writer.WriteLine("#PROGRAM \"EvmeBex POS SE\" \"1.0\"");
                                                                       
                writer.WriteLine("#FORMAT PC8");
                writer.WriteLine("#GEN " + generatedDate.ToString("yyyyMMdd"));
                                                                       
                writer.WriteLine("#SIETYP 4");              

                writer.WriteLine("#ORGNR " + GlobalInfo.CompanyInfo.CVR);
                writer.WriteLine("#FNAMN \"" + GlobalInfo.CompanyInfo.Navn + "\"");

                var generalAccounts = new List<SiAccountModel>();
                var vatAccounts = new List<SiAccountModel>();

                // Lines are merged by account number only. When several lines share an account,
                // the first line's name is kept and only the amounts are summed.
                foreach (var line in lines.Where(x => x.TaxId == 0))
                {
                    if (generalAccounts.Any(x => x.Number == line.Account))
                    {
                        generalAccounts.Where(x => x.Number == line.Account).Update(x => x.Amount += line.Amount);
                    }
                    else
                    {
                        generalAccounts.Add(new SiAccountModel
                        {
                            Name = line.TaxName,
                            Number = line.Account,
                            Amount = line.Amount,
                        });
                    }
                }
                foreach (var line in lines.Where(x => x.TaxId > 0))
                {
                    if (vatAccounts.Any(x => x.Number == line.Account))
                    {
                        vatAccounts.Where(x => x.Number == line.Account).Update(x => x.Amount += line.Amount);
                        // TaxValue is stored negated, so a line with tax 25 adds -25 here.
                        vatAccounts.Where(x => x.Number == line.Account).Update(x => x.TaxValue += decimal.MinusOne * line.TaxValue);
                    }
                    else
                    {
                        vatAccounts.Add(new SiAccountModel
                        {
                            TaxId = line.TaxId,
                            Name = line.TaxName,
                            Number = line.Account,
                            Amount = line.Amount,
                            TaxValue = decimal.MinusOne * line.TaxValue,
                        });
                    }

                }

                foreach (var line in generalAccounts)
                {
                    writer.WriteLine("#KONTO " + line.Number + " \"" + line.Name + "\"");
                }
                foreach (var line in vatAccounts)
                {
                    writer.WriteLine("#KONTO " + line.Number + " \"" + line.Name + "\"");
                }

                foreach (var line in vatAccounts)
                {
                    // When the tax id is not among the loaded taxes, the tax postings use account
                    // 000.
                    var taxno = taxes.FirstOrDefault(x => x.Id == line.TaxId)?.VatAcountNo ?? "000";
                    writer.WriteLine("#KONTO " + taxno + " \"Utgående " + line.Name + "\"");
                }

                writer.WriteLine("#KONTO " + accountNumberForDifference + " \"" + accountNameForDifference + "\"");
                writer.WriteLine($"#VER \"V-REPORT\" {lastPeriodEnd:yyyyMMdd} \"Försäljning {lastPeriodStart:yyyy-MM-dd} till {lastPeriodEnd:yyyy-MM-dd}\"");
                writer.WriteLine("{");

                foreach (var line in vatAccounts)
                     writer.WriteLine("#TRANS " + line.Number + " {} " + (line.Amount - line.TaxValue).ToString("F2", CultureInfo.InvariantCulture)); // Pris  Push all vat accounts plus taxes to debit
                
                foreach (var line in vatAccounts)
                {
                    var taxno = taxes.FirstOrDefault(x => x.Id == line.TaxId)?.VatAcountNo ?? "000";
                    writer.WriteLine("#TRANS " + taxno + " {} " + line.TaxValue.ToString("F2", CultureInfo.InvariantCulture));  // Moms 25%  Push total taxes to vat accounts
                }
                foreach (var line in generalAccounts)
                    writer.WriteLine("#TRANS " + line.Number + " {} " + line.Amount.ToString("F2", CultureInfo.InvariantCulture));    // Pris  Push all vat accounts to debbit

                                                                                        // Calculate totals
                var vatTotal = vatAccounts.Sum(x => x.Amount);
                var nonVatTotal = generalAccounts.Sum(x => x.Amount);

                // Each VAT account nets to its Amount and each general account posts its Amount,
                // so the negated sum of all amounts balances the voucher.
                writer.WriteLine("#TRANS " + accountNumberForDifference + " {} " + (decimal.MinusOne * (nonVatTotal + vatTotal)).ToString("F2", CultureInfo.InvariantCulture) + ""); // Push total difference to difference account
                writer.WriteLine("}");
            }
            return filePathAndName;
        }

        /// <summary>
        /// Writes the same header and account list as SieGeneratorMonthly, then one voucher per
        /// distinct line Date, with postings taken from the individual lines rather than from the
        /// merged totals.
        /// </summary>
        private async Task<string> SieGeneratorDaily(DateTime lastPeriodStart, DateTime lastPeriodEnd, List<AccountCSVModel> lines)
        {
            var filePathAndName = $"{GlobalInfo.EvmeBexPdfPath}SalesReport_{lastPeriodStart:yyyyMMdd}_to_{lastPeriodEnd:yyyyMMdd}.SE"; // File output path
            var generatedDate = DateTime.Now;                        // #GEN
            var taxes = await _getData.TaxsAsync();

            string accountNumberForDifference = "3740"; // Faktura öresavrundning
            string accountNameForDifference = "Öres- och kronutjämning";        // Faktura öresavrundning

            using (var writer = new StreamWriter(filePathAndName, false, Encoding.GetEncoding(437)))
            {
                // --- File header ---
                writer.WriteLine("#FLAGGA 1");

                writer.WriteLine("#PROGRAM \"EvmeBex POS SE\" \"1.0\"");
             
                writer.WriteLine("#FORMAT PC8");
                writer.WriteLine("#GEN " + generatedDate.ToString("yyyyMMdd"));

                writer.WriteLine("#SIETYP 4");              

                writer.WriteLine("#ORGNR " + GlobalInfo.CompanyInfo.CVR);
                writer.WriteLine("#FNAMN \"" + GlobalInfo.CompanyInfo.Navn + "\"");

                var generalAccounts = new List<SiAccountModel>();
                var vatAccounts = new List<SiAccountModel>();

                foreach (var line in lines.Where(x => x.TaxId == 0))
                {
                    if (generalAccounts.Any(x => x.Number == line.Account))
                    {
                        generalAccounts.Where(x => x.Number == line.Account).Update(x => x.Amount += line.Amount);
                    }
                    else
                    {
                        generalAccounts.Add(new SiAccountModel
                        {
                            Name = line.TaxName,
                            Number = line.Account,
                            Amount = line.Amount,
                        });
                    }
                }
                foreach (var line in lines.Where(x => x.TaxId > 0))
                {
                    if (vatAccounts.Any(x => x.Number == line.Account))
                    {
                        vatAccounts.Where(x => x.Number == line.Account).Update(x => x.Amount += line.Amount);
                        vatAccounts.Where(x => x.Number == line.Account).Update(x => x.TaxValue += decimal.MinusOne * line.TaxValue);
                    }
                    else
                    {
                        vatAccounts.Add(new SiAccountModel
                        {
                            TaxId = line.TaxId,
                            Name = line.TaxName,
                            Number = line.Account,
                            Amount = line.Amount,
                            TaxValue = decimal.MinusOne * line.TaxValue,
                        });
                    }

                }

                foreach (var line in generalAccounts)
                {
                    writer.WriteLine("#KONTO " + line.Number + " \"" + line.Name + "\"");
                }
                foreach (var line in vatAccounts)
                {
                    writer.WriteLine("#KONTO " + line.Number + " \"" + line.Name + "\"");
                }

                foreach (var line in vatAccounts)
                {
                    var taxno = taxes.FirstOrDefault(x => x.Id == line.TaxId)?.VatAcountNo ?? "000";
                    writer.WriteLine("#KONTO " + taxno + " \"Utgående " + line.Name + "\"");
                }

                writer.WriteLine("#KONTO " + accountNumberForDifference + " \"" + accountNameForDifference + "\"");

                // Grouping is on the raw Date text. Two spellings of the same day would produce
                // two vouchers.
                foreach (var liness in lines.GroupBy(r => r.Date))
                {

                    // The voucher id is R plus the parsed date. The text shows DayStart and DayEnd
                    // taken from the group's first line.
                    writer.WriteLine($"#VER \"V-REPORT\" \"R{liness.Key.ReturnDateTimeFromText():yyyyMMdd}\" {liness.Key.ReturnDateTimeFromText():yyyyMMdd} \"Försäljning {liness.FirstOrDefault().DayStart:yyyy-MM-dd HH:mm:ss} - {liness.FirstOrDefault().DayEnd:yyyy-MM-dd HH:mm:ss}\"");
                    writer.WriteLine("{");
                    decimal vatAccountTotalAmount = 0;
                    decimal generalAccountTotlAmount = 0;
                    // Ordering by TaxId descending writes all VAT postings before the general ones
                    // inside each voucher.
                    foreach (var line in liness.OrderByDescending(x => x.TaxId))
                    {
                        if (line.TaxId > 0)
                        {
                            vatAccountTotalAmount += line.Amount;
                            // Here TaxValue is not negated. Amount 100 with tax 25 posts 125 to
                            // the account and -25 to the tax account, netting to the line's
                            // Amount.
                            writer.WriteLine("#TRANS " + line.Account + " {} " + (line.Amount + line.TaxValue).ToString("F2", CultureInfo.InvariantCulture)); // Pris  Push all vat accounts plus taxes to debit
                            var taxno = taxes.FirstOrDefault(x => x.Id == line.TaxId)?.VatAcountNo ?? "000";
                            writer.WriteLine("#TRANS " + taxno + " {} " + (decimal.MinusOne * line.TaxValue).ToString("F2", CultureInfo.InvariantCulture));  // Moms 25%  Push total taxes to vat accounts
                        }
                        else
                        {
                            generalAccountTotlAmount += line.Amount;
                            writer.WriteLine("#TRANS " + line.Account + " {} " + (line.Amount - line.TaxValue).ToString("F2", CultureInfo.InvariantCulture)); // Pris  Push non-vat accounts to debit
                        }

                    }

                    // Only Amount values are totalled here, so the difference posting offsets the
                    // sum of the line amounts.
                    writer.WriteLine("#TRANS " + accountNumberForDifference + " {} " + (decimal.MinusOne * (generalAccountTotlAmount + vatAccountTotalAmount)).ToString("F2", CultureInfo.InvariantCulture) + ""); // Push total difference to difference account
                    writer.WriteLine("}");
                }

            }

            return filePathAndName;
        }

        /// <summary>
        /// Runs on the configured interval: a MonthValue of 0 disables sending, and an interval
        /// that does not divide 12 is rejected with a message box. Any exception, including no
        /// option matching the company's setting, is caught and logged.
        /// </summary>
        public async Task SendEmailToAccountent()
        {
            try
            {
                int everyMonths = GlobalInfo.AccountantSentEmaiOptions.FirstOrDefault(x => x.Id == GlobalInfo.CompanyInfo.AccountantSentEmaiOptionsId).MonthValue;

                if (everyMonths == 0) return;
                
                // Validate everyMonths
                if (everyMonths <= 0 || everyMonths > 12 || 12 % everyMonths != 0)
                {
                    new MessageBoxCustom($"everyMonths: {everyMonths}, is not valid. To send email to accountant everyMonths must be: 1, 2, 3, 4, or 6.", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }

                // Today is at midnight, and candidateEnd is the last day of a period at midnight.
                // A period therefore counts as ended from the day after its last day.
                DateTime now = DateTime.Today;
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;

                // Start from latest year and walk backward to find the most recent ended period
                for (int year = now.Year; year >= now.Year - 1; year--)
                {
                    // With everyMonths 3, periods start in months 1, 4, 7 and 10 and end in months
                    // 3, 6, 9 and 12. In May, this picks January to March of the current year.
                    for (int month = 1; month <= 12 - everyMonths + 1; month += everyMonths)
                    {
                        DateTime candidateStart = new DateTime(year, month, 1);
                        DateTime candidateEnd = new DateTime(year, month + everyMonths - 1, DateTime.DaysInMonth(year, month + everyMonths - 1));

                        // Only accept fully ended periods
                        if (now > candidateEnd && candidateEnd > endDate)
                        {
                            startDate = candidateStart;
                            endDate = candidateEnd;
                        }
                    }
                }


                if (endDate != DateTime.MinValue)
                {
                    await SendEmail(startDate, endDate, true, GlobalInfo.CompanyInfo.AccountantEmail);
                }
                
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("SendEmailToAccountent", $"Error in SendEmailToAccountent", e.Message);
            }
        }

        /// <summary>
        /// An empty or invalid address ends the call silently. No file is written and no email is
        /// sent.
        /// </summary>
        public async Task SendEmail(DateTime start, DateTime end,bool autoSend,string email)
        {
            if (string.IsNullOrEmpty(email) || !gf.IsValidEmail(email)) return;

            if(autoSend) // we need to check if this period is allerady send
            {
                // A stored record for this start and end means the period was already sent. Only
                // automatic sends check this, so manual sends can repeat a period.
                var lastRecord = await _getData.AccountantSentEmailLastRowAsync(start, end);
                if(lastRecord.Id > 0) return;
            }

            var lines = await _getData.AccountSalesAsIssync(start, end); // start,end sold items
            // With no sales in the period, no file is generated and nothing is recorded, so a
            // later automatic run will try again.
            if (lines.Count == 0)
                return;
            
            var filePathAndName = await SieGeneratorDaily(start, end, lines); // Create *.SE file

            // Attach file and send to accountant
            List<string> filePathList = new List<string>();
            filePathList.Add(filePathAndName);

            // The email body and subject come from the accounting email text in
            // GlobalInfo.EmailTexts.
            var EmailText = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)Enums.SupportedEmailText.AccountingEmail);

            if (await _emailService.Email_send(email,
                                                filePathList,
                                                EmailText.EmailBody,
                                                EmailText.EmailSubject))
            {
                // The period is recorded only after Email_send reports success, so a failed send
                // is retried on the next automatic run.
                await _addData.AccountantSentEmailAsync(start, end);
                EventModel eventModel = new EventModel();
                eventModel.EventText = $"Send bogforing Email";
                eventModel.EventTypeID = (int)Enums.SupportedSAFTEventTypes.Other_Reports_Or_Receipts;
                await _addData.EventAsync(eventModel);
            }
        }
        #region Helpers

        /// <summary>
        /// Holds one merged account for SieGeneratorMonthly. TaxValue is stored with the opposite
        /// sign to the source lines.
        /// </summary>
        class SiAccountModel
        {
            public int TaxId { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            public decimal Amount { get; set; }
            public decimal TaxValue { get; set; }
        }

        #endregion
    }
}
