/*
 * Reads accounting, company, web shop, customer, image, MobilePay, daily report, PosPlus and
 * report rows from the database for the GetData repository. Every method but SaleReportingAsync
 * writes an EXEC statement for one stored procedure as text, with its arguments spliced in, runs
 * it through _context.ExecuteQueryAsync and maps the rows to a model; SaleReportingAsync hands a
 * name-to-value dictionary to _context.ExecuteStoredProcedureAsync instead. Single-row methods
 * return the first row and list methods the whole result, and a null or empty result becomes a new
 * empty model, list or string. On failure some methods rethrow while others return that same empty
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pos_dk.Repository
{
    public partial class GetData
    {
        /// <summary>
        /// Fetches the reconciliation status row for this computer; callers never get null back,
        /// but database errors reach them.
        /// </summary>
        public async Task<Models.KasseAfstemningTableModel> KasseAfstemningStatusAsync()
        {
            try
            {
                // The computer id comes from the shared Helper.GlobalInfo, so it must be set
                // before this runs or the query asks for the wrong computer.
                string strQuery = $"EXEC KasseAfstemning_GetStatus @ComputerId={Helper.GlobalInfo.ComputerId} ";

                // ConfigureAwait(false) lets the rest of this method run on any thread; nothing
                // after the await touches the UI.
                var list = await _context.ExecuteQueryAsync<Models.KasseAfstemningTableModel>(strQuery).ConfigureAwait(false);

                // Both a null result and zero rows end here as a new model: FirstOrDefault gives
                // null on an empty list, and ?? replaces it, so the caller sees default field
                // values rather than null.
                return list?.FirstOrDefault() ?? new Models.KasseAfstemningTableModel();

            }
            catch (Exception ex)
            {
                // The bare throw rethrows with the stack trace kept, so the caller must catch
                // database errors itself.
                throw;
            }
        }

        /// <summary>
        /// Runs AccountingHeaderCSV for the from-to period and, unlike most list methods here, lets
        /// failures reach the caller.
        /// </summary>
        public async Task<List<Models.AccountCSVModel>> AccountSalesWithReconciliationAsync(DateTime from, DateTime to)
        {
            try
            {


                // GetDatabaseDateFormat's output is placed straight after '=' with no quotes
                // added, so that method has to return a complete SQL date literal.
                string strQuery = "EXEC AccountingHeaderCSV " +
                "@FromDate=" + _context.GetDatabaseDateFormat(from) + ", " +
                "@ToDate=" + _context.GetDatabaseDateFormat(to) + " ";

                var list = await _context.ExecuteQueryAsync<Models.AccountCSVModel>(strQuery).ConfigureAwait(false);

                // ToList gives the caller its own list, and a null result becomes an empty one, so
                // the return value is never null.
                return list?.ToList() ?? new List<Models.AccountCSVModel>();

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the same AccountingHeaderAsIsForCSV statement as AccountSalesAsIsForCSVAsync.
        /// </summary>
        public async Task<List<Models.AccountCSVModel>> AccountSalesAsIssync(DateTime from, DateTime to)
        {
            try
            {


                string strQuery = "EXEC AccountingHeaderAsIsForCSV " +
                "@FromDate=" + _context.GetDatabaseDateFormat(from) + ", " +
                "@ToDate=" + _context.GetDatabaseDateFormat(to) + " ";

                var list = await _context.ExecuteQueryAsync<Models.AccountCSVModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.AccountCSVModel>();

            }
            catch (Exception ex)
            {
                // Any failure gives an empty list, so the caller cannot tell a failed query from a
                // period with no sales.
                return new List<Models.AccountCSVModel>();
            }
        }

        /// <summary>
        /// Runs AccountingHeaderWithReconciliationForCSV, the same procedure as the CSV variant
        /// below, so the screen and the export get the same rows.
        /// </summary>
        public async Task<List<Models.AccountCSVModel>> AccountSalesWithReconciliationForUIAsync(DateTime from, DateTime to)
        {
            try
            {


                string strQuery = "EXEC AccountingHeaderWithReconciliationForCSV " +
                "@FromDate=" + _context.GetDatabaseDateFormat(from) + ", " +
                "@ToDate=" + _context.GetDatabaseDateFormat(to) + " ";

                var list = await _context.ExecuteQueryAsync<Models.AccountCSVModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.AccountCSVModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.AccountCSVModel>();
            }
        }

        /// <summary>
        /// Runs the same statement as AccountSalesWithReconciliationForUIAsync; a failure returns
        /// an empty list.
        /// </summary>
        public async Task<List<Models.AccountCSVModel>> AccountSalesWithReconciliationForCSVAsync(DateTime from, DateTime to)
        {
            try
            {


                string strQuery = "EXEC AccountingHeaderWithReconciliationForCSV " +
                "@FromDate=" + _context.GetDatabaseDateFormat(from) + ", " +
                "@ToDate=" + _context.GetDatabaseDateFormat(to) + " ";

                var list = await _context.ExecuteQueryAsync<Models.AccountCSVModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.AccountCSVModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.AccountCSVModel>();
            }
        }

        /// <summary>
        /// Runs AccountingHeaderAsIsForCSV for the period; a failure returns an empty list.
        /// </summary>
        public async Task<List<Models.AccountCSVModel>> AccountSalesAsIsForCSVAsync(DateTime from, DateTime to)
        {
            try
            {


                string strQuery = "EXEC AccountingHeaderAsIsForCSV " +
                "@FromDate=" + _context.GetDatabaseDateFormat(from) + ", " +
                "@ToDate=" + _context.GetDatabaseDateFormat(to) + " ";

                var list = await _context.ExecuteQueryAsync<Models.AccountCSVModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.AccountCSVModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.AccountCSVModel>();
            }
        }

        /// <summary>
        /// The only as-is variant that calls AccountingHeaderAsIsForUI rather than the CSV
        /// procedure.
        /// </summary>
        public async Task<List<Models.AccountCSVModel>> AccountSalesAsIsForUIAsync(DateTime from, DateTime to)
        {
            try
            {


                string strQuery = "EXEC AccountingHeaderAsIsForUI " +
                "@FromDate=" + _context.GetDatabaseDateFormat(from) + ", " +
                "@ToDate=" + _context.GetDatabaseDateFormat(to) + " ";

                var list = await _context.ExecuteQueryAsync<Models.AccountCSVModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.AccountCSVModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.AccountCSVModel>();
            }
        }


        #region Get Company Information
        /// <summary>
        /// Reads the company's postal address for the SAF-T data; this call takes no arguments.
        /// </summary>
        public async Task<Models.SAFT.CompanyInformationPostalModel> CompanyInformationPostalAsync()
        {
            try
            {
                string strQuery = $"EXEC CompanyInformationPostal_Get ";

                var list = await _context.ExecuteQueryAsync<Models.SAFT.CompanyInformationPostalModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.SAFT.CompanyInformationPostalModel();

            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty model with null strings and CountryId 0, the
                // same as when no row exists.
                return new Models.SAFT.CompanyInformationPostalModel();
            }
        }
        #endregion Get Company Information

        #region WordpressMethod
        /// <summary>
        /// Lists the item groups for the web shop upload, each with its shop category id; a failure
        /// gives an empty list.
        /// </summary>
        public async Task<List<Models.WordPress.WP_DB_GroupsModel>> WordPress_GroupAsync()
        {
            try
            {
                string strQuery = $"EXEC WordPress_VareGruppe_Get ";

                var list = await _context.ExecuteQueryAsync<Models.WordPress.WP_DB_GroupsModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.WordPress.WP_DB_GroupsModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.WordPress.WP_DB_GroupsModel>();
            }
        }
        /// <summary>
        /// Lists the web service rows read for the web shop work; a failure gives an empty list.
        /// </summary>
        public async Task<List<DBModels.WebServiceDBModel>> WordPress_WebServiceAsync()
        {
            try
            {
                string strQuery = $"EXEC WordPress_WebService_Get ";

                var list = await _context.ExecuteQueryAsync<DBModels.WebServiceDBModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<DBModels.WebServiceDBModel>();

            }
            catch (Exception ex)
            {
                return new List<DBModels.WebServiceDBModel>();
            }
        }
        /// <summary>
        /// Lists the items read for the web shop upload as light item models; a failure gives an
        /// empty list.
        /// </summary>
        public async Task<List<Models.ItemLightModel>> WordPress_ItemAsync()
        {
            try
            {
                string strQuery = $"EXEC WordPress_Item_Get ";

                var list = await _context.ExecuteQueryAsync<Models.ItemLightModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.ItemLightModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.ItemLightModel>();
            }
        }

        /// <summary>
        /// Returns the first value of the last-order procedure as a string.
        /// </summary>
        public async Task<string> WordPress_LastOrderAsync()
        {
            try
            {
                string strQuery = $"EXEC WordPress_LastOrder_Get ";

                var list = await _context.ExecuteQueryAsync<string>(strQuery).ConfigureAwait(false);

                // A null result, zero rows and a null first value all end as an empty string, the
                // same value the catch returns.
                return list?.FirstOrDefault() ?? "";

            }
            catch (Exception ex)
            {
                return "";
            }
        }


        #endregion WordpressMethod

        #region Customer method
        /// <summary>
        /// Looks up a customer by email; with no match it returns a new empty model, and database
        /// errors reach the caller.
        /// </summary>
        public async Task<Models.CustomerModel> CustomerByEmailAsync(string email)
        {
            try
            {
                string strQuery = $"EXEC Customer_GetByEmail @Email=N'{email?.Replace("'", "''")}' ";

                var list = await _context.ExecuteQueryAsync<Models.CustomerModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.CustomerModel();

            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion Customer method

        #region Item Image Methods
        /// <summary>
        /// Lists the images stored for one item; an unknown id or a failure gives an empty list.
        /// </summary>
        public async Task<List<Models.ImageModel>> ItemImageByItemIdAsync(int itemId)
        {
            try
            {
                string strQuery = $"EXEC Item_Image_Get_ByItemId @ItemId={itemId}";

                var list = await _context.ExecuteQueryAsync<Models.ImageModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.ImageModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.ImageModel>();
            }
        }
        #endregion Item Image Methods

        #region MobilePay
        /// <summary>
        /// Reads the MobilePay base settings row; a missing row gives an empty model, but errors
        /// reach the caller.
        /// </summary>
        public async Task<Models.Mobilepay.MobilePayBasInfo_Model> MobilePayAsync()
        {
            try
            {
                string strQuery = "EXEC MobilePay_Get";

                var list = await _context.ExecuteQueryAsync<Models.Mobilepay.MobilePayBasInfo_Model>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.Mobilepay.MobilePayBasInfo_Model();
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Reads the MobilePay data for one sale header; errors reach the caller.
        /// </summary>
        public async Task<Models.Mobilepay.MobilePaySaleHeaderModel> MobilePaySaleHeaderAsync(int headerId)
        {
            try
            {
                string strQuery = $@"EXEC MobilePay_SaleHeader_GetByHeaderId @HeaderId={headerId}";

                var list = await _context.ExecuteQueryAsync<Models.Mobilepay.MobilePaySaleHeaderModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.Mobilepay.MobilePaySaleHeaderModel();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion MobilePay

        #region Daily Report
        /// <summary>
        /// Reads the daily report for one reconciliation id; with no row it returns an empty model,
        /// and errors reach the caller.
        /// </summary>
        public async Task<Models.DailyReportModel> DailyReportAsync(int kasseAfstemningId)
        {
            try
            {
                string strQuery = $"EXEC DailyReport_Get @KasseAfstemningId={kasseAfstemningId}";

                var list = await _context.ExecuteQueryAsync<Models.DailyReportModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.DailyReportModel();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion Daily Report

        #region PosPlus
        /// <summary>
        /// Reads the PosPlus base row for this computer, using the shared computer id; errors reach
        /// the caller.
        /// </summary>
        public async Task<Models.PosPlus.PosPlusBaseModel> PosPlusBaseAsync()
        {
            try
            {
                string strQuery = $"EXEC Sweden_PosPlusBase_Get @ComputerId={Helper.GlobalInfo.ComputerId}";

                var list = await _context.ExecuteQueryAsync<Models.PosPlus.PosPlusBaseModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.PosPlus.PosPlusBaseModel();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads the PosPlus log row for this computer; unlike the base read above, a failure gives
        /// an empty model.
        /// </summary>
        public async Task<Models.PosPlus.PosPlusLogModel> PosPlusLogAsync()
        {
            try
            {
                string strQuery = $"EXEC Sweden_PosPlusLo_Get @ComputerId={Helper.GlobalInfo.ComputerId}";

                var list = await _context.ExecuteQueryAsync<Models.PosPlus.PosPlusLogModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.PosPlus.PosPlusLogModel();
            }
            catch (Exception ex)
            {
                return new Models.PosPlus.PosPlusLogModel();
            }
        }

        /// <summary>
        /// Finds the PosPlus sale header by its sale header id.
        /// </summary>
        public async Task<Models.PosPlus.PosPlusSaleHeader> PosPlusSaleHeaderByHeaderIdAsync(int saleHeaderId)
        {
            try
            {
                string strQuery = $"EXEC Sweden_PosPlus_SaleHeader_GetByHeaderId  @SaleHeaderId={saleHeaderId} ";

                var list = await _context.ExecuteQueryAsync<Models.PosPlus.PosPlusSaleHeader>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.PosPlus.PosPlusSaleHeader();
            }
            catch (Exception ex)
            {
                return new Models.PosPlus.PosPlusSaleHeader();
            }
        }
        /// <summary>
        /// Finds the PosPlus sale header by its own Id rather than by the sale header id.
        /// </summary>
        public async Task<Models.PosPlus.PosPlusSaleHeader> PosPlusSaleHeaderByIdAsync(int id)
        {
            try
            {
                string strQuery = $"EXEC Sweden_PosPlus_SaleHeader_GetById @Id={id} ";

                var list = await _context.ExecuteQueryAsync<Models.PosPlus.PosPlusSaleHeader>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.PosPlus.PosPlusSaleHeader();
            }
            catch (Exception ex)
            {
                return new Models.PosPlus.PosPlusSaleHeader();
            }
        }

        public async Task<Models.PosPlus.PosPlusLogModel> PosPlusLogByInvoiceNoAsync(int invoiceNo)
        {
            try
            {
                string strQuery = $"EXEC Sweden_PosPlusLo_GetByHeaderId @ReceiptNumber={invoiceNo}";

                var list = await _context.ExecuteQueryAsync<Models.PosPlus.PosPlusLogModel>(strQuery).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.PosPlus.PosPlusLogModel();
            }
            catch (Exception ex)
            {
                return new Models.PosPlus.PosPlusLogModel();
            }
        }
        #endregion PosPlus

        #region Sale Reporting
        /// <summary>
        /// Reads sale report rows as strings for a period, search text and option; errors reach the
        /// caller.
        /// </summary>
        public async Task<List<Models.ReportStringModel>> SaleReportingAsync(DateTime from, DateTime to, string searchText, int searchOption)
        {
            try
            {

                string procName = "SaleHeader_GetReports";

                // The values go to ExecuteStoredProcedureAsync as a dictionary instead of being
                // written into the text, so this method does no quote doubling or date formatting
                // itself.
                var paramsDict = new Dictionary<string, object>
                {
                    { "@SearchInput", searchText },
                    { "@FromDate", from },
                    { "@ToDate", to },
                    { "@SearchOption", searchOption }
                };

                var list = await _context.ExecuteStoredProcedureAsync<Models.ReportStringModel>(procName, paramsDict).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.ReportStringModel>();

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls the same procedure as SaleReportingAsync, but writes the arguments into the
        /// statement text and maps rows to ReportModel; a failure gives an empty list.
        /// </summary>
        public async Task<List<Models.ReportModel>> SaleReportingAsyncOld(DateTime from, DateTime to, string searchText, int searchOption)
        {
            try
            {
                string strQuery = $@"EXEC SaleHeader_GetReports @SearchInput=N'{searchText?.Replace("'", "''")}', @FromDate={_context.GetDatabaseDateFormat(from)}, @ToDate={_context.GetDatabaseDateFormat(to)}, @SearchOption={searchOption} ";

                var list = await _context.ExecuteQueryAsync<Models.ReportModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.ReportModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.ReportModel>();
            }
        }

        /// <summary>
        /// Reads purchase report rows, adding the current user and computer ids from
        /// Helper.GlobalInfo; a failure gives an empty list.
        /// </summary>
        public async Task<List<Models.ReportStringModel>> PurchaseReportingAsync(DateTime from, DateTime to, string searchText, int searchOption)
        {
            try
            {
                // The verbatim string keeps its line breaks and indentation inside the statement.
                string strQuery = $@"EXEC Inkobshoved_GetReports 
                                            @SearchInput=N'{searchText?.Replace("'", "''")}', 
                                            @FromDate={_context.GetDatabaseDateFormat(from)}, 
                                            @ToDate={_context.GetDatabaseDateFormat(to)}, 
                                            @SearchOption={searchOption}, 
                                            @LoginId={Helper.GlobalInfo.UserId}, 
                                            @ComputerId={Helper.GlobalInfo.ComputerId}";

                var list = await _context.ExecuteQueryAsync<Models.ReportStringModel>(strQuery).ConfigureAwait(false);

                return list?.ToList() ?? new List<Models.ReportStringModel>();

            }
            catch (Exception ex)
            {
                return new List<Models.ReportStringModel>();
            }
        }

        #endregion Sale Reporting
    }
}
