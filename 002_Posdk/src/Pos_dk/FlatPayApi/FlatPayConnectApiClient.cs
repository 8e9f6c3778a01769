/*
 * Client of the FlatPay Connect card-terminal service. The service address and the register's
 * terminal and GUID come from the FlatPay settings of this computer (GlobalInfo.FlatPay: ApiUrl,
 * Tid, GuId, AuthToken, ApiKey); the merchant portal login comes from the company settings.
 * - PostTransactionAsync starts a SALE or REFUND on the terminal and waits for its result.
 * - XZCancelTransactionAsync asks for an X report, a Z report or the cancel of the running
 *   transaction (objectType "xreport", "zreport", "cancel").
 * - PostGuIdAsync gets a new GUID for this register with the portal login.
 * The URL paths are the endpoint names of SupportedFlatPayEndPoints; the object type of an X/Z/cancel
 * request is such a name itself.
 * Missing settings and errors reported by the service are thrown as ArgumentException, which the
 * callers show as "Payment Terminal Error".
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pos_dk.Enums;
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

            request.terminalId = TryParse.ReturnIntFromText(settings.Tid);
            request.guid = settings.GuId;

            string responseText = await PostAsync(settings, SupportedFlatPayEndPoints.transactionlistener.ToString(), JsonConvert.SerializeObject(request));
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

            request.terminalId = TryParse.ReturnIntFromText(settings.Tid);
            request.guid = settings.GuId;

            return await PostAsync(settings, request.objectType, JsonConvert.SerializeObject(request));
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

            string responseText = await PostAsync(settings, SupportedFlatPayEndPoints.guid.ToString(), JsonConvert.SerializeObject(request));
            return JsonConvert.DeserializeObject<FlatPayConnectGuidResponse>(responseText)?.guid;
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

                HttpResponseMessage response = await _httpClient.SendAsync(message);
                string responseText = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    GlobalInfo.WriteLog(path, nameof(FlatPayConnectApiClient), (int)response.StatusCode + " " + responseText);
                    throw new ArgumentException(responseText);
                }
                return responseText;
            }
        }
    }
}
