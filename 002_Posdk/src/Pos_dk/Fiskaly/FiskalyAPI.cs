/*
 * Drives a remote fiscal-signing service (TSS setup, admin PIN, clients, signed transactions and
 * data exports) for the POS through static async methods. Each call builds a new HttpClient with a
 * bearer header and a generated FiskalyClient, and reads its inputs from and writes results to
 * GlobalInfo.FiskalySetting and the local database. The setup methods depend on each other:
 * Authenticate stores the token, CreateTss stores Tss_Id and AdminPuk, and CreateClient stores
 * ClientId. The TSS, admin and transaction calls then read these values. Failures are mostly
 * logged and returned as status strings instead of being thrown. The transaction methods
 * re-authenticate once when the token has expired, guarded by the shared authenticateRetry flag.
 */
using Fiskaly.Client.Models;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Repository;
using Pos_dk.Services;
using Pos_dk.View;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Pos_dk.Fiskaly
{
    /// <summary>
    /// Holds no instance state; everything lives in the static fields below and in GlobalInfo, so
    /// concurrent calls share the same client, httpClient and retry flag.
    /// </summary>
    public static class FiskalyAPI
    {
        #region Data
        /// <summary>
        /// Generated once per process start; CreateTss sends it as the id of the new TSS, so a
        /// second CreateTss in the same run reuses the same id.
        /// </summary>
        public static Guid TSS_ID = Guid.NewGuid();
        /// <summary>
        /// Read only by StartTransactionOld; real transactions take the client id from
        /// GlobalInfo.FiskalySetting.ClientId.
        /// </summary>
        public static Guid CLIENT_ID = Guid.NewGuid();
        public static Guid TX_ID = Guid.NewGuid();
        /// <summary>
        /// Both fields are replaced on every API call, so whichever call ran last owns them.
        /// </summary>
        static FiskalyClient client = null;
        static HttpClient httpClient = null;
        /// <summary>
        /// True means one re-authentication is allowed. A retry path sets it to false before
        /// calling itself, so a second token failure in the nested call is not retried, and it is
        /// set back to true afterwards.
        /// </summary>
        static bool authenticateRetry = true;
        /// <summary>
        /// Last TSS update response, written by both PersonaliseTss and InitializeTss, so it
        /// reflects whichever of the two ran last.
        /// </summary>
        public static Response19 PersonaliseTssModel;
        #endregion

        public static void StartFunction()
        {
        }

        /// <summary>
        /// Exchanges the stored API key and secret for an access token, persists it and mirrors it
        /// into GlobalInfo so every later call can send it as a bearer header. Only null key or
        /// secret are rejected up front; an empty string goes to the server. Any exception,
        /// including a bad BaseUrl, comes back as an error string rather than being thrown.
        /// </summary>
        public static async Task<string> Authenticate()
        {
            try
            {
                UpdateData _updateData = new UpdateData();
                if (GlobalInfo.FiskalySetting.API_KEY == null)
                {
                    return "Please provide an API-Key!";
                }
                if (GlobalInfo.FiskalySetting.API_SECRET == null)
                {
                    return "Please provide an API-Secret!";
                }
                // new Uri throws for a null or relative BaseUrl; the catch below turns that into
                // the returned error text.
                httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(GlobalInfo.FiskalySetting.BaseUrl);
                ApiKeyAuthentication body = new ApiKeyAuthentication();
                body.Api_key = GlobalInfo.FiskalySetting.API_KEY;
                body.Api_secret = GlobalInfo.FiskalySetting.API_SECRET;
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                // This request carries no Authorization header because the key and secret in the
                // body are the credentials.
                Response authenticationModel = await client.AuthenticateApiAsync(body);
                // The token is written to storage first, with every other setting argument null.
                // If that write throws, the in-memory token stays unchanged.
                await _updateData.FiskalySettingAsync(null, null, authenticationModel.Access_token, null, null, null);
                GlobalInfo.FiskalySetting.Token = authenticationModel.Access_token;
                return "Authenticate done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Authenticate", "FiskalyAPI", ex.Message);
                return "Authenticate Error : " + ex?.ToString();
            }
        }

        /// <summary>
        /// Creates a TSS under the fixed TSS_ID and records the server-returned id and admin PUK
        /// both in storage and in GlobalInfo. It needs a token from Authenticate and returns an
        /// error string when the token is blank.
        /// </summary>
        public static async Task<string> CreateTss()
        {
            try
            {
                UpdateData _updateData = new UpdateData();
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Please provide an Access_token";
                }
                Body2 body = new Body2();
                body.Metadata = new MetadataRequest();
                body.Metadata.Add("Company_Name", "Customer 1");
                httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(GlobalInfo.FiskalySetting.BaseUrl);
                // The bearer header is added to this fresh HttpClient, so every later method must
                // repeat it when it builds its own client.
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                Response12 tssModel = await client.CreateTssAsync(body, TSS_ID);
                await _updateData.FiskalySettingAsync(null, null, null, tssModel._id.ToString() ?? "", tssModel.Admin_puk, null);
                // AdminPuk is kept in memory because ChangeAdminPin sends it to set a new admin
                // PIN.
                GlobalInfo.FiskalySetting.AdminPuk = tssModel.Admin_puk.ToString();
                GlobalInfo.FiskalySetting.Tss_Id = tssModel._id.ToString();
                return "CreateTss done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CreateTss", "FiskalyAPI", ex.Message);
                return "CreateTss Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Moves the stored TSS into the UNINITIALIZED state. Guid.Parse throws when Tss_Id is null
        /// or not a GUID, and that exception is caught and returned as text.
        /// </summary>
        public static async Task<string> PersonaliseTss()
        {
            try
            {
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                Body3 body = new Body3();
                body.Metadata = new MetadataRequest();
                // The metadata tags the update with the TSS id itself.
                body.Metadata.Add("tss", GlobalInfo.FiskalySetting.Tss_Id);
                body.State = Body3State.UNINITIALIZED;
                PersonaliseTssModel = await client.UpdateTssAsync(body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id));
                return "PersonaliseTss done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PersonaliseTss", "FiskalyAPI", ex.Message);
                return "PersonaliseTss Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Same request as PersonaliseTss except for the target state, INITIALIZED; it overwrites
        /// PersonaliseTssModel with the new response.
        /// </summary>
        public static async Task<string> InitializeTss()
        {
            try
            {
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                Body3 body = new Body3();
                body.Metadata = new MetadataRequest();
                body.Metadata.Add("tss", GlobalInfo.FiskalySetting.Tss_Id);
                body.State = Body3State.INITIALIZED;
                PersonaliseTssModel = await client.UpdateTssAsync(body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id));
                return "InitializeTss done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("InitializeTss", "FiskalyAPI", ex.Message);
                return "InitializeTss Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Logs in as TSS admin with the stored AdminPin. The response is not kept; success shows
        /// only as the returned "done" text.
        /// </summary>
        public static async Task<string> AuthenticateAdmin()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Please provide an Access_token";
                }
                Body body = new Body();
                body.Admin_pin = GlobalInfo.FiskalySetting.AdminPin;
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                await client.AuthenticateAdminAsync(body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id));
                return "AuthenticateAdmin done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AuthenticateAdmin", "FiskalyAPI", ex.Message);
                return "AuthenticateAdmin Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Sets the stored AdminPin as the TSS's new admin PIN, authorised by the AdminPuk that
        /// CreateTss recorded. It needs a token and a Tss_Id that parses as a GUID.
        /// </summary>
        public static async Task<string> ChangeAdminPin()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Please provide an Access_token";
                }
                Body4 body = new Body4();
                // When AdminPuk was never loaded or set, this sends null and the server's
                // rejection comes back as the error string.
                body.Admin_puk = GlobalInfo.FiskalySetting.AdminPuk;
                body.New_admin_pin = GlobalInfo.FiskalySetting.AdminPin;
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                await client.ChangeAdminPinAsync(body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id));
                return "ChangeAdminPin done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ChangeAdminPin", "FiskalyAPI", ex.Message);
                return "ChangeAdminPin Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Registers this computer as a client of the stored TSS under a locally generated id, then
        /// records the returned id in storage and in GlobalInfo for the transaction calls. There is
        /// no token check here; a blank token simply fails at the server.
        /// </summary>
        public static async Task<string> CreateClient(string customerName)
        {
            try
            {
                UpdateData _updateData = new UpdateData();
                Guid clientId = Guid.NewGuid();
                Body5 body = new Body5();
                body.Metadata = new MetadataRequest();
                // Adding the new GUID to the fixed prefix gives each registered client a different
                // serial number.
                body.Serial_number = "Ixbenix " + clientId.ToString();
                body.Metadata.Add("Customer_Name", customerName);
                body.Metadata.Add("LicenceId", GlobalInfo.EvmeBexPosLicense);
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                Response31 clientModel = await client.CreateClientAsync(body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id), clientId);
                // Both database updates run only after the remote client exists, so a failed
                // request leaves local storage untouched.
                await _updateData.ComputerTssAsync(true);
                await _updateData.FiskalyComputerSettingAsync(clientModel._id.ToString());
                GlobalInfo.FiskalySetting.ClientId = clientModel._id.ToString();
                return "CreateClient done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CreateClient", "FiskalyAPI", ex.Message);
                return "CreateClient Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Ends the admin session on the stored TSS; the request body is null.
        /// </summary>
        public static async Task<string> LogoutAdmin()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Please provide an Access_token";
                }
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                await client.LogoutAdminAsync(null, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id));
                return "LogoutAdmin done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("LogoutAdmin", "FiskalyAPI", ex.Message);
                return "LogoutAdmin Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Opens a new ACTIVE transaction at revision 1 under a fresh GUID, carrying only the
        /// receipt type, and saves a local sale header with that revision, id, start time and
        /// state. It returns the transaction id, which the caller passes to EndTransactionAsync. On
        /// failure it returns an empty string after showing an error dialog.
        /// </summary>
        public static async Task<string> StartTransactionAsync(ProcessDataStandardV1ReceiptReceipt_type receiptType)
        {
            try
            {
                AddData _addData = new AddData();
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Fiskaly: Please provide an Access_token";
                }
                Body7 body = new Body7();
                body.State = TxState.ACTIVE;
                body.Client_id = Guid.Parse(GlobalInfo.FiskalySetting.ClientId);
                ProcessDataStandardV1Receipt receipt = new ProcessDataStandardV1Receipt();
                receipt.Receipt_type = receiptType;
                body.Schema = new Schema { Standard_v1 = new ProcessDataStandardV1 { Receipt = receipt } };
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                // Revision 1 matches the value saved in the header below; EndTransactionAsync
                // reads that stored revision and sends revision plus one.
                Response66 result = await client.UpsertTransactionAsync(1L, body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id), Guid.NewGuid());
                // Time_start is Unix seconds. Adding it to the 1970 epoch gives UTC, and
                // ToLocalTime treats that unspecified-kind value as UTC. For example, 3600 gives
                // one hour after the epoch, shifted to local time.
                DateTime timeStart = new DateTime(1970, 1, 1).AddSeconds(result.Time_start).ToLocalTime();
                await _addData.FiskalySaleHeaderAsync(GlobalInfo.ComputerId, 1L, result._id.ToString(), timeStart, result.State.ToString());
                return result._id.ToString();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("StartTransactionAsync", "FiskalyAPI", ex.Message);
                // The expired-token case is found only by matching the message text.
                // Authenticate's result string is ignored, so if it fails the single retry uses
                // the old token, fails again and falls through to the dialog inside the nested
                // call.
                if (ex.Message.Contains("access token expired") && authenticateRetry)
                {
                    authenticateRetry = false;
                    await Authenticate();
                    string retryResult = await StartTransactionAsync(receiptType);
                    authenticateRetry = true;
                    return retryResult;
                }
                authenticateRetry = true;
                // This modal dialog blocks until the user closes it, so the method is meant to run
                // where UI can be shown.
                new MessageBoxCustom("Fiskaly: StartTransactionAsync Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return string.Empty;
            }
        }

        /// <summary>
        /// Finishes the transaction opened by StartTransactionAsync. It builds per-VAT-rate totals
        /// and per-payment-type amounts from the sale, then sends them at the next revision of the
        /// stored header. The finish time, state, QR code data and receipt type are written back to
        /// the header. It returns an empty string on success. Only ApiException is caught here, so
        /// database and parsing exceptions reach the caller.
        /// </summary>
        public static async Task<string> EndTransactionAsync(List<SaleLineModel> lines, decimal cash, decimal nonCash, TxState txState, ProcessDataStandardV1ReceiptReceipt_type receiptType, bool isExport, string transactionId)
        {
            try
            {
                UpdateData _updateData = new UpdateData();
                GetData _getData = new GetData();
                if (string.IsNullOrEmpty(transactionId))
                {
                    return "Fiskaly: No transactionId";
                }
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Fiskaly: Please provide an Access_token";
                }
                // Groups lines by TaxId and sums TotalPriceWithTax per group. The query is lazy
                // and runs only in the per-rate branch below.
                var taxTotals = lines.GroupBy(x => x.TaxId).Select(g => new { Key = g.Key, Total = g.Sum(x => x.TotalPriceWithTax) });
                List<Amounts_per_vat_rate> vatAmounts = new List<Amounts_per_vat_rate>();
                // An empty sale still sends one entry: NULL rate with amount "0.00".
                if (lines.Count == 0)
                {
                    Amounts_per_vat_rate vatAmount = new Amounts_per_vat_rate();
                    vatAmount.Vat_rate = Vat_rate.NULL;
                    vatAmount.Amount = "0.00";
                    vatAmounts.Add(vatAmount);
                }
                else if (isExport)
                {
                    // Export sales ignore TaxId and report the whole gross total under the NULL
                    // rate.
                    Amounts_per_vat_rate vatAmount = new Amounts_per_vat_rate();
                    vatAmount.Vat_rate = Vat_rate.NULL;
                    vatAmount.Amount = lines.Sum(x => x.TotalPriceWithTax).ToString("0.00").Replace(',', '.');
                    vatAmounts.Add(vatAmount);
                }
                else
                {
                    foreach (var taxTotal in taxTotals)
                    {
                        Amounts_per_vat_rate vatAmount = new Amounts_per_vat_rate();
                        // TaxId 2 maps to NORMAL, 1 to REDUCED_1, and any other id to NULL. For
                        // example, TaxId 2 lines of 10.00 and 5.50 plus a TaxId 1 line of 3.20
                        // give NORMAL "15.50" and REDUCED_1 "3.20". Two different unmapped ids
                        // produce two separate NULL entries.
                        if (taxTotal.Key == 2)
                        {
                            vatAmount.Vat_rate = Vat_rate.NORMAL;
                        }
                        else if (taxTotal.Key == 1)
                        {
                            vatAmount.Vat_rate = Vat_rate.REDUCED_1;
                        }
                        else
                        {
                            vatAmount.Vat_rate = Vat_rate.NULL;
                        }
                        // "0.00" rounds to two decimals in the current culture, and the replace
                        // swaps a comma decimal separator for the dot the API expects. For
                        // example, 12.5 formatted as "12,50" becomes "12.50".
                        vatAmount.Amount = taxTotal.Total.ToString("0.00").Replace(',', '.');
                        vatAmounts.Add(vatAmount);
                    }
                }
                Body7 body = new Body7();
                body.Metadata = new MetadataRequest();
                body.State = txState;
                body.Client_id = Guid.Parse(GlobalInfo.FiskalySetting.ClientId);
                List<Amounts_per_payment_type> paymentAmounts = new List<Amounts_per_payment_type>();
                // A CASH entry is added only for a positive cash amount on a non-ORDER receipt.
                // ORDER receipts never report cash.
                if (cash > decimal.Zero && receiptType != ProcessDataStandardV1ReceiptReceipt_type.ORDER)
                {
                    Amounts_per_payment_type cashAmount = new Amounts_per_payment_type();
                    cashAmount.Payment_type = Amounts_per_payment_typePayment_type.CASH;
                    cashAmount.Amount = cash.ToString("0.00").Replace(',', '.');
                    paymentAmounts.Add(cashAmount);
                }
                // A NON_CASH entry is added for a positive non-cash amount, for zero cash, or for
                // any ORDER. For example: cash 20 and nonCash 0 on a non-ORDER gives only CASH
                // "20.00"; cash 0 and nonCash 0 gives NON_CASH "0.00"; an ORDER with cash 20 and
                // nonCash 5 gives only NON_CASH "5.00".
                if (nonCash > decimal.Zero || cash == decimal.Zero || receiptType == ProcessDataStandardV1ReceiptReceipt_type.ORDER)
                {
                    paymentAmounts.Add(new Amounts_per_payment_type { Payment_type = Amounts_per_payment_typePayment_type.NON_CASH, Amount = nonCash.ToString("0.00").Replace(',', '.') });
                }
                ProcessDataStandardV1Receipt receipt = new ProcessDataStandardV1Receipt();
                receipt.Receipt_type = receiptType;
                receipt.Amounts_per_vat_rate = vatAmounts;
                receipt.Amounts_per_payment_type = paymentAmounts;
                body.Schema = new Schema { Standard_v1 = new ProcessDataStandardV1 { Receipt = receipt } };
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                // The stored header supplies the last revision sent for this transaction id. The
                // update needs that revision to follow it.
                FiskalySaleHeaderModel fiskalySaleHeader = await _getData.FiskalySaleHeaderAsync(GlobalInfo.ComputerId, transactionId);
                // Sends stored revision plus one; for example, a header saved at 1 by
                // StartTransactionAsync yields revision 2. The transaction id must parse as a
                // GUID.
                Response66 result = await client.UpsertTransactionAsync(fiskalySaleHeader.TxRevision + 1, body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id), Guid.Parse(transactionId));
                DateTime? timeEnd = null;
                // Time_end is optional in the response and is converted like the start time when
                // present.
                if (result.Time_end.HasValue)
                {
                    timeEnd = new DateTime(1970, 1, 1).AddSeconds(result.Time_end.Value).ToLocalTime();
                }
                // The header is saved with the same incremented revision that was sent, keeping
                // local storage and the server in step for any later update.
                await _updateData.FiskalySaleHeaderFinishTransactionAsync(GlobalInfo.ComputerId, fiskalySaleHeader.TxRevision + 1, fiskalySaleHeader.TransactionId, timeEnd.Value, result.State.ToString(), 0, result.Qr_code_data, receiptType.ToString());
                return "";
            }
            catch (ApiException ex)
            {
                // Same single retry as StartTransactionAsync, but limited to ApiException, with no
                // log entry and no dialog; the error text is returned to the caller instead.
                if (ex.Message.Contains("access token expired") && authenticateRetry)
                {
                    authenticateRetry = false;
                    await Authenticate();
                    string retryResult = await EndTransactionAsync(lines, cash, nonCash, txState, receiptType, isExport, transactionId);
                    authenticateRetry = true;
                    return retryResult;
                }
                authenticateRetry = true;
                return "Fiskaly: EndTransactionAsync Error: " + ex?.ToString();
            }
        }

        /// <summary>
        /// Upserts a new ACTIVE transaction under a fresh GUID at revision 0 with no receipt
        /// schema. The response is discarded and nothing is saved locally. It retries once on an
        /// expired token in the same way as the other transaction methods.
        /// </summary>
        public static async Task<string> UpdateTransactionAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(GlobalInfo.FiskalySetting.Token))
                {
                    return "Fiskaly: Please provide an Access_token";
                }
                Body7 body = new Body7();
                body.State = TxState.ACTIVE;
                body.Client_id = Guid.Parse(GlobalInfo.FiskalySetting.ClientId);
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                await client.UpsertTransactionAsync(0L, body, Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id), Guid.NewGuid());
                return "UpdateTransactionAsync done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("UpdateTransactionAsync", "FiskalyAPI", ex.Message);
                if (ex.Message.Contains("access token expired") && authenticateRetry)
                {
                    authenticateRetry = false;
                    await Authenticate();
                    string retryResult = await UpdateTransactionAsync();
                    authenticateRetry = true;
                    return retryResult;
                }
                authenticateRetry = true;
                return "Fiskaly: UpdateTransactionAsync Error: " + ex?.ToString();
            }
        }

        public static global::Fiskaly.Client.Models.FiskalyHttpResponse StartTransactionOld()
        {
            string json = "{ \"state\": \"ACTIVE\", \"client_id\": \"" + CLIENT_ID.ToString() + "\" }";
            Encoding.UTF8.GetBytes(json);
            return null;
        }

        /// <summary>
        /// Requests a full TSS export under a new export id, polls its status until it completes,
        /// then downloads the export as a .tar file named after that id into GlobalInfo.Desktop.
        /// Any failure is logged and shown in a dialog, and "Download Error" is returned.
        /// </summary>
        public static async Task<string> RetrieveExport()
        {
            try
            {
                RestClient restClient = new RestClient(new RestClientOptions(GlobalInfo.FiskalySetting.BaseUrl) { MaxTimeout = -1 });
                Guid exportId = Guid.NewGuid();
                RestRequest request = new RestRequest("/tss/" + GlobalInfo.FiskalySetting.Tss_Id + "/export/" + exportId.ToString(), Method.Put);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                string requestBody = "{}";
                request.AddStringBody(requestBody, DataFormat.Json);
                // The PUT response is not inspected; a rejected export request shows up through
                // the status polling below.
                await restClient.ExecuteAsync(request, default(CancellationToken));
                bool isStatusCompleted = false;
                while (!isStatusCompleted)
                {
                    RestClient statusClient = new RestClient(new RestClientOptions(GlobalInfo.FiskalySetting.BaseUrl) { MaxTimeout = -1 });
                    request = new RestRequest("/tss/" + GlobalInfo.FiskalySetting.Tss_Id + "/export/" + exportId.ToString(), Method.Get);
                    request.AddHeader("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                    RestResponse statusResponse = await statusClient.ExecuteAsync(request, default(CancellationToken));
                    // An unsuccessful status request or an empty body yields null, which the next
                    // check turns into an exception carrying the raw response content.
                    Response84 status = statusResponse.IsSuccessful && !string.IsNullOrWhiteSpace(statusResponse.Content) ? JsonConvert.DeserializeObject<Response84>(statusResponse.Content) : null;
                    if (status == null || status.State == ExportState.ERROR)
                    {
                        throw new Exception("Export failed: " + statusResponse.Content);
                    }
                    if (status.State == ExportState.COMPLETED)
                    {
                        isStatusCompleted = true;
                    }
                    else
                    {
                        // Waits 2000 ms between polls. The loop ends only on COMPLETED or when the
                        // exception above is thrown.
                        await Task.Delay(2000);
                    }
                }
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + GlobalInfo.FiskalySetting.Token);
                client = new FiskalyClient(httpClient);
                client.BaseUrl = GlobalInfo.FiskalySetting.BaseUrl;
                FileResponse fileResponse = await client.RetrieveExportFileAsync(Guid.Parse(GlobalInfo.FiskalySetting.Tss_Id), exportId);
                // The path is plain concatenation, so GlobalInfo.Desktop must end with a directory
                // separator for the file to land inside that folder; File.Create overwrites an
                // existing file of the same name.
                using (FileStream fileStream = File.Create(GlobalInfo.Desktop + exportId.ToString() + ".tar"))
                {
                    // The stream is copied synchronously inside the async method and closed when
                    // the using block ends.
                    fileResponse.Stream.CopyTo(fileStream);
                }
                return "File is downloaded to: " + GlobalInfo.Desktop + exportId.ToString() + ".tar";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("RetrieveExport", "FiskalyAPI", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return "Download Error";
            }
        }

        /// <summary>
        /// Writes a new API key and secret to the settings store, with every other setting argument
        /// null, marks this computer as the TSS computer and then calls GetFiskalySetting.
        /// Authenticate must run afterwards to get a token for the new credentials.
        /// </summary>
        public static async Task<string> UpdateApiKeyAndSecret(string apiKey, string apiSecret)
        {
            try
            {
                UpdateData _updateData = new UpdateData();
                await _updateData.FiskalySettingAsync(apiKey, apiSecret, null, null, null, null);
                // The flag is set before GetFiskalySetting runs, so it stays true even if that
                // call throws.
                GlobalInfo.IsTssComputer = true;
                GlobalFunctions globalFunctions = new GlobalFunctions();
                await globalFunctions.GetFiskalySetting();
                return "Update ApiKey And Api Secret Done";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("UpdateApiKeyAndSecret", "FiskalyAPI", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return "Update ApiKey And Api Secret Error";
            }
        }
    }
}
