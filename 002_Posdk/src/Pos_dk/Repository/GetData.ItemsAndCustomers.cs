/*
 * Item, offer, customer, supplier, touch-screen and online-order lookups, all using the _context
 * that GetData's constructor sets in the other part of this partial class. Two calling styles are
 * mixed. ExecuteStoredProcedureAsync takes a parameter dictionary or an anonymous object, while
 * ExecuteQueryAsync takes an EXEC string with text embedded as an N'...' literal after quote
 * handling. Several list readers keep the result only when the query returns a List<T>, copying it
 * with a spread; anything else becomes an empty list. Most errors are swallowed, many after
 * showing a MessageBox, but ItemFoundLollipop30DaysAsync, ItemGetBarcodeCountAsync and
 * SupplierByNameAsync let them reach the caller.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Item;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Pos_dk.Repository
{
    public partial class GetData
    {
        #region VAREOVERSIGT

        /// <summary>
        /// Full item search through named parameters, so no quote handling is needed. Null filters
        /// become 0, a null search text becomes an empty string, and showQuantity is passed as a
        /// bool.
        /// </summary>
        public async Task<List<ItemModel>> VarelagerFilterAsync(string input, int? groupId = 0, int? producerId = 0, int? categoryId = 0, bool showQuantity = false)
        {
            try
            {
                string sproc = "Varelager_AllColumns_Filter";
                var parameters = new Dictionary<string, object>
                        {
                            {"@GroupId", groupId ?? 0},
                            {"@ProducerId", producerId ?? 0},
                            {"@CategoryId", categoryId ?? 0},
                            {"@Input", input ?? ""},
                            {"@ShowQuantity", showQuantity }
                        };
                var items = await _context.ExecuteStoredProcedureAsync<ItemModel>(sproc, parameters).ConfigureAwait(false);
                return items?.ToList() ?? new List<ItemModel>();
            }
            catch (Exception ex)
            {
                // The MessageBox is shown inside the catch, so a failed search interrupts the user
                // before the empty list is returned.
                MessageBox.Show(ex.Message);
                return new List<ItemModel>();
            }
        }
        /// <summary>
        /// Returns every item the procedure matches on barcode or item number, not just the first
        /// one. A null input is sent as an empty string.
        /// </summary>
        public async Task<List<ItemModel>> ItemByBarcodeOrItemNoAsync(string input)
        {
            try
            {
                string sproc = "Item_FilterByBarcodeAndItemNo";
                var parameters = new Dictionary<string, object>
                        {
                            {"@Input", input ?? ""}
                        };
                var items = await _context.ExecuteStoredProcedureAsync<ItemModel>(sproc, parameters).ConfigureAwait(false);
                return items?.ToList() ?? new List<ItemModel>();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new List<ItemModel>();
            }
        }
        public async Task<List<OfferModel>> VarelagerOfferAsync(string input, string offerId)
        {
            try
            {
                // Any offerId that does not parse as an integer, including null or empty, is
                // replaced by the bare word NULL so the statement stays valid. For example, "12"
                // is sent as 12 and "abc" as NULL.
                if (!int.TryParse(offerId, out _))
                    offerId = "NULL";
                // Doubling quotes keeps the search text inside the N'...' literal.
                input = input?.Replace("'", "''");
                var query = "EXEC Offer_Get @SearchInout=N'" + input + "', @OfferId=" + offerId + " ";
                // Only a List<OfferModel> result is copied into the returned list. Null or any
                // other sequence type gives an empty list.
                return await _context.ExecuteQueryAsync<OfferModel>(query).ConfigureAwait(false) is List<OfferModel> o ? [.. o] : new List<OfferModel>();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new List<OfferModel>();
            }
        }
        #endregion
        #region FAKTURA
        /// <summary>
        /// Reads all items, following the same List-only copy rule as VarelagerOfferAsync.
        /// </summary>
        public async Task<List<ItemModel>> ItemsAsync()
        {
            try
            {
                var query = "EXEC Item_Get ";
                return (await _context.ExecuteQueryAsync<ItemModel>(query).ConfigureAwait(false)) is List<ItemModel> item ? [.. item] : new List<ItemModel>();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new List<ItemModel>();
            }
        }
        /// <summary>
        /// Passes its parameter as an anonymous object instead of a dictionary. The first row is
        /// returned, or an empty ItemModel.
        /// </summary>
        public async Task<ItemModel> ItemByIdAsync(int id)
        {
            try
            {
                string sproc = "Item_GetById";
                var parameters = new { Id = id };
                var items = await _context.ExecuteStoredProcedureAsync<ItemModel>(sproc, parameters).ConfigureAwait(false);
                return items?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new ItemModel();
            }
        }
        /// <summary>
        /// The item when it has been found (transferred) within the last 30 days, else an empty item
        /// (Id 0). Used by the sale view when the computer has UseTransferControl.
        /// </summary>
        public async Task<ItemModel> ItemFoundLollipop30DaysAsync(int id)
        {
            // There is no try/catch here, so database errors reach the caller, unlike in
            // ItemByIdAsync.
            string sproc = "Item_FoundLollipop30Days";
            var parameters = new { Id = id };
            var items = await _context.ExecuteStoredProcedureAsync<ItemModel>(sproc, parameters).ConfigureAwait(false);
            return items?.FirstOrDefault() ?? new ItemModel();
        }
        /// <summary>
        /// Looks an item up by a free-form input string. Errors return an empty item quietly,
        /// without a message box.
        /// </summary>
        public async Task<ItemModel> ItemByIdentityAsync(string input)
        {
            try
            {
                input = input?.Replace("'", "''");
                string sproc = "EXEC Item_GetByIdentity @Input=N'" + input + "'";
                var result = await _context.ExecuteQueryAsync<ItemModel>(sproc).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception)
            {
                return new ItemModel();
            }
        }
        /// <summary>
        /// Counts the procedure's result for this barcode, barcode type and item id. An empty
        /// result gives 0, and errors are rethrown to the caller.
        /// </summary>
        public async Task<int> ItemGetBarcodeCountAsync(string barcode, int barcodeTypeId, int itemId)
        {
            try
            {
                barcode = barcode?.Replace("'", "''");
                // The barcode is sent as a Unicode literal with quotes doubled, while the two ids
                // are written as plain numbers.
                var query = $"EXEC Item_GetBarcodeCount @Barcode=N'{barcode}', @BarcodeTypeId={barcodeTypeId}, @ItemId={itemId} ";
                return (await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns only the first row Item_GetByPartOfModelNo yields, even when it yields several.
        /// </summary>
        public async Task<ItemModel> ItemByPartOfModelNoAsync(string input)
        {
            try
            {
                input = input?.Replace("'", "''");
                string sproc = "EXEC Item_GetByPartOfModelNo @Input=N'" + input + "'";
                var result = await _context.ExecuteQueryAsync<ItemModel>(sproc).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new ItemModel();
            }
        }
        /// <summary>
        /// A gift card for sale is read into an ItemModel, and only its first row is kept.
        /// </summary>
        public async Task<ItemModel> ItemGiftCardAsync(string input)
        {
            try
            {
                input = input?.Replace("'", "''");
                string sproc = "EXEC GiftCard_GetForSale @Input=N'" + input + "'";
                var result = await _context.ExecuteQueryAsync<ItemModel>(sproc).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new ItemModel();
            }
        }
        /// <summary>
        /// Returns the procedure's first boolean result for the invoice. No row gives false, and so
        /// does an error, after a message box.
        /// </summary>
        public async Task<bool> GiftCardRefundValidationAsync(int invoiceId)
        {
            try
            {
                var query = $"EXEC GiftCard_RefundValidation @InvoiceId={invoiceId} ";
                return (await _context.ExecuteQueryAsync<bool>(query).ConfigureAwait(false))?.FirstOrDefault() ?? false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sends the passage as quoted text without the N prefix. Row and column go through the
        /// context's GetNumberValue as strings.
        /// </summary>
        public async Task<ItemModel> ItemCheckLocationAsync(int id, string passage, int? row, int? column)
        {
            try
            {
                passage = passage?.Replace("'", "''");
                // row?.ToString() hands GetNumberValue a null string when no row is given, and the
                // same holds for column.
                var query = $"EXEC Item_CheckLocation @Id={id}, @Passage='{passage}', @Row={_context.GetNumberValue(row?.ToString())}, @Column={_context.GetNumberValue(column?.ToString())} ";
                return (await _context.ExecuteQueryAsync<ItemModel>(query).ConfigureAwait(false))?.FirstOrDefault() ?? new ItemModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new ItemModel();
            }
        }
        /// <summary>
        /// Reads the colors for one item, under the List-only copy rule.
        /// </summary>
        public async Task<List<ItemColorModel>> ItemColorAsync(int itemId)
        {
            try
            {
                var query = $"EXEC Item_GetColors @ItemId={itemId} ";
                return (await _context.ExecuteQueryAsync<ItemColorModel>(query).ConfigureAwait(false)) is List<ItemColorModel> ic ? [.. ic] : new List<ItemColorModel>();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new List<ItemColorModel>();
            }
        }
        /// <summary>
        /// Loads an offer and, only when one is found, its schedules and tiers through
        /// OfferScheduleAsync and OfferTierAsync.
        /// </summary>
        public async Task<OfferModel> OfferByIdAsync(int id)
        {
            try
            {
                var query = $"EXEC Offer_GetById @Id={id} ";
                var result = await _context.ExecuteQueryAsync<OfferModel>(query).ConfigureAwait(false);
                var offer = result?.FirstOrDefault() ?? new OfferModel();
                // Id is nullable, so an empty OfferModel from a missing row fails the > 0 test and
                // is returned without the two extra queries.
                if (offer.Id > 0)
                {
                    // Get schedules
                    var schedules = await OfferScheduleAsync(offer.Id.Value);
                    // A null result becomes an empty list, so a found offer never has Schedules
                    // left null; Tiers below follows the same rule.
                    offer.Schedules = schedules?.ToList() ?? new List<OfferScheduleModel>();

                    // Get tiers
                    var tiers = await OfferTierAsync(offer.Id.Value);
                    offer.Tiers = tiers?.ToList() ?? new List<OfferTierModel>();
                }
                return offer;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return new OfferModel();
            }
        }
        /// <summary>
        /// Reads the touch lines under one header. Errors give an empty list without a message.
        /// </summary>
        public async Task<List<TouchLineModel>> TouchlinesByHeaderIdAsync(int touchHeaderId)
        {
            try
            {
                var query = $"EXEC Touchline_GetByHeaderId @TouchHeaderId={touchHeaderId} ";
                return (await _context.ExecuteQueryAsync<TouchLineModel>(query).ConfigureAwait(false)) is List<TouchLineModel> tl ? [.. tl] : new List<TouchLineModel>();
            }
            catch (Exception)
            {
                return new List<TouchLineModel>();
            }
        }
        /// <summary>
        /// Customer lookup from one free-text input. Only the first match is returned, and errors
        /// give an empty model.
        /// </summary>
        public async Task<CustomerModel> CustomerAsync(string input)
        {
            try
            {
                input = input?.Replace("'", "''");
                var query = "EXEC Customer_GetByCustomerIdKortTlf @Input=N'" + input + "' ";
                var result = await _context.ExecuteQueryAsync<CustomerModel>(query).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new CustomerModel();
            }
            catch (Exception)
            {
                return new CustomerModel();
            }
        }
        /// <summary>
        /// Reads a customer by numeric id, written unquoted.
        /// </summary>
        public async Task<CustomerModel> CustomerByIdAsync(int id)
        {
            try
            {
                var query = $"EXEC Customer_GetById @Id={id} ";
                var result = await _context.ExecuteQueryAsync<CustomerModel>(query).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new CustomerModel();
            }
            catch (Exception)
            {
                return new CustomerModel();
            }
        }
        /// <summary>
        /// Reads the customer for a table name, sent as a Unicode literal with quotes doubled.
        /// </summary>
        public async Task<CustomerModel> CustomerByTableNameAsync(string name)
        {
            try
            {
                name = name?.Replace("'", "''");
                var query = "EXEC Customer_GetTableName @Name=N'" + name + "' ";
                var result = await _context.ExecuteQueryAsync<CustomerModel>(query).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new CustomerModel();
            }
            catch (Exception)
            {
                return new CustomerModel();
            }
        }
        /// <summary>
        /// Parameterless overload of CustomersAsync that returns all customers.
        /// </summary>
        public async Task<List<CustomerModel>> CustomersAsync()
        {
            try
            {
                var query = "EXEC Customer_Get ";
                return (await _context.ExecuteQueryAsync<CustomerModel>(query).ConfigureAwait(false)) is List<CustomerModel> c ? [.. c] : new List<CustomerModel>();
            }
            catch (Exception)
            {
                return new List<CustomerModel>();
            }
        }
        public async Task<List<SupplierModel>> SuppliersAsync(string search)
        {
            try
            {
                // Single quotes are stripped here rather than doubled, so "O'Neil" is sent as
                // "ONeil".
                search = search?.Replace("'", "");
                var query = "EXEC Supplier_SearchList @Input=N'" + search + "' ";
                return (await _context.ExecuteQueryAsync<SupplierModel>(query).ConfigureAwait(false)) is List<SupplierModel> s ? [.. s] : new List<SupplierModel>();
            }
            catch (Exception)
            {
                return new List<SupplierModel>();
            }
        }
        /// <summary>
        /// Strips quotes the same way. Unlike SuppliersAsync, errors are rethrown.
        /// </summary>
        public async Task<SupplierModel> SupplierByNameAsync(string name)
        {
            try
            {
                name = name?.Replace("'", "");
                var query = "EXEC Supplier_IsNameExists @Input=N'" + name + "' ";
                var result = await _context.ExecuteQueryAsync<SupplierModel>(query).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new SupplierModel();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the dates TaxXml_PeriodStartDates yields between two dates. Entries are nullable
        /// DateTime values.
        /// </summary>
        public async Task<List<DateTime?>> TaxXmlPeriodStartDatesAsync(DateTime from, DateTime to)
        {
            try
            {
                var query = "EXEC TaxXml_PeriodStartDates @StartDate=" + _context.GetDatabaseDateFormat(from) + ", @EndDate=" + _context.GetDatabaseDateFormat(to) + " ";
                return (await _context.ExecuteQueryAsync<DateTime?>(query).ConfigureAwait(false)) is List<DateTime?> s ? [.. s] : new List<DateTime?>();
            }
            catch (Exception)
            {
                return new List<DateTime?>();
            }
        }
        /// <summary>
        /// Same as TaxXmlPeriodStartDatesAsync but reads the close dates.
        /// </summary>
        public async Task<List<DateTime?>> TaxXmlPeriodCloseDatesAsync(DateTime from, DateTime to)
        {
            try
            {
                var query = "EXEC TaxXml_PeriodCloseDates @StartDate=" + _context.GetDatabaseDateFormat(from) + ", @EndDate=" + _context.GetDatabaseDateFormat(to) + " ";
                return (await _context.ExecuteQueryAsync<DateTime?>(query).ConfigureAwait(false)) is List<DateTime?> s ? [.. s] : new List<DateTime?>();
            }
            catch (Exception)
            {
                return new List<DateTime?>();
            }
        }
        /// <summary>
        /// With the default empty input the statement sends N''.
        /// </summary>
        public async Task<List<TouchHeaderModel>> TouchHeaderSearchAsync(string input = "")
        {
            try
            {
                input = input?.Replace("'", "''");
                var query = "EXEC TouchHeader_Search @Input=N'" + input + "' ";
                return (await _context.ExecuteQueryAsync<TouchHeaderModel>(query).ConfigureAwait(false)) is List<TouchHeaderModel> th ? [.. th] : new List<TouchHeaderModel>();
            }
            catch (Exception)
            {
                return new List<TouchHeaderModel>();
            }
        }
        /// <summary>
        /// Customer search that also attaches price levels. Every customer gets the full
        /// PriceLevels list, plus a SelectedPriceLevel whose Id equals the customer's PriceLevel,
        /// or null when none matches.
        /// </summary>
        public async Task<List<CustomerModel>> CustomersAsync(string input, List<PriceLevelModel> PriceLevels)
        {
            try
            {
                input = input?.Replace("'", "''");
                var query = "EXEC Customer_SearchList @Input=N'" + input + "' ";
                var c = await _context.ExecuteQueryAsync<CustomerModel>(query).ConfigureAwait(false);
                // When either the query result or PriceLevels is null, the customers are returned
                // without price levels.
                if (c != null && PriceLevels != null)
                {
                    c.Update(x => { x.PriceLevels = PriceLevels; });
                    c.Update(cu =>
                    {
                        // For example, with levels of Id 1, 2 and 3, a customer with PriceLevel 2
                        // gets the level with Id 2, while PriceLevel 5 leaves SelectedPriceLevel
                        // null.
                        cu.SelectedPriceLevel = PriceLevels.FirstOrDefault(x => x.Id == cu.PriceLevel);
                    });
                }
                return c?.ToList() ?? new List<CustomerModel>();
            }
            catch (Exception)
            {
                return new List<CustomerModel>();
            }
        }
        /// <summary>
        /// This overload returns plain strings from Customer_Search, passing the input as a named
        /// parameter with null sent as an empty string.
        /// </summary>
        public async Task<List<string>> CustomersAsync(string input)
        {
            try
            {
                string sproc = "Customer_Search";
                var parameters = new Dictionary<string, object>
                        {
                            {"@Input", input ?? ""},
                        };
                var items = await _context.ExecuteStoredProcedureAsync<string>(sproc, parameters).ConfigureAwait(false);
                return items?.ToList() ?? new List<string>();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// Reads a SaleHeaderModel for the current computer, GlobalInfo.ComputerId. No row or an
        /// error gives an empty model.
        /// </summary>
        public async Task<SaleHeaderModel> LinesNotPrintedCountAsync()
        {
            try
            {
                var query = $"EXEC BilagHeader_LinesNotPrintedCoun @ComputerId={GlobalInfo.ComputerId} ";
                return (await _context.ExecuteQueryAsync<SaleHeaderModel>(query).ConfigureAwait(false))?.FirstOrDefault() ?? new SaleHeaderModel();
            }
            catch (Exception)
            {
                return new SaleHeaderModel();
            }
        }
        /// <summary>
        /// Reads the online order headers, under the List-only copy rule.
        /// </summary>
        public async Task<List<OrderHeaderModel>> OnlineOrderHeaderAsync()
        {
            try
            {
                var query = "EXEC ImmediateBilagHeader_OnlineOrder_Get";
                return (await _context.ExecuteQueryAsync<OrderHeaderModel>(query).ConfigureAwait(false)) is List<OrderHeaderModel> o ? [.. o] : new List<OrderHeaderModel>();
            }
            catch (Exception)
            {
                return new List<OrderHeaderModel>();
            }
        }
        /// <summary>
        /// Reads the lines of one online order header, filtered also by the current computer's
        /// GlobalInfo.ComputerId.
        /// </summary>
        public async Task<List<OrderLineModel>> OnlineOrderLinesAsync(int headerId)
        {
            try
            {
                var query = $"EXEC ImmediateBilagLine_OnlineOrder_Get @HeaderId={headerId}, @ComputerId={GlobalInfo.ComputerId}";
                return (await _context.ExecuteQueryAsync<OrderLineModel>(query).ConfigureAwait(false)) is List<OrderLineModel> o ? [.. o] : new List<OrderLineModel>();
            }
            catch (Exception)
            {
                return new List<OrderLineModel>();
            }
        }

        #endregion
    }
}
