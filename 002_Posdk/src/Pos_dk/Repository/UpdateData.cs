/*
 * Writes changes from the point-of-sale program to its SQL Server database, with one method per
 * kind of update, each going through a single data context that the constructor takes from a
 * singleton. Each method follows one of two paths. It either builds a complete EXEC statement as
 * text and runs it with ExecuteQueryAsync, or it passes a procedure name plus a parameter
 * dictionary or anonymous object to ExecuteStoredProcedureAsync. Many methods add a parameter only
 * when its argument is non-null, so a caller can change just the fields it passes. Every method
 * catches all exceptions and returns a fixed fallback instead: false, 0, -1 or a new model. Values
 * tied to the current workstation are read from GlobalInfo at call time, so GlobalInfo must be
 * filled before those methods run.
 */
using Caliburn.Micro;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.FlatPay;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Models.PosPlus;
using Pos_dk.Models.VexelPay;
using Pos_dk.Models.WordPress;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

namespace Pos_dk.Repository
{
    /// <summary>
    /// Holds no state besides the context, and no method here calls another, so each call can be
    /// made on its own in any order; ordering matters only where a method reads GlobalInfo, which
    /// the caller must have set.
    /// </summary>
    public class UpdateData
    {
        /// <summary>
        /// Every method of an instance runs its statement through this context; it is assigned once
        /// in the constructor and never replaced.
        /// </summary>
        private readonly IxbenixDataContext _context;

        /// <summary>
        /// The context is fetched while the object is being built, outside any try block. A failure
        /// inside GetContext therefore surfaces from the constructor instead of becoming one of the
        /// fallback values the methods return.
        /// </summary>
        public UpdateData()
        {
            _context = IxbenixDataContextSingleton.Instance.GetContext();
        }

