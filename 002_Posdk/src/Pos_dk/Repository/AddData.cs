/*
 * Writes point-of-sale data (sales, events, customers, items, settings, payment-terminal records)
 * to SQL Server through stored procedures. Each method maps a model or a few arguments onto one
 * procedure call, passed as a parameter dictionary, as an anonymous object, or as an EXEC
 * statement text with the values spliced in, and usually returns the first value of the result.
 * Many calls add the current computer or user id from GlobalInfo, so that state must be set before
 * they run. The methods catch every exception and return a sentinel such as 0, -1, false, null or
 * an empty model, so callers must check the result. Some methods take ids that other calls return,
 * such as a header id, an event id or an invoice id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.FlatPay;
using Pos_dk.Models.PosPlus;
using Pos_dk.Models.SAFT;
using Pos_dk.Models.SwitchIo;
using Pos_dk.Models.VexelPay;
using PaymentModel = Pos_dk.Models.PaymentModel;

namespace Pos_dk.Repository
{
    /// <summary>
    /// Groups the insert and save calls behind one data context; it keeps no state between calls
    /// apart from that context.
    /// </summary>
    public class AddData
    {
        /// <summary>
        /// Used by every method except EventCashtransactionLineAsync, which opens its own
        /// SqlConnection, and AccountAsync, which makes no database call.
        /// </summary>
        private readonly IxbenixDataContext _context;

        public AddData()
        {
            // Fetched once from IxbenixDataContextSingleton.Instance when the instance is built,
            // so every call on this AddData goes through the context GetContext returned at that
            // moment.
            _context = IxbenixDataContextSingleton.Instance.GetContext();
        }

        /// <summary>
        /// Adds an event row through Event_Add and returns its id. Three outcomes can be told
        /// apart: a first result of 57 returns 57, an empty or non-positive result returns -1, and
        /// an exception returns 0.
        /// </summary>
        public async Task<int> EventAsync(EventModel model)
        {
            try
            {
                // Overwrites whatever EmpID the caller set with the logged-in user, and the
                // caller's model keeps that value after the call returns.
                model.EmpID = GlobalInfo.UserId;

                var query = "Event_Add";

                // EventText goes through string interpolation, so a null text is sent as an empty
                // string; the computer id comes from GlobalInfo, not from the model.
                var parameters = new Dictionary<string, object>
                {
                    { "@EventReportID", model.EventReportID },
                    { "@EventTypeID", model.EventTypeID },
                    { "@TransID", model.TransID },
                    { "@EmpID", model.EmpID },
                    { "@EventText", $"{model.EventText}" },
                    { "@ComputerID", GlobalInfo.ComputerId },
                    { "@EventAmount", model.EventAmount }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                // On an empty result FirstOrDefault yields 0, which fails the > 0 test and becomes
                // -1; a result of [12] passes and returns 12.
                return temp.FirstOrDefault() > 0 ? temp.FirstOrDefault() : -1;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs EventXReport_Add as statement text with the current computer id spliced in. A
        /// positive first value is returned; an empty or non-positive result gives -1, and an
        /// exception gives 0.
        /// </summary>
        public async Task<int> EventXReportAsync()
        {
            try
            {
                var temp = await _context
                    .ExecuteQueryAsync<int>(
                        $"EXEC EventXReport_Add {GlobalInfo.ComputerId}")
                    .ConfigureAwait(false);

                return temp.FirstOrDefault() > 0 ? temp.FirstOrDefault() : -1;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores a cash-transaction event with its signature, certificate and receipt data. Unlike
        /// EventAsync, an empty result, a non-positive result and an exception all return -1, so a
        /// caller cannot tell a failed call from an empty answer.
        /// </summary>
        public async Task<int> EventCashTransactionAsync(EventCashtransactionModel model)
        {
            try
            {
                var query = "EventCashTransaction_Add";

                // Text fields are interpolated, so nulls arrive as empty strings. IsSignatureValid
                // is sent as 1 or 0, and the model's DegitalPaymentTypeId is bound to
                // @PaymentCodeId. The computer id here comes from the model, not from GlobalInfo.
                var parameters = new Dictionary<string, object>
                {
                    { "@TransID", model.TransID },
                    { "@TransTypeId", model.TransTypeId },
                    { "@AmntTp", $"{model.AmntTp}" },
                    { "@Signature", $"{model.Signature}" },
                    { "@KeyVersion", $"{model.KeyVersion}" },
                    { "@CertificateData", $"{model.CertificateData}" },
                    { "@PaymentCodeId", model.DegitalPaymentTypeId },
                    { "@ReceiptData", $"{model.ReceiptData}" },
                    { "@IsSignatureValid", model.IsSignatureValid ? 1 : 0 },
                    { "@ComputerId", model.ComputerId }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault() > 0 ? temp.FirstOrDefault() : -1;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Sends all sale lines of one cash-transaction event in a single procedure call as a
        /// table. Returns true once the command has run and false on any exception. An empty lines
        /// list still sends an empty table and returns true.
        /// </summary>
        public async Task<bool> EventCashtransactionLineAsync(int eventCashtransactionId, int eventTypeId, List<SaleLineModel> lines)
        {
            try
            {
                var list = new List<EventCashtransactionLineLightModel>();

                foreach (var saleLineModel in lines)
                {
                    // Each row carries the parent event id, the sale line id and the event type as
                    // text, so event type 3 becomes "3". AmntTp comes from the name of an enum
                    // member turned into a char: TotalPriceAsIs 25 or 0 gives 'C', and -25 gives
                    // 'D'.
                    list.Add(new EventCashtransactionLineLightModel
                    {
                        EventCashtransactionId = eventCashtransactionId,
                        LineID = saleLineModel.Id,
                        LineType = $"{eventTypeId}",
                        AmntTp = saleLineModel.TotalPriceAsIs >= 0
                            ? char.Parse(SupportedSAFTAmntTps.C.ToString())
                            : char.Parse(SupportedSAFTAmntTps.D.ToString())
                    });
                }

                // GlobalInfo.ToDataTable builds the table from the light models. Its columns must
                // line up with the table type that EventCashTransactionLine_Add expects for @List.
                DataTable dt = GlobalInfo.ToDataTable(list);

                // This call binds a table-valued parameter directly on a SqlCommand, so it uses a
                // connection built from GlobalInfo.ConnectionString rather than _context. The
                // using blocks dispose the command and the connection even when the command
                // throws.
                using (SqlConnection connection = new SqlConnection(GlobalInfo.ConnectionString))
                {
                    await connection.OpenAsync().ConfigureAwait(false);

                    using (SqlCommand command =
                           new SqlCommand("EventCashTransactionLine_Add", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // SqlDbType.Structured makes ADO.NET send the DataTable as a table-valued
                        // parameter instead of a scalar value.
                        command.Parameters.AddWithValue("@List", dt).SqlDbType =
                            SqlDbType.Structured;

                        // Any rows the procedure returns are discarded; success is judged only by
                        // the absence of an exception.
                        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a correction line for the current computer's report. CorrLineType is interpolated,
        /// so a null type arrives as an empty string. A positive id is returned; an empty result, a
        /// non-positive result or an exception all give -1.
        /// </summary>
        public async Task<int> EventReportCorrLineAsync(EventReportCorrLineModel model)
        {
            try
            {
                var query = "EventReportCorrLine_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@CorrLineType", $"{model.CorrLineType}" },
                    { "@CorrLineAmnt", model.CorrLineAmnt },
                    { "@ComputerId", GlobalInfo.ComputerId }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault() > 0 ? temp.FirstOrDefault() : -1;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Records one counted denomination line by building an EXEC statement text. The values
        /// become literal text in the statement, so each must format as a valid SQL literal.
        /// </summary>
        public async Task<int> PengOptalingMoneyAsync(PengOptalingMoneyModel model)
        {
            try
            {
                // Amount is formatted with the invariant culture, so 12.5 is written as 12.5.
                // Under a culture with a decimal comma it would become 12,5, and that comma would
                // split the EXEC argument list. The other values are spliced in with their default
                // ToString.
                var query = $"EXEC PengOptalingMoney_Add " +
                            $"@PengOptalingId={model.PengOptalingId}, " +
                            $"@MoneyId={model.MoneyId}, " + $"@Qty={model.Qty}, " +
                            $"@amount={model.Amount.ToString(CultureInfo.InvariantCulture)}, " +
                            $"@PaymentId={model.PaymentId} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                // A positive first value is returned; an empty or non-positive result gives -1,
                // and the catch also gives -1.
                return temp.FirstOrDefault() > 0 ? temp.FirstOrDefault() : -1;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Registers the running machine under Environment.MachineName through Computer_Add and
        /// returns the row mapped to ComputerModel. If no row comes back, or anything throws, the
        /// result is null.
        /// </summary>
        public async Task<ComputerModel> ComputerAsync()
        {
            try
            {
                string query = "Computer_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ComputerName", Environment.MachineName }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<ComputerModel>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault() ?? null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a customer through Customer_Add and returns the stored row. Every text field is
        /// trimmed, and a null field stays null. An empty result or an exception returns a new,
        /// empty CustomerModel rather than null, so a caller has to inspect its fields to detect a
        /// failure.
        /// </summary>
        public async Task<CustomerModel> CustomerAsync(CustomerModel model)
        {
            try
            {
                string query = "Customer_Add";

                // @PriceLevel takes the id of the selected price level when one is selected and
                // falls back to the model's PriceLevel otherwise. For example, SelectedPriceLevel
                // null and PriceLevel 2 sends 2. MaxCredit is passed as it is, without trimming or
                // conversion.
                var parameters = new Dictionary<string, object>
                {
                    { "@Name", model.Name?.Trim() },
                    { "@Address", model.Address?.Trim() },
                    { "@City", model.City?.Trim() },
                    { "@PostalCode", model.PostalCode?.Trim() },
                    { "@Tlf", model.PhoneNo?.Trim() },
                    { "@CVR", model.PersonalId?.Trim() },
                    { "@Website", model.WebSite?.Trim() },
                    { "@Comments", model.Comment?.Trim() },
                    { "@Email", model.Email?.Trim() },
                    { "@MaxKredit", model.MaxCredit },
                    { "@KortId", model.CardId?.Trim() },
                    { "@WebPassword", model.PasswordValue?.Trim() },
                    { "@PriceLevel", model.SelectedPriceLevel?.Id ?? model.PriceLevel }
                };

                var temp = await _context
                    .ExecuteStoredProcedureAsync<CustomerModel>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? new CustomerModel();
            }
            catch (Exception e)
            {
                return new CustomerModel();
            }
        }

        /// <summary>
        /// Sends exactly the same parameters and uses the same trimming and fallback rules as
        /// CustomerAsync, but calls Customer_AddTable. A change to one parameter list has to be
        /// mirrored in the other to keep the two calls in step.
        /// </summary>
        public async Task<CustomerModel> CustomerAsTableAsync(CustomerModel model)
        {
            try
            {
                string query = "Customer_AddTable";

                var parameters = new Dictionary<string, object>
                {
                    { "@Name", model.Name?.Trim() },
                    { "@Address", model.Address?.Trim() },
                    { "@City", model.City?.Trim() },
                    { "@PostalCode", model.PostalCode?.Trim() },
                    { "@Tlf", model.PhoneNo?.Trim() },
                    { "@CVR", model.PersonalId?.Trim() },
                    { "@Website", model.WebSite?.Trim() },
                    { "@Comments", model.Comment?.Trim() },
                    { "@Email", model.Email?.Trim() },
                    { "@MaxKredit", model.MaxCredit },
                    { "@KortId", model.CardId?.Trim() },
                    { "@WebPassword", model.PasswordValue?.Trim() },
                    { "@PriceLevel", model.SelectedPriceLevel?.Id ?? model.PriceLevel }
                };

                var temp = await _context
                    .ExecuteStoredProcedureAsync<CustomerModel>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? new CustomerModel();
            }
            catch (Exception e)
            {
                return new CustomerModel();
            }
        }

        /// <summary>
        /// Saves one button line of a touch-screen layout. Colours are forwarded only when they
        /// begin with "#": "#FF8800" passes unchanged, while "Red", "" or null is sent as an empty
        /// string.
        /// </summary>
        public async Task<bool> TouchLineAsync(TouchLineModel model)
        {
            try
            {
                var textColor = model.TextColor != null && model.TextColor.StartsWith("#")
                    ? model.TextColor
                    : "";

                var backGroundColor = model.BackgroundColor != null && model.BackgroundColor.StartsWith("#")
                    ? model.BackgroundColor
                    : "";

                var query = "Touchline_Add";

                // The model's VareId is bound to @ItemId, and Name is interpolated, so a null name
                // arrives as an empty string.
                var parameters = new Dictionary<string, object>
                {
                    { "@Id", model.Id },
                    { "@ItemId", model.VareId },
                    { "@Name", $"{model.Name}" },
                    { "@TouchHeaderId", model.TouchHeaderId },
                    { "@Queue", model.Queue },
                    { "@TextColor", textColor },
                    { "@BackgroundColor", backGroundColor }
                };

                // The returned rows are not read; true only means the call finished without an
                // exception.
                var temp = await _context.ExecuteStoredProcedureAsync<bool>(query, parameters).ConfigureAwait(false);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds an offer and returns the first value of the result. An empty result gives 0, and an
        /// exception gives -1.
        /// </summary>
        public async Task<int> OfferAsync(OfferModel model)
        {
            try
            {
                var query = "Offer_Add";

                // OfferPrice is a string whose commas are replaced by dots, so "12,50" is sent as
                // "12.50". A null OfferPrice throws inside the try, and the method returns -1.
                var parameters = new Dictionary<string, object>
                {
                    { "@Quantity", model.Quantity },
                    { "@Price", model.OfferPrice.Replace(',', '.') },
                    { "@StartDate", model.StartDate },
                    { "@EndDate", model.EndDate }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                // FirstOrDefault on an int sequence already yields 0 when the sequence is empty;
                // the ?? 0 only covers a null result list.
                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Links a payment to a sale header by splicing both ids into an EXEC statement. An empty
        /// result gives 0, and an exception gives -1.
        /// </summary>
        public async Task<int> PaymentSaleHeaderAsync(int paymentId, int invoiceId)
        {
            try
            {
                var query = $@"EXEC Payment_SaleHeader_Add   
                 	        @PaymentId	    ={paymentId},
	                        @SaleHeaderId   ={invoiceId} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Stores MobilePay reference data for a sale header. A null reference or idempotency key
        /// is sent as an empty string. An empty result gives 0, and an exception gives -1.
        /// </summary>
        public async Task<int> MobilePaySaleHeaderAsync(int headerId, string reference, string idempotencyKey)
        {
            try
            {
                var query = "MobilePay_SaleHeader_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@HeaderId", headerId },
                    { "@Reference", reference ?? "" },
                    { "@IdempotencyKey", idempotencyKey ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Runs PengOptaling_Add for the current computer and returns the first value as it is, so
        /// an empty result and an exception both give 0.
        /// </summary>
        public async Task<int> PengOptalingAsync()
        {
            try
            {
                var query = $"EXEC PengOptaling_Add @ComputerId={GlobalInfo.ComputerId} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Logs a Swedish POS-plus event for the current computer, together with the serialized
        /// request, where null becomes "".
        /// </summary>
        public async Task<int> SwedenPosPlusLogAsync(PosPlusLogModel model, string requestModel)
        {
            try
            {
                // Apostrophes are removed on the caller's model itself, which stays changed after
                // the call. A null Description becomes "", but Name is not null-checked, so a null
                // Name throws and the method returns 0.
                model.Description = model.Description?.Replace("'", "") ?? "";
                model.Name = model.Name.Replace("'", "");

                var query = "Sweden_PosPlusLog_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId },
                    { "@ReceiptNumber", model.ReceiptNumber },
                    { "@Name", model.Name },
                    { "@Description", model.Description },
                    { "@Sweden_PosPlusEventTypeId", model.Sweden_PosPlusEventTypeId },
                    { "@RequestModel", requestModel ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates a Swedish POS-plus sale header for the current computer. The invoice date is
        /// formatted by the context's GetDatabaseDateFormat and spliced into the EXEC text. No row
        /// gives null, while an exception gives a new, empty PosPlusSaleHeader, so callers must
        /// handle both.
        /// </summary>
        public async Task<PosPlusSaleHeader> PosPlusSaleHeaderAsync(DateTime invoiceDate)
        {
            try
            {
                var query = $"EXEC Sweden_PosPlus_SaleHeader_Add @ComputerId={GlobalInfo.ComputerId}, @InvoiceDate={_context.GetDatabaseDateFormat(invoiceDate)}";

                var temp = await _context.ExecuteQueryAsync<PosPlusSaleHeader>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return new PosPlusSaleHeader();
            }
        }

        public async Task<int> VareGruppeAsync(int id, string name, string description, bool isShowInWebsite, bool isShowSubMenu, byte[] image)
        {
            try
            {
                // Every apostrophe is removed, so "Kid's menu" is stored as "Kids menu". A null
                // description stays null, but a null name makes Replace throw, and the method
                // returns 0.
                description = description?.Replace("'", "");
                name = name.Replace("'", "");

                var query = "VareGruppe_Add";

                var parameters = new Dictionary<string, object>
                  {
                      { "@Id", id },
                      { "@Navn", name },
                      { "@Description", description },
                      { "@IsActive", isShowInWebsite },
                      { "@ShowSubMenu", isShowSubMenu },
                      { "@Image", image ?? new byte[0] }
                  };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a supplier and returns the first value of the result; an empty result and an
        /// exception both give 0.
        /// </summary>
        public async Task<int> SupplierAsync(SupplierModel model)
        {
            try
            {
                // Apostrophes are removed from each text field on the caller's model, so the model
                // stays changed even if the insert then fails. Each null field stays null here.
                model.Name = model.Name?.Replace("'", "");
                model.Address = model.Address?.Replace("'", "");
                model.City = model.City?.Replace("'", "");
                model.PostalCode = model.PostalCode?.Replace("'", "");
                model.PhoneNo = model.PhoneNo?.Replace("'", "");
                model.VatNo = model.VatNo?.Replace("'", "");
                model.WebSite = model.WebSite?.Replace("'", "");
                model.Comment = model.Comment?.Replace("'", "");
                model.Email = model.Email?.Replace("'", "");

                var query = "Supplier_Add";

                // Interpolation turns each null field into "", so the procedure never receives
                // null text. PhoneNo is bound to @Tlf, and VatNo to @CVR.
                var parameters = new Dictionary<string, object>
                {
                    { "@Name", $"{model.Name}" },
                    { "@Address", $"{model.Address}" },
                    { "@City", $"{model.City}" },
                    { "@PostalCode", $"{model.PostalCode}" },
                    { "@Tlf", $"{model.PhoneNo}" },
                    { "@CVR", $"{model.VatNo}" },
                    { "@Website", $"{model.WebSite}" },
                    { "@Comments", $"{model.Comment}" },
                    { "@Email", $"{model.Email}" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves a category. A null name stays null after the conditional Replace, and a
        /// null image becomes an empty byte array. An empty result, a null result list or an
        /// exception all give 0.
        /// </summary>
        public async Task<int> CategoryAsync(int id, string name, byte[] image = null)
        {
            try
            {
                name = name?.Replace("'", "");

                var query = "Category_Add";

                var parameters = new Dictionary<string, object>
               {
                   { "@Id", id },
                   { "@Name", name },
                   { "@Image", image ?? new byte[0] }
               };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Saves the whole company settings record in one procedure call and returns the first
        /// value, or 0 on an empty result or an exception. The parameter names must stay unique:
        /// Dictionary.Add throws on a repeated key, and the catch would turn that into a silent 0.
        /// </summary>
        public async Task<int> CompanyAsync(CompanyModel companyModel)
        {
            try
            {
                var query = $"CompanyInformation_Add";

                var parameters = new Dictionary<string, object>
                  {
                      { "@Navn", companyModel.Navn },
                      { "@Adresse", companyModel.Adresse },
                      { "@City", companyModel.City },
                      { "@Postnr", companyModel.Postnr },
                      { "@Tlfnr", companyModel.PhoneNumber },
                      { "@Email", companyModel.Email },
                      { "@Hjemmeside", companyModel.Hjemmeside },
                      { "@CVR", companyModel.CVR },
                      { "@Pnr", companyModel.Pnr },
                      { "@Ean", companyModel.Ean },
                      { "@Banknavn", companyModel.Banknavn },
                      { "@Kontonr", companyModel.Kontonr }
                  };

                // A missing logo is sent as an empty byte array, the same rule the other image
                // methods follow.
                parameters.Add("@Image", companyModel.Image ?? new byte[0]);
                parameters.Add("@WeightUnit", companyModel.WeightUnit);
                parameters.Add("@VarenrStegkodeModelnr", companyModel.VarenrStegkodeModelnr);
                parameters.Add("@KasseAfstemningMedKredit", companyModel.KasseAfstemningMedKredit);
                parameters.Add("@KasseAfstemningMedBetalGlaeld", companyModel.KasseAfstemningMedBetalGlaeld);
                parameters.Add("@Country_Id", companyModel.CountryId);
                parameters.Add("@EmailPassword", companyModel.EmailPassword);
                parameters.Add("@BackupFolder", companyModel.BackUpFolder);
                parameters.Add("@EmailPort", companyModel.EmailPort);
                parameters.Add("@SmtpClient", companyModel.SmtpClient);
                parameters.Add("@EmailBody", companyModel.EmailBody);
                parameters.Add("@FlatPayPortalUserName", companyModel.FlatPayPortalUserName);
                parameters.Add("@FlatPayPortalPassword", companyModel.FlatPayPortalPassword);
                parameters.Add("@Number", companyModel.Number);
                parameters.Add("@Building", companyModel.Building);
                parameters.Add("@AdditionalAddressDetails", companyModel.AdditionalAddressDetails);
                parameters.Add("@Region", companyModel.Region);
                parameters.Add("@CertificatePassword", companyModel.CertificatePassword);
                parameters.Add("@CertificateFileName", companyModel.CertificateFileName);
                parameters.Add("@AccountantEmail", companyModel.AccountantEmail);
                parameters.Add("@PurchaseFolder", companyModel.PurchaseFolder);
                parameters.Add("@BackupTimerInMinutes", companyModel.BackupTimerInMinutes);
                parameters.Add("@CompanyEmail", companyModel.CompanyEmail);
                parameters.Add("@AccountantSentEmaiOptionsId", companyModel.AccountantSentEmaiOptionsId);
                parameters.Add("@IsCreateItemOnSaleViewActive", companyModel.IsCreateItemOnSaleViewActive);
                parameters.Add("@IsPrintZReportFromTermial", companyModel.IsPrintZReportFromTermial);
                parameters.Add("@EnableCancelButtonInDALVARIOPayement", companyModel.EnableCancelButtonInDALVARIOPayement);
                parameters.Add("@RefundDeadline", companyModel.RefundDeadline ?? null);
                // NumberOfRefundDates is turned into text and passed through GetNumberValue, the
                // same path many amount fields in this class take before reaching the database.
                parameters.Add("@NumberOfRefundDates", _context.GetNumberValue(companyModel.NumberOfRefundDates.ToString() ?? ""));
                parameters.Add("@IsShowRelatedItemsInPopupWindow", companyModel.IsShowRelatedItemsInPopupWindow);
                parameters.Add("@IsShowRelatedItemsTree", companyModel.IsShowRelatedItemsTree);
                parameters.Add("@DoNotPrintItemsWithZeroPrice", companyModel.DoNotPrintItemsWithZeroPrice);
                parameters.Add("@IsUpdateTableColorInBackground", companyModel.IsUpdateTableColorInBackground);
                parameters.Add("@KitchenPrintTextSize", companyModel.KitchenPrintTextSize);
                parameters.Add("@IsShowUnderlineInKitchen", companyModel.IsShowUnderlineInKitchen);

                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves a touch-screen header. Apostrophes are removed from the name, with null
        /// staying null, and a null image becomes an empty byte array. An empty result or an
        /// exception gives 0.
        /// </summary>
        public async Task<int> TouchHeaderAsync(int id, string name, byte[] image = null)
        {
            try
            {
                name = name?.Replace("'", "");

                var query = "TouchHeader_Add";

                var parameters = new Dictionary<string, object>
               {
                   { "@Id", id },
                   { "@Name",name },
                   { "@Image",image ?? new byte[0]}
               };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores card-terminal settings for the current computer. The text settings are
        /// interpolated, so nulls arrive as empty strings, while Fee, KeyEntry and FeeAmount are
        /// passed with their own types. The first value is returned, or 0 on an empty result or an
        /// exception.
        /// </summary>
        public async Task<int> DankortInfoAsync(DankortModel model)
        {
            try
            {
                var query = "DankortInfo_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId },
                    { "@Administration", $"{model.Administration}" },
                    { "@AuthCode", $"{model.AuthCode}" },
                    { "@currency", $"{model.Currency}" },
                    { "@Fee", model.Fee },
                    { "@Gratuity", $"{model.Gratuity}" },
                    { "@KeyEntry", model.KeyEntry },
                    { "@Param1", $"{model.Param1}" },
                    { "@Password", $"{model.Password}" },
                    { "@Refnr", $"{model.Refnr}" },
                    { "@Token", $"{model.Token}" },
                    { "@type", $"{model.Type}" },
                    { "@FeeAmount", model.FeeAmount }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores the FlatPay terminal id and GuId for the current computer. Both are interpolated,
        /// so nulls become "". The first value is returned, or 0 on an empty result or an
        /// exception.
        /// </summary>
        public async Task<int> FlatPayAsync(FlatPayModel model)
        {
            try
            {
                var query = "FlatPay_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId },
                    { "@Tid", $"{model.Tid}" },
                    { "@GuId", $"{model.GuId}" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Attaches FlatPay card data to a sale header. The card scheme, raw response and
        /// transaction id fall back to "" when null. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> FlatPaySaleHeaderAsync(int headerId, string cardScheme, string flatpayResponse, string transactionId)
        {
            try
            {
                var query = "FlatPay_SaleHeader_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@SaleHeaderId", headerId },
                    { "@CardScheme", cardScheme ?? "" },
                    { "@FlatpayResponse", flatpayResponse ?? "" },
                    { "@TransactionId", transactionId ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates a user login from the model. Every text value is interpolated, so nulls become
        /// "". SelectedLanguage is dereferenced directly, so it must be set: a null language
        /// throws, and the method returns 0.
        /// </summary>
        public async Task<int> LoginInfosync(UserModel model)
        {
            try
            {
                var query = "LoginInfo_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@Name", $"{model.Name}" },
                    { "@UserName", $"{model.UserName}" },
                    { "@Password", $"{model.PasswordValue}" },
                    { "@Language", $"{model.SelectedLanguage.Name}" },
                    { "@Email", $"{model.Email}" },
                    { "@PhoneNo", $"{model.PhoneNo}" },
                    { "@Note", $"{model.Note}" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves an item image. Apostrophes are removed from the image name, and a null
        /// image is sent as an empty byte array. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ItemImageAsync(int id, int itemId, string imageName, byte[] image)
        {
            try
            {
                imageName = imageName?.Replace("'", "");

                string query = "Item_Image_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@Id", id },
                    { "@ItemId", itemId },
                    { "@ImageName", imageName },
                    { "@Image", image ?? new byte[0] }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Links a colour to an item by id and returns the first value, or 0 on an empty result or
        /// an exception.
        /// </summary>
        public async Task<int> ItemColorAsync(int id, int itemId, int colorId)
        {
            try
            {
                string query = "ItemColor_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@Id", id },
                    { "@ItemId", itemId },
                    { "@ColorId", colorId }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves a producer under the same rules as CategoryAsync: apostrophes are removed,
        /// a null image becomes an empty array, and failures give 0.
        /// </summary>
        public async Task<int> ProducerAsync(int id, string name, byte[] image = null)
        {
            try
            {
                name = name?.Replace("'", "");

                var query = "Producer_Add";

                var parameters = new Dictionary<string, object>
               {
                   { "@Id", id },
                   { "@Name", name },
                   { "@Image", image ?? new byte[0] }
               };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls AccountantSentEmail_Add with the quarter start and end dates. Each date is
        /// formatted by GetDatabaseDateFormat and concatenated into the EXEC text. An empty result
        /// or an exception gives 0.
        /// </summary>
        public async Task<int> AccountantSentEmailAsync(DateTime quarterStart, DateTime quarterEnd)
        {
            try
            {
                var query = @"EXEC AccountantSentEmail_Add @QuarterStart=" + _context.GetDatabaseDateFormat(quarterStart) + @", @QuarterEnd=" + _context.GetDatabaseDateFormat(quarterEnd) + @" ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds one purchase line to a purchase header. buyPrice.ToString() uses the current
        /// culture, so under a culture with a decimal comma 12.5 reaches GetNumberValue as "12,5".
        /// The value GetNumberValue returns is what gets spliced into the statement.
        /// </summary>
        public async Task<int> PurchaseLineAsync(int headerId, int itemId, int quantity, decimal buyPrice)
        {
            try
            {
                var query = $@"EXEC PurchaseLine_Add @HeaderId={headerId}, 
                                                    @ItemId={itemId},
                                                    @Quantity = {quantity},
                                                    @BuyPrice ={_context.GetNumberValue(buyPrice.ToString() ?? "")}";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates a purchase header and returns the stored row. No row gives null, while an
        /// exception gives a new, empty PurchaseHeaderModel.
        /// </summary>
        public async Task<PurchaseHeaderModel> PurchaseHeaderAsync(PurchaseHeaderModel model, string newSupplierName)
        {
            try
            {
                var query = "PurchaseHeader_Add";

                // If no supplier, payment or account is selected, 0 is sent for that id. Amount,
                // Weight, CurrencyValue and TaxValue go through GetNumberValue. PaymentDate is cut
                // to its date part, while InvoiceDate keeps any time part. newSupplierName is
                // passed alongside SupplierId.
                var parameters = new Dictionary<string, object>
                  {
                      { "@SupplierId", model.SelectedSupplier?.Id ?? 0 },
                      { "@PaymentId", model.SelectedPayment?.Id ?? 0 },
                      { "@AccountId", model.SelectedAccount?.Id ?? 0 },
                      { "@amount", _context.GetNumberValue(model.Amount) },
                      { "@Weight", _context.GetNumberValue(model.Weight) },
                      { "@CurrencyValue", _context.GetNumberValue(model.CurrencyValue) },
                      { "@TaxValue", _context.GetNumberValue(model.TaxValue) },
                      { "@IsIncludeTax", model.IsIncludeTax },
                      { "@InvoiceDate", model.InvoiceDate },
                      { "@PaymentDate", model.PaymentDate.Date },
                      { "@SupplierName", newSupplierName },
                      { "@ExternalInvoiceNo", model.ExternalInvoiceNo },
                      { "@InvoiceText", model.InvoiceText },
                      { "@Comment", model.Comment }
                  };

                var temp = await _context.ExecuteStoredProcedureAsync<PurchaseHeaderModel>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return new PurchaseHeaderModel();
            }
        }

        public async Task<int> AccountAsync(string name, bool moms, bool isIndOutPayment, bool isSaleItem)
        {
            return 0;
        }

        /// <summary>
        /// Adds or saves one nutritional value for an item through EXEC text. The value is turned
        /// into text in the current culture and passed through GetNumberValue before being spliced
        /// in. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ItemNutritionalFactAsync(int id, int itemId, int nutritionalFactId, decimal value)
        {
            try
            {
                var query = $@"EXEC Item_NutritionalFact_Add 
                                        @Id			        ={id},
                                        @ItemId			    ={itemId},
                                        @NutritionalFactId	={nutritionalFactId},
                                        @Value              ={_context.GetNumberValue(value.ToString())} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves an item with all its prices, links and descriptive fields, and returns the
        /// first value of the result, or 0 on an empty result or an exception. SelectedUnit must be
        /// set, because its Id and DanishName are read directly; a null unit throws and ends in the
        /// 0 path.
        /// </summary>
        public async Task<int> ItemAsync(ItemModel model)
        {
            try
            {
                // Unit id 2 is always stored with the unit text "G". Any other unit uses its
                // DanishName.
                var enhed = model.SelectedUnit.Id == 2 ? "G" : model.SelectedUnit.DanishName;

                var query = "Item_Add";

                var parameters = new Dictionary<string, object>();

                // The parameters are added one at a time, so a repeated name would make Add throw,
                // and the method would return 0.
                parameters.Add("@Id", model.Id);
                parameters.Add("@OfferId", model.OfferId);
                // A null weight is sent as 0. The tax and category ids are sent as null when
                // nothing is selected.
                parameters.Add("@VaegtIGram", model.Weight ?? 0);
                parameters.Add("@TaxId", model.SelectedTax?.Id);
                parameters.Add("@CategoryId", model.SelectedCategory?.Id);
                parameters.Add("@Row", model.Row);
                parameters.Add("@Columnno", model.Column);
                parameters.Add("@UnitId", model.SelectedUnit?.Id);
                // The barcode type falls back to 1 when none is selected.
                parameters.Add("@BarcodeTypeId", model.SelectedBarcodeType?.Id ?? 1);
                // The sale price and each of the ten special prices go through GetDecimalPrice
                // together with the selected unit's id, so the same price text can be converted
                // differently for unit id 2 than for other units.
                parameters.Add("@Udsalgspris", _context.GetDecimalPrice(model.SelectedUnit.Id, model.Price));
                parameters.Add("@SpecialPrice1", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice1));
                parameters.Add("@SpecialPrice2", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice2));
                parameters.Add("@SpecialPrice3", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice3));
                parameters.Add("@SpecialPrice4", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice4));
                parameters.Add("@SpecialPrice5", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice5));
                parameters.Add("@SpecialPrice6", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice6));
                parameters.Add("@SpecialPrice7", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice7));
                parameters.Add("@SpecialPrice8", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice8));
                parameters.Add("@SpecialPrice9", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice9));
                parameters.Add("@SpecialPrice10", _context.GetDecimalPrice(model.SelectedUnit.Id, model.SpecialPrice10));
                parameters.Add("@VolumeILiter", _context.GetDecimalPrice(1, model.VolumeLiter)); // Volume is always I liter
                parameters.Add("@IsActive", model.IsVisibleInWebSite);
                parameters.Add("@Description", model.Beskrivelse);
                parameters.Add("@Modelnr", model.Modelnr);
                parameters.Add("@Barcode", model.Stregkode);
                // The producer's name and id are both sent, and both are null when no producer is
                // selected; the group's name and id are sent the same way.
                parameters.Add("@Producent", model.SelectedProducer?.Name);
                parameters.Add("@ProducentId", model.SelectedProducer?.Id);
                parameters.Add("@Kommentar", model.Kommontar);
                parameters.Add("@Enhed", enhed);
                parameters.Add("@VareGrup", model.SelectedGroup?.Name);
                parameters.Add("@GroupId", model.SelectedGroup?.Id);
                parameters.Add("@Passage", model.Passage);
                parameters.Add("@Ingredienser", model.Ingredients);
                parameters.Add("@ItemNumber", model.ItemNumber);
                // The cost price is converted with the selected unit's id, like the sale prices.
                parameters.Add("@CostPrice", _context.GetDecimalPrice(model.SelectedUnit.Id, model.CostPrice));

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores a complete sale, header and lines, in one call to Sale_Add and returns the first
        /// value of the result, or 0 on an empty result or an exception.
        /// </summary>
        public async Task<int> InvoiceAsync(SaleHeaderModel model, DataTable dt)
        {
            try
            {
                // The table name is set on the caller's DataTable and stays set after the call;
                // SaleLinesAsync, ImmediateBilagAsync and ImmediateBilagLinesAsync set the same
                // name.
                dt.TableName = "SaleLineToDBModel";

                var query = "Sale_Add";

                // The @ in these member names is C#'s verbatim-identifier prefix and is not part
                // of the name, so the members are SalgerID, KundeID and so on. model.Export
                // becomes a member named Export, and date stays lowercase. Amounts go through
                // GetNumberValue as text, while the payment fields and the line table are passed
                // as they are.
                var parameters = new
                {
                    date = model.Date,
                    @SalgerID = model.SalerId,
                    @KundeID = model.KundeId,
                    @kreditId = model.CreditId,
                    @ComputerId = GlobalInfo.ComputerId,
                    @Kontant = _context.GetNumberValue(model.Kontant.ToString() ?? ""),
                    @Dankort = _context.GetNumberValue(model.Dankort.ToString() ?? ""),
                    @amount = _context.GetNumberValue(model.Amount.ToString() ?? ""),
                    @Refund = _context.GetNumberValue(model.Refund.ToString() ?? ""),
                    @Weight = _context.GetNumberValue(model.Weight.ToString() ?? ""),
                    @NetAmount = _context.GetNumberValue(model.NetAmount.ToString() ?? ""),
                    @VatAmount = _context.GetNumberValue(model.VatAmount.ToString() ?? ""),
                    model.Export,
                    @ShowInkMoms = GlobalInfo.CompanyInfo.Computer.Tax,
                    @PaymentId = model.PaymentId,
                    @PaymentInfo = model.PaymentInfo,
                    @CardScheme = model.CardScheme,
                    @PaymentGuId = model.PaymentGuId,
                    @CardTerminalRequest = model.CardTerminalRequest,
                    @List = dt
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores only a sale header, without lines, through an EXEC statement built as text. The
        /// date is formatted by GetDatabaseDateFormat, the amounts go through GetNumberValue, and
        /// the remaining values are spliced in with their default ToString. An empty result or an
        /// exception gives 0.
        /// </summary>
        public async Task<int> SaleHeaderAsync(SaleHeaderModel model)
        {
            try
            {
                string query = $@"EXEC SaleHeader_Add
	                                @date	            ={_context.GetDatabaseDateFormat(model.Date)},
	                                @SalgerID			={model.SalerId},
	                                @KundeID			={model.KundeId},
	                                @kreditId			={model.CreditId},
	                                @ComputerId			={GlobalInfo.ComputerId},
	                                @Kontant			={_context.GetNumberValue(model.Kontant.ToString() ?? "")},
	                                @Dankort			={_context.GetNumberValue(model.Dankort.ToString() ?? "")},
	                                @amount			    ={_context.GetNumberValue(model.Amount.ToString() ?? "")},
	                                @Refund	            ={_context.GetNumberValue(model.Refund.ToString() ?? "")},
	                                @Weight			    ={_context.GetNumberValue(model.Weight.ToString() ?? "")},
	                                @NetAmount			={_context.GetNumberValue(model.NetAmount.ToString() ?? "")},
	                                @VatAmount			={_context.GetNumberValue(model.VatAmount.ToString() ?? "")},
	                                @Export				={model.Export},
	                                @ShowInkMoms		={GlobalInfo.CompanyInfo.Computer.Tax}";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores an immediate voucher, header and lines, in one call, including the id of an
        /// existing immediate header. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ImmediateBilagAsync(SaleHeaderModel model, DataTable dt, bool isOrderPayedInWP)
        {
            try
            {
                dt.TableName = "SaleLineToDBModel";

                var query = "ImmediateBilag_Add";

                // Kommentar falls back to "" when null, but Kommentar2 is passed as it is and can
                // be null; ImmediateBilagHeaderAsync sends both as "" when null.
                var parameters = new
                {
                    @ImmHeaderId = model.ImmHeaderId,
                    @date = model.Date,
                    @SalgerID = model.SalerId,
                    @KundeID = model.KundeId,
                    @kreditId = model.CreditId,
                    @ComputerId = GlobalInfo.ComputerId,
                    @Kontant = _context.GetNumberValue(model.Kontant.ToString() ?? ""),
                    @Dankort = _context.GetNumberValue(model.Dankort.ToString() ?? ""),
                    @amount = _context.GetNumberValue(model.Amount.ToString() ?? ""),
                    @Refund = _context.GetNumberValue(model.Refund.ToString() ?? ""),
                    @Weight = _context.GetNumberValue(model.Weight.ToString() ?? ""),
                    @NetAmount = _context.GetNumberValue(model.NetAmount.ToString() ?? ""),
                    @VatAmount = _context.GetNumberValue(model.VatAmount.ToString() ?? ""),
                    model.Export,
                    @ShowInkMoms = GlobalInfo.CompanyInfo.Computer.Tax,
                    @IsOrderPayedInWP = isOrderPayedInWP,
                    @Comment = model.Kommentar ?? "",
                    @Comment2 = model.Kommentar2,
                    @List = dt
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores only the header of an immediate voucher, using the same value conversions as
        /// ImmediateBilagAsync but through a parameter dictionary. Both comments are interpolated,
        /// so nulls become "". An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ImmediateBilagHeaderAsync(SaleHeaderModel model, bool isOrderPayedInWP)
        {
            try
            {
                string query = "ImmediateBilagHeader_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@date", model.Date },
                    { "@SalgerID", model.SalerId },
                    { "@KundeID", model.KundeId },
                    { "@kreditId", model.CreditId },
                    { "@ComputerId", GlobalInfo.ComputerId },
                    { "@Kontant", _context.GetNumberValue(model.Kontant.ToString() ?? "") },
                    { "@Dankort", _context.GetNumberValue(model.Dankort.ToString() ?? "") },
                    { "@amount", _context.GetNumberValue(model.Amount.ToString() ?? "") },
                    { "@Refund", _context.GetNumberValue(model.Refund.ToString() ?? "") },
                    { "@Weight", _context.GetNumberValue(model.Weight.ToString() ?? "") },
                    { "@NetAmount", _context.GetNumberValue(model.NetAmount.ToString() ?? "") },
                    { "@VatAmount", _context.GetNumberValue(model.VatAmount.ToString() ?? "") },
                    { "@Export", model.Export },
                    { "@ShowInkMoms", GlobalInfo.CompanyInfo.Computer.Tax },
                    { "@IsOrderPayedInWP", isOrderPayedInWP },
                    { "@Comment", $"{model.Kommentar}" },
                    { "@Comment2", $"{model.Kommentar2}" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends a table of sale lines on its own to SaleLines_Add. The table is the only
        /// parameter, so any header link must already be inside the rows. An empty result or an
        /// exception gives 0.
        /// </summary>
        public async Task<int> SaleLinesAsync(DataTable dt)
        {
            try
            {
                // This sets the same table name as InvoiceAsync on the caller's DataTable.
                dt.TableName = "SaleLineToDBModel";

                var parameters = new
                {
                    @List = dt
                };

                string query = "SaleLines_Add";
                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }

        }

        /// <summary>
        /// Sends a table of immediate-voucher lines to ImmediateBilagLines_Add, the same way
        /// SaleLinesAsync sends sale lines. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ImmediateBilagLinesAsync(DataTable dt)
        {
            try
            {
                dt.TableName = "SaleLineToDBModel";

                var parameters = new
                {
                    @List = dt
                };

                var query = "ImmediateBilagLines_Add";
                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls KasseAfstemning_Add for the current computer with the user and the starting cash
        /// amount, which goes through GetNumberValue as text. A null user name is sent as "". The
        /// first value is returned, or 0 on an empty result or an exception.
        /// </summary>
        public async Task<int> DailyReoprtStart(int userId, string userName, decimal startAmount)
        {
            try
            {
                var query = "KasseAfstemning_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId },
                    { "@UserId", userId },
                    { "@StartAmount", _context.GetNumberValue(startAmount.ToString() ?? "") },
                    { "@UserName", userName ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls KasseAl_Add for an existing KasseAfstemning id and user; a null user name is sent
        /// as "". An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> KasseAlEnd(int kasseAfstemningID, int userId, string userName)
        {
            try
            {
                var query = "KasseAl_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@KasseAfstemningID", kasseAfstemningID },
                    { "@UserId", userId },
                    { "@UserName", userName ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a gift-card line to a sale header. A null card number is sent as "", and the amount
        /// goes through GetNumberValue as text. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> GiftCardLineAsync(int saleHeaderId, decimal amount, string cardNumber)
        {
            try
            {
                var query = "GiftCardLine_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@SaleHeaderId", saleHeaderId },
                    { "@CardNumber", cardNumber ?? "" },
                    { "@amount", _context.GetNumberValue(amount.ToString() ?? "") }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a gift card. Amount is already a string and falls back to "" before GetNumberValue,
        /// and the card number is interpolated, so null becomes "". An empty result or an exception
        /// gives 0.
        /// </summary>
        public async Task<int> GiftCardHeaderAsync(GiftCardModel model)
        {
            try
            {
                var query = "GiftCardHeader_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@CardNumber", $"{model.Number}" },
                    { "@amount", _context.GetNumberValue(model.Amount ?? "") },
                    { "@date", model.ExpirationDate }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs GiftCard_Refund with the old and new invoice ids spliced into the statement. An
        /// empty result or an exception gives 0.
        /// </summary>
        public async Task<int> GiftCardRefundAsync(int oldInvoiceId, int newInvoiceId)
        {
            try
            {
                var query = $@"EXEC GiftCard_Refund    
                                    @OldInvoiceId={oldInvoiceId}, 
                                    @NewInvoiceId={newInvoiceId} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Move Customer account debet from old invoice to new invoice in case of credit note of Type 'Kredit'
        /// </summary>
        /// <param name="oldInvoiceId"></param>
        /// <param name="newInvoiceId"></param>
        /// <returns></returns>
        public async Task<int> CustomerLineRefundAsync(int oldInvoiceId, int newInvoiceId)
        {
            try
            {
                // Both invoice ids are spliced into the EXEC text. An empty result or an exception
                // gives 0.
                var query = $@"EXEC CustomerLine_AddCredit 
                                    @OldInvoiceId={oldInvoiceId}, 
                                    @NewInvoiceId={newInvoiceId} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public async Task<int> LagerStatusStartEndAsync(bool isOpen)
        {
            try
            {
                var query = $"EXEC LagerStatusStartEnd_Add @IsOpen={isOpen} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs LagerStatusTemp_Add with an item id and a quantity spliced in. An empty result or
        /// an exception gives 0.
        /// </summary>
        public async Task<int> LagerStatusTempAsync(int itemId, int quantity)
        {
            try
            {
                var query = $@"EXEC LagerStatusTemp_Add @ItemId={itemId}, @Quantity={quantity} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Takes the computer id as an argument instead of reading GlobalInfo, so it can run for a
        /// computer other than the current one. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> FiskalySettingAsync(int computerId)
        {
            try
            {
                var query = $"EXEC FiskalySetting_Add @ComputerId={computerId} ";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls Fiskaly_SaleHeader_StartTransaction with the pc id, transaction revision,
        /// transaction id, start date and state. A null transaction id or state is sent as "". An
        /// empty result or an exception gives 0.
        /// </summary>
        public async Task<int> FiskalySaleHeaderAsync(long pcId, long txRevision, string transactionId, DateTime startDate, string state)
        {
            try
            {
                var query = "Fiskaly_SaleHeader_StartTransaction";

                var parameters = new Dictionary<string, object>
                {
                    { "@PcId", pcId },
                    { "@TxRevision", txRevision },
                    { "@TransactionId", transactionId ?? "" },
                    { "@StartDate", startDate },
                    { "@State", state ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves a parent-child item link and returns the stored row. No row gives null,
        /// while an exception gives a new, empty ItemParentChildModel.
        /// </summary>
        public async Task<ItemParentChildModel> ItemParentChildAsync(int id, int parentId, int childId, int quantity, decimal price, bool isAutoAddItem)
        {
            try
            {
                // The @$ prefix makes a verbatim interpolated string, so the line breaks stay in
                // the statement text. The price goes through GetNumberValue, and the bool is
                // written as True or False.
                var query = @$"EXEC ItemParentChild_Add 
                                                       @Id={id}, 
                                                       @ParentId={parentId}, 
                                                       @ChildId={childId},
                                                       @Quantity={quantity},
                                                       @Price={_context.GetNumberValue(price.ToString() ?? "")},
                                                       @IsAutoAddItem={isAutoAddItem}";

                var temp = await _context.ExecuteQueryAsync<ItemParentChildModel>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return new ItemParentChildModel();
            }
        }

        /// <summary>
        /// Calls AccountantSentZReport_Add with a Z-report date, a KasseAfstemning id and a report
        /// type; a null type is sent as "". An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> AccountantSentZReportAsync(DateTime zReportDate, int KasseAfstemningId, string zReporType)
        {
            try
            {
                var query = "AccountantSentZReport_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ZReportDate", zReportDate },
                    { "@KasseAfstemningId", KasseAfstemningId },
                    { "@zReporType", zReporType ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores a starting cash amount with a comment for the current computer. The amount goes
        /// through GetNumberValue as text, and a null comment becomes "". An empty result or an
        /// exception gives 0.
        /// </summary>
        public async Task<int> DailyReportStartAmountAsync(decimal amount, string comment)
        {
            try
            {
                var query = "DailyReportStartAmount_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@ComputerId", GlobalInfo.ComputerId },
                    { "@Amount", _context.GetNumberValue(amount.ToString() ?? "") },
                    { "@Comment", comment ?? "" }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs SaleLineForSafT_Add for one invoice id through statement text. An empty result or
        /// an exception gives 0.
        /// </summary>
        public async Task<int> SaleLineForSafTAsync(int invoiceId)
        {
            try
            {
                var query = $"EXEC SaleLineForSafT_Add @InvoiceId={invoiceId}";

                var temp = await _context.ExecuteQueryAsync<int>(query).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Links an item to a computer through ItemKitchenDisplay_Add. The anonymous members keep
        /// the argument names, itemId and computerId, in lowercase. An empty result or an exception
        /// gives 0.
        /// </summary>
        public async Task<int> ItemKitchenDisplayAsync(int itemId, int computerId)
        {
            try
            {
                string query = "ItemKitchenDisplay_Add";

                var parameters = new
                {
                    itemId,
                    computerId
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Links an item to a printer through ItemKitchenPrinter_Add, passing the members itemId
        /// and printer. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ItemKitchenPrinterAsync(int itemId, string printer)
        {
            try
            {
                string query = "ItemKitchenPrinter_Add";

                var parameters = new
                {
                    itemId,
                    printer
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a payment row to a sale header. Amount and Date are passed as they are, without the
        /// GetNumberValue step that the older sale methods use. An empty result or an exception
        /// gives 0.
        /// </summary>
        public async Task<int> SaleHeaderPaymentAsync(SaleHeaderPaymentModel model)
        {
            try
            {
                string query = "SaleHeaderPayment_Add";

                var parameters = new
                {
                    SaleHeaderId = model.SaleHeaderId,
                    PaymentId = model.PaymentId,
                    Amount = model.Amount,
                    Date = model.Date,
                    Comment = model.Comment
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Logs one terminal message for the current computer, with its reference, id, amount,
        /// title, description and status. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> TerminalLogAsync(DALVARIOTerminalLogModel model)
        {
            try
            {
                string query = "TerminalLog_Add";

                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    Reference = model.Reference,
                    Uti = model.Uti,
                    Amount = model.Amount,
                    Title = model.Title,
                    Description = model.Description,
                    Status = model.Status
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds an item price label. The projected members keep their names (Name, Price,
        /// OfferPrice, Quantity, OfferQuantity). The country, unit and grade ids are sent as null
        /// when nothing is selected. An empty result or an exception gives 0.
        /// </summary>
        internal async Task<int> ItemPriceLabelAsync(ItemPriceLabelModel model)
        {
            try
            {
                string query = "ItemPriceLabel_Add";

                var parameters = new
                {
                    model.Name,
                    model.Price,
                    model.OfferPrice,
                    model.Quantity,
                    model.OfferQuantity,
                    countryId = model.SelectedCountry?.Id,
                    unitId = model.SelectedUnit?.Id,
                    gradeId = model.SelectedGrade?.Id
                };
                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes a log row stamped with the current computer and user from GlobalInfo. A failure
        /// to log also returns 0, so logging never throws into the calling code.
        /// </summary>
        internal async Task<int> LogAsync(LogModel model)
        {
            try
            {
                string query = "Log_Add";

                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    UserId = GlobalInfo.UserId,
                    Class = model.Class,
                    FunctionName = model.FunctionName,
                    Event = model.Event,
                    Data = model.Data,
                    Comment = model.Comment,
                    DataId = model.DataId
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls TableAssignment_Add with a table name for the current computer. An empty result or
        /// an exception gives 0.
        /// </summary>
        internal async Task<int> TableAssignmentAsync(string tableName)
        {
            try
            {
                string query = "TableAssignment_Add";

                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    TableName = tableName
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls RestaurantTab_Add with only the tab name; no computer or user id is sent. An empty
        /// result or an exception gives 0.
        /// </summary>
        internal async Task<int> RestaurantTabAsync(string tabName)
        {
            try
            {
                string query = "RestaurantTab_Add";

                var parameters = new
                {
                    TabName = tabName
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores a terminal transaction for the current computer and returns the stored row. No
        /// row gives null, while an exception gives a new, empty TerminalTransactionModel.
        /// </summary>
        internal async Task<TerminalTransactionModel> TerminalTransactionAsync(string transactionId, decimal amount)
        {
            try
            {
                string query = "TerminalTransaction_Add";
                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    TransactionId = transactionId,
                    Amount = amount
                };
                var temp = await _context.ExecuteStoredProcedureAsync<TerminalTransactionModel>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception)
            {
                return new TerminalTransactionModel();
            }
        }

        /// <summary>
        /// Adds a name to the allergy-product whitelist through AllergyProductWhitelist_Add. An
        /// empty result or an exception gives 0.
        /// </summary>
        internal async Task<int> AllergyProductWhitelistAsync(string name)
        {
            try
            {
                string query = "AllergyProductWhitelist_Add";

                var parameters = new
                {
                    Name = name
                };
                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds or saves an allergy product by id and name. An empty result or an exception gives
        /// 0.
        /// </summary>
        internal async Task<int> AllergyProductAsync(int id, string name)
        {
            try
            {
                string query = "AllergyProduct_Add";
                var parameters = new
                {
                    Id = id,
                    Name = name
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Links a cash-machine operation to a sale header for the current computer, with an
        /// optional comment. An empty result or an exception gives 0.
        /// </summary>
        internal async Task<int> SaleHeaderCashMachineAsync(Models.CashDro.SaleHeaderCashMachineModel model)
        {
            try
            {
                string query = "SaleHeaderCashMachine_Add";
                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    HeaderId = model.HeaderId,
                    OperationId = model.OperationId,
                    Comment = model.Comment
                };
                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates a payment method from every flag and account field of the model. Its countryId
        /// comes from the payment itself, not from GlobalInfo. An empty result or an exception
        /// gives 0.
        /// </summary>
        internal async Task<int> PaymentAsync(PaymentModel payment)
        {
            try
            {
                string query = "Payment_Add";

                var parameters = new
                {
                    CountryId = payment.CountryId,
                    Name = payment.Name,
                    IsInternalPayment = payment.IsInternalPayment,
                    IsActive = payment.IsActive,
                    IsRevenue = payment.IsRevenue,
                    IsActiveInPurchase = payment.IsActiveInPurchase,
                    DebitName = payment.DebitName,
                    CreditName = payment.CreditName,
                    DebitAccountNumber = payment.DebitAccountNumber,
                    CreditAccountNumber = payment.CreditAccountNumber,
                    IsCash = payment.IsCash,
                    IsCredit = payment.IsCredit,
                    IsExternalGiftCard = payment.IsExternalGiftCard
                };
                var result = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return result.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Saves one sale action button for the current computer, with its name, queue position and
        /// visibility. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> SaleActionButtonsAsync(SaleActionButtonsModel model)
        {
            try
            {
                string query = "SaleActionButtons_Add";

                var parameters = new Dictionary<string, object>
                                {
                                    { "@ComputerId", GlobalInfo.ComputerId },
                                    { "@Name", model.Name },
                                    { "@Queue", model.Queue },
                                    { "@Show", model.Show }
                                };


                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);

                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a container with its mandatory flag, minimum and maximum values, and multi-select
        /// flag. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ContainerAsync(Models.Restaurant.ContainerDto model)
        {
            try
            {
                string query = "Container_Add";
                var parameters = new Dictionary<string, object>
                {
                    { "@Name", model.Name },
                    { "@IsMandatory", model.IsMandatory },
                    { "@MinValue", model.MinValue },
                    { "@MaxValue", model.MaxValue },
                    { "@IsMultiSelect", model.IsMultiSelect }
                };
                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds one item to a container, marking whether it is the default choice. An empty result
        /// or an exception gives 0.
        /// </summary>
        public async Task<int> ContainerItemAsync(Models.Restaurant.ContainerItemDto model)
        {
            try
            {
                string query = "ContainerItem_Add";
                var parameters = new Dictionary<string, object>
                {
                    { "@ContainerId", model.ContainerId },
                    { "@ItemId", model.ItemId },
                    { "@IsDefault", model.IsDefault }
                };
                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public async Task<int> ItemContainerAsync(Models.Restaurant.ItemContainerLinkDto model)
        {
            try
            {
                string query = "ItemContainer_Add";
                // The model's ItemId is bound to @ParentItemId, linking that item to the container
                // at the given queue position.
                var parameters = new Dictionary<string, object>
                {
                    { "@Id", model.Id },
                    { "@ParentItemId", model.ItemId },
                    { "@ContainerId", model.ContainerId },
                    { "@Queue", model.Queue }
                };
                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Links a payment method to the current computer. An empty result or an exception gives 0.
        /// </summary>
        public async Task<int> ComputerPaymentAsync(int paymentId)
        {
            try
            {
                string query = "ComputerPayment_Add";
                var parameters = new
                {
                    ComputerId = GlobalInfo.ComputerId,
                    PaymentId = paymentId
                };
                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calls Varelager_Copy with the source item id and the new item's id and number. The catch
        /// discards the exception, so a failure shows only as a 0 result.
        /// </summary>
        public async Task<int> VarelagerCopyAsync(int fromItemId, int newItemId, int newItemNumber)
        {
            try
            {
                string query = "Varelager_Copy";
                var parameters = new
                {
                    FromItemId = fromItemId,
                    NewItemId = newItemId,
                    NewItemNumber = newItemNumber
                };
                var temp = await _context
                    .ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp.FirstOrDefault();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Saves the visibility of one item-list column for the given computer. Nothing is returned
        /// and any exception is swallowed, so the caller cannot learn whether the save succeeded.
        /// </summary>
        public async Task SaveItemListColumnVisibilityAsync(int computerId, string columnName, bool isVisible)
        {
            try
            {
                await _context.ExecuteStoredProcedureAsync<int>("ItemListColumnVisibility_Save",
                    new { ComputerId = computerId, ColumnName = columnName, IsVisible = isVisible })
                    .ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds one weekly time window to an offer, with its day of week, start time and end time.
        /// A null result list gives 0, and an exception gives -1.
        /// </summary>
        public async Task<int> OfferScheduleAsync(int offerId, Models.Item.OfferScheduleModel s)
        {
            try
            {
                string query = "OfferSchedule_Add";

                var parameters = new Dictionary<string, object>
                {
                    { "@OfferId", offerId },
                    { "@DayOfWeek", s.DayOfWeek },
                    { "@StartTime", s.StartTime },
                    { "@EndTime", s.EndTime }
                };

                var temp = await _context.ExecuteStoredProcedureAsync<int>(query, parameters).ConfigureAwait(false);
                return temp?.FirstOrDefault() ?? 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
