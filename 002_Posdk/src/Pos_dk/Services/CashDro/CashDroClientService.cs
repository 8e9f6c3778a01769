/*
 * Wraps the HTTP web service of a cash-handling device. Every device call is a GET to
 * Cashdro3WS/index3.php whose query string carries an operation name, the configured credentials
 * and per-call fields, and SendAndValidateAsync turns each reply into a JObject or null. Start
 * methods send startOperation and return the new operation id, or 0 when no id came back. The Run
 * methods then acknowledge that id, poll askOperation through ParseOperationStatus until the
 * operation reaches Finished (or reaches Executing and is then manually finalized), and mark it
 * imported. Finalize, cancel and partial-unload requests all send finishOperation with different
 * type codes, using the settings and the single HttpClient fixed in the constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.Models.CashDro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Pos_dk.Services.CashDro
{
    /// <summary>
    /// One instance owns one HttpClient and one set of credentials, so it is meant to be disposed
    /// when the caller is done; after Dispose, each method that calls EnsureNotDisposed throws
    /// ObjectDisposedException.
    /// </summary>
    public sealed class CashDroClientService : IDisposable
    {
        /// <summary>
        /// Once the constructor finishes, BaseUrl, Username and Password are all non-blank.
        /// OperationTimeout and PollInterval are read by the polling loops but not set in the
        /// constructor, so their values come from the options type itself.
        /// </summary>
        private readonly CashDroClientOptions _options;
        /// <summary>
        /// All requests share this client. Its 3-second Timeout applies to each single request; a
        /// request that runs longer throws inside SendAndValidateAsync, which catches it, logs it
        /// and returns null.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Set by the first Dispose call and never cleared.
        /// </summary>
        private bool _disposed;

        public CashDroClientService()
        {
            // Values come from global company info through ?. chains, so any missing level yields
            // null, which the checks below reject. PosId is never blank: concatenating a null id
            // still leaves the fixed prefix, and an id of 12 gives the prefix followed by "12".
            var options = new CashDroClientOptions
            {
                BaseUrl = Helper.GlobalInfo.CompanyInfo?.Computer?.CashDro?.BaseUrl,
                Username = Helper.GlobalInfo.CompanyInfo?.Computer?.CashDro?.Username,
                Password = Helper.GlobalInfo.CompanyInfo?.Computer?.CashDro?.Password,
                PosId = "DALVARIO"+Helper.GlobalInfo.CompanyInfo?.EvmeBexPosId,
                PosUser = Helper.GlobalInfo.Username,
                IgnoreServerCertificateErrors = true
            };
            // The checks run in the order BaseUrl, Username, Password, so only the first missing
            // setting is reported. Each one shows a modal dialog that blocks until it is closed,
            // then throws, so no instance is ever built without all three values.
            if (String.IsNullOrWhiteSpace(options.BaseUrl))
            {
                new View.MessageBoxCustom("BaseUrl is required.",View.MessageType.Error).ShowDialog();
                throw new InvalidOperationException("BaseUrl is required.");
            }
            if (String.IsNullOrWhiteSpace(options.Username))
            {
                new View.MessageBoxCustom("Username is required.", View.MessageType.Error).ShowDialog();
                throw new InvalidOperationException("Username is required.");
            }
            if (String.IsNullOrWhiteSpace(options.Password))
            {
                new View.MessageBoxCustom("Password is required.", View.MessageType.Error).ShowDialog();
                throw new InvalidOperationException("Password is required.");
            }
            _options = options;

            // IgnoreServerCertificateErrors is always true here, so the callback accepts every
            // server certificate and HTTPS connections to the device proceed even when its
            // certificate does not validate.
            var handler = new HttpClientHandler();
            if (_options.IgnoreServerCertificateErrors)
            {
                handler.ServerCertificateCustomValidationCallback =
                    (_, __, ___, ____) => true;
            }

            // Because disposeHandler is true, disposing the client in Dispose also disposes this
            // handler.
            _httpClient = new HttpClient(handler, disposeHandler: true)
            {
                Timeout = TimeSpan.FromSeconds(3)
            };
        }

        /// <summary>
        /// Start a sale, wait until it is finished, then import it.
        /// </summary>
        public async Task<CashDroTransactionResult> RunSaleAsync(
            decimal amount,
            string aliasId = null,
            IProgress<CashDroOperationStatus> progress = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Converts amount to cents and runs the start, acknowledge, wait and import sequence
            // in RunTransactionAsync.
            return await RunTransactionAsync(CashDroTransactionType.Sale, amount, aliasId, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Start a payment, wait until it is finished, then import it.
        /// </summary>
        public async Task<CashDroTransactionResult> RunPaymentAsync(
            decimal amount,
            string aliasId = null,
            IProgress<CashDroOperationStatus> progress = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await RunTransactionAsync(CashDroTransactionType.Payment, amount, aliasId, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a sale without waiting for the hardware loop.
        /// </summary>
        public async Task<long> StartSaleAsync(
            decimal amount,
            string aliasId = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Returns right after startOperation with the id, or 0 on failure. The caller must
            // then acknowledge, poll and import the operation itself, for example with
            // AcknowledgeOperationAsync followed by WaitAndImportAsync.
            return await StartOperationAsync(CashDroTransactionType.Sale, amount, aliasId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a payment without waiting for the hardware loop.
        /// </summary>
        public async Task<long> StartPaymentAsync(
            decimal amount,
            string aliasId = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await StartOperationAsync(CashDroTransactionType.Payment, amount, aliasId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends acknowledgeOperationId, which moves an operation out of the state that ParseState
        /// maps to PendingAcknowledge. The Run methods send it right after a successful start and
        /// before polling.
        /// </summary>
        public async Task AcknowledgeOperationAsync(
            long operationId,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();
            // Only negative ids are rejected here, so an id of 0 is still sent to the device.
            if (operationId < 0)
            {
                new View.MessageBoxCustom("operationId is required.", View.MessageType.Error).ShowDialog();
                return;
            }

            // Credentials travel as ordinary query parameters on this request, as they do on every
            // other request built here.
            var query = new Dictionary<string, string>
            {
                ["operation"] = "acknowledgeOperationId",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["operationId"] = operationId.ToString()
            };

            // The parsed reply is discarded, so a failed acknowledge only shows up as a log line
            // written by SendAndValidateAsync.
            await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the id is below 1, when the request fails in any way
        /// SendAndValidateAsync handles, or when the reply has no operation object. The polling
        /// loops treat null as a reason to wait and ask again.
        /// </summary>
        public async Task<CashDroOperationStatus> AskOperationAsync(
            long operationId,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();
            if (operationId < 1)
            {
                new View.MessageBoxCustom("operationId is required.", View.MessageType.Error).ShowDialog();
                return null;
            }

            var query = new Dictionary<string, string>
            {
                ["operation"] = "askOperation",
                ["operationId"] = operationId.ToString(),
                ["name"] = _options.Username,
                ["password"] = _options.Password
            };

            var json = await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
            // A reply that passed validation is turned into a typed status; a failed request
            // yields null without showing a dialog.
            return (json != null) ? ParseOperationStatus(json) : null;
        }

        /// <summary>
        /// Sends finishOperation with type 1 and ignores the reply. The manual-finish paths call
        /// this once the operation is executing, or when it never reached Finished while being
        /// watched.
        /// </summary>
        public async Task FinalizeOperationAsync(
            long operationId,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            await FinishOperationAsync(operationId, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same request as finalize but with type 2; the raw reply, or null on failure, is passed
        /// back to the caller.
        /// </summary>
        public async Task<JObject> CancelOperationAsync(
            long operationId,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await FinishOperationAsync(operationId, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This is the last step of every Run path. It is reached even when waiting ended in a
        /// timeout with a null status, so an operation gets marked imported whether or not Finished
        /// was ever observed.
        /// </summary>
        public async Task SetOperationImportedAsync(
            long operationId,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();
            if (operationId < 1)
            {
                new View.MessageBoxCustom("operationId is required.", View.MessageType.Error).ShowDialog();
                return;
            }

            var query = new Dictionary<string, string>
            {
                ["operation"] = "setOperationImported",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["operationId"] = operationId.ToString()
            };
            await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only builds a URL for the device's web interface; no request is sent.
        /// </summary>
        public string GetSplashScreenUrl()
        {
            return EnsureTrailingSlash(_options.BaseUrl) + "Cashdro3Web/index.html#/splash/true";
        }

        /// <summary>
        /// Start, acknowledge, wait for Finished, then import, strictly in that order. If starting
        /// fails, a result with the returned id and a null status comes back and the device is not
        /// contacted again. A timeout gives FinalStatus null but still imports. Cancellation throws
        /// from the wait and skips the import.
        /// </summary>
        private async Task<CashDroTransactionResult> RunTransactionAsync(
            CashDroTransactionType type,
            decimal amount,
            string aliasId,
            IProgress<CashDroOperationStatus> progress,
            System.Threading.CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            var operationId = await StartOperationAsync(type, amount, aliasId, cancellationToken).ConfigureAwait(false);
            // StartOperationAsync returns 0 for every failure, so any id below 1 means no
            // operation exists on the device.
            if (operationId < 1)
            {
                return new CashDroTransactionResult { OperationId = operationId, TransactionType = type, FinalStatus = null };
            }

            await AcknowledgeOperationAsync(operationId, cancellationToken).ConfigureAwait(false);

            CashDroOperationStatus finalStatus = await WaitUntilFinishedAsync(operationId, progress, cancellationToken).ConfigureAwait(false);

            await SetOperationImportedAsync(operationId, cancellationToken).ConfigureAwait(false);

            return new CashDroTransactionResult
            {
                OperationId = operationId,
                TransactionType = type,
                FinalStatus = finalStatus
            };
        }

        /// <summary>
        /// Builds the parameters JSON from the amount in cents, serialized as a string: 12.50
        /// becomes {"total":"1250"}. The posid, posuser and aliasid keys are added only when
        /// non-blank, so a blank alias simply leaves the key out.
        /// </summary>
        private async Task<long> StartOperationAsync(
            CashDroTransactionType type,
            decimal amount,
            string aliasId,
            System.Threading.CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            // A negative amount shows a dialog inside ToCents and yields 0, and the operation is
            // still started with total "0".
            int cents = ToCents(amount);
            string jsonParams = JsonConvert.SerializeObject(new { total = cents.ToString(CultureInfo.InvariantCulture) });

            var query = new Dictionary<string, string>
            {
                ["operation"] = "startOperation",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["type"] = ((int)type).ToString(CultureInfo.InvariantCulture),
                ["parameters"] = jsonParams
            };

            if (!String.IsNullOrWhiteSpace(_options.PosId))
                query["posid"] = _options.PosId;

            if (!String.IsNullOrWhiteSpace(_options.PosUser))
                query["posuser"] = _options.PosUser;

            if (!String.IsNullOrWhiteSpace(aliasId))
                query["aliasid"] = aliasId;

            var json = await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
            if(json != null)
            {
                // The id is read as text from response.operation.operationId. Int64.Parse throws
                // FormatException on non-numeric text, and that exception reaches the caller
                // because this line is outside any try.
                var operationId = (string)json["response"]?["operation"]?["operationId"];
                if (String.IsNullOrWhiteSpace(operationId))
                {
                    new View.MessageBoxCustom(
                        $"CashDro did not return operationId.",View.MessageType.Error).ShowDialog();
                }
                else
                {
                    return Int64.Parse(operationId);
                }
            }
            // A reached 0 means either that the request failed, which is logged only, or that the
            // reply had no id, which was shown in a dialog.
            return 0;
        }

        /// <summary>
        /// Shared by finalize and cancel: the type value is 1 for a manual finalize and 2 for a
        /// manual cancel. An id below 1 shows a dialog and returns null without any request.
        /// </summary>
        private async Task<JObject> FinishOperationAsync(
            long operationId,
            bool cancel,
            System.Threading.CancellationToken cancellationToken)
        {
            EnsureNotDisposed();
            if (operationId < 1)
            {
                new View.MessageBoxCustom($"operationId is required.", View.MessageType.Error).ShowDialog();
                return null;
            }

            var query = new Dictionary<string, string>
            {
                ["operation"] = "finishOperation",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["operationId"] = operationId.ToString(),
                ["type"] = cancel ? "2" : "1" // manualcancel=2, manualfinalize=1
            };

            return await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Polls askOperation until the state is Finished. Only the timeout, cancellation or a
        /// Finished state end the loop; a null status, for example while the device is offline,
        /// just waits one PollInterval and asks again. The timeout is checked before each request,
        /// so the real duration can overrun by one request plus one interval. Every non-null
        /// status, including the final one, is reported to progress.
        /// </summary>
        private async Task<CashDroOperationStatus> WaitUntilFinishedAsync(
            long operationId,
            IProgress<CashDroOperationStatus> progress,
            System.Threading.CancellationToken cancellationToken)
        {
            var startedUtc = DateTime.UtcNow;

            while (true)
            {
                // Cancellation surfaces as OperationCanceledException, either from this check or
                // from Task.Delay, and is not turned into a null result.
                cancellationToken.ThrowIfCancellationRequested();

                if (DateTime.UtcNow - startedUtc > _options.OperationTimeout)
                {
                    // After ConfigureAwait(false) this code can be running on a thread-pool
                    // thread, and WPF windows must be created on the UI thread, so the dialog is
                    // marshalled through the dispatcher.
                    Application.Current.Dispatcher.Invoke(() => new View.MessageBoxCustom("CashDro operation timed out.", View.MessageType.Error).ShowDialog());
                    return null;
                }

                var status = await AskOperationAsync(operationId, cancellationToken).ConfigureAwait(false);
                if (status == null)
                {
                    await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                if (progress != null)
                {
                    progress.Report(status);
                }

                if (status.State == CashDroOperationState.Finished)
                {
                    return status;
                }

                await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the parsed reply only when the HTTP status is a success, the body is a JSON
        /// object and its code is 1. In every other case it logs through WriteLog and returns null
        /// rather than throwing. The outer catch also swallows OperationCanceledException from
        /// SendAsync, so cancelling during a request gives null here instead of an exception.
        /// </summary>
        private async Task<JObject> SendAndValidateAsync(
            Dictionary<string, string> query,
            System.Threading.CancellationToken cancellationToken)
        {
            var url = BuildWsUrl(query);
            // Each request is disposed after use; only the shared client lives on.
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                request.Headers.Accept.Clear();
                request.Headers.Accept.ParseAdd("application/json");

                try
                {
                    using (HttpResponseMessage response = await _httpClient
                        .SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken)
                        .ConfigureAwait(false))
                    {
                        // The body is read before the status check so that it can be included in
                        // the HTTP error log entry.
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        if (!response.IsSuccessStatusCode)
                        {
                            Helper.GlobalInfo.WriteLog("SendAndValidateAsync", "Master", $"CashDro HTTP error {(int)response.StatusCode} ({response.StatusCode}). Body: " + body);
                            return null;
                        }

                        JObject json;
                        try
                        {
                            json = JObject.Parse(body);
                        }
                        catch (Exception ex)
                        {
                            Helper.GlobalInfo.WriteLog("SendAndValidateAsync", "Master", "CashDro returned invalid JSON: " + body + ex.Message);
                            return null;
                        }

                        if (json != null)
                        {
                            // A missing code becomes int.MinValue, so a reply without a code
                            // counts as a failure just like any code other than 1.
                            var code = json.Value<int?>("code") ?? int.MinValue;
                            // The device's error text is read from response.errorMessage, with a
                            // generic text when it is absent; it is only used in the log line.
                            var errorMessage = (string)json["response"]?["errorMessage"] ?? "Unknown CashDro error";

                            // code == 1 means success.
                            if (code != 1)
                            {
                                Helper.GlobalInfo.WriteLog("SendAndValidateAsync", "Master", "CashDro returned invalid JSON: " + code + ", " + errorMessage);
                                return null;
                            }
                        }

                        return json;
                    }
                }
                catch (Exception ex)
                {
                    Helper.GlobalInfo.WriteLog("SendAndValidateAsync", "Master", "Error: CashDro offline, " + ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// The operation fields sit at response.operation.operation, while withError and messages
        /// are read one level higher, at response.operation. Numeric fields are parsed leniently,
        /// so a missing or non-integer value becomes 0; for example a total of "1250" gives
        /// TotalCents 1250.
        /// </summary>
        private CashDroOperationStatus ParseOperationStatus(JObject json)
        {
            // If this object is missing, a dialog is shown and null is returned, which the polling
            // loops treat like a failed request.
            var operation = json["response"]?["operation"]?["operation"] as JObject;
            if (operation == null)
            {
                new View.MessageBoxCustom("CashDro askOperation response does not contain operation data.",View.MessageType.Error).ShowDialog();
                return null;
            }

            var status = new CashDroOperationStatus
            {
                OperationId = (string)operation["operationid"] ?? String.Empty,
                RawState = (string)operation["state"] ?? String.Empty,
                State = ParseState((string)operation["state"]),
                TotalCents = ParseInt(operation["total"]),
                TotalInCents = ParseInt(operation["totalin"]),
                TotalOutCents = ParseInt(operation["totalout"]),
                AmountChangeNotAvailableCents = ParseInt(operation["amountchangenotavailable"]),
                WithError = ParseBool(json["response"]?["operation"]?["withError"]),
                PayInProgress = ParseInt(operation["payInProgress"]),
                PayOutProgress = ParseInt(operation["payOutProgress"])
            };

            // Each message entry is added as an integer code; entries that do not parse as
            // integers are silently skipped.
            var messages = json["response"]?["operation"]?["messages"] as JArray;
            if (messages != null)
            {
                foreach (var token in messages)
                {
                    int messageCode;
                    if (Int32.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out messageCode))
                    {
                        status.Messages.Add(messageCode);
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Every key and value is percent-encoded with Uri.EscapeDataString, and null values are
        /// sent as empty. For example {"operation":"askOperation","operationId":"42"} gives
        /// base/Cashdro3WS/index3.php?operation=askOperation&amp;operationId=42. JSON parameters
        /// are encoded too: {"total":"1250"} becomes %7B%22total%22%3A%221250%22%7D.
        /// </summary>
        private string BuildWsUrl(Dictionary<string, string> query)
        {
            var sb = new StringBuilder();
            sb.Append(EnsureTrailingSlash(_options.BaseUrl));
            sb.Append("Cashdro3WS/index3.php?");

            bool first = true;
            foreach (var kvp in query)
            {
                if (!first)
                    sb.Append("&");

                sb.Append(Uri.EscapeDataString(kvp.Key));
                sb.Append("=");
                sb.Append(Uri.EscapeDataString(kvp.Value ?? String.Empty));
                first = false;
            }

            return sb.ToString();
        }

        private static string EnsureTrailingSlash(string value)
        {
            return (value.EndsWith("/", StringComparison.Ordinal)) ? value : value + "/";
        }

        /// <summary>
        /// Scales to cents and rounds halves away from zero: 12.345 gives 1234.5 and then 1235, and
        /// 0.005 gives 1. The explicit decimal-to-int conversion throws OverflowException when the
        /// cent value exceeds int.MaxValue.
        /// </summary>
        private static int ToCents(decimal amount)
        {
            if (amount < 0)
            {
                new View.MessageBoxCustom("Amount cannot be negative.", View.MessageType.Error).ShowDialog();
                return 0;
            }

            return (int)(Math.Round(amount * 100, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Missing tokens, JSON null (whose text is empty) and non-integer text such as "12.5" all
        /// give 0, so callers cannot tell a missing value from a real zero.
        /// </summary>
        private static int ParseInt(JToken token)
        {
            if (token == null)
                return 0;

            int numberResult;
            if (Int32.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numberResult))
                return numberResult;

            return 0;
        }

        /// <summary>
        /// Boolean.TryParse accepts "true" and "True", which is also the text of a JSON boolean
        /// true. Failing that, only "1" counts as true, so "0", "yes" and a missing token all give
        /// false.
        /// </summary>
        private static bool ParseBool(JToken token)
        {
            if (token == null)
                return false;

            bool boolResult;
            if (Boolean.TryParse(token.ToString(), out boolResult))
                return boolResult;

            return String.Equals(token.ToString(), "1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The input is trimmed and upper-cased before matching, so " f " maps to Finished. Null,
        /// empty and any other letter map to Unknown.
        /// </summary>
        private static CashDroOperationState ParseState(string rawState)
        {
            switch ((rawState ?? String.Empty).Trim().ToUpperInvariant())
            {
                case "I":
                    return CashDroOperationState.PendingAcknowledge;
                case "Q":
                    return CashDroOperationState.Queued;
                case "E":
                    return CashDroOperationState.Executing;
                case "F":
                    return CashDroOperationState.Finished;
                default:
                    return CashDroOperationState.Unknown;
            }
        }

        private void EnsureNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Safe to call more than once, because only the first call disposes the client. After
        /// that, each method that calls EnsureNotDisposed throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            _httpClient?.Dispose();
        }
        /// <summary>
        /// Requests the coin and note denominations for a currency, with stock levels included and
        /// images left out. The pieces array is deserialized into models, and an empty list, never
        /// null, is returned when the request fails or no pieces are present. It takes no
        /// cancellation token and passes CancellationToken.None.
        /// </summary>
        public async Task<List<CashDroPieceItemModel>> GetPiecesCurrencyAsync(string currency = "DKK")
        {
            var query = new Dictionary<string, string>
            {
                ["operation"] = "getPiecesCurrency",
                ["currencyId"] = currency,
                ["includeImages"] = "0",
                ["includeLevels"] = "1",
                ["name"] = _options.Username,
                ["password"] = _options.Password
            };
            var json = await SendAndValidateAsync(query, System.Threading.CancellationToken.None);
            if(json != null)
            {
                var piecesToken = json["response"]?["operation"]?["pieces"];

                if (piecesToken != null)
                {
                    return piecesToken.ToObject<List<CashDroPieceItemModel>>();
                }
            }            
            return new List<CashDroPieceItemModel>();
        }
        /// <summary>
        /// A charge has no amount, so it goes through the manual-finish path: the operation starts,
        /// is finalized once it is executing, and is then imported.
        /// </summary>
        public async Task<CashDroTransactionResult> RunChargeAsync(
         string aliasId = null,
         IProgress<CashDroOperationStatus> progress = null,
         System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await RunTransactionWithManualFinishAsync(
                CashDroTransactionType.Charge,
                null,
                aliasId,
                progress,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a charge without an amount and returns its id, or 0, with no acknowledging or
        /// polling.
        /// </summary>
        public async Task<long> StartChargeAsync(
            string aliasId = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await StartOperationWithoutAmountAsync(CashDroTransactionType.Charge, aliasId, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Works like RunTransactionAsync except that the first loop stops as soon as the state is
        /// Executing or Finished. If Finished was not seen, including when that loop timed out with
        /// no status at all, it sends a manual finalize and then waits for Finished with a fresh
        /// timeout, so the total wait can reach two OperationTimeout spans. Import happens in every
        /// path that is not cancelled.
        /// </summary>
        private async Task<CashDroTransactionResult> RunTransactionWithManualFinishAsync(
       CashDroTransactionType type,
       decimal? amount,
       string aliasId,
       IProgress<CashDroOperationStatus> progress,
       System.Threading.CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            long operationId;
            // Only a non-null amount is converted to a total parameter; without one, the start
            // request carries no parameters key.
            if (amount.HasValue)
            {
                operationId = await StartOperationAsync(type, amount.Value, aliasId, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                operationId = await StartOperationWithoutAmountAsync(type, aliasId, cancellationToken).ConfigureAwait(false);
            }
            // A start failure returns the id, which is 0 or below, with a null status and skips
            // every later step.
            if (operationId < 1)
            {
                return new CashDroTransactionResult { OperationId = operationId, TransactionType = type, FinalStatus = null };
            }

            await AcknowledgeOperationAsync(operationId, cancellationToken).ConfigureAwait(false);

            // Wait until operation reaches at least "E" (Executing)
            CashDroOperationStatus lastStatus = null;
            var startedUtc = DateTime.UtcNow;

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (DateTime.UtcNow - startedUtc > _options.OperationTimeout)
                {
                    // On timeout the dialog is shown but the method goes on to finalize and wait;
                    // it does not return here.
                    Application.Current.Dispatcher.Invoke(() => new View.MessageBoxCustom("CashDro operation timed out before finalize.",View.MessageType.Error).ShowDialog());
                    break;
                }

                lastStatus = await AskOperationAsync(operationId, cancellationToken).ConfigureAwait(false);
                if (lastStatus == null)
                {
                    await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
                    continue;
                }
                if (progress != null) progress.Report(lastStatus);

                // Executing is enough to stop this loop, because from that point the finalize
                // request below is what ends the operation.
                if (lastStatus.State == CashDroOperationState.Executing || lastStatus.State == CashDroOperationState.Finished)
                    break;

                await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
            }

            // If not finished, send manual finalize (type=1)
            if (lastStatus == null || lastStatus.State != CashDroOperationState.Finished)
            {
                // The finalize is sent, then WaitUntilFinishedAsync polls with its own timer until
                // the state is Finished or that second timeout expires.
                await FinalizeOperationAsync(operationId, cancellationToken).ConfigureAwait(false);
                lastStatus = await WaitUntilFinishedAsync(operationId, progress, cancellationToken).ConfigureAwait(false);
            }

            await SetOperationImportedAsync(operationId, cancellationToken).ConfigureAwait(false);

            return new CashDroTransactionResult
            {
                OperationId = operationId,
                TransactionType = type,
                FinalStatus = lastStatus
            };
        }
        /// <summary>
        /// Builds the same startOperation request as StartOperationAsync but without a parameters
        /// key, returning the parsed id or 0 on failure.
        /// </summary>
        private async Task<long> StartOperationWithoutAmountAsync(
        CashDroTransactionType type,
        string aliasId,
        System.Threading.CancellationToken cancellationToken)
        {
            EnsureNotDisposed();

            var query = new Dictionary<string, string>
            {
                ["operation"] = "startOperation",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["type"] = ((int)type).ToString(CultureInfo.InvariantCulture)
            };

            if (!String.IsNullOrWhiteSpace(_options.PosId))
                query["posid"] = _options.PosId;

            if (!String.IsNullOrWhiteSpace(_options.PosUser))
                query["posuser"] = _options.PosUser;

            if (!String.IsNullOrWhiteSpace(aliasId))
                query["aliasid"] = aliasId;

            var json = await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
            if (json != null)
            {
                var operationId = (string)json["response"]?["operation"]?["operationId"];

                if (String.IsNullOrWhiteSpace(operationId))
                {
                    new View.MessageBoxCustom(
                        $"CashDro did not return operationId.",
                        View.MessageType.Error).ShowDialog();
                }
                else
                {
                    return Int64.Parse(operationId);
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Builds the startOperation request inline. Because of json?. a failed request yields a
        /// blank id, so the "did not return operationId" dialog appears here also when the request
        /// itself failed, whereas StartOperationAsync only logs in that case.
        /// </summary>
        public async Task<long> StartIncomeAsync(
            string aliasId = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();
            var query = new Dictionary<string, string>
            {
                ["operation"] = "startOperation",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["type"] = ((int)CashDroTransactionType.Income).ToString(CultureInfo.InvariantCulture)
            };

            if (!String.IsNullOrWhiteSpace(_options.PosId)) query["posid"] = _options.PosId;
            if (!String.IsNullOrWhiteSpace(_options.PosUser)) query["posuser"] = _options.PosUser;
            if (!String.IsNullOrWhiteSpace(aliasId)) query["aliasid"] = aliasId;

            var json = await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
            var operationId = (string)json?["response"]?["operation"]?["operationId"];
            if (String.IsNullOrWhiteSpace(operationId))
            {
                new View.MessageBoxCustom(
                   "CashDro did not return operationId.",
                   View.MessageType.Error).ShowDialog();
                return 0;
            }

            return Int64.Parse(operationId);
        }

        /// <summary>
        /// Follows the same sequence as RunTransactionWithManualFinishAsync for an income
        /// operation: start, acknowledge, wait for Executing or Finished, finalize if needed, wait
        /// for Finished, import.
        /// </summary>
        public async Task<CashDroTransactionResult> RunIncomeAsync(
            string aliasId = null,
            IProgress<CashDroOperationStatus> progress = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();

            var operationId = await StartIncomeAsync(aliasId, cancellationToken).ConfigureAwait(false);
            if (operationId < 1)
            {
                return new CashDroTransactionResult { OperationId = operationId, TransactionType = CashDroTransactionType.Income, FinalStatus = null };
            }

            await AcknowledgeOperationAsync(operationId, cancellationToken).ConfigureAwait(false);

            // Wait until cashdro reaches Executing (or Finished)
            CashDroOperationStatus lastStatus = null;
            var startedUtc = DateTime.UtcNow;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Unlike the manual-finish helper, a timeout here breaks out silently without any
                // dialog before finalizing.
                if (DateTime.UtcNow - startedUtc > _options.OperationTimeout)
                    break;

                lastStatus = await AskOperationAsync(operationId, cancellationToken).ConfigureAwait(false);
                if (lastStatus == null)
                {
                    await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
                    continue;
                }
                if (progress != null) progress.Report(lastStatus);

                if (lastStatus.State == CashDroOperationState.Executing || lastStatus.State == CashDroOperationState.Finished)
                    break;

                await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
            }

            // If not finished, send manual finalize (type=1)
            if (lastStatus == null || lastStatus.State != CashDroOperationState.Finished)
            {
                await FinalizeOperationAsync(operationId, cancellationToken).ConfigureAwait(false);
                lastStatus = await WaitUntilFinishedAsync(operationId, progress, cancellationToken).ConfigureAwait(false);
            }

            await SetOperationImportedAsync(operationId, cancellationToken).ConfigureAwait(false);

            return new CashDroTransactionResult
            {
                OperationId = operationId,
                TransactionType = CashDroTransactionType.Income,
                FinalStatus = lastStatus
            };
        }

        /// <summary>
        /// Starts a withdrawal with an amount in cents. The overload without an amount further down
        /// starts one with no parameters.
        /// </summary>
        public async Task<long> StartWithdrawalAsync(
            decimal amount,
        string aliasId = null,
        System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
           
            return await StartOperationAsync(CashDroTransactionType.Withdrawal, amount, aliasId, cancellationToken).ConfigureAwait(false);
        }

        public async Task<CashDroTransactionResult> RunWithdrawalAsync(
            decimal amount,
            string aliasId = null,
            IProgress<CashDroOperationStatus> progress = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
  
            // Uses the full start, acknowledge, wait for Finished, import sequence with the given
            // amount.
            return await RunTransactionAsync(CashDroTransactionType.Withdrawal, amount, aliasId, progress, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends finishOperation with type 4 and a params JSON listing the pieces to unload. The id
        /// is passed as text and never parsed. A piece worth 2000 cents at level 3 that is a bill
        /// gives
        /// {"detail":{"pieces":[{"value":"2000","level":"3","isBill":"true"}]},"stacker":{"pieces":[]}}.
        /// This request uses the key "params", while startOperation uses "parameters".
        /// </summary>
        public async Task ExecuteWithdrawalPiecesAsync(
        string operationId,
        List<CashDroWithdrawalPiece> pieces,
        System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();
            // A blank id shows a dialog and nothing is sent.
            if (String.IsNullOrWhiteSpace(operationId) && String.IsNullOrWhiteSpace(operationId))
            {
                new View.MessageBoxCustom("operationId is required.", View.MessageType.Error).ShowDialog();
                return;
            }
            // A null or empty piece list is rejected the same way, so this request always carries
            // at least one piece.
            if (pieces == null || pieces.Count == 0)
            {
                new View.MessageBoxCustom("pieces are required.", View.MessageType.Error).ShowDialog(); return;
            }
            // Build params JSON
            var detailRows = pieces
                .Select(p => new
                {
                    value = p.ValueCents.ToString(CultureInfo.InvariantCulture),
                    level = p.Level.ToString(CultureInfo.InvariantCulture),
                    isBill = p.IsBill ? "true" : "false"
                })
                .ToArray();

            string jsonParams = Newtonsoft.Json.JsonConvert.SerializeObject(
                new { detail = new { pieces = detailRows }, stacker = new { pieces = new object[0] } }
            );

            // Partial unload uses operation=finishOperation + type=4 + params.
            var query = new Dictionary<string, string>
            {
                ["operation"] = "finishOperation",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["operationId"] = operationId,
                ["type"] = "4",
                ["params"] = jsonParams
            };

            await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends finishOperation with type 3 for the given id. There is no blank check, so whatever
        /// text is passed is sent as it is.
        /// </summary>
        public async Task CancelWithdrawalAsync(
        string operationId,
        System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            EnsureNotDisposed();

            var query = new Dictionary<string, string>
            {
                ["operation"] = "finishOperation",
                ["name"] = _options.Username,
                ["password"] = _options.Password,
                ["operationId"] = operationId,
                ["type"] = "3"
            };

            await SendAndValidateAsync(query, cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// With no amount argument, a call to StartWithdrawalAsync resolves to this overload,
        /// because the other one requires an amount.
        /// </summary>
        public async Task<long> StartWithdrawalAsync(
        string aliasId = null,
        System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {

            return await StartOperationWithoutAmountAsync(CashDroTransactionType.Withdrawal, aliasId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a transfer-to-cassette operation without an amount; the id is then used to build
        /// the page URL in GetTransferToCassetteUrl.
        /// </summary>
        public async Task<long> StartTransferToCassetteAsync(
            string aliasId = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await StartOperationWithoutAmountAsync(CashDroTransactionType.TransferToCassette, aliasId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the device web page for an unload operation, with the username and password
        /// escaped into the query after the # fragment. For id 42 the result is
        /// base/Cashdro3Web/#/unload/42/false/?username=…&amp;password=…. An id below 1 shows a
        /// dialog and returns an empty string.
        /// </summary>
        public string GetTransferToCassetteUrl(long operationId)
        {
            if (operationId < 1)
            {
                new View.MessageBoxCustom(
                   "operationId is required.",
                   View.MessageType.Error).ShowDialog();
                return "";
            }

            var baseUrl = EnsureTrailingSlash(_options.BaseUrl);
            return baseUrl + "Cashdro3Web/#/unload/" + Uri.EscapeDataString(operationId.ToString()) + "/false/?username=" + Uri.EscapeDataString(_options.Username) + "&password=" + Uri.EscapeDataString(_options.Password);
        }

        /// <summary>
        /// Finishes what a Start method began: polls until Finished or timeout, then imports, even
        /// when the status is null. It neither starts nor acknowledges the operation, so those
        /// steps must come first from the caller. After Dispose, the first poll throws
        /// ObjectDisposedException through AskOperationAsync.
        /// </summary>
        public async Task<CashDroTransactionResult> WaitAndImportAsync(
            long operationId,
            CashDroTransactionType type,
            IProgress<CashDroOperationStatus> progress = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            var finalStatus = await WaitUntilFinishedAsync(operationId, progress, cancellationToken).ConfigureAwait(false);
            await SetOperationImportedAsync(operationId, cancellationToken).ConfigureAwait(false);

            return new CashDroTransactionResult
            {
                OperationId = operationId,
                TransactionType = type,
                FinalStatus = finalStatus
            };
        }
    }
}
