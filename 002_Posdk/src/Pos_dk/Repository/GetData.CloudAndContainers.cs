/*
 * Wraps database reads and writes for language texts, function lines, stored-procedure
 * administration, containers, app links, customer balances, cloud synchronisation, item history,
 * offers and restaurant table status as async members of the partial GetData class. Each method
 * makes one call through _context. That call is either a named procedure with an anonymous object
 * or a dictionary of parameters, or an EXEC text sent through ExecuteQueryAsync. The rows come
 * back as a list, or only the first row is kept. Every method catches its own exceptions and
 * returns an empty list, a new model, zero or the type default; some also write the message to the
 * console or show it in a MessageBox, so callers usually cannot tell a failure from an empty
 * result. The three cloud write methods share GlobalInfo.ToCloudDataTable, which turns a
 * DownloadDataModel list into the single DataTable parameter named DataObject.
 */
using Dapper;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Item;
using Pos_dk.Models.PosCloud;
using Pos_dk.Models.Restaurant;
using Pos_dk.Services;
using Pos_dk.View.HelperView.Table;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Pos_dk.Repository
{
    public partial class GetData
    {
        /// <summary>
        /// Resolves the language in two steps before querying: the argument first, then
        /// GlobalInfo.Userlanguage, then "English". For example, an empty userlanguage with a blank
        /// global setting sends "English". window and searchText are passed through unchanged, so
        /// they may still be null.
        /// </summary>
        internal async Task<List<LanguageModel>> LanguageAsync(string window,string userlanguage,string searchText)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(userlanguage))
                {
                    userlanguage = GlobalInfo.Userlanguage;
                }
                // The second check is needed because the global setting can itself be blank;
                // without it the procedure could receive an empty language.
                if (string.IsNullOrWhiteSpace(userlanguage))
                {
                    userlanguage = "English";
                }
                var result = await _context.ExecuteStoredProcedureAsync<LanguageModel>($"Language_Get",new { window,Userlanguage= userlanguage, searchText }).ConfigureAwait(false);
                // A null result becomes an empty list, so callers can enumerate without a null
                // check.
                return result?.ToList() ?? new List<LanguageModel>();
            }
            catch (Exception)
            {
                return new List<LanguageModel>();
            }
        }
        /// <summary>
        /// There is no null guard here; a null result would make ToList throw
        /// ArgumentNullException, which the catch turns into an empty list.
        /// </summary>
        internal async Task<List<FunctionLineModel>> FunctionLineGetAllAsync()
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<FunctionLineModel>($"FunctionLine_GetAll").ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<FunctionLineModel>();
            }
        }
        internal async Task<List<StoredProcedureExecutionModel>> StoredProcedureAdminAsync()
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<StoredProcedureExecutionModel>($"StoredProcedureExecution_Get").ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<StoredProcedureExecutionModel>();
            }
        }
        /// <summary>
        /// Runs any procedure by name with no parameters and returns the first value it yields, or
        /// 0 when it yields no rows. Errors are shown to the user and also return 0, so 0 cannot
        /// distinguish failure from a genuine zero.
        /// </summary>
        internal async Task<int> StoredProcedureRunAsync(string storedProcedureName)
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<int>(storedProcedureName).ConfigureAwait(false);
                return result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Loads the option rows attached to the given parent item, sending the id as ParentItemId.
        /// </summary>
        internal async Task<List<ItemOptionRowModel>> ItemContainerAsync(int parentItemId)
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<ItemOptionRowModel>($"ItemContainer_Get", new { ParentItemId = parentItemId }).ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<ItemOptionRowModel>();
            }
        }  
        internal async Task<List<ContainerDto>> ContainerAsync(string name)
        {
            try
            {
                // A null name is replaced with an empty string, so the procedure never receives
                // NULL for the name filter.
                var result = await _context.ExecuteStoredProcedureAsync<ContainerDto>($"Container_Get", new { name= name ?? "" }).ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<ContainerDto>();
            }
        }
        
        /// <summary>
        /// Returns the items that reference the given container, keyed by ContainerId.
        /// </summary>
        internal async Task<List<ContainerItemDto>> ItemsUnigThisContainerAsync(int containerId)
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<ContainerItemDto>($"Container_GetItemsUnigThisContainer", new { ContainerId = containerId }).ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<ContainerItemDto>();
            }
        }
        internal async Task<List<AppLinkModel>> AppLinksAsync()
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<AppLinkModel>($"AppLink_Get").ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<AppLinkModel>();
            }
        }
        /// <summary>
        /// Same ContainerId parameter as the method above, but reads through ContainerItem_Get and
        /// maps to the same ContainerItemDto.
        /// </summary>
        internal async Task<List<ContainerItemDto>> ContainerItemsAsync(int containerId)
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<ContainerItemDto>($"ContainerItem_Get", new { ContainerId = containerId }).ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<ContainerItemDto>();
            }
        }
        /// <summary>
        /// Returns the first decimal the procedure yields for the customer; no rows and errors both
        /// give 0m.
        /// </summary>
        internal async Task<decimal> SaleHeaderRemainingAmountAsync(int customerId)
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<decimal>($"SaleHeader_GetRemainingAmount", new { CustomerId = customerId }).ConfigureAwait(false);
                return result.FirstOrDefault();
            }
            catch (Exception)
            {
                return default(decimal);
            }
        }   
        /// <summary>
        /// Uses an EXEC text through ExecuteQueryAsync instead of the stored-procedure path; the
        /// call takes no parameters, so the text is fixed.
        /// </summary>
        public async Task<List<UploadDataModel>> GetCloudDataSyncVersionAsync()
        {
            try
            {
                var query = $"EXEC CloudDataSyncVersion_GetChanges ";
                var items = await _context.ExecuteQueryAsync<UploadDataModel>(query).ConfigureAwait(false);
                return items.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error on : GetCloudDataSyncVersionAsync  " + ex.Message);
                return new List<UploadDataModel>();
            }
        }         
        /// <summary>
        /// Sends the table name and the version number to store for that table, and returns
        /// whatever rows the procedure answers with.
        /// </summary>
        public async Task<List<UploadDataModel>> UpdateCloudDataSyncVersionAsync(string tableName, long currentVersion)
        {
            try
            {
                var items = await _context.ExecuteStoredProcedureAsync<UploadDataModel>($"CloudDataSyncVersion_Update", new { TableName = tableName, CurrentVersion = currentVersion }).ConfigureAwait(false);
                return items.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro on : UpdateCloudDataSyncVersionAsync  " + ex.Message);
                return new List<UploadDataModel>();
            }
        }
        /// <summary>
        /// Same EXEC-text pattern as GetCloudDataSyncVersionAsync, but returns the stored sync
        /// dates.
        /// </summary>
        public async Task<List<CloudDataSyncDateModel>> GetCloudDataSyncDateAsync()
        { 
            try
            {
                var query = $"EXEC CloudDataSyncDate_Get ";
                var items = await _context.ExecuteQueryAsync<CloudDataSyncDateModel>(query).ConfigureAwait(false);
                return items.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error on : GetCloudDataSyncDateAsync  " + ex.Message);
                return new List<CloudDataSyncDateModel>();
            }
        }

        /// <summary>
        /// The whole list is converted into one DataTable and sent as DataObject. The first
        /// ResponseModel row is returned, or the type default when no row comes back; errors return
        /// a new ResponseModel instead.
        /// </summary>
        public async Task<ResponseModel> AddOrUpdateCloudDataAsync(List<DownloadDataModel> data)
        {
            try
            {
                DataTable DataObject = GlobalInfo.ToCloudDataTable(data);
                var items = await _context.ExecuteStoredProcedureAsync<ResponseModel>($"Cloud_AddOrUpdateData", new { DataObject = DataObject }).ConfigureAwait(false);
                return items.FirstOrDefault();
            }   
            catch (Exception ex)
            {
                Console.WriteLine("Error on : GetCloudDataSyncVersionAsync  " + ex.Message);
                return new ResponseModel();
            }
        }
        
        public async Task<ResponseModel> DeleteDataAsync(List<DownloadDataModel> data)
        { 
            try
            {
                // Only the last element of the list is converted and sent. An empty list makes
                // Last throw InvalidOperationException, and a null list throws
                // ArgumentNullException; both are caught and give a new ResponseModel.
                DataTable DataObject = GlobalInfo.ToCloudDataTable(new List<DownloadDataModel>() { data.Last() });
                var items = await _context.ExecuteStoredProcedureAsync<ResponseModel>($"Cloud_DeleteData", new { DataObject = DataObject }).ConfigureAwait(false);
                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error on : GetCloudDataSyncVersionAsync  " + ex.Message);
                return new ResponseModel();
            }
        }
        public async Task<ResponseModel> UpdateIsUploadedToCloudAsync(List<DownloadDataModel> data)
        {
            try
            {
                string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                // The table built from data is what reaches the procedure.
                DataTable DataObject = GlobalInfo.ToCloudDataTable(data);
                var items = await _context.ExecuteStoredProcedureAsync<ResponseModel>($"Cloud_UpdateIsUploadedToCloud", new { DataObject = DataObject }).ConfigureAwait(false);
                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error on : GetCloudDataSyncVersionAsync  " + ex.Message);
                return new ResponseModel();
            }
        }        
        public async Task<List<UploadDataModel>> DeleteCloudOperationHistoryAsync(string tableName)
        {
            try
            {
                // Passes only the table name; the rows returned are mapped to UploadDataModel like
                // the other sync calls.
                var items = await _context.ExecuteStoredProcedureAsync<UploadDataModel>($"CloudOperationHistory_Delete", new { TableName = tableName }).ConfigureAwait(false);
                return items.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro on : DeleteCloudOperationHistoryAsync  " + ex.Message);
                return new List<UploadDataModel>();
            }
        }
        public async Task<List<ItemModel>> ItemHistoriesAsync(int id)
        { 
            try
            { 
                 // The item id is written into the EXEC text as a plain number, e.g. id 42 gives
                 // "@ItemId=42".
                 string query = $"EXEC Varelager_History_Get @ItemId={id}";
                var items = await _context.ExecuteQueryAsync<ItemModel>(query).ConfigureAwait(false);
                return items.ToList();
            }
            catch (Exception ex)
            {
                return new List<ItemModel>();
            }
        }        
        public async Task<ItemModel> ItemHistoryAsync(long historyId)
        {
            try
            {
                // The history id is written into the EXEC text inside single quotes.
                string query = $"EXEC ItemHistory_GetByHistoryId @HistoryId='{historyId}'";
                var items = await _context.ExecuteQueryAsync<ItemModel>(query).ConfigureAwait(false);
                // Both an empty result and a null result fall back to a new ItemModel, so this
                // method never returns null.
                return items?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new ItemModel();
            }
        }        
        public async Task<ItemModel> ItemMaxHistoryIdAsync()
        {
            try
            {
                // Takes no parameters; only the first row is used, with a new ItemModel when none
                // arrives.
                string query = $"EXEC Varelager_History_GetMaxHistoryId";
                var items = await _context.ExecuteQueryAsync<ItemModel>(query).ConfigureAwait(false);
                return items?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new ItemModel();
            }
        }        
        public async Task<List<string>> StoredProcedureParametersAsync(string storedProcedureName)
        {
            try
            {
                // Returns one string per row for the named procedure; on error the message is
                // shown and an empty list returned.
                var items = await _context.ExecuteStoredProcedureAsync<string>($"StoredProcedure_GetParameters", new { StoredProcedureName = storedProcedureName }).ConfigureAwait(false);
                return items?.ToList() ?? new List<string>();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new List<string>();
            }
        }  
        public async Task<int> TableNewIdAsync(string tableName ,string columnName )
        {
            try
            {
                // Asks for a new id for the given table and column; no rows or an error both
                // return 0, which callers must not treat as a valid id.
                var items = await _context.ExecuteStoredProcedureAsync<int>($"Table_GetNewId", new { TableName = tableName, ColumnName = columnName }).ConfigureAwait(false);
                return items.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return 0;
            }
        }        
        public async Task<List<ComputerPaymentModel>> ComputerPaymentAsync()
        {
            try
            {
                // Scoped to the current terminal through GlobalInfo.ComputerId rather than a
                // parameter.
                var items = await _context.ExecuteStoredProcedureAsync<ComputerPaymentModel>($"ComputerPayment_Get",new { ComputerId= GlobalInfo.ComputerId }).ConfigureAwait(false);
                return items?.ToList() ?? new List<ComputerPaymentModel>();
            }
            catch (Exception ex)
            {
                return new List<ComputerPaymentModel>();
            }
        }
        public async Task<List<ComputerModel>> SaftTEventComputerAsync(DateTime fromDate, DateTime toDate)
        {
            try
            {
                // Sends the date range as FromDate and ToDate; the order of the two arguments must
                // match that.
                var items = await _context.ExecuteStoredProcedureAsync<ComputerModel>($"EventComputer_Get",new { FromDate = fromDate, ToDate = toDate }).ConfigureAwait(false);
                return items?.ToList() ?? new List<ComputerModel>();
            }
            catch (Exception ex)
            {
                return new List<ComputerModel>();
            }
        } 
        public async Task<List<ItemListColumnVisibilityModel>> ItemListColumnVisibilityAsync(int computerId)
        {
            try
            {
                // Takes the computer id explicitly, so callers can read the column settings of a
                // terminal other than the current one.
                var items = await _context.ExecuteStoredProcedureAsync<ItemListColumnVisibilityModel>($"ItemListColumnVisibility_GetByComputer",new { ComputerId= computerId }).ConfigureAwait(false);
                return items?.ToList() ?? new List<ItemListColumnVisibilityModel>();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new List<ItemListColumnVisibilityModel>();
            }
        }
        public async Task<List<ContainerItemPriceDto>> ContainerItemPriceAsync(int containerId, int parentItemId)
        {
            try
            {
                const string sql = "ContainerItemPrice_Get";
                // Parameters go as a dictionary with "@"-prefixed keys instead of an anonymous
                // object; the keys must match the procedure's parameter names.
                var p = new Dictionary<string, object>
                {
                    { "@ContainerId", containerId },
                    { "@ParentItemId", parentItemId }
                };
                var items = await _context.ExecuteStoredProcedureAsync<ContainerItemPriceDto>(sql, p).ConfigureAwait(false);
                return items?.ToList() ?? new List<ContainerItemPriceDto>();
            }
            catch (Exception)
            {
                return new List<ContainerItemPriceDto>();
            }
        } 
        /// <summary>
        /// Loads the schedule rows for one offer.
        /// </summary>
        public async Task<List<OfferScheduleModel>> OfferScheduleAsync(int offerId)
        {
            try
            {
                const string sql = "OfferSchedule_GetByOfferId";
                var p = new Dictionary<string, object>
                {
                    { "@OfferId", offerId }
                };
                var items = await _context.ExecuteStoredProcedureAsync<OfferScheduleModel>(sql, p).ConfigureAwait(false);
                return items?.ToList() ?? new List<OfferScheduleModel>();
            }
            catch (Exception)
            {
                return new List<OfferScheduleModel>();
            }
        }

        /// <summary>
        /// Loads the tier rows for one offer, with the same dictionary parameter pattern as the
        /// schedule call above.
        /// </summary>
        public async Task<List<OfferTierModel>> OfferTierAsync(int offerId)
        {
            try
            {
                const string sql = "OfferTier_GetByOfferId";
                var p = new Dictionary<string, object>
                {
                    { "@OfferId", offerId }
                };
                var items = await _context.ExecuteStoredProcedureAsync<OfferTierModel>(sql, p).ConfigureAwait(false);
                return items?.ToList() ?? new List<OfferTierModel>();
            }
            catch (Exception)
            {
                return new List<OfferTierModel>();
            }
        }


        /// <summary>
        /// Reads table status from the history procedure, mapping to the same TableDto that
        /// RestaurantTableStatusAsync uses.
        /// </summary>
        internal async Task<List<TableDto>> TablesWithHistoryAsync()
        {
            try
            {
                var result = await _context.ExecuteStoredProcedureAsync<TableDto>($"RestaurantTableHistory_GetStatus").ConfigureAwait(false);
                return result.ToList();
            }
            catch (Exception)
            {
                return new List<TableDto>();
            }
        }
    }
}
