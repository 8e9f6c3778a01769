/*
 * Fetches point-of-sale events, closing reports, payments, and company, computer and lookup data.
 * Each method builds a T-SQL EXEC string and runs it through the data context's ExecuteQueryAsync.
 * Values are written straight into the statement text: dates go through the context's
 * GetDatabaseDateFormat, text has its single quotes doubled, and numbers are written as they are.
 * Single-row readers take FirstOrDefault and fall back to a new empty model, while list readers
 * fall back to an empty list. Failure handling differs between methods: a few rethrow, but most
 * swallow the exception and return an empty result, so for those a caller cannot tell an error
 * from "no data".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;

namespace Pos_dk.Repository;

public partial class GetData
{
    /// <summary>
    /// Every method in both parts of this partial class uses this context. It is assigned once in
    /// the constructor and never reassigned.
    /// </summary>
    private readonly IxbenixDataContext _context;
    public GetData()
    {
        // The context is taken from the singleton's GetContext rather than created here, so each
        // GetData instance works against whatever that singleton hands out.
        _context = IxbenixDataContextSingleton.Instance.GetContext();
        // The timeout is set before any query runs, so it applies to every call made through this
        // instance.
        _context.CommandTimeout = 600;
    }

    /// <summary>
    /// Loads the report header for one KasseAfstemning table id, computer, event date and event
    /// type. Any failure, including a bad event type, is rethrown to the caller.
    /// </summary>
    public async Task<EventReportModel>? EventReportAsync(int kasseAfstemningTableId, int computerId, DateTime xReportEventDate, int eventTypeID)
    {
        try
        {
            // The event type id is cast to SupportedSAFTEventTypes, and only the first character
            // of its display name is sent, as a quoted one-character code. An empty display name
            // makes the [0] index throw, and the catch rethrows that.
            var ByteReportType = Helper.EnumExtensions.GetDisplayName(((Enums.SupportedSAFTEventTypes)eventTypeID))[0]; //variable fra enum
            // The report type is wrapped in quotes because it is text, while the ids are written
            // unquoted as numbers.
            string str = $"""
                          EXEC EventReport_Get @ComputerId={computerId},
                                                           @KasseAfstemningTableId={kasseAfstemningTableId},
                                                           @xReportEventDate={_context.GetDatabaseDateFormat(xReportEventDate)},
                                                           @ReportEventType='{ByteReportType}'
                          """;
            var eventReport = (await _context.ExecuteQueryAsync<EventReportModel>(str).ConfigureAwait(false)).FirstOrDefault();
            // With no matching row the caller gets a new, empty EventReportModel rather than null.
            return eventReport ?? new EventReportModel();
            }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Lists the events for one computer between two dates, with all arguments named. Any failure
    /// yields an empty list instead of an exception.
    /// </summary>
    public async Task<List<EventModel>>? EventsAsync(DateTime from, DateTime to, int computerId)
    {
        try
        {
            string str = $"EXEC Event_Get @FromDate={_context.GetDatabaseDateFormat(from)}, @ToDate={_context.GetDatabaseDateFormat(to)}, @ComputerId={computerId}";
            var events = (await _context.ExecuteQueryAsync<EventModel>(str).ConfigureAwait(false)).ToList();
            return events ?? new List<EventModel>();
        }
        catch (Exception) { return new List<EventModel>(); }
    }

    /// <summary>
    /// Reads every event type with no filter. Errors give an empty list.
    /// </summary>
    public async Task<List<EventTypeModel>>? EventTypesAsync()
    {
        try
        {
            var eventTypes = (await _context.ExecuteQueryAsync<EventTypeModel>("EXEC EventType_Get").ConfigureAwait(false)).ToList();
            return eventTypes ?? new List<EventTypeModel>();
        }
        catch (Exception) { return new List<EventTypeModel>(); }
    }

    /// <summary>
    /// Reads the KasseAfstemning row for the current machine, whose id comes from
    /// GlobalInfo.ComputerId rather than a parameter. Failures are rethrown.
    /// </summary>
    public async Task<KasseAfstemningTableModel>? KasseAfstemningTableAsync()
    {
        try
        {
            // The computer id is passed positionally, so it binds to the procedure's first
            // parameter.
            var str = $"EXEC KasseAfstemning_GetByComputerId {GlobalInfo.ComputerId}";
            var kasseAfstemning = (await _context.ExecuteQueryAsync<KasseAfstemningTableModel>(str).ConfigureAwait(false)).FirstOrDefault();
            return kasseAfstemning ?? new KasseAfstemningTableModel();
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Looks up the same model by its own id. Unlike KasseAfstemningTableAsync, an error here gives
    /// an empty model instead of throwing.
    /// </summary>
    public async Task<KasseAfstemningTableModel>? KasseAfstemningTableByIdAsync(int id)
    {
        try
        {
            var str = $"EXEC KasseAfstemning_GetById @Id={id}";
            var kasseAfstemning = (await _context.ExecuteQueryAsync<KasseAfstemningTableModel>(str).ConfigureAwait(false)).FirstOrDefault();
            return kasseAfstemning ?? new KasseAfstemningTableModel();
        }
        catch (Exception) { return new KasseAfstemningTableModel(); }
    }

    /// <summary>
    /// Returns the Z report as a single string for one KasseAfstemning of the current computer. No
    /// row gives an empty string, and errors are rethrown.
    /// </summary>
    public async Task<string>? KasseAfstemningZReportAsync(int kasseAfstemningId)
    {
        try
        {
            var str = $"EXEC KasseAfstemning_Get_ZReport @KasseAfstemningId={kasseAfstemningId}, @ComputerId={GlobalInfo.ComputerId}";
            var str2 = (await _context.ExecuteQueryAsync<string>(str).ConfigureAwait(false)).FirstOrDefault();
            return str2 ?? ""; 
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// The report helpers from here to ReportCreditMemosAsync share one shape. Each passes the
    /// computer id and the KasseAfstemning id positionally, in that order, and turns errors into
    /// empty results.
    /// </summary>
    public async Task<List<ReportArtGroupModel>>? ReportArtGroupsAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            // Positional arguments bind by order, so swapping computerId and kasseAfstemningId
            // would query a different closing without any error.
            var reportGroups = (await _context.ExecuteQueryAsync<ReportArtGroupModel>($"EXEC EventReport_ReportArtGroup_Get {computerId},{kasseAfstemningId}").ConfigureAwait(false)).ToList();
            return reportGroups ?? new List<ReportArtGroupModel>();
        }
        catch (Exception) { return new List<ReportArtGroupModel>(); }
    }

    /// <summary>
    /// Works like ReportArtGroupsAsync but calls the per-employee procedure, returning the same
    /// model type.
    /// </summary>
    public async Task<List<ReportArtGroupModel>>? ReportEmpArtGroupsAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            var reportGroups = (await _context.ExecuteQueryAsync<ReportArtGroupModel>($"EXEC EventReport_ReportEmpArtGroup_Get {computerId},{kasseAfstemningId}").ConfigureAwait(false)).ToList();
            return reportGroups ?? new List<ReportArtGroupModel>();
        }
        catch (Exception) { return new List<ReportArtGroupModel>(); }
    }

    /// <summary>
    /// Reads the payment rows for one closing, with the same positional order: computer id, then
    /// KasseAfstemning id.
    /// </summary>
    public async Task<List<ReportPaymentModel>>? ReportPaymentsAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            var str = $"EXEC EventReport_ReportPayment_Get {computerId}, {kasseAfstemningId}";
            var reportPayments = (await _context.ExecuteQueryAsync<ReportPaymentModel>(str).ConfigureAwait(false)).ToList();
            return reportPayments ?? new List<ReportPaymentModel>();
        }
        catch (Exception) { return new List<ReportPaymentModel>(); }
    }

    /// <summary>
    /// Per-employee variant of ReportPaymentsAsync, with the same argument order.
    /// </summary>
    public async Task<List<ReportPaymentModel>>? ReportEmpPaymentsAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            var reportPayments = (await _context.ExecuteQueryAsync<ReportPaymentModel>($"EXEC EventReport_ReportEmpPayment_Get {computerId},{kasseAfstemningId}").ConfigureAwait(false)).ToList();
            return reportPayments ?? new List<ReportPaymentModel>();
        }
        catch (Exception) { return new List<ReportPaymentModel>(); }
    }

    /// <summary>
    /// Reads the VAT rows of cash sales for one closing.
    /// </summary>
    public async Task<List<ReportCashSaleVatModel>>? ReportCashSaleVatAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            var reportsVats = (await _context.ExecuteQueryAsync<ReportCashSaleVatModel>($"EXEC EventReport_ReportCashSaleVat_Get {computerId},{kasseAfstemningId}").ConfigureAwait(false)).ToList();
            return reportsVats ?? new List<ReportCashSaleVatModel>();
        }
        catch (Exception) { return new List<ReportCashSaleVatModel>(); }
    }

    /// <summary>
    /// Reads the price inquiry rows for one closing, with the same argument order as the other
    /// report helpers.
    /// </summary>
    public async Task<List<ReportPriceInquiryModel>>? ReportPriceInquiriesAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            var reportsVats = (await _context.ExecuteQueryAsync<ReportPriceInquiryModel>($"EXEC EventReport_ReportPriceInquiry_Get {computerId},{kasseAfstemningId}").ConfigureAwait(false)).ToList();
            return reportsVats ?? new List<ReportPriceInquiryModel>();
        }
        catch (Exception) { return new List<ReportPriceInquiryModel>(); }
    }

    /// <summary>
    /// Credit memos come back as one summary row, so only the first row is kept. No row or an error
    /// gives an empty model.
    /// </summary>
    public async Task<ReportCreditMemosModel>? ReportCreditMemosAsync(int computerId, int kasseAfstemningId)
    {
        try
        {
            var reportsVats =  (await _context.ExecuteQueryAsync<ReportCreditMemosModel>($"EXEC EventReport_ReportCreditMemos_Get {computerId},{kasseAfstemningId}").ConfigureAwait(false)).FirstOrDefault();
            return reportsVats ?? new ReportCreditMemosModel();
        }
        catch (Exception) { return new ReportCreditMemosModel(); }
    }

    /// <summary>
    /// Reads cash transactions for a computer and date range. Unlike most readers here, errors are
    /// rethrown.
    /// </summary>
    public async Task<List<EventCashtransactionModel>>? EventCashtransactionAsync(DateTime from, DateTime to, int computerId)
    {
        try
        {
            // The two dates are positional and must come before the named @ComputerId, because
            // T-SQL allows no positional argument after a named one. Their order, from then to,
            // must match the procedure's parameter order.
            string str = $"EXEC EventCashTransaction_GET {_context.GetDatabaseDateFormat(from)}, {_context.GetDatabaseDateFormat(to)}, @ComputerId={computerId} ";
            var eventCashTransactions = await (_context.ExecuteQueryAsync<EventCashtransactionModel>(str).ConfigureAwait(false));
            return eventCashTransactions.ToList() ?? new List<EventCashtransactionModel>();
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Reads the lines of one invoice's cash transaction. Errors give an empty list.
    /// </summary>
    public async Task<List<EventCashtransactionLineModel>>? EventCashTransactionLinesAsync(int invoiceId)
    {
        try
        {
            // The integer id is written inside quotes, so it reaches the procedure as a string
            // literal for the server to convert.
            string str = $"EXEC EventCashTransactionLines_GetByInvoiceId @InvoiceId='{invoiceId}' ";
            var EventCashTransactionLines= (await _context.ExecuteQueryAsync<EventCashtransactionLineModel>(str).ConfigureAwait(false)).ToList();
            return EventCashTransactionLines ?? new List<EventCashtransactionLineModel >();
        }
        catch (Exception) { return new List<EventCashtransactionLineModel>(); }
    }

    /// <summary>
    /// Returns one integer per row of Tables_Get. Errors give an empty list.
    /// </summary>
    public async Task<List<int>>? TablesHasItemsAsync()
    {
        try
        { 
            string str = $"EXEC [Tables_Get] ";
            var Tables = (await _context.ExecuteQueryAsync<int>(str).ConfigureAwait(false)).ToList();
            return Tables ?? new List<int>();
        }
        catch (Exception) { return new List<int>(); }
    }
    /// <summary>
    /// Reads the sale lines held under one table name, which is embedded as a quoted literal.
    /// </summary>
    public async Task<List<SaleLineModel>?> TableLinesAsync(string tableName)
    {
        try
        {
            // Doubling single quotes keeps a name such as Bob's inside the literal, where it is
            // sent as 'Bob''s'. A null tableName interpolates as nothing, giving ''.
            string str = $"EXEC [Tables_GetByTableName] @TableName='{tableName?.Replace("'", "''")}' ";
            var TableLines = (await _context.ExecuteQueryAsync<SaleLineModel>(str).ConfigureAwait(false)).ToList();
            return TableLines ?? new List<SaleLineModel>();
        }
        catch (Exception) { return new List<SaleLineModel>(); }
    }
    /// <summary>
    /// Reads all tax rows. Errors give an empty list.
    /// </summary>
    public async Task<List<TaxModel>?> TaxsAsync()
    {
        try
        {
            string str = $"EXEC Tax_Get ";
            var Taxs = (await _context.ExecuteQueryAsync<TaxModel>(str).ConfigureAwait(false)).ToList();
            return Taxs ?? new List<TaxModel>();
        }
        catch (Exception) { return new List<TaxModel>(); }
    }


    /// <summary>
    /// Reads one X report by an id passed positionally. No row or an error gives an empty model.
    /// </summary>
    public async Task<EventXReportModel>? EventXReportAsync(int id)
    {
        try
        {
            string str = $"EXEC EventXReport_GET {id}";
            var eventXReport = (await _context.ExecuteQueryAsync<EventXReportModel>(str).ConfigureAwait(false)).FirstOrDefault();
            return eventXReport ?? new EventXReportModel();
        }
        catch (Exception) { return new EventXReportModel(); }
    }

    /// <summary>
    /// Reads correction lines for a computer and date range. Every argument is named, so their
    /// order in the string does not matter.
    /// </summary>
    public async Task<List<EventReportCorrLineModel>>? EventReportCorrLineAsync(DateTime from, DateTime to, int computerId)
    {
        try
        {
            string str = $"EXEC EventReportCorrLine_GET @ComputerId={computerId}, @FromDate={_context.GetDatabaseDateFormat(from)}, @ToDate={_context.GetDatabaseDateFormat(to)} ";
            var eventCorrLines = (await _context.ExecuteQueryAsync<EventReportCorrLineModel>(str).ConfigureAwait(false)).ToList();
            return eventCorrLines ?? new List<EventReportCorrLineModel>();
        }
        catch (Exception) { return new List<EventReportCorrLineModel>(); }
    }

    /// <summary>
    /// Every argument is optional. The from and to dates are handed to GetDatabaseDateFormat as
    /// nullable values.
    /// </summary>
    public async Task<MoneyInBoxModel>? MoneyInBoxAsync(DateTime? from=null, DateTime? to=null, int? computerId = null)
    {
        // Without an explicit computer id the current machine's GlobalInfo.ComputerId is used, so
        // calling MoneyInBoxAsync() with no arguments targets this register.
        if(computerId == null) { computerId = GlobalInfo.ComputerId; }
        try
        {
            string str = $"EXEC SalgsHoved_GetMoneyInBox @ComputerId={computerId}, @DatoFra={_context.GetDatabaseDateFormat(from)}, @DatoTil={_context.GetDatabaseDateFormat(to)} ";
            var memoryInBox = (await _context.ExecuteQueryAsync<MoneyInBoxModel>(str).ConfigureAwait(false)).FirstOrDefault();
            return memoryInBox ?? new MoneyInBoxModel();
        }
        catch (Exception) { return new MoneyInBoxModel(); }
    }

    /// <summary>
    /// Returns, as text, the last stored signature of the computer's cash transactions. Errors are
    /// rethrown.
    /// </summary>
    public async Task<string> EventCashTransactionLastSignatureAsync(int computerId)
    {
        try
        {
            string str = $"EXEC EventCashTransaction_GetLastSignature @ComputerId={computerId}";
            var eventSignature = (await _context.ExecuteQueryAsync<string>(str).ConfigureAwait(false)).FirstOrDefault();
            // When no row comes back, the caller receives the string "0" rather than null or an
            // empty string.
            return eventSignature ?? "0";
        }
        catch (Exception) { throw; }
    }

    /// <summary>
    /// Reads accounting header rows for a date range. The statement is built by concatenation with
    /// named date arguments, and errors give an empty list.
    /// </summary>
    public async Task<List<BugforingModel>>? AccountingHeaderAsync(DateTime from, DateTime to)
    {
        try
        {
            var str = $"EXEC AccountingHeader @DatoFra=" + _context.GetDatabaseDateFormat(from) + ", @DatoTil=" + _context.GetDatabaseDateFormat(to) + "";
            var accountingHeaders = (await _context.ExecuteQueryAsync<BugforingModel>(str).ConfigureAwait(false)).ToList();
            return accountingHeaders ?? new List<BugforingModel>();
        }
        catch (Exception e) { return new List<BugforingModel>(); }
    }

    /// <summary>
    /// Reads the money rows belonging to one PengOptaling id.
    /// </summary>
    public async Task<List<PengOptalingMoneyModel>>? PengOptalingMoneyAsync(int pengOptalingId)
    {
        try
        {
            string str = $"EXEC PengOptalingMoney_Get @PengOptalingId={pengOptalingId} ";
            var pengOptalingMoney =(await _context.ExecuteQueryAsync<PengOptalingMoneyModel>(str).ConfigureAwait(false))?.ToList();
            return pengOptalingMoney ?? new List<PengOptalingMoneyModel>();
        }
        catch (Exception e) { return new List<PengOptalingMoneyModel>(); }
    }


    /// <summary>
    /// Reads payments for one closing and computer. closeDate is optional and is passed to
    /// GetDatabaseDateFormat even when null.
    /// </summary>
    public async Task<List<PaymentModel>>? KasseAfstemningPaymentAsync(int kasseAfstemningId, int computerId, DateTime? closeDate = null)
    {
        try
        {
            string str = $"EXEC KasseAfstemning_GetPayment @ComputerId={computerId}, @KasseAfstemningId={kasseAfstemningId}, @CloseDate={_context.GetDatabaseDateFormat(closeDate)} ";
            var payments = (await _context.ExecuteQueryAsync<PaymentModel>(str).ConfigureAwait(false))?.ToList();
            return payments ?? new List<PaymentModel>();
        }
        catch (Exception e) { return new List<PaymentModel>(); }
    }

    /// <summary>
    /// Reads all payment rows with no filter.
    /// </summary>
    public async Task<List<PaymentModel>>? PaymentAsync()
    {
        try
        {
            string str = $"EXEC Payment_Get ";
            var payments = (await _context.ExecuteQueryAsync<PaymentModel>(str).ConfigureAwait(false))?.ToList();
            return payments ?? new List<PaymentModel>();
        }
        catch (Exception e) { return new List<PaymentModel>(); }
    }

    /// <summary>
    /// Reads language rows filtered by window, user language and search text. Each value is
    /// embedded as a quoted literal with single quotes doubled, and only the search text carries
    /// the N prefix for Unicode.
    /// </summary>
    public async Task<List<LanguageModel>>? LanguageAsyncOld(string window, string userLanguage, string searchText)
    {
        try
        {
            string str = $"EXEC Language_Get @Window='{window?.Replace("'", "''")}', @UserLanguage='{userLanguage?.Replace("'", "''")}', @SearchText=N'{searchText?.Replace("'", "''")}'";
            var languages =  (await _context.ExecuteQueryAsync<LanguageModel>(str).ConfigureAwait(false))?.ToList();
            return languages ?? new List<LanguageModel>();
        }
        catch (Exception e) { return new List<LanguageModel>(); }
    }

    /// <summary>
    /// Reads the current machine's computer row, looked up by GlobalInfo.ComputerId.
    /// </summary>
    public async Task<ComputerModel> ComputerByIdAsync()
    {
        try
        {
            string str = $"EXEC Computer_GetById @ComputerId={GlobalInfo.ComputerId} ";
            var computer = (await _context.ExecuteQueryAsync<ComputerModel>(str).ConfigureAwait(false))?.FirstOrDefault();
            return computer ?? new ComputerModel();
        }
        catch (Exception e) { return new ComputerModel(); }
    }

    /// <summary>
    /// Looks the computer up by Environment.MachineName instead of a stored id. A failure is
    /// written through GlobalInfo.WriteLog, and an empty model is returned.
    /// </summary>
    public async Task<ComputerModel> ComputerByNameAsync()
    {
        try
        {
            string str = $"EXEC Computer_GetByName @ComputerName=N'{System.Environment.MachineName?.Replace("'", "''")}' ";
            var computer = (await _context.ExecuteQueryAsync<ComputerModel>(str).ConfigureAwait(false))?.FirstOrDefault();
            return computer ?? new ComputerModel();
        }
        catch (Exception e) { GlobalInfo.WriteLog("ComputerByNameAsync", "exception:", e.Message); return new ComputerModel(); }
    }

    /// <summary>
    /// Cloud info comes back as a ComputerModel from a procedure that takes no arguments. Failures
    /// are logged and an empty model is returned.
    /// </summary>
    public async Task<ComputerModel> ComputerCloudInfoAsync()
    {
        try
        {
            string str = $"EXEC Computer_GetCloudInfo";
            var computer = (await _context.ExecuteQueryAsync<ComputerModel>(str).ConfigureAwait(false))?.FirstOrDefault();
            return computer ?? new ComputerModel();
        }
        catch (Exception e) { GlobalInfo.WriteLog("ComputerCloudInfoAsync", "exception:", e.Message); return new ComputerModel(); }
    }

    /// <summary>
    /// Keeps the first row CompanyInformation_Get returns; which row comes first depends on the
    /// procedure.
    /// </summary>
    public async Task<CompanyModel>? CompanyLastRowAsync()
    {
        try
        {
            string str = $"EXEC CompanyInformation_Get ";
            var companies = (await _context.ExecuteQueryAsync<CompanyModel>(str).ConfigureAwait(false))?.FirstOrDefault();
            return companies ?? new CompanyModel();
        }
        catch (Exception e) { return new CompanyModel(); }
    }

    /// <summary>
    /// Reads one company row by id. No row or an error gives an empty model.
    /// </summary>
    public async Task<CompanyModel>? CompanyByIdAsync(int id)
    {
        try
        {
            string str = $"EXEC CompanyInformation_GetById @Id={id} ";
            var companies = (await _context.ExecuteQueryAsync<CompanyModel>(str).ConfigureAwait(false))?.FirstOrDefault();
            return companies ?? new CompanyModel();
        }
        catch (Exception e) { return new CompanyModel(); }
    }
    /// <summary>
    /// Light item search with paging done in memory: the procedure returns every match, and
    /// Skip/Take trim the list afterwards. Errors are shown in a MessageBox and an empty list is
    /// returned.
    /// </summary>
    public async Task<List<ItemLightModel>> VarelagerLightFilterAsync(string input, int? groupId = 0, int? producerId = 0, int? categoryId = 0, int limit = 0, int offset = 0)
    {
        try
        {
            // Null filters are turned into 0 so the statement never has an empty value after the
            // equals sign. This means null and 0 are sent identically.
            groupId ??= 0;
            producerId ??= 0;
            categoryId ??= 0;
            string str = $"EXEC Varelager_Filter @GroupId={groupId}, @ProducerId={producerId}, @CategoryId={categoryId}, @Input=N'{input?.Replace("'", "''")}'";
            // For example, offset 40 with limit 20 returns matches 41 to 60. A limit of 0 or below
            // takes int.MaxValue, meaning every row after the offset.
            var Varelagers = (await _context.ExecuteQueryAsync<ItemLightModel>(str).ConfigureAwait(false))?.Skip(offset).Take(limit > 0 ? limit : int.MaxValue).ToList();
            return Varelagers ?? new List<ItemLightModel>();
        }
        catch (Exception e) { MessageBox.Show(e.Message); return new List<ItemLightModel>(); }
    }
}