        /// <summary>
        /// Builds the whole EXEC as text. id and qty are formatted straight in as integers, and
        /// amount is inserted only after going through GetNumberValue. The query result is thrown
        /// away, so true means only that no exception was raised; any failure, including a
        /// malformed statement, gives false.
        /// </summary>
        public async Task<bool> PengOptalingMoneyAsync(int id, int qty, decimal amount)
        {
            try
            {
                // decimal.ToString() follows the current culture, so 12.5 can reach GetNumberValue
                // as "12,5" or "12.5" depending on the machine's settings; whatever GetNumberValue
                // returns is placed after @amount= as it is.
                var sql = $"EXEC PengOptalingMoney_Update  @Id={id}, @Qty={qty}, @amount={_context.GetNumberValue(amount.ToString())} ";
                await _context.ExecuteQueryAsync<PengOptalingMoneyModel>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the parameterised path. A null text or language is replaced by an empty string, so
        /// the procedure receives '' for that field, not a null. True means the call did not throw;
        /// the procedure's own result is ignored.
        /// </summary>
        public async Task<bool> LanguageAsync(int id, string text, string language)
        {
            try
            {
                var sql = "Language_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@text", text ?? "");
                p.Add("@Language", language ?? "");

                await _context.ExecuteStoredProcedureAsync<bool>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Identifies the workstation by Environment.MachineName and places it inside N'...' so it
        /// goes as a Unicode string literal in the statement. Like the other bool methods, true
        /// only means no exception was raised.
        /// </summary>
        public async Task<bool> ComputerGotTrialAsync()
        {
            try
            {
                var sql = "EXEC Computer_Update_GotTrial  @ComputerName=N'" + Environment.MachineName + "' ";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the whole per-computer settings record in one call. Each listed model property is
        /// added whether or not it is null, so the procedure always receives the full set. A new
        /// setting needs its own Add with the parameter name the procedure uses. Dictionary.Add
        /// throws on a repeated key, so adding a name twice would land in the catch and make every
        /// save return false.
        /// </summary>
        public async Task<bool> ComputerAsync(ComputerModel model)
        {
            try
            {
                var sql = "Computer_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@PrinterNameA4", model.PrinterNameA4);
                p.Add("@PrinterKitchen", model.PrinterKitchen);
                p.Add("@PrinterNameSmall", model.PrinterNameSmall);
                p.Add("@AutoOpenCashDrowerForCash", model.AutoOpenCashDrowerForCash);
                p.Add("@AutoOpenCashDrowerForDankort", model.AutoOpenCashDrowerForDankort);
                p.Add("@SerialPortOfBlueTooth", model.SerialPortOfBlueTooth);
                p.Add("@SerialPortOfWeifgt", model.SerialPortOfWeifgt);
                p.Add("@SerialPortOfLED", model.SerialPortOfLED);
                p.Add("@WeightName", model.WeightName);
                p.Add("@ReceiptSize", model.ReceiptSize);
                p.Add("@type", model.Type);
                p.Add("@Tax", model.Tax);
                p.Add("@ReceiptFoder", model.ReceiptFoder);
                p.Add("@ShowCustomerDisplay", model.ShowCustomerDisplay);
                p.Add("@Omsatning", model.Omsatning);
                p.Add("@AutoPrintPos", model.AutoPrintPos);
                p.Add("@TerminalId", model.TerminalId);
                p.Add("@DataGridSize", model.DataGridSize);
                p.Add("@IsSAFT", model.IsSAFT);
                p.Add("@CashDrawerComPort", model.CashDrawerComPort);
                p.Add("@IsMobilePayIntegrated", model.IsMobilePayIntegrated);
                p.Add("@LabelPrinter", model.LabelPrinter);
                p.Add("@IsPosPlusActive", model.IsPosPlusActive);
                p.Add("@EnableResizeWindow", model.EnableResizeWindow);
                p.Add("@ShowTextInsteadOfIcon", model.ShowTextInsteadOfIcon);
                p.Add("@IsKitchenDisplayActive", model.IsKitchenDisplayActive);

                p.Add("@LabelHeight", model.LabelHeight);
                p.Add("@LabelWidth", model.LabelWidth);
                p.Add("@PrintOrderNo", model.PrintOrderNo);
                p.Add("@PrintAfterOrder", model.PrintAfterOrder);
                p.Add("@LabelMarginX", model.LabelMarginX);
                p.Add("@LabelMarginY", model.LabelMarginY);
                p.Add("@ThermalPrinterMarginX", model.ThermalPrinterMarginX);
                p.Add("@IsKitchenPrinterActive", model.IsKitchenPrinterActive);
                p.Add("@CashGuardSerialPort", model.CashGuardSerialPort);
                p.Add("@ScannerSerialPort", model.ScannerSerialPort);
                p.Add("@IsSignOutAfterEachSale", model.IsSignOutAfterEachSale);
                p.Add("@IsSignOutAfterEachOrder", model.IsSignOutAfterEachOrder);
                p.Add("@IsSignOutWhenClosingTable", model.IsSignOutWhenClosingTable);
                p.Add("@AutoSignOutInSeconds", model.AutoSignOutInSeconds);
                p.Add("@IsDarkTheme", model.IsDarkTheme);
                p.Add("@IsDescriptionReadOnly", model.IsDescriptionReadOnly);
                p.Add("@IsDisableBarcodePrint", model.IsDisableBarcodePrint);
                p.Add("@IsUpdateQuantityIfItemExists", model.IsUpdateQuantityIfItemExists);
                p.Add("@IsRestaurant", model.IsRestaurant);
                p.Add("@TouchLineWidth", model.TouchLineWidth);
                p.Add("@TouchLineHeight", model.TouchLineHeight);
                p.Add("@TouchLineMarginRight", model.TouchLineMarginRight);
                p.Add("@TouchLineMarginBottom", model.TouchLineMarginBottom);
                p.Add("@TouchHeaderWidth", model.TouchHeaderWidth);
                p.Add("@TouchHeaderHeight", model.TouchHeaderHeight);
                p.Add("@TouchHeaderMarginRight", model.TouchHeaderMarginRight);
                p.Add("@TouchHeaderMarginBottom", model.TouchHeaderMarginBottom);
                p.Add("@IsExtraItemsAlwaysVisible", model.IsExtraItemsAlwaysVisible);
                p.Add("@IsEnableEditItemInSaleWindow", model.IsEnableEditItemInSaleWindow);
                p.Add("@IsEnableMaximizeTouchItemView", model.IsEnableMaximizeTouchItemView);
                p.Add("@IsOpenTableViewWhenClosingTable", model.IsOpenTableViewWhenClosingTable);
                p.Add("@IsVerticalSwiping", model.IsVerticalSwiping);
                p.Add("@IsAddContainerNameToItemName", model.IsAddContainerNameToItemName);
                p.Add("@IsEnableTouchKeyboard", model.IsEnableTouchKeyboard);
                p.Add("@IsExpandContainers", model.IsExpandContainers);
                p.Add("@IsPrintDeletedItemInKitchen", model.IsPrintDeletedItemInKitchen);
                // StartAmount is the only value in this list that is converted to text and passed
                // through GetNumberValue; every other property is added with its own type as it
                // stands on the model.
                p.Add("@StartAmount", _context.GetNumberValue(model.StartAmount.ToString() ?? ""));
                p.Add("@IsAutoStartSaleInCashPayment", model.IsAutoStartSaleInCashPayment);
                p.Add("@IsAutoStartSaleInDigitalPayment", model.IsAutoStartSaleInDigitalPayment);
                p.Add("@IsPrintKitchenItemsSeparately", model.IsPrintKitchenItemsSeparately);
                p.Add("@AutoShutdownTime", model.AutoShutdownTime);
                p.Add("@ContainerWidth", model.ContainerWidth);
                p.Add("@ContainerHeight", model.ContainerHeight);
                p.Add("@ContainerButtonWidth", model.ContainerButtonWidth);
                p.Add("@ContainerButtonMinHeight", model.ContainerButtonMinHeight);
                p.Add("@MergeInvoiceLinesInPrint", model.MergeInvoiceLinesInPrint);
                // The result set is ignored; the bool returned reflects only whether the call
                // threw.
                await _context.ExecuteStoredProcedureAsync<bool>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a procedure that takes no parameters through a fixed EXEC string; true on
        /// completion, false on any exception.
        /// </summary>
        public async Task<bool> VarelagerUpdateDefaultItemAsync()
        {
            try
            {
                var sql = "EXEC Varelager_UpdateDefaultItem ";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Model-based overload. It calls the same Touchline_Update procedure as the
        /// parameter-based TouchLineAsync further down, but it always sends Id, Name (empty string
        /// for null) and TouchHeaderId. Image, RemoveImage and IsVisible are sent only when the
        /// model sets them. It returns true or false, where the other overload returns the
        /// procedure's first int.
        /// </summary>
        public async Task<bool> TouchLineAsync(TouchLineModel model)
        {
            try
            {
                var sql = "Touchline_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@Name", model.Name ?? "");

                // An image is sent only when present, so an update that carries no new image
                // leaves that parameter out rather than sending a null.
                if (model.Image is not null)
                    p.Add("@Image", model.Image);

                // RemoveImage and Show are nullable; .Value unwraps them so the parameter holds a
                // plain bool, and Show is sent under the name @IsVisible.
                if (model.RemoveImage != null)
                    p.Add("@RemoveImage", model.RemoveImage.Value);

                if (model.Show != null)
                    p.Add("@IsVisible", model.Show.Value);

                // Sent unconditionally here, unlike in the other overload, so a model with the
                // default TouchHeaderId sends that default value.
                p.Add("@TouchHeaderId", model.TouchHeaderId);

                await _context.ExecuteStoredProcedureAsync<bool>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> CustomerAsync(CustomerModel model)
        {
            try
            {
                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@CustomerID", model.CustomerId);

                if (model.Name != null)
                    p.Add("@Name", model.Name);

                if (model.Address != null)
                    p.Add("@Address", model.Address);

                if (model.City != null)
                    p.Add("@City", model.City);

                if (model.PostalCode != null)
                    p.Add("@PostalCode", model.PostalCode);

                if (model.PhoneNo != null)
                    p.Add("@Tlf", model.PhoneNo);

                if (model.PersonalId != null)
                    p.Add("@CVR", model.PersonalId);

                if (model.WebSite != null)
                    p.Add("@Website", model.WebSite);

                if (model.Comment != null)
                    p.Add("@Comments", model.Comment);

                if (model.Email != null)
                    p.Add("@Email", model.Email);

                // MaxCredit takes the same text route as amounts elsewhere in this class:
                // ToString, then GetNumberValue, so the culture's decimal separator is part of the
                // text that GetNumberValue receives.
                p.Add("@MaxKredit", _context.GetNumberValue(model.MaxCredit.ToString()));

                if (model.CardId != null)
                    p.Add("@KortId", model.CardId);

                if (model.PasswordValue != null)
                    p.Add("@WebPassword", model.PasswordValue);

                p.Add("@PriceLevel", model.PriceLevel);

                // Only a set IsActive is added; boxing a nullable that has a value stores the
                // underlying bool, so the parameter carries true or false.
                if (model.IsActive.HasValue)
                    p.Add("@IsActive", model.IsActive);

                var sql = "Customer_Update";
                // Typed as int, but the result is discarded; success means only that no exception
                // was raised.
                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Links an item to an offer with both ids formatted into the EXEC text; true means the
        /// statement ran without throwing.
        /// </summary>
        public async Task<bool> ItemOfferAsync(int itemId, int offerId)
        {
            try
            {
                var sql = $"EXEC Varelager_UpdateOffer @ItemId={itemId}, @OfferId={offerId} ";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> OfferAsync(int id, OfferModel model)
        {
            try
            {
                var sql = "Offer_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@Quantity", model.Quantity);
                // Commas are swapped for dots before sending, so "12,50" becomes "12.50"; a null
                // OfferPrice makes Replace throw, which is caught and returns false.
                p.Add("@Price", model.OfferPrice.Replace(',', '.'));
                p.Add("@StartDate", model.StartDate);
                p.Add("@EndDate", model.EndDate);

                await _context.ExecuteStoredProcedureAsync<bool>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Removes every schedule entry tied to one offer id through an EXEC string; true when the
        /// statement completes.
        /// </summary>
        public async Task<bool> OfferScheduleDeleteAsync(int offerId)
        {
            try
            {
                var sql = $"EXEC OfferSchedule_DeleteByOfferId @OfferId={offerId}";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the wordPressId and sent flag for one group row. All three values are
        /// interpolated into the statement text, and the bool appears there as C# formats it: True
        /// or False.
        /// </summary>
        public async Task<bool> WP_GroupWordPressIsSentAsync(int id, int wordPressId, bool isSent)
        {
            try
            {
                var sql = $"EXEC WordPress_VareGruppe_Update @Id={id}, @WordPressId={wordPressId} ,@WordPressIsSent={isSent} ";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> GroupAsync(int id, string? name = null, string? description = null, bool? isActive = null, bool? showSubMenu = null, bool? removeImage = null, byte[]? image = null, int? groupMiniAge = null, string? groupMiniAgeColor = null)
        {
            try
            {
                var sql = "VareGruppe_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (name != null)
                    p.Add("@Name", name);

                if (description != null)
                    p.Add("@Description", description);

                if (isActive != null)
                    p.Add("@IsActive", isActive);

                if (showSubMenu != null)
                    p.Add("@ShowSubMenu", showSubMenu);

                if (removeImage != null)
                    p.Add("@RemoveImage", removeImage);

                if (image != null)
                    p.Add("@Image", image);

                if (groupMiniAge != null)
                    p.Add("@GroupMiniAge", groupMiniAge);

                if (groupMiniAgeColor != null)
                    p.Add("@GroupMiniAgeColor", groupMiniAgeColor);

                // The int result is ignored, as in the other bool-returning methods; only the
                // absence of an exception is reported.
                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Follows the same partial-update pattern as CustomerAsync. The text fields go only when
        /// non-null, while Id and IsActive are always sent. Here the model names match the
        /// parameter names one to one.
        /// </summary>
        public async Task<bool> SupplierAsync(SupplierModel supplier)
        {
            try
            {
                var sql = "Supplier_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", supplier.Id);

                if (supplier.Name != null)
                    p.Add("@Name", supplier.Name);

                if (supplier.Address != null)
                    p.Add("@Address", supplier.Address);

                if (supplier.City != null)
                    p.Add("@City", supplier.City);

                if (supplier.PostalCode != null)
                    p.Add("@PostalCode", supplier.PostalCode);

                if (supplier.PhoneNo != null)
                    p.Add("@PhoneNo", supplier.PhoneNo);

                if (supplier.VatNo != null)
                    p.Add("@VatNo", supplier.VatNo);

                if (supplier.WebSite != null)
                    p.Add("@WebSite", supplier.WebSite);

                if (supplier.Comment != null)
                    p.Add("@Comment", supplier.Comment);

                if (supplier.Email != null)
                    p.Add("@Email", supplier.Email);

                p.Add("@IsActive", supplier.IsActive);

                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Item counterpart of WP_GroupWordPressIsSentAsync. It formats id, wordPressId and the
        /// True/False text of isSent into one EXEC statement.
        /// </summary>
        public async Task<bool> WP_ItemWordPressIsSentAsync(int id, int wordPressId, bool isSent)
        {
            try
            {
                var sql = $"EXEC WordPress_Item_Update @Id={id}, @WordPressId={wordPressId} ,@WordPressIsSent={isSent} ";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Saves the credential fields for the record with the model's Id and returns the first row
        /// the procedure yields, mapped back to the same model type. A null result, an empty result
        /// and an exception all return a fresh default model, so the return value alone cannot tell
        /// them apart.
        /// </summary>
        public async Task<MobilePayBasInfo_Model> MobilePayAsync(MobilePayBasInfo_Model mobilePay)
        {
            try
            {
                var sql = "MobilePay_UPDATE";

                var p = new Dictionary<string, object>();
                p.Add("@Id", mobilePay.Id);
                p.Add("@ClientId", mobilePay.ClientId);
                p.Add("@ClientSecret", mobilePay.ClientSecret);
                p.Add("@SubscriptionKey", mobilePay.SubscriptionKey);
                p.Add("@MerchantSerialNumber", mobilePay.MerchantSerialNumber);

                return (await _context.ExecuteStoredProcedureAsync<MobilePayBasInfo_Model>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }
        /// <summary>
        /// Marks the header with this invoice number as completed through an EXEC string. The first
        /// returned row is mapped to MobilePayBasInfo_Model; with no row or on any exception, a new
        /// instance comes back.
        /// </summary>
        public async Task<MobilePayBasInfo_Model> ImmediateBilagHeader_IsOrderCompletedAsync(int invoiceNo)
        {
            try
            {
                var sql = $"EXEC ImmediateBilagHeader_UpdateIsOrderCompleted  @InvoiceNo={invoiceNo}";
                return (await _context.ExecuteQueryAsync<MobilePayBasInfo_Model>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }
        /// <summary>
        /// Sets the completed flag on a single line by its id. isCompleted is written into the
        /// statement as True or False, and the first mapped row or a new model is returned.
        /// </summary>
        public async Task<MobilePayBasInfo_Model> ImmediateBilagLine_IsOrderCompletedAsync(int lineId, bool isCompleted)
        {
            try
            {
                var sql = $"EXEC ImmediateBilagLine_UpdateIsCompletedByLineId  @LineId={lineId}, @IsCompleted={isCompleted}";
                return (await _context.ExecuteQueryAsync<MobilePayBasInfo_Model>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }
        /// <summary>
        /// Header-wide version of the line update. Besides the header id and flag, it writes
        /// GlobalInfo.ComputerId into the statement, reading it at the moment of the call, so a
        /// computer id set later is not seen.
        /// </summary>
        public async Task<MobilePayBasInfo_Model> ImmediateBilagLine_UpdateIsCompletedByHeaderIdAsync(int headerId, bool isCompleted)
        {
            try
            {
                var sql = $"EXEC ImmediateBilagLine_UpdateIsCompletedByHeaderId  @HeaderId={headerId}, @ComputerId={GlobalInfo.ComputerId}, @IsCompleted={isCompleted}";
                return (await _context.ExecuteQueryAsync<MobilePayBasInfo_Model>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }

        /// <summary>
        /// Stores a link for the record with this id; a null link is sent as an empty string.
        /// Returns the first row the procedure yields, or a new model when there is none or the
        /// call fails.
        /// </summary>
        public async Task<WP_DB_WebServiceModel> WpWebServiceAsync(int id, string link)
        {
            try
            {
                var sql = "WP_WebService_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@Link", link ?? "");

                return (await _context.ExecuteStoredProcedureAsync<WP_DB_WebServiceModel>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }
        /// <summary>
        /// Saves the terminal settings for the current computer. ComputerId comes from GlobalInfo,
        /// not from the model. Tid, IpAddress, Mac and TerminalCPId fall back to empty strings when
        /// null, while BaseUrl, AuthToken, Secret, Username, Network and the cloud fields are
        /// passed exactly as the model holds them. The first mapped row, or a default model, is
        /// returned.
        /// </summary>
        public async Task<VexelPayModel> VexelPayAsync(VexelPayModel vexelPayModel)
        {
            try
            {
                var sql = "VexelPay_Update";

                var p = new Dictionary<string, object>();
                p.Add("@BaseUrl", vexelPayModel.BaseUrl);
                p.Add("@Tid", vexelPayModel.Tid ?? "");
                p.Add("@AuthToken", vexelPayModel.AuthToken);
                p.Add("@Ipaddress", vexelPayModel.IpAddress ?? "");
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@Mac", vexelPayModel.Mac ?? "");
                p.Add("@TerminalCPId", vexelPayModel.TerminalCPId ?? "");
                p.Add("@IsTerminalCloudBased", vexelPayModel.IsTerminalCloudBased);
                p.Add("@Secret", vexelPayModel.Secret);
                p.Add("@Username", vexelPayModel.Username);
                p.Add("@Network", vexelPayModel.Network);
                p.Add("@CloudPassword", vexelPayModel.CloudPassword);
                p.Add("@CloudBaseUrl", vexelPayModel.CloudBaseUrl);

                return (await _context.ExecuteStoredProcedureAsync<VexelPayModel>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }

        /// <summary>
        /// Sets the in-progress flag on one header. The bool becomes True or False inside the
        /// statement text, and true comes back when nothing threw.
        /// </summary>
        public async Task<bool> ImmediateBilagHeader_IsOrderInProgressAsync(int headerId, bool isOrderInProgress)
        {
            try
            {
                var sql = $"EXEC ImmediateBilagHeader_UpdateIsOrderInProgress @HeaderId={headerId}, @IsOrderInProgress={isOrderInProgress} ";
                await _context.ExecuteQueryAsync<bool>(sql).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Closes the daily report for the computer in GlobalInfo.ComputerId and returns the first
        /// integer the procedure yields. 0 covers three cases: an empty result, a null result and
        /// an exception.
        /// </summary>
        public async Task<int> DailyReportEndAsync()
        {
            try
            {
                var sql = $"EXEC DailyReportEnd_Update @ComputerId={GlobalInfo.ComputerId} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Unlike PengOptalingMoneyAsync, the decimals here go as decimal parameter values with no
        /// text conversion, so the machine's decimal separator plays no part. The two strings fall
        /// back to empty when null, and the first returned int, or 0, is the result.
        /// </summary>
        public async Task<int> PengOptalingAsync(int id, decimal amount, string udenlandskeValutaType, decimal udenlandskeValutaValue, decimal dankortOptaling, string comment)
        {

            try
            {
                var sql = "PengOptaling_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@amount", amount);
                p.Add("@UdenlandskeValutaType", udenlandskeValutaType ?? "");
                p.Add("@UdenlandskeValutaValue", udenlandskeValutaValue);
                p.Add("@DankortOptaling", dankortOptaling);
                p.Add("@Comment", comment ?? "");

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves the connection settings for the current computer. ComputerId is read from
        /// GlobalInfo, and the other eight values are taken from the model without any null
        /// handling.
        /// </summary>
        public async Task<int> PosPlusBaseAsync(PosPlusBaseModel model)
        {
            try
            {
                var sql = "Sweden_PosPlusBase_Update";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@CashRegisterName", model.CashRegisterName);
                p.Add("@BaseUrl", model.BaseUrl);
                p.Add("@CorporateId", model.CorporateId);
                p.Add("@User", model.User);
                p.Add("@Password", model.Password);
                p.Add("@AuthToken", model.AuthToken);
                p.Add("@ApplicationPackage", model.ApplicationPackage);
                p.Add("@ControlUnitSerial", model.ControlUnitSerial);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Stores a response string against the row with this id; null is sent as an empty string.
        /// Returns the procedure's first int, or 0 when there is none or on failure.
        /// </summary>
        public async Task<int> PosPlusSaleHeaderResponseAsync(int id, string posPlusResponse)
        {
            try
            {
                var sql = "Sweden_PosPlus_SaleHeader_UpdateResponse";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@PosPlusResponse", posPlusResponse ?? "");

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Links a row to a sale header by formatting both ints into the EXEC text. The verbatim $@
        /// prefix changes nothing here, because the string holds no backslashes or line breaks.
        /// </summary>
        public async Task<int> PosPlusSaleHeaderIdAsync(int id, int saleHeaderId)
        {
            try
            {
                var sql = $@"EXEC Sweden_PosPlus_SaleHeader_UpdateSaleHeaderId @Id={id}, @SaleHeaderId={saleHeaderId} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets the IsDefaultTax flag on one tax row, with the bool written into the statement as
        /// True or False; returns the first int or 0.
        /// </summary>
        public async Task<int> TaxAsync(int id, bool isDefaultTax)
        {
            try
            {
                var sql = $@"EXEC Tax_Update @Id={id}, @IsDefaultTax={isDefaultTax} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public async Task<bool> CategoryAsync(int id, string? name = null, bool? isActive = null, bool? removeImage = null, byte[]? image = null)
        {
            try
            {
                var sql = "Category_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (name != null)
                    p.Add("@Name", name);

                if (isActive != null)
                    p.Add("@IsActive", isActive);

                if (removeImage != null)
                    p.Add("@IsDeleteImage", removeImage);

                if (image != null)
                    p.Add("@Image", image);

                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<int> ComputerTssAsync(bool isTss)
        {
            try
            {
                var sql = $@"EXEC Computer_EnableTss @Id={GlobalInfo.ComputerId}, @IsTss={isTss} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Adds or updates the client id stored for the current computer, which comes from
        /// GlobalInfo; a null clientId is sent as an empty string.
        /// </summary>
        public async Task<int> FiskalyComputerSettingAsync(string clientId)
        {
            try
            {
                var sql = "FiskalyComputerSetting_AddOrUpdate";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@ClientId", clientId ?? "");

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Passes id and toQueue as integers in an EXEC string and returns the first int the
        /// procedure yields, or 0.
        /// </summary>
        public async Task<int> TouchHeaderQueueAsync(int id, int toQueue)
        {
            try
            {
                var sql = $@"EXEC TouchHeader_UpdateQueue @Id={id}, @ToQueue={toQueue} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Stores Tid and GuId for the current computer; both go unchanged from the model, and
        /// ComputerId is read from GlobalInfo.
        /// </summary>
        public async Task<int> FlatPayAsync(FlatPayModel model)
        {
            try
            {
                var sql = "FlatPay_Update";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@Tid", model.Tid);
                p.Add("@GuId", model.GuId);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Partial update of a login record: only non-null arguments are sent, so a password is
        /// changed only when one is passed. Unlike most methods here, the fallback is -1 rather
        /// than 0, so a caller can tell a failure or empty result from a procedure that returned 0.
        /// </summary>
        public async Task<int> UserAsync(int id, string? name = null, string? userName = null, string? password = null, string? language = null, string? email = null, string? phoneNo = null, string? note = null, bool? isActive = null)
        {
            try
            {
                var sql = "LoginInfo_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (name != null)
                    p.Add("@Name", name);

                if (userName != null)
                    p.Add("@UserName", userName);

                if (password != null)
                    p.Add("@Password", password);

                if (language != null)
                    p.Add("@Language", language);

                if (email != null)
                    p.Add("@Email", email);

                if (phoneNo != null)
                    p.Add("@PhoneNo", phoneNo);

                if (note != null)
                    p.Add("@Note", note);

                if (isActive != null)
                    p.Add("@IsActive", isActive);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        public async Task<int> UserRightAsync(UserRightModel model)
        {
            try
            {
                var sql = "UserRight_Update";

                var p = new Dictionary<string, object>();
                p.Add("@UserId", model.UserId);
                p.Add("@Menu", model.MenuName);
                p.Add("@Tab1", model.Tab1);
                p.Add("@Tab2", model.Tab2);
                p.Add("@Tab3", model.Tab3);
                p.Add("@Tab4", model.Tab4);
                p.Add("@Tab5", model.Tab5);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public async Task<bool> ProducerAsync(int id, string? name = null, bool? isActive = null, bool? removeImage = null, byte[]? image = null)
        {
            try
            {
                var sql = "Producer_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (name != null)
                    p.Add("@Name", name);

                if (isActive != null)
                    p.Add("@IsActive", isActive);

                if (removeImage != null)
                    p.Add("@IsDeleteImage", removeImage);

                if (image != null)
                    p.Add("@Image", image);

                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Passes id and toQueue as integers in an EXEC string; returns the first int, or 0 when
        /// there is none or the call fails.
        /// </summary>
        public async Task<int> TouchLineQueueAsync(int id, int toQueue)
        {
            try
            {
                var sql = $@"EXEC Touchline_UpdateQueue @Id={id}, @ToQueue={toQueue} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public async Task<int> TouchLineAsync(int id, string? name = null, bool? isVisible = null, bool? removeImage = null, int? touchHeaderId = null, byte[]? image = null)
        {
            try
            {
                var sql = "Touchline_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (name != null)
                    p.Add("@Name", name);

                if (image != null)
                    p.Add("@Image", image);

                if (removeImage != null)
                    p.Add("@RemoveImage", removeImage);

                if (isVisible != null)
                    p.Add("@IsVisible", isVisible);

                if (touchHeaderId != null)
                    p.Add("@TouchHeaderId", touchHeaderId);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Partial update of a touch header. It can carry name, image, remove flag, visibility, a
        /// scale-view flag and two colour strings. Each goes only when non-null, and the colours
        /// are sent as the strings given.
        /// </summary>
        public async Task<int> TouchHeaderAsync(int id, string? name = null, bool? isVisible = null, bool? removeImage = null, byte[]? image = null, bool? isScaleView = null, string? backgroundColor = null, string? textColor = null)
        {
            try
            {
                var sql = "TouchHeader_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (name != null)
                    p.Add("@Name", name);

                if (image != null)
                    p.Add("@Image", image);

                if (removeImage != null)
                    p.Add("@RemoveImage", removeImage);

                if (isVisible != null)
                    p.Add("@IsVisible", isVisible);

                if (isScaleView != null)
                    p.Add("@IsScaleView", isScaleView);

                if (backgroundColor != null)
                    p.Add("@BackgroundColor", backgroundColor);

                if (textColor != null)
                    p.Add("@TextColor", textColor);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves a purchase header and returns the first row the procedure yields. Missing
        /// supplier, payment or account selections are sent as id 0. The four numeric text fields
        /// pass through GetNumberValue. An exception returns a new model, but an empty result
        /// returns whatever FirstOrDefault gives with no fallback, which for a class is null.
        /// </summary>
        public async Task<PurchaseHeaderModel> PurchaseHeaderAsync(PurchaseHeaderModel model, string newSupplierName)
        {
            try
            {
                var sql = "PurchaseHeader_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@SupplierId", model.SelectedSupplier?.Id ?? 0);
                p.Add("@PaymentId", model.SelectedPayment?.Id ?? 0);
                p.Add("@AccountId", model.SelectedAccount?.Id ?? 0);
                p.Add("@amount", _context.GetNumberValue(model.Amount));
                p.Add("@Weight", _context.GetNumberValue(model.Weight));
                p.Add("@CurrencyValue", _context.GetNumberValue(model.CurrencyValue));
                p.Add("@TaxValue", _context.GetNumberValue(model.TaxValue));
                p.Add("@IsIncludeTax", model.IsIncludeTax);
                p.Add("@InvoiceDate", model.InvoiceDate);
                // Only the date part of PaymentDate is sent, so 14:30 on a given day goes as
                // midnight of that day; InvoiceDate keeps whatever time it holds.
                p.Add("@PaymentDate", model.PaymentDate.Date);
                // The supplier name comes from the separate newSupplierName argument, not from the
                // model, while @SupplierId still comes from the model's selection.
                p.Add("@SupplierName", newSupplierName);
                p.Add("@ExternalInvoiceNo", model.ExternalInvoiceNo);
                p.Add("@InvoiceText", model.InvoiceText);
                p.Add("@Comment", model.Comment);

                return (await _context.ExecuteStoredProcedureAsync<PurchaseHeaderModel>(sql, p).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception)
            {
                return new();
            }
        }
        /// <summary>
        /// Saves one item and returns the procedure's first int, or 0. Most price fields go through
        /// GetDecimalPrice paired with the selected unit's id. Optional selections use ?. and
        /// therefore send null, except BarcodeTypeId, which falls back to 1.
        /// </summary>
        public async Task<int> ItemAsync(ItemModel model)
        {
            try
            {
                // For the weight unit, the unit text is forced to "G"; any other unit uses its own
                // DanishName. SelectedUnit is read here without a null check, so an item with no
                // unit throws, the exception is caught, and the method returns 0.
                var enhedDansk = model.SelectedUnit.Id == (int)Enums.SupportedUnits.Weight ? "G" : model.SelectedUnit.DanishName;

                var sql = "Item_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@OfferId", model.OfferId);
                // A null Weight is sent as 0 rather than left null.
                p.Add("@VaegtIGram", model.Weight ?? 0);
                p.Add("@TaxId", model.SelectedTax?.Id);
                p.Add("@CategoryId", model.SelectedCategory?.Id);
                p.Add("@Row", model.Row);

                p.Add("@Columnno", model.Column);
                p.Add("@UnitId", model.SelectedUnit?.Id);
                p.Add("@BarcodeTypeId", model.SelectedBarcodeType?.Id ?? 1);

                p.Add("@Udsalgspris", _context.GetDecimalPrice(model.SelectedUnit.Id, model.Price));

                p.Add("@SpecialPrice1", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice1));
                p.Add("@SpecialPrice2", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice2));
                p.Add("@SpecialPrice3", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice3));
                p.Add("@SpecialPrice4", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice4));
                p.Add("@SpecialPrice5", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice5));
                p.Add("@SpecialPrice6", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice6));
                p.Add("@SpecialPrice7", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice7));
                p.Add("@SpecialPrice8", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice8));
                p.Add("@SpecialPrice9", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice9));
                p.Add("@SpecialPrice10", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice10));

                // The volume is paired with the literal 1 instead of the selected unit's id,
                // unlike every other GetDecimalPrice call in this method.
                p.Add("@VolumeILiter", _context.GetDecimalPrice(1, model.VolumeLiter));

                // The parameter named @IsActive receives IsVisibleInWebSite; no other model
                // property feeds it.
                p.Add("@IsActive", model.IsVisibleInWebSite);
                p.Add("@Description", model.Beskrivelse);
                p.Add("@Modelnr", model.Modelnr);
                p.Add("@Barcode", model.Stregkode);
                p.Add("@Producent", model.SelectedProducer?.Name);
                p.Add("@ProducentId", model.SelectedProducer?.Id);
                p.Add("@Kommentar", model.Kommontar);
                p.Add("@Enhed", enhedDansk);
                p.Add("@VareGrup", model.SelectedGroup?.Name);
                p.Add("@GroupId", model.SelectedGroup?.Id);
                p.Add("@Passage", model.Passage);
                p.Add("@Ingredienser", model.Ingredients);
                p.Add("@CostPrice", _context.GetDecimalPrice(model.SelectedUnit.Id, model.CostPrice));
                // Records GlobalInfo.Fuldnavn as it stands at the moment of the call.
                p.Add("@ModifiedBy", GlobalInfo.Fuldnavn);
                p.Add("@HistoryId", model.HistoryId);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public async Task<int> ItemPriceAsync(int itemId, string price, string costPrice)
        {
            try
            {
                var sql = $"EXEC Item_UpdatePrice             " +
                                      $@"
                                        @Id	        ={itemId},
                                        @Price      ={_context.GetNumberValue(price)},
                                        @CostPrice  ={_context.GetNumberValue(costPrice)}";

                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Marks one header as printed through an EXEC string; returns the first int, or 0.
        /// </summary>
        public async Task<int> ImmediateBilagHeaderIsPrintedAsync(int id)
        {
            try
            {
                var sql = $"EXEC ImmediateBilagHeader_UpdateIsPrinted @HeaderId={id} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Same pattern for a sale header: the id is formatted into the statement, and the first
        /// int or 0 comes back.
        /// </summary>
        public async Task<int> SaleHeaderIsPrintedAsync(int id)
        {
            try
            {
                var sql = $"EXEC SaleHeader_UpdateIsPrinted  @Id={id} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Links a sale header to a credit invoice id by formatting both ints into the EXEC text.
        /// </summary>
        public async Task<int> SaleHeaderUpdateCreditInvoiceAsync(int id, int creditId)
        {
            try
            {
                var sql = $"EXEC SaleHeader_UpdateCreditInvoice  @Id={id}, @CreditId={creditId} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Marks every line of one header as printed in a single statement; compare
        /// ImmediateBilagLineIsPrintedByIdAsync below, which targets chosen lines.
        /// </summary>
        public async Task<int> ImmediateBilagLineIsPrintedByHeaderIdAsync(int headerId)
        {
            try
            {
                var sql = $"EXEC ImmediateBilagLine_UpdateIsPrintedByHeaderId  @HeaderId={headerId} ";
                return (await _context.ExecuteQueryAsync<int>(sql).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Targets only the listed lines and returns the first int, or 0.
        /// </summary>
        public async Task<int> ImmediateBilagLineIsPrintedByIdAsync(List<int> lineIds)
        {
            try
            {
                // All ids travel as one comma-separated string: [3, 7, 9] becomes "3,7,9", and an
                // empty list becomes an empty string. A null list makes string.Join throw, which
                // is caught and returns 0.
                var allIds = string.Join(",", lineIds);
                var sql = "ImmediateBilagLine_UpdateIsPrintedById";

                var p = new Dictionary<string, object>
                {
                    { "@LineIds", allIds }
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Partial update of a gift card. The card number and date are sent only when given, and a
        /// given amount is converted to text with ToString and then passed through GetNumberValue.
        /// </summary>
        public async Task<bool> GiftCardAsync(int id, string? cardNumber = null, decimal? amount = null, DateTime? date = null)
        {
            try
            {
                var sql = "GiftCard_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);

                if (cardNumber != null)
                    p.Add("@CardNumber", cardNumber);

                if (amount != null)
                    p.Add("@Amount", _context.GetNumberValue(amount.ToString() ?? ""));

                if (date != null)
                    p.Add("@Date", date);

                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Stores the finishing data for a sale header's transaction: revision, end date, state, QR
        /// text and receipt type. The string arguments fall back to empty strings, while PcId,
        /// txRevision and headerId pass unchanged.
        /// </summary>
        public async Task<int> FiskalySaleHeaderFinishTransactionAsync(int PcId, int txRevision, string transactionId, DateTime endDate, string state, int headerId, string qR, string receiptType)
        {
            try
            {
                var sql = "Fiskaly_SaleHeader_FinishTransaction";

                var p = new Dictionary<string, object>();
                p.Add("@PcId", PcId);
                p.Add("@TxRevision", txRevision);
                p.Add("@TransactionId", transactionId ?? "");
                p.Add("@EndDate", endDate);
                p.Add("@State", state ?? "");
                p.Add("@HeaderId", headerId);
                p.Add("@QR", qR ?? "");
                p.Add("@ReceiptType", receiptType ?? "");

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Has no id parameter, and every argument is optional, so a call with no arguments runs
        /// the procedure with an empty dictionary. It returns 1 whenever the call does not throw,
        /// whatever the procedure yields, and 0 on an exception.
        /// </summary>
        public async Task<int> FiskalySettingAsync(string? aPI_KEY = null, string? aPI_SECRET = null, string? token = null, string? tss_Id = null, string? adminPuk = null, string? admin_Pin = null)
        {
            try
            {
                var sql = "FiskalySetting_Update";

                var p = new Dictionary<string, object>();

                if (aPI_KEY != null)
                    p.Add("@API_KEY", aPI_KEY);

                if (aPI_SECRET != null)
                    p.Add("@API_SECRET", aPI_SECRET);

                if (token != null)
                    p.Add("@Token", token);

                if (tss_Id != null)
                    p.Add("@Tss_Id", tss_Id);

                if (adminPuk != null)
                    p.Add("@AdminPuk", adminPuk);

                if (admin_Pin != null)
                    p.Add("@Admin_Pin", admin_Pin);

                await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Attaches a header id to a transaction id for the given PcId; a null transactionId is
        /// sent as an empty string.
        /// </summary>
        public async Task<int> FiskalySaleHeaderIdAsync(int PcId, int headerId, string transactionId)
        {
            try
            {
                var sql = "Fiskaly_SaleHeader_UpdateHeaderId";

                var p = new Dictionary<string, object>();
                p.Add("@PcId", PcId);
                p.Add("@HeaderId", headerId);
                p.Add("@TransactionId", transactionId ?? "");

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves activation data for the current computer. date is a string that defaults to empty,
        /// and null is turned into empty as well. An exception gives a new model, while an empty
        /// result gives FirstOrDefault's plain default because no fallback follows it.
        /// </summary>
        public async Task<DalModel> DalAsync(string applicationKey, int applicationId = 0, int activationTypeId = 0, string date = "")
        {

            try
            {
                var sql = "Dal_Update";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@ApplicationId", applicationId);
                p.Add("@ActivationTypeId", activationTypeId);
                p.Add("@date", date ?? "");
                p.Add("@ApplicationKey", applicationKey ?? "");

                return (await _context.ExecuteStoredProcedureAsync<DalModel>(sql, p).ConfigureAwait(false)).FirstOrDefault();
            }
            catch (Exception)
            {
                return new();
            }
        }
        /// <summary>
        /// Sends the credit account number text for one payment row as given; returns the first
        /// int, or 0.
        /// </summary>
        public async Task<int> PaymentCreditAccountNumberAsync(int id, string creditAccountNumber)
        {
            try
            {
                var sql = "Payment_CreditAccountNumber_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@CreditAccountNumber", creditAccountNumber);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sends the account number, VAT account number and VAT code for one tax row as given, with
        /// no null handling.
        /// </summary>
        public async Task<int> TaxAccountNumberAsync(int id, string accountNumber, string vatAcountNo, string vatCode)
        {
            try
            {
                var sql = "Tax_AccountNoUpdate";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@AccountNo", accountNumber);
                p.Add("@VatAcountNo", vatAcountNo);
                p.Add("@VatCode", vatCode);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Debit counterpart of PaymentCreditAccountNumberAsync, with the same shape and the same
        /// fallback of 0.
        /// </summary>
        public async Task<int> PaymentDebitAccountNumberAsync(int id, string debitAccountNumber)
        {
            try
            {
                var sql = "Payment_DebitAccountNumber_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@DebitAccountNumber", debitAccountNumber);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public async Task<int> ComputerSaleWindowSizeAsync(double? saleItemsWidth = null, double? saleItemsHeight = 0)
        {
            try
            {
                var sql = "Computer_UpdateSaleWindowSize";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);

                if (saleItemsWidth != null)
                    p.Add("@SaleItemsWidth", saleItemsWidth);

                if (saleItemsHeight != null)
                    p.Add("@SaleItemsHeight", saleItemsHeight);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sends the long bogforingId together with fromDate and toDate; how the procedure treats
        /// the range ends is decided in the database.
        /// </summary>
        public async Task<int> DailyReportBogforingIdAsync(long bogforingId, DateTime fromDate, DateTime toDate)
        {
            try
            {
                var sql = "DailyReportEnd_UpdateBogforingId";

                var p = new Dictionary<string, object>();
                p.Add("@BogforingId", bogforingId);
                p.Add("@FromDate", fromDate);
                p.Add("@ToDate", toDate);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves the integration settings row with the model's Id; all six other fields, tokens
        /// included, go unchanged from the model.
        /// </summary>
        public async Task<int> AccountingIntegrationAsync(AccountingIntegrationModel accountingIntegrationModel)
        {
            try
            {
                var sql = "AccountingIntegration_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", accountingIntegrationModel.Id);
                p.Add("@SendDataFromComputerId", accountingIntegrationModel.SendDataFromComputerId);
                p.Add("@AppSecretToken", accountingIntegrationModel.AppSecretToken);
                p.Add("@AgreementGrantToken", accountingIntegrationModel.AgreementGrantToken);
                p.Add("@Junalnr", accountingIntegrationModel.Junalnr);
                p.Add("@Text", accountingIntegrationModel.Text);
                p.Add("@StartDateToUploadData", accountingIntegrationModel.StartDateToUploadData);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Stores the report text and a digitalTips decimal for one daily report; the decimal goes
        /// as a decimal parameter, not as text.
        /// </summary>
        public async Task<int> DailyReport_UpdateZereportAsync(int id, string dalvaRioZereport, decimal digitalTips)
        {
            try
            {
                var sql = "DailyReport_UpdateZereport";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@DALVARIOZereport", dalvaRioZereport);
                p.Add("@DigitalTips", digitalTips);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Stores one border's size and position for a window on the current computer. The window
        /// and border names plus Height, Width, X and Y go unchanged, and ComputerId comes from
        /// GlobalInfo.
        /// </summary>
        public async Task<int> DynamicBorderAsync(DynamicBorderModel model)
        {
            try
            {
                var sql = "DynamicBorder_Update";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@WindowName", model.WindowName);
                p.Add("@BorderName", model.BorderName);
                p.Add("@Height", model.Height);
                p.Add("@Width", model.Width);
                p.Add("@X", model.X);
                p.Add("@Y", model.Y);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sets a touch line's background colour from the string given; it pairs with
        /// TouchLineTextColorAsync below, and the two calls touch separate fields.
        /// </summary>
        public async Task<int> TouchLine_BackgroundColorAsync(int touchLineId, string color)
        {
            try
            {
                var sql = "TouchLine_UpdateBackgroundColor";

                var p = new Dictionary<string, object>();
                p.Add("@Id", touchLineId);
                p.Add("@BackgroundColor", color);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets only the text colour; the string is sent as passed.
        /// </summary>
        public async Task<int> TouchLineTextColorAsync(int touchLineId, string color)
        {
            try
            {
                var sql = "TouchLine_UpdateTextColor";

                var p = new Dictionary<string, object>();
                p.Add("@Id", touchLineId);
                p.Add("@TextColor", color);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves the IsSelected flag for one option row by Id.
        /// </summary>
        public async Task<int> AccountantDataOptionAsync(AccountantDataOptionModel model)
        {
            try
            {
                var sql = "AccountantDataOption_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@IsSelected", model.IsSelected);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// From here on, several methods pass an anonymous object instead of a dictionary. Its
        /// property names are taken from the model members (Id, SaleHeaderId, PaymentId, Amount,
        /// Date, Comment) and carry no @ prefix.
        /// </summary>
        public async Task<int> SaleHeaderPaymentAsync(SaleHeaderPaymentModel model)
        {
            try
            {
                var sql = "SaleHeaderPayment_Update";

                var p = new
                {
                    model.Id,
                    model.SaleHeaderId,
                    model.PaymentId,
                    model.Amount,
                    model.Date,
                    model.Comment
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Internal method; the anonymous object copies nine model members under their own names,
        /// including the offer price and quantity and the country, unit and grade ids.
        /// </summary>
        internal async Task<int> ItemPriceLabelAsync(ItemPriceLabelModel model)
        {
            try
            {
                var sql = "ItemPriceLabel_Update";

                var p = new
                {
                    model.Id,
                    model.Name,
                    model.Price,
                    model.OfferPrice,
                    model.Quantity,
                    model.OfferQuantity,
                    model.CountryId,
                    model.UnitId,
                    model.GradeId
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Uses explicit property names (Id, EmailSubject, EmailBody) in the anonymous object
        /// because the method's argument names are lower case.
        /// </summary>
        internal async Task<int> EmailTextAsync(int id, string emailSubject, string emailBody)
        {
            try
            {
                var sql = "EmailText_Update";

                var p = new
                {
                    Id = id,
                    EmailSubject = emailSubject,
                    EmailBody = emailBody
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Only Id is renamed. The other property names copy the argument names exactly, including
        /// lower-case spelling such as withdrawCash and degitalToBank, and all values stay
        /// decimals.
        /// </summary>
        internal async Task<int> DailyReportCashBankTipsAsync(int id, decimal withdrawCash, decimal cashToBank, decimal degitalToBank, decimal cashTips, decimal digitalTips, decimal surcharge)
        {
            try
            {
                var sql = "DailyReport_UpdateCashAndBank";

                var p = new
                {
                    Id = id,
                    withdrawCash,
                    cashToBank,
                    degitalToBank,
                    cashTips,
                    digitalTips,
                    surcharge
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sends tabName, jsonData and bgImage under their argument names; the JSON travels as
        /// plain text and the image as bytes.
        /// </summary>
        internal async Task<int> RestaurantTableAsync(string tabName, string jsonData, byte[] bgImage)
        {
            try
            {
                var sql = "RestaurantTable_Update";

                var p = new
                {
                    tabName,
                    jsonData,
                    bgImage
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Renames a tab by sending both the old and the new name; the old name is the only key
        /// given.
        /// </summary>
        internal async Task<int> RestaurantTabNameAsync(string oldTabName, string newTabName)
        {
            try
            {
                var sql = "RestaurantTab_UpdateName";

                var p = new
                {
                    oldTabName,
                    newTabName
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Passes a long headerId under that name; returns the procedure's first int, or 0.
        /// </summary>
        internal async Task<int> RestaurantRestorTableAsync(long headerId)
        {
            try
            {
                var sql = "RestaurantTable_Restor";

                var p = new
                {
                    headerId
                };

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns long rather than int, read as the first long the procedure yields, with 0 as the
        /// fallback.
        /// </summary>
        internal async Task<long> TerminalTransactionAsync(long id, string status)
        {
            try
            {
                var sql = "TerminalTransaction_Update";

                var p = new
                {
                    id,
                    status
                };

                return (await _context.ExecuteStoredProcedureAsync<long>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Property names are spelled out in lower camel case; computerId comes from GlobalInfo,
        /// and the other three come from the cash machine model.
        /// </summary>
        internal async Task<long> ComputerCashMachineInfoAsync(Pos_dk.Models.CashDro.CashDroModel cashDro)
        {
            try
            {
                var sql = "ComputerCashMachine_AddOrUpdateInfo";

                var p = new
                {
                    computerId = GlobalInfo.ComputerId,
                    baseUrl = cashDro.BaseUrl,
                    username = cashDro.Username,
                    password = cashDro.Password
                };

                return (await _context.ExecuteStoredProcedureAsync<long>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Stores the cash machine id for the current computer and returns the first long, or 0.
        /// </summary>
        internal async Task<long> ComputerCashMachine_CashMachineIdAsync(int cashMachineId)
        {
            try
            {
                var sql = "ComputerCashMachine_AddOrUpdateCashMachineId";

                var p = new
                {
                    computerId = GlobalInfo.ComputerId,
                    cashMachineId
                };

                return (await _context.ExecuteStoredProcedureAsync<long>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sets the show flag for one function line by id.
        /// </summary>
        internal async Task<int> FunctionLineAsync(int id, bool show)
        {
            try
            {
                var sql = "FunctionLine_Update";

                var p = new
                {
                    id,
                    show
                };
                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Copies fourteen payment members into the anonymous object under their own names,
        /// covering the account fields and the cash, credit and gift-card flags.
        /// </summary>
        internal async Task<int> PaymentAsync(PaymentModel payment)
        {
            try
            {
                var sql = "Payment_Update";

                var p = new
                {
                    payment.Id,
                    payment.CountryId,
                    payment.Name,
                    payment.IsInternalPayment,
                    payment.IsActive,
                    payment.IsRevenue,
                    payment.IsActiveInPurchase,
                    payment.DebitName,
                    payment.CreditName,
                    payment.DebitAccountNumber,
                    payment.CreditAccountNumber,
                    payment.IsCash,
                    payment.IsCredit,
                    payment.IsExternalGiftCard
                };
                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves queue position and visibility for one action button, back on the dictionary path
        /// with @ names.
        /// </summary>
        public async Task<int> SaleActionButtonsAsync(SaleActionButtonsModel model)
        {
            try
            {
                var sql = "SaleActionButtons_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@Queue", model.Queue);
                p.Add("@Show", model.Show);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Saves a container's name, mandatory and multi-select flags, and its MinValue and
        /// MaxValue, as given.
        /// </summary>
        public async Task<int> ContainerAsync(Pos_dk.Models.Restaurant.ContainerDto model)
        {
            try
            {
                var sql = "Container_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@Name", model.Name);
                p.Add("@IsMandatory", model.IsMandatory);
                p.Add("@MinValue", model.MinValue);
                p.Add("@MaxValue", model.MaxValue);
                p.Add("@IsMultiSelect", model.IsMultiSelect);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Adds tips and surcharge for the current computer; both go as decimal parameters, with
        /// ComputerId from GlobalInfo.
        /// </summary>
        public async Task<int> DailyReportTipsAndSurchargeAsync(decimal surcharge, decimal tipAmount)
        {
            try
            {
                var sql = "DailyReport_UpdateTipsAndSurcharge";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@Surcharge", surcharge);
                p.Add("@TipAmount", tipAmount);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public async Task<int> CompanyInformationDALVARIOVersioAsync(string dalvaRioVersion)
        {
            try
            {
                var sql = "CompanyInformation_UpdateDALVARIOVersion";

                var p = new Dictionary<string, object>();
                p.Add("@DALVARIOVersion", dalvaRioVersion);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Updates one nutritional value by id; the decimal goes with no text conversion.
        /// </summary>
        public async Task<int> ItemNutritionalFactAsync(int id, decimal value)
        {
            try
            {
                var sql = "Item_NutritionalFact_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", id);
                p.Add("@Value", value);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Saves quantity, price and the auto-add flag for one parent-child item link identified by
        /// the model's Id.
        /// </summary>
        public async Task<int> ItemParentChildAsync(ItemParentChildModel model)
        {
            try
            {
                var sql = "ItemParentChild_Update";

                var p = new Dictionary<string, object>();
                p.Add("@Id", model.Id);
                p.Add("@Quantity", model.Quantity);
                p.Add("@Price", model.Price);
                p.Add("@IsAutoAddItem", model.IsAutoAddItem);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        internal async Task<int> CompanyDefaultLabelAsync(string labelName)
        {
            try
            {
                var sql = "CompanyInformation_UpdateDefaultLabel";

                var p = new Dictionary<string, object>();
                p.Add("@DefaultLabel", labelName);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Takes no arguments: every label setting is read from GlobalInfo.CompanyInfo.Computer at
        /// call time, so callers must store the new values there first. If CompanyInfo or Computer
        /// is null, the access throws and the method returns 0.
        /// </summary>
        internal async Task<int> ComputerLabelInfoAsync()
        {
            try
            {
                var sql = "Computer_UpdateLabelInfo";

                var p = new Dictionary<string, object>();
                p.Add("@ComputerId", GlobalInfo.ComputerId);
                p.Add("@LabelPrinter", GlobalInfo.CompanyInfo.Computer.LabelPrinter);
                p.Add("@LabelHeight", GlobalInfo.CompanyInfo.Computer.LabelHeight);
                p.Add("@LabelWidth", GlobalInfo.CompanyInfo.Computer.LabelWidth);
                p.Add("@LabelMarginX", GlobalInfo.CompanyInfo.Computer.LabelMarginX);
                p.Add("@LabelMarginY", GlobalInfo.CompanyInfo.Computer.LabelMarginY);
                p.Add("@LabelMinFontSize", GlobalInfo.CompanyInfo.Computer.LabelMinFontSize);
                p.Add("@LabelMaxFontSize", GlobalInfo.CompanyInfo.Computer.LabelMaxFontSize);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// The price arrives as text and is converted by the Return2DecimalFromText extension
        /// before being sent; both item ids go unchanged.
        /// </summary>
        public async Task<int> SaveContainerItemPriceAsync(int parentItemId, int containerItemId, string price)
        {
            try
            {
                var sql = "ContainerItemPrice_AddOrUpdate";

                var p = new Dictionary<string, object>();
                p.Add("@ParentItemId", parentItemId);
                p.Add("@ContainerItemId", containerItemId);
                p.Add("@Price", price.Return2DecimalFromText());

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends only the parent item id, so all of that parent's container entries are handled in
        /// one procedure call.
        /// </summary>
        public async Task<int> ItemContainerResetQueueAsync(int parentItemId)
        {
            try
            {
                var sql = "ItemContainer_ResetQueue";

                var p = new Dictionary<string, object>();
                p.Add("@ParentItemId", parentItemId);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sets whether one function is enabled for one user; both ids and the flag go as given.
        /// </summary>
        public async Task<int> UserFunctionRightsAsync(int userId, int userFunctionId, bool isEnable)
        {
            try
            {
                var sql = "UserFunctionRights_Update";

                var p = new Dictionary<string, object>();
                p.Add("@UserId", userId);
                p.Add("@UserFunctionId", userFunctionId);
                p.Add("@IsEnable", isEnable);

                return (await _context.ExecuteStoredProcedureAsync<int>(sql, p).ConfigureAwait(false))?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
