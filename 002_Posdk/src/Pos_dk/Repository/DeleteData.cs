/*
 * Deletes point-of-sale records (touch lines, items and their images, colors and links, purchases,
 * accounts, kitchen, table and container data) by running one named database procedure per method
 * through a single data context. Early methods build an EXEC string with the key inlined, while
 * later ones pass the procedure name plus an anonymous object or dictionary of parameters. Each
 * method catches every exception and turns it into a sentinel result instead of letting it reach
 * the caller. The sentinel differs by group: false for the bool methods, -1 for most older int
 * methods, and 0 for the stored-procedure-with-parameters methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Pos_dk.Helper;

namespace Pos_dk.Repository
{
    public class DeleteData
    {
        /// <summary>
        /// Set once in the constructor and read by every method, so all deletes from one DeleteData
        /// instance go through the same context object.
        /// </summary>
        private readonly IxbenixDataContext _context;
        public DeleteData()
        {
            // The context comes from the singleton at construction time, so a DeleteData created
            // before that singleton can supply a context will not pick one up later.
            _context = IxbenixDataContextSingleton.Instance.GetContext();
        }
        /// <summary>
        /// Returns true whenever the call completes without throwing, because the query's bool
        /// result is awaited but discarded; false means only that an exception occurred, not that
        /// nothing was deleted.
        /// </summary>
        public async Task<bool> TouchLineByItemIdAsync(int itemId)
        {
            try
            {

                // The integer is formatted straight into the EXEC text, so itemId 42 produces
                // "EXEC Touchline_Delete @ItemId=42".
                var queryString = $"EXEC Touchline_Delete @ItemId={itemId}";
                // ConfigureAwait(false) lets the rest of the method continue off the caller's
                // synchronization context, which is safe here because nothing after the await
                // touches UI state.
                await _context.ExecuteQueryAsync<bool>(queryString).ConfigureAwait(false);
                return true;
            }
            catch (Exception _)
            {
                return false;
            }
        }
        /// <summary>
        /// Same true-or-false convention as TouchLineByItemIdAsync, but it keys on the row's own Id
        /// rather than on the item id.
        /// </summary>
        public async Task<bool> TouchLineByIdAsync(int id)
        {
            try
            {

                var queryString = $"EXEC Touchline_DeleteById @Id={id}";
                await _context.ExecuteQueryAsync<bool>(queryString).ConfigureAwait(false);
                return true;
            }
            catch (Exception _)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true after the procedure runs for the given header id; any exception gives
        /// false.
        /// </summary>
        public async Task<bool> ImmediateBilagAsync(int headerId)
        {
            try
            {

                var queryString = $"EXEC ImmediateBilag_Delete @HeaderId={headerId}";
                await _context.ExecuteQueryAsync<bool>(queryString).ConfigureAwait(false);
                return true;
            }
            catch (Exception _)
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike the EXEC-string methods, the table name travels as a named parameter object
        /// instead of being spliced into the command text.
        /// </summary>
        public async Task<int> TableByTableNameAsync(string tableName)
        {
            try
            {

                var queryString = "Tables_DeleteByTableName";
                var parameters = new
                {
                    TableName = tableName
                };
                var txtList = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters).ConfigureAwait(false);
                // FirstOrDefault yields the first int the procedure returns, or 0 when it returns
                // no rows; a null list makes FirstOrDefault throw, and the catch below turns that
                // into -1.
                return txtList.FirstOrDefault();
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Uses the same bool convention as the Touchline methods: true on any completed call,
        /// false on exception.
        /// </summary>
        public async Task<bool> VareGruppeAsync(int id)
        {
            try
            {

                var queryString = $"EXEC VareGruppe_Delete @Id={id}";
                await _context.ExecuteQueryAsync<bool>(queryString).ConfigureAwait(false);
                return true;
            }
            catch (Exception _)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the procedure's first int result, or -1 on failure, so callers can tell a failed
        /// call from a procedure that reported 0.
        /// </summary>
        public async Task<int> CategoryAsync(int id)
        {
            try
            {

                var queryString = $"EXEC Category_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                // The null-conditional makes the expression int?: a null list gives -1, an empty
                // list gives 0, and rows 3 and 5 give 3.
                return txtList?.FirstOrDefault()??- 1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Same -1/0/first-value result rules as CategoryAsync, applied to a touch header id.
        /// </summary>
        public async Task<int> TouchHeaderAsync(int id)
        {
            try
            {

                var queryString = $"EXEC TouchHeader_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Keys on the item id, so the procedure is given every image tied to that item rather than
        /// one image row; compare ItemImageByIdAsync near the end.
        /// </summary>
        public async Task<int> ItemImageAsync(int itemId)
        {
            try
            {

                var queryString = $"EXEC ItemImage_DeleteByItemId @ItemId={itemId}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Item-scoped counterpart of ItemColorByIdAsync, returning the first int, 0 for no rows,
        /// or -1 on null or exception.
        /// </summary>
        public async Task<int> ItemColorAsync(int itemId)
        {
            try
            {

                var queryString = $"EXEC ItemColor_DeleteByItemId @ItemId={itemId}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        public async Task<int> ItemColorByIdAsync(int id)
        {
            try
            {

                var queryString = $"EXEC ItemColor_DeleteById @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Follows the same -1 on null or exception and 0 on no rows pattern as the methods above.
        /// </summary>
        public async Task<int> ProducerAsync(int id)
        {
            try
            {

                var queryString = $"EXEC Producer_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Keys on the header id, so it targets purchase lines by their header; PurchaseHeaderAsync
        /// below takes the header's own id.
        /// </summary>
        public async Task<int> PurchaseLinesAsync(int headerId)
        {
            try
            {

                var queryString = $"EXEC PurchaseLine_Delete @HeaderId={headerId}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        public async Task<int> PurchaseHeaderAsync(int id)
        {
            try
            {

                var queryString = $"EXEC PurchaseHeader_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Same result rules as the other single-id int methods in this block.
        /// </summary>
        public async Task<int> AccountAsync(int id)
        {
            try
            {

                var queryString = $"EXEC Account_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        public async Task<int> ItemAsync(int id)
        {
            try
            {

                var queryString = $"EXEC Item_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Has no null-conditional on the result, so a null list reaches FirstOrDefault, which
        /// throws, and the catch still maps it to -1; an empty list gives 0.
        /// </summary>
        public async Task<int> ItemNutritionalFactAsync(int itemId)
        {
            try
            {

                var queryString = $"EXEC Item_NutritionalFact_Delete  @ItemId ={itemId}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList.FirstOrDefault();
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Returns the procedure's first int, or -1 on null or exception.
        /// </summary>
        public async Task<int> GiftCardAsync(int id)
        {
            try
            {

                var queryString = $"EXEC GiftCard_Delete @Id={id}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// Keys on the parent id; ItemParentChildByIdAsync near the end takes a single row id
        /// instead.
        /// </summary>
        public async Task<int> ItemParentChildAsync(int parentId)
        {
            try
            {

                var queryString = $"EXEC ItemParentChild_Delete @ParentId={parentId}";
                var txtList = await _context.ExecuteQueryAsync<int>(queryString).ConfigureAwait(false);
                return txtList?.FirstOrDefault() ?? -1;
            }
            catch (Exception _)
            {
                return -1;
            }
        }
        /// <summary>
        /// From here on the failure sentinel is 0, so an exception and an empty result set look the
        /// same to the caller.
        /// </summary>
        public async Task<int> ItemKitchenDisplayAsync(int itemId)
        {
            try
            {
              

                var queryString = "ItemKitchenDisplay_Delete";
                // The shorthand new { itemId } names the property "itemId" in lowercase, so the
                // parameter name comes straight from the local variable's name.
                var parameters = new
                {
                    itemId
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same shape as ItemKitchenDisplayAsync: an item-id parameter object and the first int
        /// result, or 0 for no rows or an exception.
        /// </summary>
        public async Task<int> ItemKitchenPrinterAsync(int itemId)
        {
            try
            {
              

                var queryString = "ItemKitchenPrinter_Delete";
                var parameters = new
                {
                    itemId,
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Passes the id as property Id and returns the first int, with 0 covering both no rows and
        /// any exception.
        /// </summary>
        public async Task<int> SaleHeaderPaymentAsync(int id)
        {
            try
            {
                var queryString = "SaleHeaderPayment_Delete";
                var parameters = new
                {
                    Id = id
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Internal, so it is reachable only from this assembly; its result rules match
        /// SaleHeaderPaymentAsync.
        /// </summary>
        internal async Task<int> ItemPriceLabelAsync(int id)
        {
            try
            {
                var queryString = "ItemPriceLabel_Delete";
                var parameters = new
                {
                    Id = id
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends both the table name and GlobalInfo.ComputerId, read at call time, so the procedure
        /// gets this computer's id along with the name, and a change to that value between calls
        /// changes what is sent.
        /// </summary>
        internal async Task<int> TableAssignmentAsync(string tableName)
        {
            try
            {
                var queryString = "TableAssignment_Delete";
                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    TableName = tableName
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends the name under the property TabName, not TableName as TableAssignmentAsync does,
        /// so the parameter name here differs from the method argument pattern above.
        /// </summary>
        internal async Task<int> RestaurantTableAsync(string tabName)
        {
            try
            {
                var queryString = "RestaurantTable_Delete";
                var parameters = new
                {
                    TabName = tabName
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Keys on an order id and returns the first int, or 0 for no rows or an exception.
        /// </summary>
        internal async Task<int> ItemKitchenProgressAsync(int orderId)
        {
            try
            {
                var queryString = "ItemKitchenProgress_Delete";
                var parameters = new
                {
                    OrderId = orderId
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Result rules match the other internal methods: the first int, or 0 for no rows or an
        /// exception.
        /// </summary>
        internal async Task<int> AllergyProductWhitelistAsync(int id)
        {
            try
            {
                var queryString = "AllergyProductWhitelist_Delete";
                var parameters = new
                {
                    Id = id
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        internal async Task<int> AllergyProductAsync(int id)
        {
            try
            {
                var queryString = "AllergyProduct_Delete";
                var parameters = new
                {
                    Id = id
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Needs both keys, item and container, in one parameter object, so the procedure receives
        /// the pair together.
        /// </summary>
        internal async Task<int> ContainerItemAsync(int itemId, int containerId)
        {
            try
            {
                var queryString = "ContainerItem_Delete";
                var parameters = new
                {
                    ItemId = itemId,
                    ContainerId = containerId
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Switches to a dictionary whose key already carries the @ prefix, unlike the anonymous
        /// objects above, whose property names have none.
        /// </summary>
        public async Task<int> ItemContainerAsync(int id)
        {
            try
            {
                var queryString = "ItemContainer_Delete";
                var parameters = new Dictionary<string, object>
                {
                    {"@Id",id},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        public async Task<int> ContainerAsync(int id)
        {
            try
            {
                var queryString = "Container_Delete";
                var parameters = new Dictionary<string, object>
                {
                    {"@Id",id},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Passes item and header ids together, so a maintainer reordering the arguments must keep
        /// itemId first to match the signature.
        /// </summary>
        public async Task<int> TouchlineByHeaderIdAndItemIdAsync(int itemId, int touchHeaderId)
        {
            try
            {
                var queryString = "Touchline_DeleteByHeaderIdAndItemId";
                var parameters = new Dictionary<string, object>
                {
                    {"@ItemId",itemId},
                    {"@TouchHeaderId",touchHeaderId},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Like TableAssignmentAsync, includes GlobalInfo.ComputerId read at call time alongside
        /// the payment id.
        /// </summary>
        public async Task<int> ComputerPaymentAsync(int paymentId)
        {
            try
            {
                var queryString = "ComputerPayment_Delete";
                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    PaymentId = paymentId
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        public async Task<int> SaleActionButtonsAsync(int id)
        {
            try
            {
                var queryString = "SaleActionButtons_Delete";
                var parameters = new Dictionary<string, object>
                {
                    {"@Id", id},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Row-id counterpart of ItemNutritionalFactAsync, but it fails with 0 rather than -1
        /// because it follows the later convention.
        /// </summary>
        public async Task<int> ItemNutritionalFactByIdAsync(int id)
        {
            try
            {
                var queryString = "Item_NutritionalFact_DeleteById";
                var parameters = new Dictionary<string, object>()
                {
                    {"@Id",id},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Row-id counterpart of ItemParentChildAsync, likewise returning 0 rather than -1 on
        /// failure.
        /// </summary>
        public async Task<int> ItemParentChildByIdAsync(int id)
        {
            try
            {
                var queryString = "ItemParentChild_DeleteById";
                var parameters = new Dictionary<string, object>()
                {
                    {"@Id",id},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Takes a single image row id, unlike ItemImageAsync, and calls a differently named
        /// procedure, Item_Image_Delete, so renaming one of them does not affect the other.
        /// </summary>
        public async Task<int> ItemImageByIdAsync(int id)
        {
            try
            {
                var queryString = "Item_Image_Delete";
                var parameters = new Dictionary<string, object>()
                {
                    {"@Id",id},
                };
                var resultId = await _context.ExecuteStoredProcedureAsync<int>(queryString, parameters)
                    .ConfigureAwait(false);
                return resultId.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
    }
}
