/*
 * Runs the cloud (Switch.IO Cloud ECR) card terminal for the sale screens: sale, refund, Z report
 * and terminal status, each in its own authenticated session through SwitchioCloudEcrApi.
 * The service address and account come from the terminal settings of this computer
 * (GlobalInfo.VexelPayInfo: CloudBaseUrl, Username, CloudPassword, Network, Tid, Secret); the client
 * certificate for the mutual TLS is the company's certificate file (CertificateFileName under
 * GlobalInfo.EvmeBexCertificatePath, with CertificatePassword).
 * Errors do not throw: they come back in the outcome's ErrorMessage.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pos_dk.Helper;

namespace Pos_dk.Services.DALVARIO.SwitchIo
{
    /// <summary>
    /// Keeps no state between calls. Each public method builds its own SwitchioCloudEcrApi from the
    /// current settings through CreateApi and disposes it when done, so changed terminal settings
    /// apply from the next call on.
    /// </summary>
    public static class SwitchioSaleService
    {
        // Response codes after which the same payment can simply be started again (no card, card read
        // error, declined by the card); the same codes the local terminal flow retries on.
        private static readonly string[] RetryableResponseCodes =
        {
            "NoCardTimeout", "READING_CARD_FAILED", "DeclinedGeneral", "EMV_DENIAL"
        };

        /// <summary>
        /// Sale and refund share RunAsync and differ only in the flag that picks the API call. The
        /// payload is not sent anywhere; it is only carried back in the outcome, so the caller gets
        /// its own object back with the result.
        /// </summary>
        public static Task<SwitchioSaleOutcome> SellAsync(int amount, int currencyCode, string transactionId, object payload,
            Action<string> onStatus = null, CancellationToken ct = default)
            => RunAsync(false, amount, currencyCode, transactionId, payload, onStatus, ct);

        public static Task<SwitchioSaleOutcome> RefundAsync(int amount, int currencyCode, string transactionId, object payload,
            Action<string> onStatus = null, CancellationToken ct = default)
            => RunAsync(true, amount, currencyCode, transactionId, payload, onStatus, ct);

        /// <summary>
        /// True when the payment failed in a way that allows starting it again: the card was not read
        /// or declined, or the terminal could not be reached (no answer code at all).
        /// </summary>
        public static bool IsRetryable(SwitchioSaleOutcome outcome)
        {
            // An approved, cancelled or reversed outcome is final, whatever its code.
            if (outcome == null || outcome.Approved || outcome.Cancelled || outcome.Reversed)
                return false;

            string code = outcome.ResponseCode ?? string.Empty;
            // The list is matched exactly and case-sensitively, the "Declined" prefix in any case.
            // An empty code with an ErrorMessage covers failures with no terminal answer: an error
            // thrown in RunAsync, a missing client certificate, or a null result.
            bool retryable = RetryableResponseCodes.Contains(code)
                             || code.StartsWith("Declined", StringComparison.OrdinalIgnoreCase)
                             || (string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(outcome.ErrorMessage));

            // Every decision is logged with the outcome's id, code and messages, whether retryable
            // or not.
            GlobalInfo.WriteLog(nameof(IsRetryable), nameof(SwitchioSaleService),
                $"{outcome.TransactionId}: {code} {outcome.ResponseMessage} {outcome.ErrorMessage} retryable={retryable}");
            return retryable;
        }

        public static async Task<SwitchioZReportOutcome> GetZReportAsync(CancellationToken ct = default)
        {
            try
            {
                using (var api = CreateApi())
                {
                    SwitchioCloudEcrResult result = await api.RunZReportAsync(null, ct);
                    // A result without BatchTotals counts as a failure. The message falls back
                    // from ApiMessage to ResponseMessage to a fixed text, and the raw result is
                    // still handed back.
                    if (result == null || result.BatchTotals == null)
                    {
                        return new SwitchioZReportOutcome
                        {
                            Success = false,
                            ErrorMessage = result?.ApiMessage ?? result?.ResponseMessage ?? "The terminal returned no Z report totals.",
                            Result = result
                        };
                    }
                    return new SwitchioZReportOutcome { Success = true, Result = result };
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(GetZReportAsync), nameof(SwitchioSaleService), ex.Message);
                return new SwitchioZReportOutcome { Success = false, ErrorMessage = ex.Message };
            }
        }

        public static async Task<SwitchioTerminalStatusOutcome> GetTerminalStatusAsync(bool checkOnline, CancellationToken ct)
        {
            try
            {
                using (var api = CreateApi())
                {
                    SwitchioCloudEcrTerminalStatus status = await api.RunTerminalStatusAsync(checkOnline, ct);
                    // Success means only that the API returned a status object; checkOnline is
                    // passed through unchanged.
                    return new SwitchioTerminalStatusOutcome { Success = status != null, Status = status, ErrorMessage = status == null ? "No answer from the terminal." : null };
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(GetTerminalStatusAsync), nameof(SwitchioSaleService), ex.Message);
                return new SwitchioTerminalStatusOutcome { Success = false, ErrorMessage = ex.Message };
            }
        }

        private static async Task<SwitchioSaleOutcome> RunAsync(bool isRefund, int amount, int currencyCode, string transactionId,
            object payload, Action<string> onStatus, CancellationToken ct)
        {
            // Created before the try so TransactionId and Payload are set on the outcome even when
            // the API call throws.
            var outcome = new SwitchioSaleOutcome { TransactionId = transactionId, Payload = payload };
            try
            {
                using (var api = CreateApi())
                {
                    onStatus?.Invoke(isRefund ? "Start refund..." : "Start transaction...");
                    SwitchioCloudEcrResult result = isRefund
                        ? await api.RunRefundAsync(amount, currencyCode, transactionId, onStatus, ct)
                        : await api.RunSaleAsync(amount, currencyCode, transactionId, onStatus, ct);

                    outcome.Result = result;
                    // The terminal's transaction id replaces the caller's when present.
                    outcome.TransactionId = result?.TransactionId ?? transactionId;
                    outcome.ResponseCode = result?.ResponseCode;
                    outcome.ResponseMessage = result?.ResponseMessage ?? result?.ApiMessage;
                    // Reversed is worked out first because Approved depends on it: a result with
                    // code "OK" that is a reversal is not approved.
                    outcome.Reversed = result != null && (result.Reversal || result.IsReversed);
                    outcome.Approved = result != null && result.ResponseCode == "OK" && !outcome.Reversed;
                    // Cancelled is set only for results that are not approved and whose code
                    // contains "cancel" in any case, e.g. a code "CANCELLED".
                    outcome.Cancelled = !outcome.Approved
                                        && (result?.ResponseCode ?? string.Empty).IndexOf("cancel", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (result == null)
                        outcome.ErrorMessage = "No result from the terminal.";

                    // The last status text is the approval text, otherwise the message, otherwise
                    // the code, otherwise an empty string.
                    onStatus?.Invoke(outcome.Approved ? "Transaction Approved" : (outcome.ResponseMessage ?? outcome.ResponseCode ?? ""));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelled with no ErrorMessage, so IsRetryable returns false for it.
                outcome.Cancelled = true;
                outcome.ResponseMessage = "Cancelled";
            }
            catch (System.Net.WebException ex) when (ct.IsCancellationRequested)
            {
                // The cancel token aborts the running request, which surfaces as a WebException.
                outcome.Cancelled = true;
                outcome.ResponseMessage = "Cancelled";
                GlobalInfo.WriteLog(nameof(RunAsync), nameof(SwitchioSaleService), ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure lands here, including a WebException while the token is not
                // cancelled. ResponseCode stays null, so this outcome counts as retryable.
                outcome.ErrorMessage = ex.Message;
                GlobalInfo.WriteLog(nameof(RunAsync), nameof(SwitchioSaleService), ex.Message);
            }
            return outcome;
        }

        /// <summary>
        /// Checks the client certificate before building the settings. Each public method catches
        /// the exception thrown here and returns it as ErrorMessage.
        /// </summary>
        private static SwitchioCloudEcrApi CreateApi()
        {
            var info = GlobalInfo.VexelPayInfo;
            // Null when no certificate file name is set. An unset name and a file that is not on
            // disk both end in the same exception.
            string certificatePath = string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo?.CertificateFileName)
                ? null
                : Path.Combine(GlobalInfo.EvmeBexCertificatePath, GlobalInfo.CompanyInfo.CertificateFileName);
            if (certificatePath == null || !File.Exists(certificatePath))
                throw new InvalidOperationException("The client certificate for the cloud terminal is missing. Please add the certificate in the settings.");

            // CashRegisterId is this computer's id in invariant culture. A null certificate
            // password becomes an empty string.
            var settings = new SwitchioCloudEcrSettings
            {
                BaseUrl = info.CloudBaseUrl,
                Username = info.Username,
                Password = info.CloudPassword,
                Network = info.Network,
                TerminalId = info.Tid,
                Secret = info.Secret,
                CashRegisterId = GlobalInfo.ComputerId.ToString(CultureInfo.InvariantCulture),
                ClientCertificatePfxPath = certificatePath,
                ClientCertificatePfxPassword = GlobalInfo.CompanyInfo.CertificatePassword ?? string.Empty
            };
            // The callers dispose the returned API with using.
            return new SwitchioCloudEcrApi(settings);
        }
    }
}
