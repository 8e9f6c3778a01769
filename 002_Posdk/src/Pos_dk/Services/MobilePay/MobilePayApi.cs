/*
 * Wraps the ePayment endpoints of a REST payment service: create payments, capture, cancel,
 * refund, read status and list events. Every public method first calls GetAccessToken, which
 * reuses the token cached in GlobalInfo.MobilePayInfo.MobilePayAuth until two minutes before it
 * expires and otherwise fetches a new one. SetClientHeaders then rebuilds the shared HttpClient's
 * default headers with that token before the request is sent. Errors are shown in MessageBoxCustom
 * dialogs, and exceptions are logged and turned into an empty model or 0. GetPaymentStatusAsync
 * polls once a second until the payment leaves the CREATED state.
 */
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Models.Mobilepay.Request;
using Pos_dk.Models.Mobilepay.Response;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Pos_dk.Services.MobilePay
{
    public class MobilePayApi
    {
        /// <summary>
        /// One client is shared by all calls. Its default headers are shared state that
        /// SetClientHeaders clears and refills before each request, so one call's header set
        /// replaces the previous one.
        /// </summary>
        HttpClient _client;

        public MobilePayApi()
        {
            _client = new HttpClient();
        }

        //QR Send
        public async Task<MP_PaymentResponseModel> PostPaymentQRAsync(string idempotencyKey, object payment)
        {
            try
            {
                // Returns an empty model when no token can be obtained; GetAccessToken has already
                // shown its own dialog.
                if (!await GetAccessToken()) return new MP_PaymentResponseModel();

                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments";

                var StringContent = new StringContent(JsonConvert.SerializeObject(payment), Encoding.UTF8, "application/json");

                // Must come after GetAccessToken, because the Bearer header is read from the
                // cached token.
                SetClientHeaders(idempotencyKey);

                var response = await _client.PostAsync(apiUrl, StringContent);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // The error body's Status is looked up in MP_StatusMessages. For example, 403
                    // shows the credentials message, and any code not in the table shows the raw
                    // body instead.
                    var error = JsonConvert.DeserializeObject<MP_ErrorResponse>(responseContent);
                    if (MP_StatusMessages.Messages.TryGetValue(error.Status, out string itemValue))
                    {
                        new MessageBoxCustom($"Error: {response.StatusCode}, {itemValue}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                    else
                    {
                        new MessageBoxCustom($"Error: {response.StatusCode}, {responseContent}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                    return new MP_PaymentResponseModel();
                }
                else
                {
                    // Only the success path deserializes a payment model; every failure returns an
                    // empty one.
                    return JsonConvert.DeserializeObject<MP_PaymentResponseModel>(responseContent);
                }
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("PostPaymentQRAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new MP_PaymentResponseModel();
            }
        }

        //Web Redirect
        public async Task<MP_PaymentResponseModel> PostPaymentWebRedirectAsync(string idempotencyKey, object payment)
        {
            try
            {
                if (!await GetAccessToken()) return new MP_PaymentResponseModel();
                // Specify the URL to which the POST request will be sent
                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments";

                // Posts to the same endpoint as the QR and card methods; only the payment object
                // passed in differs.
                var StringContent = new StringContent(JsonConvert.SerializeObject(payment), Encoding.UTF8, "application/json");

                SetClientHeaders(idempotencyKey);

                var response = await _client.PostAsync(apiUrl, StringContent);

                // Unlike the QR method, a failed status only shows a dialog. The body is still
                // deserialized and returned, so callers get whatever the error body maps to.
                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom($"Error: {response.StatusCode}, {await response.Content.ReadAsStringAsync()}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }

                var data = JsonConvert.DeserializeObject<MP_PaymentResponseModel>(await response.Content.ReadAsStringAsync());

                return data;
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("PostPaymentWebRedirectAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new MP_PaymentResponseModel();
            }
        }

        //For Card
        public async Task<MP_PaymentResponseModel> PostPaymentCardAsync(string idempotencyKey, object payment)
        {
            try
            {
                if (!await GetAccessToken()) return new MP_PaymentResponseModel();

                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments";

                var StringContent = new StringContent(JsonConvert.SerializeObject(payment), Encoding.UTF8, "application/json");

                SetClientHeaders(idempotencyKey);

                var response = await _client.PostAsync(apiUrl, StringContent);

                // Same handling as the web redirect method: an error dialog, then deserialization
                // of whatever body came back.
                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom($"Error: {response.StatusCode}, {await response.Content.ReadAsStringAsync()}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }

                var data = JsonConvert.DeserializeObject<MP_PaymentResponseModel>(await response.Content.ReadAsStringAsync());

                return data;
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("PostPaymentCardAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new MP_PaymentResponseModel();
            }
        }

        //Async Card Capture
        public async Task<int> PostPaymentCaptureAsync(string idempotencyKey, string reference, object model)
        {
            try
            {
                if (!await GetAccessToken()) return 0;
                // reference is appended to the path as given; e.g. "abc" gives BaseUrl +
                // "/epayment/v1/payments/abc/capture".
                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments/" + reference + "/capture";

                var StringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                SetClientHeaders(idempotencyKey);

                var response = await _client.PostAsync(apiUrl, StringContent);

                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom($"Error: {response.StatusCode}, {await response.Content.ReadAsStringAsync()}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return 0;
                }
                // Success returns the numeric HTTP code (e.g. 200), so callers can treat 0 as
                // failure and any other value as success.
                return (int)response.StatusCode;
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("PostPaymentCaptureAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return 0;
            }
        }

        //Cancel
        public async Task<MP_CancelResponseModel> PostCancelPaymentAsync(string idempotencyKey, string reference, MP_CancelModel cancelModel)
        {
            try
            {
                if (!await GetAccessToken()) return new MP_CancelResponseModel();

                // Same pattern as capture, but the reply body is deserialized as a cancel model,
                // even after a failed status.
                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments/" + reference + "/cancel";

                var StringContent = new StringContent(JsonConvert.SerializeObject(cancelModel), Encoding.UTF8, "application/json");

                SetClientHeaders(idempotencyKey);

                var response = await _client.PostAsync(apiUrl, StringContent);

                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom($"Error: {response.StatusCode}, {await response.Content.ReadAsStringAsync()}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }

                var data = JsonConvert.DeserializeObject<MP_CancelResponseModel>(await response.Content.ReadAsStringAsync());

                return data;
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("PostCancelPaymentAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new MP_CancelResponseModel();
            }
        }

        //Refund
        public async Task<MP_CancelResponseModel> PostRefundAsync(string idempotencyKey, string reference, MP_CancelModel cancelModel)
        {
            try
            {
                if (!await GetAccessToken()) return new MP_CancelResponseModel();

                // Refund reuses MP_CancelModel for its body and MP_CancelResponseModel for its
                // reply.
                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments/" + reference + "/refund";

                var StringContent = new StringContent(JsonConvert.SerializeObject(cancelModel), Encoding.UTF8, "application/json");

                SetClientHeaders(idempotencyKey);

                var response = await _client.PostAsync(apiUrl, StringContent);

                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom($"Error: {response.StatusCode}, {await response.Content.ReadAsStringAsync()}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }

                var data = JsonConvert.DeserializeObject<MP_CancelResponseModel>(await response.Content.ReadAsStringAsync());

                return data;
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("PostRefundAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new MP_CancelResponseModel();
            }
        }

        //GET STATUS
        public async Task<MP_PaymentModel> GetPaymentStatusAsync(string reference)
        {
            // The loop runs on a thread-pool thread, so its dialogs are sent to the UI thread
            // through the dispatcher, unlike in the other methods.
            return await Task.Run(async () =>
            {
                try
                {
                    if (!await GetAccessToken()) return new MP_PaymentModel();

                    var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments/" + reference;

                    // An empty key means no Idempotency-Key header is sent on these reads.
                    SetClientHeaders("");

                    int callCount = 0;
                    MP_PaymentModel data = new MP_PaymentModel();
                    while (callCount < 600) // Poll at most 600 times, one second apart
                    {
                        callCount++;
                        var response = await _client.GetAsync(apiUrl);
                        //https://developer.vippsmobilepay.com/docs/vipps-developers/order-management/regular-payment/retrieve-payment-details/
                        if (!response.IsSuccessStatusCode)
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            System.Windows.Application.Current.Dispatcher.Invoke(() => new MessageBoxCustom($"Error: {response.StatusCode}, {errorContent}", MessageType.Error, MessageButtons.Ok).ShowDialog());
                            // A single failed poll stops polling at once and returns an empty
                            // model.
                            return new MP_PaymentModel();
                        }
                        data = JsonConvert.DeserializeObject<MP_PaymentModel>(await response.Content.ReadAsStringAsync());
                        // Any state other than CREATED ends polling. After 600 polls still in
                        // CREATED, the last model is returned, which takes at least ten minutes at
                        // one second apart.
                        if (data.state != "CREATED")
                            break;
                        else
                            Thread.Sleep(1000); // Wait one second before polling again
                    }
                    return data;
                }
                catch (Exception ex)
                {
                    //logging handle
                    GlobalInfo.WriteLog("GetPaymentStatusAsync", "MobilePayApi", ex.Message);
                    System.Windows.Application.Current.Dispatcher.Invoke(() => new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog());
                    return new MP_PaymentModel();
                }
            });
        }

        //GET EVENTS
        public async Task<object> GetPaymentEventsAsync(string reference)
        {
            try
            {
                if (!await GetAccessToken()) return new object();

                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/epayment/v1/payments/" + reference + "/events";

                SetClientHeaders("");

                var response = await _client.GetAsync(apiUrl);

                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom($"Error: {response.StatusCode}, {await response.Content.ReadAsStringAsync()}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }

                // Deserialized as a plain object, so callers get Newtonsoft's JSON token types
                // rather than a typed model.
                var data = JsonConvert.DeserializeObject<object>(await response.Content.ReadAsStringAsync());

                return data;
            }
            catch (Exception ex)
            {
                //logging handle
                GlobalInfo.WriteLog("GetPaymentEventsAsync", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new MP_PaymentModel();
            }
        }


        /// <summary>
        /// A cached token is reused when expires_on (Unix seconds) is more than two minutes ahead.
        /// For example, with expiry at 12:00 UTC, a call at 11:59 fetches a new token, while a call
        /// at 11:57 reuses the cached one.
        /// </summary>
        async Task<bool> GetAccessToken()
        {
            try
            {
                if (GlobalInfo.MobilePayInfo?.MobilePayAuth?.expires_on > 0 && !string.IsNullOrWhiteSpace(GlobalInfo.MobilePayInfo.MobilePayAuth.access_token))
                {
                    var expirationUtcDate = DateTimeOffset.FromUnixTimeSeconds(GlobalInfo.MobilePayInfo.MobilePayAuth.expires_on).UtcDateTime;
                    if (DateTime.UtcNow.AddMinutes(2) < expirationUtcDate)
                    {
                        return true;
                    }
                }

                // The token request carries its own headers, so client credentials go only on this
                // call and not on the shared client's defaults.
                var apiUrl = GlobalInfo.MobilePayInfo.BaseUrl + "/accesstoken/get";

                // Create a new HttpRequestMessage
                var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);

                // Add headers to the request
                GetAuthHeaders(request.Headers);

                // Empty JSON body
                request.Content = new StringContent("{}", Encoding.UTF8, "application/json");

                // Send the request
                var response = await _client.SendAsync(request);

                var responseContent = await response.Content.ReadAsStringAsync();
                // On failure, the error body's StatusCode and Message are shown and the cached
                // token is left unchanged.
                if (!response.IsSuccessStatusCode)
                {
                    var error = JsonConvert.DeserializeObject<MP_ErrorResponse>(responseContent);
                    new MessageBoxCustom($"Error: {error.StatusCode} {error.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return false;
                }

                // The new token is stored in GlobalInfo, so every later call in any instance
                // reuses it.
                GlobalInfo.MobilePayInfo.MobilePayAuth = JsonConvert.DeserializeObject<MP_AuthModel>(responseContent);
                return true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetAccessToken", "MobilePayApi", ex.Message);
                new MessageBoxCustom("Error: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Adds the headers needed only by the token endpoint; the client id, secret, subscription
        /// key and merchant number all come from GlobalInfo.MobilePayInfo.
        /// </summary>
        void GetAuthHeaders(HttpRequestHeaders headers)
        {
            // Add headers to the request
            headers.Add("client_id", GlobalInfo.MobilePayInfo.ClientId);
            headers.Add("client_secret", GlobalInfo.MobilePayInfo.ClientSecret);
            headers.Add("Ocp-Apim-Subscription-Key", GlobalInfo.MobilePayInfo.SubscriptionKey);
            headers.Add("Merchant-Serial-Number", GlobalInfo.MobilePayInfo.MerchantSerialNumber);
            // Fixed system name and version here, whereas SetClientHeaders sends
            // GlobalInfo.EvmeBexPosName and EvmeBexPosVersion.
            headers.Add("Vipps-System-Name", "EvmeBexPos");
            headers.Add("Vipps-System-Version", "3.0.2");
        }

        void SetClientHeaders(string idempotencyKey)
        {
            // Clearing first keeps the previous call's Idempotency-Key from carrying over to a
            // call that passes none.
            _client.DefaultRequestHeaders.Clear();
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalInfo.MobilePayInfo.MobilePayAuth.access_token);
            _client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", GlobalInfo.MobilePayInfo.SubscriptionKey);
            _client.DefaultRequestHeaders.Add("Merchant-Serial-Number", GlobalInfo.MobilePayInfo.MerchantSerialNumber);
            if (!string.IsNullOrWhiteSpace(idempotencyKey))
            {
                _client.DefaultRequestHeaders.Add("Idempotency-Key", idempotencyKey);
            }
            _client.DefaultRequestHeaders.Add("Vipps-System-Name", GlobalInfo.EvmeBexPosName ?? "");
            _client.DefaultRequestHeaders.Add("Vipps-System-Version", GlobalInfo.EvmeBexPosVersion ?? "");
        }
    }

    /// <summary>
    /// Maps status codes from an error body to user messages. Only PostPaymentQRAsync uses this
    /// table, and codes not listed fall back to the raw response body.
    /// </summary>
    internal static class MP_StatusMessages
    {

        public static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            { 400, "Bad request. The server could not understand the request due to invalid syntax."},
            { 401, "Unauthorized. You need to log in to access this resource."},
            { 403, "Access is denied. incorrect BaseUrl, ClientId, ClientSecret, SubscriptionKey or MSN. Please check your credentials and try again."},
            { 404, "Not found. The requested resource could not be found."},
            { 500, "Server error. There was an error on the server. Please try again later."}
        };
    }
}
