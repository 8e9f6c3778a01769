/*
 * Client of the FlatPay Connect card-terminal service. The service address and the register's
 * terminal and GUID come from the FlatPay settings of this computer (GlobalInfo.FlatPay: ApiUrl,
 * Tid, GuId, AuthToken, ApiKey); the merchant portal login comes from the company settings.
 * - PostTransactionAsync starts a SALE or REFUND on the terminal and waits for its result.
 * - XZCancelTransactionAsync asks for an X report, a Z report or the cancel of the running
 *   transaction (objectType "xreport", "zreport", "cancel").
 * - PostGuIdAsync gets a new GUID for this register with the portal login.
 * Missing settings and errors reported by the service are thrown as ArgumentException, which the
 * callers show as "Payment Terminal Error".
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.FlatPayApi.Model;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.FlatPay;

namespace Pos_dk.FlatPayApi
{
    public class FlatPayConnectApiClient
    {
        // A card transaction waits for the customer at the terminal, so the request may take minutes.
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        /// <summary>
        /// Sends the transaction to the terminal and returns its result; a declined or cancelled
        /// transaction comes back with TransApproved false.
        /// </summary>
        public async Task<FlatPayConnectTransactionResponseModel> PostTransactionAsync(FlatPayConnectTransactionRequestModel request)
        {
            FlatPayModel settings = GetSettings();

            if (request.terminalId == 0)
                request.terminalId = TryParse.ReturnIntFromText(settings.Tid);
            if (string.IsNullOrWhiteSpace(request.guid))
                request.guid = settings.GuId;
            if (string.IsNullOrWhiteSpace(request.language))
                request.language = GlobalInfo.CompanyInfo?.LanguageCode;
            if (string.IsNullOrWhiteSpace(request.reference))
                request.reference = Guid.NewGuid().ToString();

            string responseText = await PostAsync(settings, "transaction", JsonConvert.SerializeObject(request));
            var response = JsonConvert.DeserializeObject<FlatPayConnectTransactionResponseModel>(responseText);
            if (response == null)
                throw new ArgumentException("Empty answer from the card terminal service.");

            if (!response.TransApproved && !response.TransCancelled && !string.IsNullOrWhiteSpace(response.Error ?? response.ErrorText))
            {
                GlobalInfo.WriteLog(nameof(PostTransactionAsync), nameof(FlatPayConnectApiClient), response.ErrorCode + " " + (response.ErrorText ?? response.Error));
            }
            return response;
        }

        /// <summary>
        /// Sends an X report, Z report or cancel request (request.objectType) for this register's
        /// terminal and returns the service's answer.
        /// </summary>
        public async Task<string> XZCancelTransactionAsync(FlatPayConnectXZCancelTransactionRequest request)
        {
            FlatPayModel settings = GetSettings();

            if (request.terminalId == 0)
                request.terminalId = TryParse.ReturnIntFromText(settings.Tid);
            if (string.IsNullOrWhiteSpace(request.guid))
                request.guid = settings.GuId;

            return await PostAsync(settings, "xzcancel", JsonConvert.SerializeObject(request));
        }

        /// <summary>
        /// Asks the service for a new GUID with the company's FlatPay portal user name and password.
        /// </summary>
        public async Task<string> PostGuIdAsync()
        {
            FlatPayModel settings = GetSettings();

            var request = new FlatPayConnectGuidRequest
            {
                username = GlobalInfo.CompanyInfo?.FlatPayPortalUserName,
                password = GlobalInfo.CompanyInfo?.FlatPayPortalPassword
            };
            if (string.IsNullOrWhiteSpace(request.username) || string.IsNullOrWhiteSpace(request.password))
                throw new ArgumentException("The FlatPay portal user name and password are not set.");

            string responseText = (await PostAsync(settings, "guid", JsonConvert.SerializeObject(request)))?.Trim() ?? "";

            if (responseText.StartsWith("{"))
            {
                var response = JsonConvert.DeserializeObject<FlatPayConnectGuidResponse>(responseText);
                if (string.IsNullOrWhiteSpace(response?.guid))
                    throw new ArgumentException(response?.error ?? "No GUID in the answer of the card terminal service.");
                return response.guid;
            }
            if (responseText.StartsWith("\""))
            {
                return JsonConvert.DeserializeObject<string>(responseText);
            }
            return responseText;
        }

        private static FlatPayModel GetSettings()
        {
            FlatPayModel settings = GlobalInfo.FlatPay;
            if (settings == null || string.IsNullOrWhiteSpace(settings.ApiUrl))
                throw new ArgumentException("The FlatPay service address is not set for this computer.");
            return settings;
        }

        private static async Task<string> PostAsync(FlatPayModel settings, string path, string json)
        {
            string url = settings.ApiUrl.TrimEnd('/') + "/" + path;
            using (var message = new HttpRequestMessage(HttpMethod.Post, url))
            {
                message.Content = new StringContent(json, Encoding.UTF8, "application/json");
                if (!string.IsNullOrWhiteSpace(settings.AuthToken))
                    message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", settings.AuthToken);
                if (!string.IsNullOrWhiteSpace(settings.ApiKey))
                    message.Headers.Add("X-Api-Key", settings.ApiKey);

                HttpResponseMessage response;
                try
                {
                    response = await _httpClient.SendAsync(message);
                }
                catch (HttpRequestException ex)
                {
                    GlobalInfo.WriteLog(path, nameof(FlatPayConnectApiClient), ex.Message);
                    throw new ArgumentException("The card terminal service can not be reached: " + ex.Message);
                }
                catch (TaskCanceledException)
                {
                    GlobalInfo.WriteLog(path, nameof(FlatPayConnectApiClient), "Timeout");
                    throw new ArgumentException("The card terminal service did not answer in time.");
                }

                string responseText = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    GlobalInfo.WriteLog(path, nameof(FlatPayConnectApiClient), (int)response.StatusCode + " " + responseText);
                    throw new ArgumentException(ErrorText(responseText) ?? response.ReasonPhrase);
                }
                return responseText;
            }
        }

        /// <summary>The error text of a JSON error answer ("errorText", "error" or "message"), else the text itself.</summary>
        private static string ErrorText(string responseText)
        {
            if (string.IsNullOrWhiteSpace(responseText)) return null;
            try
            {
                if (responseText.TrimStart().StartsWith("{"))
                {
                    JObject json = JObject.Parse(responseText);
                    string text = (string)(json["errorText"] ?? json["error"] ?? json["message"]);
                    if (!string.IsNullOrWhiteSpace(text)) return text;
                }
            }
            catch (JsonException)
            {
            }
            return responseText;
        }
    }
}
