/*
 * Emails bookkeeping files for a finished reporting period to the company's accountant address.
 * SendEmailToAccountent reads the configured interval length in months, finds the latest interval
 * that ended before today, and passes it to SendEmail; SendEmailToAccountentOld does the same with
 * fixed calendar quarters. SendEmail skips periods already recorded as sent or with no bookings,
 * builds the PDF and CSV files chosen in the accountant data options, and mails them. On success
 * it records the period and writes a report event, so repeated calls for the same period send only
 * once.
 */
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pos_dk.Services.Accountant
{
    public class DanishAccountingReportService
    {
        AddData _addData;
        GetData _getData;
        private readonly Pos_dk.Services.Email.EmailService _emailService;
        private readonly Pos_dk.Helper.GlobalFunctions gf;

        public DanishAccountingReportService()
        {
            _addData = new AddData();
            _getData = new GetData();
            _emailService = new Pos_dk.Services.Email.EmailService();
            gf = new Pos_dk.Helper.GlobalFunctions();
        }

        public async Task SendEmailToAccountentOld()
        {
            // Every calendar day falls in exactly one of the four quarter ranges below, so one
            // branch runs and sends the quarter before the current one; from January to March that
            // is October to December of last year.
            DateTime today = DateTime.Today;
            int currentYear = today.Year;

            int lastYear = currentYear - 1;

            //last year q4
            DateTime lastyearq4Str = new DateTime(lastYear, 10, 1);
            DateTime lastyearq4End = new DateTime(lastYear, 12, 31);

            //current year q1
            DateTime currentyearq1Str = new DateTime(currentYear, 1, 1);
            DateTime currentyearq1End = new DateTime(currentYear, 3, 31);

            //current year q2
            DateTime currentyearq2Str = new DateTime(currentYear, 4, 1);
            DateTime currentyearq2End = new DateTime(currentYear, 6, 30);

            //current year q3
            DateTime currentyearq3Str = new DateTime(currentYear, 7, 1);
            DateTime currentyearq3End = new DateTime(currentYear, 9, 30);

            //current year q4
            DateTime currentyearq4Str = new DateTime(currentYear, 10, 1);
            DateTime currentyearq4End = new DateTime(currentYear, 12, 31);

            if (today >= currentyearq1Str && today <= currentyearq1End)
            {
                Console.WriteLine("send last year q4");
                await SendEmail(lastyearq4Str, lastyearq4End);
            }
            else if (today >= currentyearq2Str && today <= currentyearq2End)
            {
                await SendEmail(currentyearq1Str, currentyearq1End);
                Console.WriteLine("send this year q1");
            }
            else if (today >= currentyearq3Str && today <= currentyearq3End)
            {
                await SendEmail(currentyearq2Str, currentyearq2End);
                Console.WriteLine("send this year q2");
            }
            else if (today >= currentyearq4Str && today <= currentyearq4End)
            {
                await SendEmail(currentyearq3Str, currentyearq3End);
                Console.WriteLine("send this year q3");
            }
        }

        /// <summary>
        /// Automatically determines and sends an accounting email to the accountant
        /// based on the configured reporting period.
        /// </summary>
        public async Task SendEmailToAccountent()
        {
            try
            {
                int everyMonthsValue = 0;
                // An option id of 0, or an option whose MonthValue is 0, leaves the value at 0 and
                // nothing is sent.
                if (Pos_dk.Helper.GlobalInfo.CompanyInfo.AccountantSentEmaiOptionsId > 0)
                    everyMonthsValue = Pos_dk.Helper.GlobalInfo.AccountantSentEmaiOptions.FirstOrDefault(x => x.Id == Pos_dk.Helper.GlobalInfo.CompanyInfo.AccountantSentEmaiOptionsId).MonthValue;

                if (everyMonthsValue == 0)
                    return;

                //everyMonths: 3 if 3 month interval ... everyMonths : 1 if 1 month interval
                if (everyMonthsValue <= 0 || everyMonthsValue > 12 || 12 % everyMonthsValue != 0)
                {
                    new View.MessageBoxCustom($"everyMonths: {everyMonthsValue}, is not valid. To send email to accountant everyMonths must be: 1, 2, 3, 4, or 6.", View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                    return;
                }

                DateTime today = DateTime.Today;

                DateTime intervalStr = DateTime.MinValue;
                DateTime intervalEnd = DateTime.MinValue;

                int currentYear = today.Year;
                // Intervals of the current and the previous year are scanned so that early in a
                // year the last interval of last year can still be chosen. The month bound makes
                // the last interval end in December: with 3 months the starts are 1, 4, 7 and 10.
                for (int year = currentYear; year >= currentYear - 1; year--)
                {
                    for (int month = 1; month <= 12 - everyMonthsValue + 1; month += everyMonthsValue)
                    {
                        DateTime currentIntervalStr = new DateTime(year, month, 1);
                        // The end is the last day of the interval's final month, e.g. start month
                        // 4 with 3 months gives 30 June, with the month length taken from the
                        // calendar.
                        DateTime currentIntervalEnd = new DateTime(year, month + everyMonthsValue - 1, DateTime.DaysInMonth(year, month + everyMonthsValue - 1));

                        // Check if today is AFTER this whole interval ended
                        if (today > currentIntervalEnd)
                        {
                            //Take the interval that ends CLOSEST to today, not the first one found
                            if (currentIntervalEnd > intervalEnd)
                            {
                                // Example with 3 months and today 15 May: January to March of this
                                // year has ended and ends later than every interval of last year,
                                // so 1 Jan to 31 Mar is kept, while April to June has not ended
                                // and is skipped.
                                intervalStr = currentIntervalStr;
                                intervalEnd = currentIntervalEnd;
                            }
                        }
                    }
                }

                // Send the email for the latest finished interval
                if (intervalEnd != DateTime.MinValue)
                    await SendEmail(intervalStr, intervalEnd);
            }
            catch (Exception ex)
            {
                // Any failure, including one while sending, is only logged, so the caller never
                // sees an exception.
                Helper.GlobalInfo.WriteLog("SendEmailToAccountent", "Error in SendEmailToAccountent", ex.Message);
            }
        }

        private async Task SendEmail(DateTime start, DateTime end)
        {
            // Nothing is sent unless the accountant address is present and passes the email check.
            if (string.IsNullOrEmpty(Pos_dk.Helper.GlobalInfo.CompanyInfo.AccountantEmail) || !gf.IsValidEmail(Pos_dk.Helper.GlobalInfo.CompanyInfo.AccountantEmail))
                return;

            // A stored row for the same start and end means this period was already mailed; this
            // keeps repeated calls from sending it again.
            AccountantSentEmailModel existing = await _getData.AccountantSentEmailLastRowAsync(start, end);
            if (existing.Id > 0)
                return;

            // A period with no bookings produces no email and no sent record, so it is checked
            // again on later calls.
            List<BugforingModel> bugforinger = await gf.GetSalesForAccounting(start, end, false);

            if (bugforinger.Count == 0)
                return;

            List<string> files = new List<string>();

            if (Pos_dk.Helper.GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.PDF))
            {
                // Each selected option adds one file to the same folder, named from the period's
                // short date strings, which follow the current culture's date format.
                string pdfFileName = Helper.GlobalInfo.EvmeBexPdfPath + start.ToShortDateString() + " " + end.ToShortDateString() + ".pdf";
                // Only the PDF is built from the loaded bookings; the CSV files are built from the
                // date range itself.
                gf.CreateAccountingPDF(pdfFileName, bugforinger, start, end);
                files.Add(pdfFileName);
            }

            if (Pos_dk.Helper.GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.CSV))
            {
                string csvFileNameAsIs = Pos_dk.Helper.GlobalInfo.EvmeBexPdfPath + start.ToShortDateString() + " " + end.ToShortDateString() + ".csv";
                await gf.CreateAccountantCsv(csvFileNameAsIs, start, end, false);
                files.Add(csvFileNameAsIs);
            }

            if (Pos_dk.Helper.GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.CSVWithBalance))
            {
                //CsvDumper for: "med kasseafstemning"
                string csvFileNameAsIs = Pos_dk.Helper.GlobalInfo.EvmeBexPdfPath + "Med-kasseafstemning-" + start.ToShortDateString() + " " + end.ToShortDateString() + ".csv";
                await gf.CreateAccountantCsv(csvFileNameAsIs, start, end, true);
                files.Add(csvFileNameAsIs);
            }

            // If no file option is selected, nothing is mailed or recorded.
            if (files.Count == 0)
                return;

            Pos_dk.Models.EmailTextModel emailText = Pos_dk.Helper.GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)Enums.SupportedEmailText.AccountingEmail);
            bool result = await _emailService.Email_send(Pos_dk.Helper.GlobalInfo.CompanyInfo.AccountantEmail, files, emailText.EmailBody, emailText.EmailSubject);

            // Only a successful send records the period and writes the event; after a failed send
            // nothing is stored, so the same period is tried again on the next call.
            if (result)
            {
                await _addData.AccountantSentEmailAsync(start, end);
                Pos_dk.Models.SAFT.EventModel @event = new Models.SAFT.EventModel();
                @event.EventText = "Send bogforing Email";
                @event.EventTypeID = (int)Enums.SupportedSAFTEventTypes.Other_Reports_Or_Receipts;
                await _addData.EventAsync(@event);
            }
        }
    }
}
