/*
 * Wraps a cloud payment-terminal (ECR) HTTP API: each public call POSTs a JSON body over TLS 1.2
 * with a client certificate and returns the parsed JSON reply. A session always runs in a fixed
 * order: AuthenticateAsync yields a bearer token, AllocateAsync exchanges it for a secureString,
 * the transaction calls use both, and ReleaseAsync ends the session. The Run* methods chain that
 * whole sequence themselves and release the session in a finally block. Every request goes through
 * PostAsync and SendAsync, which turn HTTP error replies into SwitchioCloudEcrException and
 * aborted requests into OperationCanceledException. One client certificate is loaded once and
 * shared by all requests until Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Pos_dk.Services.DALVARIO.SwitchIo
{
    /// <summary>
    /// Holds no per-session state: the token and secureString are passed into each call, so one
    /// instance can serve successive sessions.
    /// </summary>
    public sealed class SwitchioCloudEcrApi : IDisposable
    {
        private readonly SwitchioCloudEcrSettings _settings;
        private readonly Uri _baseUri;
        private readonly X509Certificate2 _clientCertificate;

        public SwitchioCloudEcrApi(SwitchioCloudEcrSettings settings)
        {
            _settings = settings;
            _baseUri = new Uri(settings.BaseUrl.TrimEnd('/') + "/");
            // ServicePointManager is process-wide, so this applies TLS 1.2 to every HttpWebRequest
            // in the process, not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // In-memory PFX bytes take precedence; the file path is used only when the bytes are
            // null. MachineKeySet puts the private key in the machine key store rather than the
            // user profile.
            _clientCertificate = settings.ClientCertificatePfxBytes != null
                ? new X509Certificate2(settings.ClientCertificatePfxBytes, settings.ClientCertificatePfxPassword,
                    X509KeyStorageFlags.MachineKeySet)
                : new X509Certificate2(settings.ClientCertificatePfxPath, settings.ClientCertificatePfxPassword,
                    X509KeyStorageFlags.MachineKeySet);
        }

        public async Task<string> AuthenticateAsync(CancellationToken ct = default)
        {
            // Credentials go as HTTP Basic, "username:password" in UTF-8 then Base64; every later
            // call uses the returned token as a Bearer header instead.
            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_settings.Username}:{_settings.Password}"));
            // Authentication is the one call that bypasses PostAsync, because it needs a Basic
            // header and sends an empty JSON object as its body.
            var raw = await SendAsync("authenticate", $"Basic {basic}", "{}", "authenticate", ct);
            var parsed = JsonConvert.DeserializeObject<AuthenticateResponse>(raw);
            return parsed.Token;
        }

        public async Task<string> AllocateAsync(string token, CancellationToken ct = default)
        {
            // Anonymous-type property names become the JSON keys, so these are sent in camelCase
            // exactly as written.
            var payload = new
            {
                network = _settings.Network,
                terminalId = _settings.TerminalId,
                secret = _settings.Secret,
                cashRegisterId = _settings.CashRegisterId
            };
            var raw = await PostAsync("allocate", token, payload, ct);
            var parsed = JsonConvert.DeserializeObject<AllocateResponse>(raw);
            // The returned secureString identifies the allocated terminal session and must be
            // passed to every later call until ReleaseAsync.
            return parsed.SecureString;
        }

        public Task<string> StartPaymentAsync(string token, string secureString, int amount, int currencyCode,
            string transactionId = null, CancellationToken ct = default)
            => StartTransactionAsync("payment", token, secureString, amount, currencyCode, transactionId, ct);

        public Task<string> StartRefundAsync(string token, string secureString, int amount, int currencyCode,
            string transactionId = null, CancellationToken ct = default)
            => StartTransactionAsync("refund", token, secureString, amount, currencyCode, transactionId, ct);

        // Shared start helper for payment and refund, e.g. endpoint "refund".
        private async Task<string> StartTransactionAsync(string endpoint, string token, string secureString,
            int amount, int currencyCode, string transactionId, CancellationToken ct)
        {
            // A missing or empty id is replaced by a new GUID, so the caller can always learn the
            // id from the return value.
            if (string.IsNullOrEmpty(transactionId)) transactionId = Guid.NewGuid().ToString();
            // Produces a nested body such as
            // {"secureString":"…","amount":{"transactionId":"…","amount":1000,"currencyCode":…}},
            // where the outer "amount" is the object and the inner one is the integer value.
            var payload = new { secureString, amount = new { transactionId, amount, currencyCode } };
            var raw = await PostAsync(endpoint, token, payload, ct);
            var parsed = JsonConvert.DeserializeObject<PaymentStartResponse>(raw);
            // A reply that deserializes with IsStarted false is turned into an exception carrying
            // the whole raw body; HTTP errors have already thrown inside SendAsync.
            if (!parsed.IsStarted)
                throw new SwitchioCloudEcrException(endpoint, null, endpoint + " did not start: " + raw);
            // The server's transaction id wins when it sends one; otherwise the locally supplied
            // or generated id is returned.
            return string.IsNullOrEmpty(parsed.TransactionId) ? transactionId : parsed.TransactionId;
        }

        public async Task<SwitchioCloudEcrStatus> GetStatusAsync(string token, string secureString,
            string transactionId, CancellationToken ct = default)
        {
            var payload = new { secureString, transactionId };
            var raw = await PostAsync("status", token, payload, ct);
            return JsonConvert.DeserializeObject<SwitchioCloudEcrStatus>(raw);
        }

        public async Task<SwitchioCloudEcrStatus> WaitForFinishedAsync(string token, string secureString,
            string transactionId, TimeSpan timeout, TimeSpan pollInterval, Action<string> onStatusChanged = null,
            CancellationToken ct = default)
        {
            // The deadline is fixed before the first poll, so time spent inside requests counts
            // against the timeout; with 1 minute and 1 second polls that is at most about 60
            // polls.
            var deadline = DateTime.UtcNow + timeout;
            string lastStatus = null;
            SwitchioCloudEcrStatus status;
            try
            {
                // A do-while guarantees at least one status request even with a zero timeout,
                // which also ensures status is assigned before the timeout message reads it.
                do
                {
                    status = await GetStatusAsync(token, secureString, transactionId, ct);
                    // The callback fires only when the status string changes, not on every poll,
                    // and also for the very first status.
                    if (status.Status != lastStatus)
                    {
                        lastStatus = status.Status;
                        onStatusChanged?.Invoke(status.Status);
                    }
                    // The comparison is ordinal and case-sensitive; only the exact string
                    // "Finished" ends the loop.
                    if (status.Status == "Finished") return status;
                    await Task.Delay(pollInterval, ct);
                } while (DateTime.UtcNow < deadline);
            }
            catch (OperationCanceledException)
            {
                // Caller gave up (e.g. UI cancel button): free the terminal instead of leaving it stuck.
                try { await CancelAsync(token, secureString, transactionId, CancellationToken.None); } catch { }
                // Cancellation is rethrown unchanged after the best-effort cancel; errors from
                // CancelAsync itself are swallowed so they cannot mask it.
                throw;
            }
            // On timeout the terminal is also sent a cancel with a non-cancellable token before
            // the TimeoutException reports the last status seen.
            try { await CancelAsync(token, secureString, transactionId, CancellationToken.None); } catch { }
            throw new TimeoutException($"Transaction {transactionId} did not finish within {timeout}; last status: {status.Status}");
        }

        public async Task<bool> CancelAsync(string token, string secureString, string transactionId,
            CancellationToken ct = default)
        {
            var payload = new { secureString, transactionId };
            var raw = await PostAsync("cancel", token, payload, ct);
            var parsed = JsonConvert.DeserializeObject<CancelResponse>(raw);
            // Success means the reply's ApiRc is 0; any other value returns false rather than
            // throwing.
            return parsed.ApiRc == 0;
        }

        public async Task<SwitchioCloudEcrResult> GetResultAsync(string token, string secureString,
            string transactionId, CancellationToken ct = default)
        {
            var payload = new { secureString, transactionId };
            var raw = await PostAsync("result", token, payload, ct);
            return JsonConvert.DeserializeObject<SwitchioCloudEcrResult>(raw);
        }

        public async Task<bool> ConfirmAsync(string token, string secureString, string transactionId, bool confirm,
            CancellationToken ct = default)
        {
            var payload = new { secureString, transactionId, confirm };
            var raw = await PostAsync("confirm", token, payload, ct);
            var parsed = JsonConvert.DeserializeObject<ConfirmResponse>(raw);
            return parsed.IsConfirmed;
        }

        public async Task ReleaseAsync(string token, string secureString, CancellationToken ct = default)
        {
            // Keys come from the member names, so this body carries "TerminalId" and "Network" in
            // PascalCase, unlike the camelCase keys in AllocateAsync.
            var payload = new { secureString, _settings.TerminalId, _settings.Network };
            await PostAsync("release", token, payload, ct);
        }

        public async Task<SwitchioCloudEcrTerminalStatus> CheckTerminalStatusAsync(string token, string secureString,
            bool checkOnline = true, CancellationToken ct = default)
        {
            var payload = new { secureString, checkOnline };
            var raw = await PostAsync("terminal", token, payload, ct);
            return JsonConvert.DeserializeObject<SwitchioCloudEcrTerminalStatus>(raw);
        }

        /// <summary>Terminal state check (/terminal): terminal + online state. Allocates and releases its own session.</summary>
        public async Task<SwitchioCloudEcrTerminalStatus> RunTerminalStatusAsync(bool checkOnline = true, CancellationToken ct = default)
        {
            // Authentication and allocation happen before the try block, so a failure there leaves
            // no session to release.
            var token = await AuthenticateAsync(ct);
            var secureString = await AllocateAsync(token, ct);
            try { return await CheckTerminalStatusAsync(token, secureString, checkOnline, ct); }
            finally { await ReleaseAsync(token, secureString, CancellationToken.None); }
        }

        public async Task<string> StartClosingAsync(string token, string secureString, string transactionId = null,
            CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(transactionId)) transactionId = Guid.NewGuid().ToString();
            // Same start shape as payments but under a "closing" object, with limit always sent as
            // an empty string.
            var payload = new { secureString, closing = new { transactionId, limit = "" } };
            var raw = await PostAsync("closing", token, payload, ct);
            var parsed = JsonConvert.DeserializeObject<PaymentStartResponse>(raw);
            if (!parsed.IsStarted)
                throw new SwitchioCloudEcrException("closing", null, "Closing did not start: " + raw);
            return string.IsNullOrEmpty(parsed.TransactionId) ? transactionId : parsed.TransactionId;
        }

        /// <summary>Z-report (day closing): /closing then poll /status until Finished, then /result. Allocates and releases its own session.</summary>
        public async Task<SwitchioCloudEcrResult> RunZReportAsync(string transactionId = null, CancellationToken ct = default)
        {
            var token = await AuthenticateAsync(ct);
            var secureString = await AllocateAsync(token, ct);
            try
            {
                var startedTxId = await StartClosingAsync(token, secureString, transactionId, ct);
                // Day closing gets a one-minute timeout with one-second polls and no status
                // callback.
                await WaitForFinishedAsync(token, secureString, startedTxId, TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(1), null, ct);
                return await GetResultAsync(token, secureString, startedTxId, ct);
            }
            finally { await ReleaseAsync(token, secureString, CancellationToken.None); }
        }

        public async Task<System.Collections.Generic.List<SwitchioCloudEcrTransactionItem>> GetTransactionsAsync(string token, string secureString, CancellationToken ct = default)
        {
            var payload = new { secureString };
            var raw = await PostAsync("transactions", token, payload, ct);
            // A JSON body of null deserializes to null, which is replaced by an empty list so
            // callers can iterate without a check.
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<SwitchioCloudEcrTransactionItem>>(raw) ?? new System.Collections.Generic.List<SwitchioCloudEcrTransactionItem>();
        }

        /// <summary>X-report on transactions stored in the terminal: /transactions only. Allocates and releases its own session.</summary>
        public async Task<SwitchioCloudEcrXReportTotals> RunXReportAsync(CancellationToken ct = default)
        {
            var token = await AuthenticateAsync(ct);
            var secureString = await AllocateAsync(token, ct);
            try
            {
                var items = await GetTransactionsAsync(token, secureString, ct);
                // TotalCount counts every item, so types matching none of the three rules below
                // are counted but add to no amount.
                var totals = new SwitchioCloudEcrXReportTotals { TotalCount = items.Count };
                foreach (var item in items)
                {
                    // Matching is on the upper-cased type, so "sale" and "Sale" both count; a null
                    // type becomes empty and matches nothing.
                    var t = (item.TransactionType ?? string.Empty).ToUpperInvariant();
                    // The order of tests decides overlaps: "SALE_ADJ" counts as a sale, never as
                    // an adjustment, because the prefix check comes first.
                    if (t.StartsWith("SALE")) { totals.SalesCount++; totals.SalesAmount += item.Amount; }
                    else if (t.StartsWith("REFUND")) { totals.RefundCount++; totals.RefundAmount += item.Amount; }
                    else if (t.Contains("ADJ")) { totals.AdjustCount++; totals.AdjustAmount += item.Amount; }
                }
                return totals;
            }
            finally { await ReleaseAsync(token, secureString, CancellationToken.None); }
        }

        /// <summary>One-shot sale: auth → allocate → start → poll until Finished → get result. Releases on the way out.</summary>
        /// <param name="transactionId">Optional. Pass an externally-generated id to keep it in sync with the terminal.</param>
        public Task<SwitchioCloudEcrResult> RunSaleAsync(int amount, int currencyCode, string transactionId = null, Action<string> onStatusChanged = null, CancellationToken ct = default)
            => RunTransactionAsync("payment", amount, currencyCode, transactionId, onStatusChanged, ct);

        /// <summary>One-shot refund (/refund): auth → allocate → start → poll until Finished → get result.</summary>
        public Task<SwitchioCloudEcrResult> RunRefundAsync(int amount, int currencyCode, string transactionId = null, Action<string> onStatusChanged = null, CancellationToken ct = default)
            => RunTransactionAsync("refund", amount, currencyCode, transactionId, onStatusChanged, ct);

        /// <summary>
        /// The endpoint string only selects between the refund start and the payment start; any
        /// value other than "refund" starts a payment.
        /// </summary>
        private async Task<SwitchioCloudEcrResult> RunTransactionAsync(string endpoint, int amount, int currencyCode, string transactionId, Action<string> onStatusChanged, CancellationToken ct)
        {
            var token = await AuthenticateAsync(ct);
            var secureString = await AllocateAsync(token, ct);
            try
            {
                var startedTxId = endpoint == "refund"
                    ? await StartRefundAsync(token, secureString, amount, currencyCode, transactionId, ct)
                    : await StartPaymentAsync(token, secureString, amount, currencyCode, transactionId, ct);
                // Sales and refunds wait up to two minutes, polling once a second; a timeout or
                // cancellation there sends a cancel to the terminal before the error reaches this
                // method's finally.
                await WaitForFinishedAsync(token, secureString, startedTxId, TimeSpan.FromMinutes(2), TimeSpan.FromSeconds(1), onStatusChanged, ct);
                var result = await GetResultAsync(token, secureString, startedTxId, ct);
                // When the result asks for confirmation it is confirmed with true automatically;
                // the result returned is the one read before confirming, and ConfirmAsync's
                // boolean is not checked.
                if (result.IsConfirmNeeded)
                    await ConfirmAsync(token, secureString, startedTxId, true, ct);
                return result;
            }
            finally { await ReleaseAsync(token, secureString, CancellationToken.None); }
        }

        /// <summary>
        /// The path doubles as the step name used in error messages, and the payload is serialized
        /// with default Newtonsoft settings.
        /// </summary>
        private Task<string> PostAsync(string path, string token, object payload, CancellationToken ct)
            => SendAsync(path, "Bearer " + token, JsonConvert.SerializeObject(payload), path, ct);

        private async Task<string> SendAsync(string path, string authorizationHeader, string jsonBody,
            string step, CancellationToken ct)
        {
            var url = new Uri(_baseUri, path);
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Neither GetRequestStreamAsync nor GetResponseAsync takes the token, so cancellation
            // works by aborting the request, which surfaces as a WebException handled below; the
            // registration is removed when the using block exits.
            using (ct.Register(() => request.Abort()))
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.UserAgent = "Ixbenix_Verifone_Switchio_Smoke/1.0";
                request.Headers["Authorization"] = authorizationHeader;
                request.ClientCertificates.Add(_clientCertificate);
                // Each request closes its connection instead of keeping it for reuse.
                request.KeepAlive = false;

                var requestBytes = Encoding.UTF8.GetBytes(jsonBody);
                // ContentLength must be set before the request stream is opened; it is the UTF-8
                // byte count, which differs from the string length for non-ASCII text.
                request.ContentLength = requestBytes.Length;

                HttpWebResponse response;
                try
                {
                    using (var requestStream = await request.GetRequestStreamAsync())
                        await requestStream.WriteAsync(requestBytes, 0, requestBytes.Length, ct);

                    response = (HttpWebResponse)await request.GetResponseAsync();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
                {
                    // A cancellation that happens to arrive with an error response is still
                    // reported as cancellation rather than as an HTTP failure.
                    ct.ThrowIfCancellationRequested();
                    string errorBody;
                    using (errorResponse)
                    using (var stream = errorResponse.GetResponseStream())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        errorBody = await reader.ReadToEndAsync();
                    // Collects three tracing headers for the error message, each as "name=value";
                    // a header the server did not send appears with an empty value.
                    var headers = string.Join("\n  ", new[] { "X-Trace-ID", "X-Request-Id", "AuthBrokerTraceID" }
                        .Select(k => k + "=" + errorResponse.Headers[k]));
                    throw new SwitchioCloudEcrException(step, (int)errorResponse.StatusCode,
                        $"Switch.IO Cloud ECR {step} failed with HTTP {(int)errorResponse.StatusCode}\n  {headers}\n{errorBody}");
                }
                catch (WebException) when (ct.IsCancellationRequested)
                {
                    // Any WebException without an HTTP response, raised while the token is
                    // cancelled, is treated as the abort triggered above; other transport errors
                    // propagate as WebException.
                    throw new OperationCanceledException(ct);
                }

                using (response)
                {
                    // The body is read as UTF-8 regardless of any charset the response declares.
                    var stream = response.GetResponseStream();
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        return await reader.ReadToEndAsync();
                }
            }
        }

        public void Dispose()
        {
            // Releases the certificate's resources; the instance should not send requests
            // afterwards.
            _clientCertificate?.Reset();
        }

        /// <summary>
        /// The private response classes mirror JSON reply bodies; Newtonsoft matches their property
        /// names to JSON keys case-insensitively by default, and missing keys leave default values.
        /// </summary>
        private sealed class AuthenticateResponse { public string ApiMessage { get; set; } public int ApiRc { get; set; } public string Token { get; set; } }
        private sealed class AllocateResponse { public string ApiMessage { get; set; } public int ApiRc { get; set; } public string SecureString { get; set; } }
        private sealed class PaymentStartResponse
        {
            public string ApiMessage { get; set; }
            public int ApiRc { get; set; }
            public string TransactionId { get; set; }
            public bool IsStarted { get; set; }
            public string Status { get; set; }
        }
        private sealed class ConfirmResponse { public string TransactionId { get; set; } public bool IsConfirmed { get; set; } }
        private sealed class CancelResponse { public string ApiMessage { get; set; } public int ApiRc { get; set; } }
    }
}
