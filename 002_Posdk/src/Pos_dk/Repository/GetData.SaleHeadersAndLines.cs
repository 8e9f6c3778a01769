/*
 * Reads sale, purchase, gift card, product, cash-register and payment-terminal records from the
 * database, with each method running one stored procedure through the shared _context and mapping
 * the rows onto a model type. Two call styles are used: integer and date arguments are formatted
 * into an EXEC command text passed to ExecuteQueryAsync, while string arguments go into a
 * parameter dictionary sent with the bare procedure name to ExecuteStoredProcedureAsync, and null
 * strings are turned into empty strings first. List methods return the rows as a new list or an
 * empty list, and single-row methods return the first row or a fallback. Nearly every method
 * catches all exceptions and returns the same fallback as for no data, so a failed query and an
 * empty one look alike to callers; SaleLinesAsync rethrows instead, and
 * DailyReportIsLastDayClosedAsync answers true. Two methods take their key from GlobalInfo rather
 * than from an argument, so that state has to be filled before they are called.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Models.FlatPay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pos_dk.Repository
{
    public partial class GetData
    {
        /// <summary>
        /// Loads the table rows for one touch header. touchHeaderId is written into the command
        /// text by string.Format, so the procedure gets it as a literal number rather than as a
        /// bound parameter.
        /// </summary>
        public async Task<List<ItemTouchModel>> TouchlineTablesAsync(int touchHeaderId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC Touchline_GetTables @TouchHeaderId={0}",
                        touchHeaderId
                    );

                var query =
                    await _context.ExecuteQueryAsync<ItemTouchModel>(sql).ConfigureAwait(false);

                // The null-conditional covers a null result from the context, and ToList builds a
                // new list, so the caller always gets a list it can change.
                return query?.ToList() ?? new List<ItemTouchModel>();
            }
            catch (Exception)
            {
                // Any exception, whether from the query or from mapping, ends here and looks
                // exactly like a header with no tables.
                return new List<ItemTouchModel>();
            }
        }
        /// <summary>
        /// Both dates are turned into text by _context.GetDatabaseDateFormat before they go into
        /// the command, so their literal form depends on that helper.
        /// </summary>
        public async Task<AccountantSentEmailModel> AccountantSentEmailLastRowAsync
        (
            DateTime quarterStart,
            DateTime quarterEnd
        )
        {
            try
            {
                // The appended single space only pads the end of the command text and changes
                // nothing in the call.
                string sql =

                    $@"EXEC AccountantSentEmail_Get @QuarterStart={_context.GetDatabaseDateFormat(quarterStart)}, @QuarterEnd={_context.GetDatabaseDateFormat(quarterEnd)}" +
                     " ";

                var query =
                    await _context.ExecuteQueryAsync<AccountantSentEmailModel>(sql).ConfigureAwait(false);

                // Only the first row of the result set is returned. With no row, or after an
                // error, the caller gets a new, unfilled model, never null.
                return query?.FirstOrDefault() ?? new AccountantSentEmailModel();
            }
            catch (Exception)
            {
                return new AccountantSentEmailModel();
            }
        }
        /// <summary>
        /// Fetches one purchase header by its id. A missing id and a failed query both give a new,
        /// empty PurchaseHeaderModel, so callers have to check its fields rather than test for
        /// null.
        /// </summary>
        public async Task<PurchaseHeaderModel> PurchaseHeaderByIdAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC PurchaseHeader_GetById @HeaderId={0} ",

                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<PurchaseHeaderModel>(sql).ConfigureAwait(false);

                return query?.FirstOrDefault() ?? new PurchaseHeaderModel();
            }
            catch (Exception)
            {
                return new PurchaseHeaderModel();
            }
        }
        /// <summary>
        /// The invoice number goes through the parameter dictionary instead of the command text. A
        /// null number is sent as an empty string, so null and "" look up the same rows.
        /// </summary>
        public async Task<PurchaseHeaderModel> PurchaseHeaderByExternalInvoiceNoAsync(string externalInvoiceNo)
        {
            try
            {
                // ExecuteStoredProcedureAsync takes the procedure name alone, with no EXEC
                // keyword, and binds the dictionary entries as its parameters.
                string sql = "PurchaseHeader_GetByExternalInvoiceNo";

                var spParameters = new Dictionary<string, object>();
                spParameters.Add("@ExternalInvoiceNo", externalInvoiceNo ?? "");

                var query =
                    await _context.ExecuteStoredProcedureAsync<PurchaseHeaderModel>(sql, spParameters).ConfigureAwait(false);

                return query?.FirstOrDefault() ?? new PurchaseHeaderModel();
            }
            catch (Exception)
            {
                return new PurchaseHeaderModel();
            }
        }
        /// <summary>
        /// All four filters are sent on every call. How a zero id or an empty search text narrows
        /// the result is decided inside PurchaseHeader_Filter, not here. A null searchText is sent
        /// as an empty string.
        /// </summary>
        public async Task<List<PurchaseHeaderModel>> PurchaseHeadersFilterAsync
        (
            int supplierId,
            int paymentId,
            int accountId,
            string searchText
        )
        {
            try
            {
                string sql = "PurchaseHeader_Filter";

                var spParameters = new Dictionary<string, object>();
                spParameters.Add("@SupplierId", supplierId);
                spParameters.Add("@PaymentId", paymentId);
                spParameters.Add("@AccountId", accountId);
                spParameters.Add("@SearchText", searchText ?? "");

                var query =
                    await _context.ExecuteStoredProcedureAsync<PurchaseHeaderModel>(sql, spParameters).ConfigureAwait(false);

                return query?.ToList() ?? new List<PurchaseHeaderModel>();
            }
            catch (Exception)
            {
                return new List<PurchaseHeaderModel>();
            }
        }
        /// <summary>
        /// Returns the lines that belong to one purchase header id, the same id that
        /// PurchaseHeaderByIdAsync takes. No lines and a failed query both give an empty list.
        /// </summary>
        public async Task<List<PurchaseLineModel>> PurchaseLinesAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC PurchaseLine_GetByHeaderId @HeaderId={0} ",

                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<PurchaseLineModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<PurchaseLineModel>();
            }
            catch (Exception)
            {
                return new List<PurchaseLineModel>();
            }
        }
        /// <summary>
        /// Runs a procedure that takes no arguments and returns every account row, or an empty list
        /// if anything fails.
        /// </summary>
        public async Task<List<AccountModel>> AccountAsync()
        {
            try
            {
                string sql =
                    @"EXEC Account_Get ";

                var query =
                    await _context.ExecuteQueryAsync<AccountModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<AccountModel>();
            }
            catch (Exception)
            {
                return new List<AccountModel>();
            }
        }
        /// <summary>
        /// Loads the full list of allergy product rows and needs no arguments.
        /// </summary>
        public async Task<List<AllergyProductModel>> AllergyProductsAsync()
        {
            try
            {
                string sql =
                    @"EXEC AllergyProdukter_Get ";

                var query =
                    await _context.ExecuteQueryAsync<AllergyProductModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<AllergyProductModel>();
            }
            catch (Exception)
            {
                return new List<AllergyProductModel>();
            }
        }
        /// <summary>
        /// Maps onto the same AllergyProductModel as AllergyProductsAsync, so the whitelist and the
        /// full list share one row shape and can be compared directly.
        /// </summary>
        public async Task<List<AllergyProductModel>> AllergyProductWhitelistAsync()
        {
            try
            {
                string sql =
                    @"EXEC AllergyProductWhitelist_Get ";

                var query =
                    await _context.ExecuteQueryAsync<AllergyProductModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<AllergyProductModel>();
            }
            catch (Exception)
            {
                return new List<AllergyProductModel>();
            }
        }
        /// <summary>
        /// Loads every nutritional fact row without any filter.
        /// </summary>
        public async Task<List<NutritionalFactModel>> NutritionalFactsAsync()
        {
            try
            {
                string sql =
                    @"EXEC NutritionalFact_Get ";

                var query =
                    await _context.ExecuteQueryAsync<NutritionalFactModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<NutritionalFactModel>();
            }
            catch (Exception)
            {
                return new List<NutritionalFactModel>();
            }
        }
        /// <summary>
        /// The two string literals are joined before string.Format runs, so the {0} placeholder in
        /// the second piece still receives itemId.
        /// </summary>
        public async Task<List<ItemNutritionalFactMode>> ItemNutritionalFactsAsync(int itemId)
        {
            try
            {
                string sql =
                     string.Format
                     (
                         @"EXEC Item_NutritionalFact_Get " +
                                 " @ItemId={0} ",

                                 itemId
                         );

                var query =
                    await _context.ExecuteQueryAsync<ItemNutritionalFactMode>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<ItemNutritionalFactMode>();
            }
            catch (Exception)
            {
                return new List<ItemNutritionalFactMode>();
            }
        }
        /// <summary>
        /// Loads the barcode type rows. The extra spaces at the end of the command text have no
        /// effect.
        /// </summary>
        public async Task<List<BarcodeTypeModel>> BarcodeTypesAsync()
        {
            try
            {
                string sql =
                    @"EXEC BarcodeType_Get  ";

                var query =
                    await _context.ExecuteQueryAsync<BarcodeTypeModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<BarcodeTypeModel>();
            }
            catch (Exception)
            {
                return new List<BarcodeTypeModel>();
            }
        }
        /// <summary>
        /// Returns the sale lines for one header. This method does not swallow errors the way its
        /// neighbours do: a database error reaches the caller, and only a null result becomes an
        /// empty list.
        /// </summary>
        public async Task<List<SaleLineModel>> SaleLinesAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC SaleLines_Get @HeaderId={0}",
                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleLineModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<SaleLineModel>();
            }
            catch (Exception)
            {
                // A bare throw rethrows the caught exception with its original stack trace intact.
                throw;
            }

        }
        /// <summary>
        /// Both integers are formatted into the command. What each choice value selects is defined
        /// inside SaleLine_GetByLocation, and any error gives an empty list.
        /// </summary>
        public async Task<List<SaleLineModel>> SaleLineByLocationAsync(int headerId, int choice)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC SaleLine_GetByLocation @HeaderId={0}, @Choice={1}",
                        headerId,
                        choice
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleLineModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<SaleLineModel>();
            }
            catch (Exception)
            {
                return new List<SaleLineModel>();
            }

        }
        /// <summary>
        /// Takes the same header id as SaleLinesAsync but runs a separate procedure for credit
        /// items. Unlike SaleLinesAsync, it returns an empty list on error.
        /// </summary>
        public async Task<List<SaleLineModel>> SaleLinesCreditItemsAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC SaleLines_GetCreditItems @HeaderId={0}",
                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleLineModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<SaleLineModel>();
            }
            catch (Exception)
            {
                return new List<SaleLineModel>();
            }

        }

        /// <summary>
        /// Returns lines for an immediate bilag header, mapped onto SaleLineModel like ordinary
        /// sale lines. It pairs with the ImmediateBilagHeader methods further down.
        /// </summary>
        public async Task<List<SaleLineModel>> ImmediateBilagLinesAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC ImmediateBilagLines_Get @HeaderId={0}",
                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleLineModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<SaleLineModel>();
            }
            catch (Exception)
            {
                return new List<SaleLineModel>();
            }

        }

        /// <summary>
        /// The country id comes from GlobalInfo.CompanyInfo when the method is called, not from an
        /// argument. Because that read sits inside the try, an exception while reading it also ends
        /// in an empty list.
        /// </summary>
        public async Task<List<MoneyModel>> MoneyByCountryIdAsync()
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC Money_GetByCountryId @CountryId={0}",
                        GlobalInfo.CompanyInfo.CountryId
                        
                    );

                var query =
                    await _context.ExecuteQueryAsync<MoneyModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<MoneyModel>();
            }
            catch (Exception)
            {
                return new List<MoneyModel>();
            }

        }

        public async Task<List<KasseOpenCloseModel>> KasseAfstemningSearchAsync(DateTime date)
        {
            try
            {
                // The date text from GetDatabaseDateFormat is joined straight onto the command, so
                // whatever form that helper gives must already be valid in the command text.
                string sql = "EXEC KasseAl_Search @date=" + _context.GetDatabaseDateFormat(date);

                var query =
                    await _context.ExecuteQueryAsync<KasseOpenCloseModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<KasseOpenCloseModel>();
            }
            catch (Exception)
            {
                return new List<KasseOpenCloseModel>();
            }

        }
        /// <summary>
        /// Asks whether the last day was closed for one computer. The result maps onto a plain bool
        /// taken from the first column of the first row.
        /// </summary>
        public async Task<bool> DailyReportIsLastDayClosedAsync(int computerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC KasseAl_IsLastDayClosed @ComputerId={0}",
                        computerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);

                // The expression has type bool?, so ?? false covers a null result. An empty result
                // also gives false, because FirstOrDefault of bool is false. For example, a
                // computer with no rows is reported as not closed, while an exception is reported
                // as closed.
                return query?.FirstOrDefault() ?? false;
            }
            catch (Exception)
            {
                // The state is unknown, so the caller must not close the day on it.
                return true;
            }
        }
        /// <summary>
        /// The card number is bound as a parameter, with null sent as an empty string. When no card
        /// matches, the caller gets a new GiftCardModel rather than null, so the caller must tell
        /// an unfilled model apart from a real card.
        /// </summary>
        public async Task<GiftCardModel> GiftCardGetForPayAsync(string cardNumber)
        {
            try
            {
                string sql = "GiftCard_GetForPay";

                var spParameters = new Dictionary<string, object>();
                spParameters.Add("@CardNumber", cardNumber ?? "");

                var query =
                    await _context.ExecuteStoredProcedureAsync<GiftCardModel>(sql, spParameters).ConfigureAwait(false);

                return query?.FirstOrDefault() ?? new GiftCardModel();
            }
            catch (Exception)
            {
                return new GiftCardModel();
            }
        }
        /// <summary>
        /// Runs GiftCardHeader_Get and returns all of its rows as a list, or an empty list on any
        /// error.
        /// </summary>
        public async Task<List<GiftCardModel>> GiftCardHeadersAsync(string cardNumber)
        {
            try
            {
                string sql =
                    @"EXEC GiftCardHeader_Get ";

                var query =
                    await _context.ExecuteQueryAsync<GiftCardModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<GiftCardModel>();
            }
            catch (Exception)
            {
                return new List<GiftCardModel>();
            }
        }
        /// <summary>
        /// This overload forwards to the string overload with an empty card number, so both
        /// overloads share one query and one error fallback.
        /// </summary>
        public Task<List<GiftCardModel>> GiftCardHeadersAsync()
        {
            return GiftCardHeadersAsync(string.Empty);
        }

        /// <summary>
        /// Returns the first row of LagerStatusStartEnd_Get, or a new, unfilled model when there is
        /// no row or the call fails.
        /// </summary>
        public async Task<LagerStatusStartEndModel> LagerStatusStartEndAsync()
        {
            try
            {
                string sql =
                    @"EXEC LagerStatusStartEnd_Get ";

                var query =
                    await _context.ExecuteQueryAsync<LagerStatusStartEndModel>(sql).ConfigureAwait(false);

                return query?.FirstOrDefault() ?? new LagerStatusStartEndModel();
            }
            catch (Exception)
            {
                return new LagerStatusStartEndModel();
            }
        }

        /// <summary>
        /// This overload looks up a header by computer id and transaction id. Both values are bound
        /// as parameters, and a null transaction id is sent as an empty string.
        /// </summary>
        public async Task<FiskalySaleHeaderModel> FiskalySaleHeaderAsync(int pcId, string transactionId)
        {
            try
            {
                string sql = "Fiskaly_SaleHeader_GetByTransactionId";

                var spParameters = new Dictionary<string, object>();
                spParameters.Add("@PcId", pcId);
                spParameters.Add("@TransactionId", transactionId ?? "");

                var query =
                    await _context.ExecuteStoredProcedureAsync<FiskalySaleHeaderModel>(sql, spParameters).ConfigureAwait(false);

                return query?.FirstOrDefault() ?? new FiskalySaleHeaderModel();
            }
            catch (Exception)
            {
                return new FiskalySaleHeaderModel();
            }
        }
        /// <summary>
        /// This overload takes only the computer id and formats it into the command text. Like the
        /// two-argument overload, it returns a new model when nothing is found.
        /// </summary>
        public async Task<FiskalySaleHeaderModel> FiskalySaleHeaderAsync(int pcId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC Fiskaly_SaleHeader_Get @PcId={0} ",
                        pcId
                    );

                var query =
                    await _context.ExecuteQueryAsync<FiskalySaleHeaderModel>(sql).ConfigureAwait(false);

                return query?.FirstOrDefault() ?? new FiskalySaleHeaderModel();

            }
            catch (Exception)
            {

                return new FiskalySaleHeaderModel();
            }
        }
        /// <summary>
        /// Here FirstOrDefault is called without a null check. An empty result set therefore
        /// returns the type's default (null for a class), not a new model. A null result throws
        /// inside the try, and the catch turns that into a new SaleHeaderModel. Callers must handle
        /// both outcomes.
        /// </summary>
        public async Task<SaleHeaderModel> SaleHeaderAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC SaleHeader_GetById @Id={0} ",
                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleHeaderModel>(sql).ConfigureAwait(false);

                return query.FirstOrDefault();
            }
            catch (Exception)
            {

                return new SaleHeaderModel();
            }
        }
        /// <summary>
        /// Returns every SafT header row for one invoice id, or an empty list on error.
        /// </summary>
        public async Task<List<SaleHeaderForSafTModel>> SaleHeaderForSafTAsync(int invoiceId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC SaleHeaderForSafT_Get @InvoiceId={0} ",
                        invoiceId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleHeaderForSafTModel>(sql).ConfigureAwait(false);

                return query?.ToList() ?? new List<SaleHeaderForSafTModel>();
            }
            catch (Exception)
            {

                return new List<SaleHeaderForSafTModel>();
            }
        }

        /// <summary>
        /// Takes no key and returns the first row of ImmediateBilagHeaderLastSaved. As in
        /// SaleHeaderAsync, an empty result gives FirstOrDefault's default rather than a new model.
        /// </summary>
        public async Task<SaleHeaderModel> ImmediateBilagHeaderLastSavedAsync()
        {
            try
            {
                string sql =
                    @"EXEC ImmediateBilagHeaderLastSaved  ";

                var query =
                    await _context.ExecuteQueryAsync<SaleHeaderModel>(sql).ConfigureAwait(false);

                return query.FirstOrDefault();
            }
            catch (Exception)
            {

                return new SaleHeaderModel();
            }
        }
        /// <summary>
        /// The table name is bound as a parameter, with null sent as an empty string. No matching
        /// row yields FirstOrDefault's default, and an error yields a new model.
        /// </summary>
        public async Task<SaleHeaderModel> ImmediateBilagHeaderByTableNameAsync(string tableName)
        {
            try
            {
                string sql = "ImmediateBilagHeader_GetTableName";

                var spParameters = new Dictionary<string, object>();
                spParameters.Add("@TableName", tableName ?? "");

                var query =
                    await _context.ExecuteStoredProcedureAsync<SaleHeaderModel>(sql, spParameters).ConfigureAwait(false);

                return query.FirstOrDefault();
            }
            catch (Exception)
            {

                return new SaleHeaderModel();
            }
        }
        /// <summary>
        /// Has the same shape as SaleHeaderAsync but reads from the immediate bilag procedure, so
        /// the same two outcomes apply: a default for no row and a new model for an error.
        /// </summary>
        public async Task<SaleHeaderModel> ImmediateBilagHeaderAsync(int headerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC ImmediateBilagHeader_GetById @Id={0} ",
                        headerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleHeaderModel>(sql).ConfigureAwait(false);

                return query.FirstOrDefault();
            }
            catch (Exception)
            {

                return new SaleHeaderModel();
            }
        }

        /// <summary>
        /// Returns the first row of SaleHeader_GetLastInvoice for the given computer. It follows
        /// the same empty-versus-error pattern as SaleHeaderAsync.
        /// </summary>
        public async Task<SaleHeaderModel> HeaderLastSavedAsync(int computerId)
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC SaleHeader_GetLastInvoice @ComputerId={0} ",
                        computerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<SaleHeaderModel>(sql).ConfigureAwait(false);

                return query.FirstOrDefault();
            }
            catch (Exception)
            {

                return new SaleHeaderModel();
            }
        }
        public async Task<List<SaleHeaderModel>> SaleHeaderSearchAsync(string input)
        {
            try
            {
                string sql = "SaleHeader_Search";

                var spParameters = new Dictionary<string, object>();
                spParameters.Add("@Input", input ?? "");

                var query =
                    await _context.ExecuteStoredProcedureAsync<SaleHeaderModel>(sql, spParameters).ConfigureAwait(false);

                return query?.ToList() ?? new List<SaleHeaderModel>();
            }
            catch (Exception)
            {
                return new List<SaleHeaderModel>();
            }
        }

        /// <summary>
        /// The computer id is read from GlobalInfo.ComputerId when the method is called, so that
        /// value must be set first. No row yields FirstOrDefault's default, and an error yields a
        /// new FlatPaySaleHeaderModel.
        /// </summary>
        public async Task<FlatPaySaleHeaderModel> FlatPay_SaleHeaderLastByComputerIdAsync()
        {
            try
            {
                string sql =
                    string.Format
                    (
                        @"EXEC FlatPay_SaleHeader_GetLastByComputerId @ComputerId={0} ",
                        GlobalInfo.ComputerId
                    );

                var query =
                    await _context.ExecuteQueryAsync<FlatPaySaleHeaderModel>(sql).ConfigureAwait(false);

                return query.FirstOrDefault();
            }
            catch (Exception)
            {

                return new FlatPaySaleHeaderModel();
            }
        }



    }
}
