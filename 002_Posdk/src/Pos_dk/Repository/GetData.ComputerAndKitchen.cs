/*
 * Provides further async reads on the partial GetData class for receipt search, activation data,
 * parent-child items, database backup, Z-report and daily-report data, accounting options, window
 * layout, computers, kitchen displays and printers, price labels, user rights, email texts, logs,
 * restaurant tables, payment terminals and cash machines. Many calls limit themselves to the
 * current terminal by sending GlobalInfo.ComputerId, which must be set before those calls return
 * meaningful data. As in the other part of the class, each method sends one procedure or EXEC text
 * through _context and returns a list or the first row. Exceptions are swallowed and replaced by
 * an empty list, a new model or a default value, with two exceptions: BackUpDatabaseAsync
 * rethrows, and TerminalTransactionIsTransactionIdSoldAsync answers true on failure.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CashDro;
using Pos_dk.Models.User;
using Pos_dk.Models.VexelPay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pos_dk.Models.SwitchIo;
using Pos_dk.View.HelperView.Table;

namespace Pos_dk.Repository
{
    public partial class GetData
    {
        /// <summary>
        /// Searches receipts on the current terminal; a null input is sent as an empty string.
        /// </summary>
        public async Task<List<SaleHeaderModel>> ImmediateBilagHeaderSearchAsync(string input)
        {
            try
            {
                var storeProcName = "ImmediateBilagHeader_Search";

                var param = new Dictionary<string, object>
                {
                    { "@Input",input??""},
                    { "@ComputerId", GlobalInfo.ComputerId},
                };

                // The result is not null-guarded; a null would throw inside ToList and end up as
                // an empty list through the catch.
                return (await _context.ExecuteStoredProcedureAsync<SaleHeaderModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<SaleHeaderModel>();
            }
        }

        public async Task<DalModel> DalAsync(DalModel model)
        {
            try
            {
                // When the current computer id is 0, no database call is made and an empty
                // DalModel is returned.
                if (GlobalInfo.ComputerId == 0)
                {
                    return new DalModel();
                }

                var storeProcName = "Dal_GetByComputerId";

                // Every field of the passed model is sent along with ComputerId. A null model
                // throws NullReferenceException while the dictionary is built, and the catch
                // returns an empty DalModel.
                var param = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId},
                    { "@ApplicationId", model.ApplicationId},
                    { "@ActivationTypeId", model.ActivationTypeId},
                    { "@MotherboardId", model.MotherboardId},
                    { "@SerialNumber", model.SerialNumber},
                    { "@date", model.Date},
                    { "@ApplicationIdName", model.ApplicationIdName},
                    { "@ApplicationKey", model.ApplicationKey},
                };

                // With no rows this returns the default of DalModel, unlike the new instance
                // returned on the zero-id and error paths.
                return (await _context.ExecuteStoredProcedureAsync<DalModel>(storeProcName, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new DalModel();
            }
        }

        public async Task<List<ItemParentChildModel>> ItemParentChildAsync(int parentId)
        {
            try
            {
                // Loads the child links of the given parent item, sending the id as parentId.
                return (await _context.ExecuteStoredProcedureAsync<ItemParentChildModel>("ItemParentChild_Get", new { parentId }).ConfigureAwait(false)).ToList()
                    ?? new List<ItemParentChildModel>();
            }
            catch (Exception ex)
            {
                return new List<ItemParentChildModel>();
            }
        }

        /// <summary>
        /// Runs the backup procedure and discards its result. This is the only method here whose
        /// errors reach the caller, since the catch rethrows with the original stack trace, so
        /// callers must handle failures themselves.
        /// </summary>
        public async Task BackUpDatabaseAsync()
        {
            try
            {

                var sql = $@"EXEC [BackUp] ";
                await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<KasseAfstemningTableModel>> AccountantSentZReportAsync()
        {
            try
            {
                // The current computer id is written into the EXEC text, so the report list is
                // limited to this terminal.
                var sql = $@"EXEC AccountantSentZReport_Get @ComputerId={GlobalInfo.ComputerId}";
                return (await _context.ExecuteQueryAsync<KasseAfstemningTableModel>(sql)
                    .ConfigureAwait(false)).ToList() ?? new List<KasseAfstemningTableModel>();
            }
            catch (Exception ex)
            {
                return new List<KasseAfstemningTableModel>();
            }
        }

        public async Task<double> FlatPayMonthlyPayementByCurrentMonthAsync()
        {
            try
            {
                // Returns the first value for the current month, or 0 when there is none or the
                // call fails.
                var sql = $@"EXEC FlatPayMonthlyPayement_GetByCurrentMonth ";
                return (await _context.ExecuteQueryAsync<double>(sql).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public async Task<List<DateTime>> DailyReportDateWithoutBogforingIdAsync()
        {
            try
            {
                // Returns one date per row from the procedure.
                var sql = $@"EXEC DailyReport_GetDateWithoutBogforingId";
                return (await _context.ExecuteQueryAsync<DateTime>(sql).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<DateTime>();
            }
        }

        public async Task<List<AccountingIntegrationModel>> AccountingIntegrationAsync()
        {
            try
            {
                var sql = $@"EXEC AccountingIntegration_Get";

                return (await _context.ExecuteQueryAsync<AccountingIntegrationModel>(sql).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<AccountingIntegrationModel>();
            }
        }

        public async Task<List<DailyReportStartAmountModel>> DailyReportStartAmountAsync(int computerId, int dailyReportId)
        {
            try
            {
                // Both ids are written into the EXEC text as numbers, e.g. 3 and 17 give
                // "@ComputerId=3, @DailyReportId=17".
                var sql = $@"EXEC DailyReportStartAmount_Get @ComputerId={computerId}, @DailyReportId={dailyReportId}";
                return (await _context.ExecuteQueryAsync<DailyReportStartAmountModel>(sql).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<DailyReportStartAmountModel>();
            }
        }

        public async Task<decimal> DailyReportStartAmountOnStartSaleAsync()
        {
            try
            {
                // Returns the start amount for the current terminal; no rows or an error give 0m.
                var sql = $@"EXEC DailyReportStartAmount_OnStartSale @ComputerId={GlobalInfo.ComputerId}";
                return (await _context.ExecuteQueryAsync<decimal>(sql).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return default;
            }
        }

        public async Task<List<AccountantSentEmaiOptionModel>> AccountantSentEmaiOptionsAsync()
        {
            try
            {
                var sql = $@"EXEC AccountantSentEmaiOptions_Get ";
                // Takes no parameters and returns all rows.
                return (await _context.ExecuteQueryAsync<AccountantSentEmaiOptionModel>(sql).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<AccountantSentEmaiOptionModel>();
            }
        }

        public async Task<List<StoredProcedureModel>> AllStoredProcedureAsync()
        {
            try
            {
                var sql = $@"EXEC AllStoredProcedure_Get ";
                return (await _context.ExecuteQueryAsync<StoredProcedureModel>(sql).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<StoredProcedureModel>();
            }
        }

        public async Task<List<DynamicBorderModel>> DynamicBorderAsync(string windowName)
        {
            try
            {
                var storeProcName = "DynamicBorder_Get";

                var param = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId},
                    {"@WindowName",windowName },
                };

                // Layout rows are chosen by both the current terminal and the window name, so each
                // window on each computer can differ.
                return (await _context.ExecuteStoredProcedureAsync<DynamicBorderModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<DynamicBorderModel>();
            }
        }

        public async Task<List<SaleActionButtonsModel>> SaleActionButtonsAsync()
        {
            try
            {
                var storeProcName = "SaleActionButtons_Get";

                var param = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId},
                };

                // Returns the sale screen buttons configured for the current terminal.
                return (await _context.ExecuteStoredProcedureAsync<SaleActionButtonsModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<SaleActionButtonsModel>();
            }
        }

        /// <summary>
        /// Reads the database server's clock rather than the local one; on error the result is
        /// DateTime.MinValue.
        /// </summary>
        public async Task<DateTime> DataBaseGetDateTimeNowAsync()
        {
            try
            {
                var storeProcName = "DataBase_GetDate";
                return (await _context.ExecuteStoredProcedureAsync<DateTime>(storeProcName).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new DateTime();
            }
        }

        internal async Task<List<AccountantDataOptionModel>> AccountantDataOptionAsync()
        {
            try
            {
                var storeProcName = "AccountantDataOption_Get";

                // Takes no parameters and returns all options.
                return (await _context.ExecuteStoredProcedureAsync<AccountantDataOptionModel>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<AccountantDataOptionModel>();
            }
        }

        internal async Task<List<ComputerModel>> ComputersAsync()
        {
            try
            {
                var storeProcName = "Computer_Get";

                // Returns every computer row, not only the current one.
                return (await _context.ExecuteStoredProcedureAsync<ComputerModel>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<ComputerModel>();
            }
        }

        internal async Task<List<ItemKitchenDisplayModel>> ItemKitchenDisplaysAsync(int itemId)
        {
            try
            {
                var storeProcName = "ItemKitchenDisplay_GetByItemId";

                var param = new Dictionary<string, object>
                {
                    { "@ItemId", itemId},
                };

                // Loads the kitchen display assignments of one item.
                return (await _context.ExecuteStoredProcedureAsync<ItemKitchenDisplayModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<ItemKitchenDisplayModel>();
            }
        }

        internal async Task<List<ItemKitchenPrinterModel>> ItemKitchenPrintersAsync(int itemId)
        {
            try
            {
                var storeProcName = "ItemKitchenPrinter_Get";
                var param = new Dictionary<string, object>
                {
                    { "@ItemId", itemId},
                };

                // Loads the kitchen printer assignments of one item, using the same model as the
                // order and invoice printer lists below.
                return (await _context.ExecuteStoredProcedureAsync<ItemKitchenPrinterModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<ItemKitchenPrinterModel>();
            }
        }

        internal async Task<List<SaleHeaderPaymentModel>> PaleHeaderPaymentsAsync(int customerId)
        {
            try
            {
                var storeProcName = "SaleHeaderPayment_Get";

                var param = new Dictionary<string, object>
                {
                    { "@CustomerId", customerId},
                };

                // Loads the payments recorded for one customer.
                return (await _context.ExecuteStoredProcedureAsync<SaleHeaderPaymentModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<SaleHeaderPaymentModel>();
            }
        }

        internal async Task<DALVARIOTerminalLogModel> TerminalLogByComputerIdAsync()
        {
            try
            {
                var storeProcName = "TerminalLog_GetByComputerId";

                var param = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId},
                };

                // Returns the first log row for the current terminal, or the model's default when
                // there is none.
                return (await _context.ExecuteStoredProcedureAsync<DALVARIOTerminalLogModel>(storeProcName, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new DALVARIOTerminalLogModel();
            }
        }

        internal async Task<List<ItemPriceLabelModel>> ItemPriceLabelAsync(string name)
        {
            try
            {
                var storeProcName = "ItemPriceLabel_Get";
                var param = new Dictionary<string, object>
                {
                    { "@Name", name},
                };

                // The name is sent unchanged, including when it is null.
                return (await _context.ExecuteStoredProcedureAsync<ItemPriceLabelModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<ItemPriceLabelModel>();
            }
        }

        internal async Task<List<IdAndNameModel>> ItemPriceLabelUnitAsync()
        {
            try
            {
                var storeProcName = "ItemPriceLabelUnit_Get";

                // This lookup and the one below take no parameters and return id and name pairs.
                return (await _context.ExecuteStoredProcedureAsync<IdAndNameModel>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<IdAndNameModel>();
            }
        }

        internal async Task<List<IdAndNameModel>> ItemPriceLabelGardeAsync()
        {
            try
            {
                var storeProcName = "ItemPriceLabelGarde_Get";

                return (await _context.ExecuteStoredProcedureAsync<IdAndNameModel>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<IdAndNameModel>();
            }
        }

        internal async Task<int> TableAssignmentAsync(string tableName)
        {
            try
            {
                var storeProcName = "TableAssignment_Get";
                var param = new { TableName = tableName };

                // Returns the first int for the table name; no rows or an error give 0.
                return (await _context.ExecuteStoredProcedureAsync<int>(storeProcName, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        internal async Task<List<UserFunctionRightModel>> UserFunctionRightsAsync(int userId)
        {
            try
            {
                var storeProcName = "UserFunctionRights_Get";
                var param = new { UserId = userId };

                // Loads the function rights of one user.
                return (await _context.ExecuteStoredProcedureAsync<UserFunctionRightModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<UserFunctionRightModel>();
            }
        }

        internal async Task<List<UserFunctionModel>> UserFunctionAsync()
        {
            try
            {
                var storeProcName = "UserFunction_Get";

                // Returns every user function row, with no filter.
                return (await _context.ExecuteStoredProcedureAsync<UserFunctionModel>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<UserFunctionModel>();
            }
        }

        internal async Task<string> FlatPaySaleHeaderGetLastPaymentIdAsync()
        {
            try
            {
                var storeProcName = "FlatPay_SaleHeader_GetLastPaymentId";
                // The computer id is read from GlobalInfo.CompanyInfo.Computer rather than
                // GlobalInfo.ComputerId. If either object is null, the resulting exception is
                // caught and an empty string returned; no rows gives null instead.
                var param = new { ComputerId = GlobalInfo.CompanyInfo.Computer.Id };

                return (await _context.ExecuteStoredProcedureAsync<string>(storeProcName, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        internal async Task<List<EmailTextModel>> EmailTextsAsync()
        {
            try
            {
                var storeProcName = "EmailText_Get";

                // An empty anonymous object is passed, so the procedure receives no parameters.
                var param = new { };

                return (await _context.ExecuteStoredProcedureAsync<EmailTextModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<EmailTextModel>();
            }
        }

        internal async Task<EmailTextModel> EmailTextAsync(int id)
        {
            try
            {
                var storeProcName = "EmailText_GetById";

                var param = new { Id = id };

                // Returns the email text with the given id, or the type default when no row
                // matches.
                return (await _context.ExecuteStoredProcedureAsync<EmailTextModel>(storeProcName, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new EmailTextModel();
            }
        }

        internal async Task<List<ItemKitchenPrinterModel>> KitchenPrinterOrderItemsAsync(int orderId)
        {
            try
            {
                var storeProcName = "ItemKitchenPrinter_GetOrderItems";
                var param = new { OrderId = orderId };

                // Lists the printer lines for an order.
                return (await _context.ExecuteStoredProcedureAsync<ItemKitchenPrinterModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<ItemKitchenPrinterModel>();
            }
        }

        internal async Task<List<ItemKitchenPrinterModel>> KitchenPrinterInvoiceItemsAsync(int invoiceId)
        {
            try
            {
                var storeProcName = "ItemKitchenPrinter_GetInvoiceItems";
                var param = new { InvoiceId = invoiceId };

                // Invoice counterpart of the order query above, keyed by InvoiceId.
                return (await _context.ExecuteStoredProcedureAsync<ItemKitchenPrinterModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<ItemKitchenPrinterModel>();
            }
        }

        internal async Task<List<LogModel>> LogByClassNameAndDataIdAsync(string className, long dataId)
        {
            try
            {
                var storeProcName = "Log_GetByClassNameAndDataId";

                var param = new { ClassName = className, DataId = dataId };

                // Loads log rows by class name and data id together, e.g. all entries written for
                // one record of one class.
                return (await _context.ExecuteStoredProcedureAsync<LogModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<LogModel>();
            }
        }

        internal async Task<List<RestaurantTableModel>> RestaurantTableAsync()
        {
            try
            {
                var storeProcName = "RestaurantTable_Get";

                // Returns the stored table definitions, while the next method returns their
                // current status.
                return (await _context.ExecuteStoredProcedureAsync<RestaurantTableModel>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<RestaurantTableModel>();
            }
        }

        internal async Task<List<TableDto>> RestaurantTableStatusAsync()
        {
            try
            {
                var storeProcName = "RestaurantTable_GetStatus";

                return (await _context.ExecuteStoredProcedureAsync<TableDto>(storeProcName).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<TableDto>();
            }
        }

        /// <summary>
        /// Returns the sale lines currently held for the named table.
        /// </summary>
        internal async Task<List<SaleLineModel>> RestaurantTableByTableNameAsync(string tableName)
        {
            try
            {
                var storeProcName = "RestaurantTable_GetByTableName";

                var param = new { TableName = tableName };

                return (await _context.ExecuteStoredProcedureAsync<SaleLineModel>(storeProcName, param).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<SaleLineModel>();
            }
        }

        public async Task<List<OrderLineModel>> KitchenDisplayOrderLinesAsync(int headerId)
        {
            try
            {
                // Header id and current computer id are both written into the EXEC text, so the
                // lines returned are limited to this terminal's display.
                var sql = $@"EXEC KitchenDisplay_GetOrderLines @HeaderId={headerId}, @ComputerId={GlobalInfo.ComputerId}";
                // A null result becomes an empty list.
                return (await _context.ExecuteQueryAsync<OrderLineModel>(sql).ConfigureAwait(false))?.ToList() ?? new List<OrderLineModel>();
            }
            catch (Exception ex)
            {
                return new List<OrderLineModel>();
            }
        }


        internal async Task<TerminalTransactionModel> TerminalTransactionLastAsync()
        {
            try
            {
                var sql = $@"TerminalTransaction_GetLast";

                var param = new { ComputerId = GlobalInfo.ComputerId };

                // Returns the newest terminal transaction for the current computer, or the type
                // default when there is none.
                return (await _context.ExecuteStoredProcedureAsync<TerminalTransactionModel>(sql, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new TerminalTransactionModel();
            }
        }

        internal async Task<bool> TerminalTransactionIsTransactionIdSoldAsync(string transactionId)
        {
            try
            {
                var sql = $@"TerminalTransaction_IsTransactionIdSold";

                var param = new { TransactionId = transactionId };

                // No rows gives false, but an error gives true, so a failed check treats the
                // transaction id as already sold rather than as unsold.
                return (await _context.ExecuteStoredProcedureAsync<bool>(sql, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return true;
            }
        }

        internal async Task<ItemKitchenQueueModel> ItemKitchenQueueNextLevelAsync(int orderId)
        {
            try
            {
                var sql = $@"ItemKitchenQueue_GetNextLevel";

                var param = new { OrderId = orderId };

                // Returns the next kitchen queue level for the order, or the type default when no
                // row comes back.
                return (await _context.ExecuteStoredProcedureAsync<ItemKitchenQueueModel>(sql, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new ItemKitchenQueueModel();
            }
        }

        internal async Task<List<IdAndNameModel>> CashMachineAsync()
        {
            try
            {
                var sql = $@"CashMachine_Get";

                // null is passed explicitly as the parameter object.
                return (await _context.ExecuteStoredProcedureAsync<IdAndNameModel>(sql, null).ConfigureAwait(false)).ToList();
            }
            catch (Exception ex)
            {
                return new List<IdAndNameModel>();
            }
        }

        internal async Task<CashDroModel> ComputerCashMachineAsync()
        {
            try
            {
                var sql = $@"ComputerCashMachine_GetByComputerId";

                var param = new { ComputerId = GlobalInfo.ComputerId };

                // Loads the cash machine linked to the current computer.
                return (await _context.ExecuteStoredProcedureAsync<CashDroModel>(sql, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new CashDroModel();
            }
        }

        internal async Task<SaleHeaderCashMachineModel> SaleHeaderCashMachineByComputerIdAsync()
        {
            try
            {
                var sql = $@"SaleHeaderCashMachine_GetByComputerId";

                var param = new { ComputerId = GlobalInfo.ComputerId };

                // Returns the first cash machine sale header row for the current computer; errors
                // return a new SaleHeaderCashMachineModel.
                return (await _context.ExecuteStoredProcedureAsync<SaleHeaderCashMachineModel>(sql, param).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new SaleHeaderCashMachineModel();
            }
        }
    }
}
