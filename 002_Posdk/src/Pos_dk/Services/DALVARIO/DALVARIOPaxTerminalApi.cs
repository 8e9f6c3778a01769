/*
 * Wraps a payment terminal's HTTP API so the app can start a transaction, poll its status by id,
 * pair the terminal, cancel the current transaction, fetch reports and read the newest history
 * record. Every call builds its URL from the shared GlobalInfo settings (base URL plus terminal
 * id), except pairing, which uses the model passed in. The shared client reads the bearer token
 * only once, in the constructor, so a token that changes later reaches only the report and history
 * calls, because they build a new client per request. Most methods return a tuple of parsed model
 * and error text, where an empty error string means success; caught exceptions are logged and
 * returned as that text.
 */
using Pos_dk.Helper;
using Pos_dk.Models.VexelPay;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using System.Linq;
using System.Windows;

namespace Pos_dk.Services.DALVARIO
{
    public class DALVARIOPaxTerminalApi
    {
        /// <summary>
        /// Shared by the transaction, status, pairing and cancel calls, so they all carry the token
        /// and timeout set in the constructor.
        /// </summary>
        private readonly HttpClient _httpClient;

        public DALVARIOPaxTerminalApi()
        {
            // Создание обработчика с отключенной проверкой сертификатов
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true
            };


            // The 4-second timeout covers every request on this client; a slower terminal makes
            // the call throw TaskCanceledException, which the methods with a try block log and
            // return as error text.
            _httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(4) };

            // Setting default headers
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalInfo.VexelPayInfo.AuthToken);
        }

        /// <summary>
        /// Returns (model, "") only when the status is 2xx and the body is a JSON object; a non-2xx
        /// status or a non-object body gives (null, body), and an exception gives (null, message),
        /// so callers should test the model for null.
        /// </summary>
        public async Task<(VexelPayTransactionResponsModel, string)> PostTransactionAsync(VexelPayTransactionRequestModel request)
        {
            try
            {
                // This overwrites the caller's request object in place, so the language set by the
                // caller is replaced by the company language code before serialization.
                request.language = GlobalInfo.CompanyInfo.LanguageCode;
                // BaseUrl must end with a slash: BaseUrl "X/" and Tid "T1" give
                // "X/transaction?tid=T1&silent=true".
                string url = GlobalInfo.VexelPayInfo.BaseUrl + "transaction?tid=" + GlobalInfo.VexelPayInfo.Tid + "&silent=true";

                string js = Newtonsoft.Json.JsonConvert.SerializeObject(request);



                using var content = new StringContent(js, Encoding.UTF8, "application/json");


                HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                string responseContent = await response.Content.ReadAsStringAsync();


                if (response.IsSuccessStatusCode)
                {
                    // A 2xx reply that is not a JSON object (plain text, for example) is passed
                    // back raw as the error instead of being fed to the deserializer; TrimStart
                    // lets leading whitespace before "{" through.
                    if (responseContent.TrimStart().StartsWith("{") == false)
                    {
                        return (null, responseContent);
                    }

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<VexelPayTransactionResponsModel>
                    (responseContent);
                    return (result, "");
                }

                // Any non-2xx status puts the raw body into the error slot.
                return (null, responseContent);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(PostTransactionAsync), nameof(DALVARIOPaxTerminalApi), ex.Message);
                return (null, ex.Message);
            }


        }



        /// <summary>
        /// Same request as GetTransactionAsync but with no try block, so network errors and
        /// timeouts propagate to the caller, and a non-2xx status returns an empty model instead of
        /// null.
        /// </summary>
        public async Task<(DALVARIOResponseModel, string)> GetTransactionAsyncOld(string utl)
        {
            // The uti value comes from the utl argument as given, and printing is always disabled
            // for this query.
            string url = GlobalInfo.VexelPayInfo.BaseUrl + "transaction?uti=" + utl + "&tid=" + GlobalInfo.VexelPayInfo.Tid + "&disablePrinting=true";

            DALVARIOResponseModel result = new DALVARIOResponseModel();

            HttpResponseMessage responsecc = await _httpClient.GetAsync(url);


            string responseContent = await responsecc.Content.ReadAsStringAsync();

            if (responsecc.IsSuccessStatusCode == false)
            {
                return (result, responseContent);
            }

            result = Newtonsoft.Json.JsonConvert.DeserializeObject<DALVARIOResponseModel>(responseContent);


            return (result, "");
        }
        /// <summary>
        /// Vrati informaciu o stave transakcie
        /// </summary>
        /// <param name="utl"></param>
        /// <returns></returns>
        public async Task<(DALVARIOResponseModel, string)> GetTransactionAsync(string utl)
        {
            // Unlike the older variant, failures here give a null model: (null, body) for a
            // non-2xx status and (null, message) for an exception.
            try
            {
                string url = GlobalInfo.VexelPayInfo.BaseUrl + "transaction?uti=" + utl + "&tid=" + GlobalInfo.VexelPayInfo.Tid + "&disablePrinting=true";

                DALVARIOResponseModel result = new DALVARIOResponseModel();

                HttpResponseMessage responsecc = await _httpClient.GetAsync(url);


                string responseContent = await responsecc.Content.ReadAsStringAsync();

                if (responsecc.IsSuccessStatusCode == false)
                {
                    return (null, responseContent);
                }

                result = Newtonsoft.Json.JsonConvert.DeserializeObject<DALVARIOResponseModel>(responseContent);


                return (result, "");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(GetTransactionAsync), nameof(DALVARIOPaxTerminalApi), ex.Message);
                return (null, ex.Message);
            }

        }

        /// <summary>
        /// Pairs using the URL, pairing code and tid held in the given model, not the global
        /// settings, and writes the returned token back into that model. On a non-2xx status it
        /// shows a modal error dialog; on any failure it returns an empty pair model rather than
        /// null, so callers must inspect its fields.
        /// </summary>
        public async Task<VexelPayPairModel> GetPairingAsync(VexelPayModel model)
        {
            try
            {
                string url = model.BaseUrl + "pair?pairingCode=" + model.PairingCode + "&tid=" + model.Tid;

                HttpResponseMessage responsecc = await _httpClient.GetAsync(url);

                string responseContent = await responsecc.Content.ReadAsStringAsync();

                if (responsecc.IsSuccessStatusCode == false)
                {
                    new MessageBoxCustom($"Error: {responsecc.StatusCode}, {responseContent}", MessageType.Error, MessageButtons.Ok).ShowDialog();

                    return new VexelPayPairModel();
                }

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<VexelPayPairModel>
                   (responseContent);

                // The shared client's Authorization header is not updated here; it still holds the
                // token read at construction. A body of "null" makes result null, this line
                // throws, and the catch returns an empty model.
                model.AuthToken = result.authToken;

                return result;



            }
            catch (Exception ex)
            {
                // The exception path only logs; unlike the status-error path, it shows no dialog.
                GlobalInfo.WriteLog(nameof(GetPairingAsync), "DALVARIOPaxTerminalApi", ex.Message);
                Console.WriteLine(ex.ToString());

                return new VexelPayPairModel();
            }

        }



        /// <summary>
        /// Sends the DELETE and ignores the reply; failures are only logged, so the caller cannot
        /// tell whether the cancel worked.
        /// </summary>
        public async Task CancelTransactionAsyncOld()
        {
            try
            {
                string url = GlobalInfo.VexelPayInfo.BaseUrl + "transaction?tid=" + GlobalInfo.VexelPayInfo.Tid;

                HttpResponseMessage responsecc = await _httpClient.DeleteAsync(url);

                string responseContent = await responsecc.Content.ReadAsStringAsync();

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(CancelTransactionAsyncOld), "DALVARIOPaxTerminalApi", ex.Message);
                Console.WriteLine("1:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns error message and responses result
        /// </summary>
        /// <returns></returns>
        public async Task<(DALVARIOResponseModel, string errorMessage)> CancelTransactionAsync()
        {
            // Declared outside the try so the catch can add whatever body was read before the
            // failure; it stays empty if the request itself threw.
            string responseContent = "";
            try
            {
                string url = GlobalInfo.VexelPayInfo.BaseUrl + "transaction?tid=" + GlobalInfo.VexelPayInfo.Tid;

                // The DELETE names only the terminal id, not a transaction id, so it targets
                // whatever transaction that terminal is currently running.
                HttpResponseMessage responsecc = await _httpClient.DeleteAsync(url);

                responseContent = await responsecc.Content.ReadAsStringAsync();

                if (responsecc.IsSuccessStatusCode == false)
                {
                    // On a non-2xx status the model is empty rather than null, so callers must use
                    // the error string, not a null check, to detect this case.
                    return (new DALVARIOResponseModel(), responseContent);
                }

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<DALVARIOResponseModel>
                   (responseContent);


                return (result, "");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(CancelTransactionAsync), nameof(DALVARIOPaxTerminalApi), ex.Message);
                return (null, $"Error: {ex.Message}, {responseContent}");
            }


        }

        /// <summary>
        /// Returns the raw body on success as (body, ""), a non-2xx status as ("", body), and an
        /// exception as (null, message). The bool is interpolated as "True" or "False".
        /// </summary>
        public async Task<(string report, string errorMessage)> GetReportAsync(string reportType, bool disablePrinting)
        {
            try
            {
                var url = $"{GlobalInfo.VexelPayInfo.BaseUrl}reports?tid={GlobalInfo.VexelPayInfo.Tid}&reportType={reportType}&disablePrinting={disablePrinting}";

                // Створення нового клієнта для обробки запитів
                using var httpClient = new HttpClient(new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true // Це для обходу перевірки SSL
                });

                // This per-call client reads the current token, so it sees token changes made
                // after construction; it keeps HttpClient's default 100-second timeout rather than
                // the shared 4 seconds.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalInfo.VexelPayInfo.AuthToken);

                // Відправка запиту
                HttpResponseMessage response = await httpClient.GetAsync(url);
                string responseJsonString = await response.Content.ReadAsStringAsync();

                // Якщо запит успішний
                if (response.IsSuccessStatusCode)
                {
                    return (responseJsonString, string.Empty);
                }
                else
                {
                    return (string.Empty, responseJsonString);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(GetReportAsync), nameof(DALVARIOPaxTerminalApi), ex.Message);
                return (null, ex.Message);
            }


        }

        /// <summary>
        /// Fetches the history list and returns only its newest record, judged by ReceiptNumber.
        /// </summary>
        public async Task<(VexelPayHistoryModel history, string errorMessage)> GetLastHistoryAsync(bool disablePrinting)
        {
            string responseJsonString = string.Empty;

            try
            {
                var url = $"{GlobalInfo.VexelPayInfo.BaseUrl}historyReports?tid={GlobalInfo.VexelPayInfo.Tid}&disablePrinting={disablePrinting}";

                // Створення нового клієнта для обробки запитів
                using var httpClient = new HttpClient(new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true // Це для обходу перевірки SSL
                });

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GlobalInfo.VexelPayInfo.AuthToken);

                // Відправка запиту
                HttpResponseMessage response = await httpClient.GetAsync(url);
                responseJsonString = await response.Content.ReadAsStringAsync();

                // Якщо запит невдалий
                if (!response.IsSuccessStatusCode)
                {
                    // The model carries the numeric HTTP status so callers can tell a server
                    // rejection from a parse problem, which leaves StatusCode at its default.
                    return (new VexelPayHistoryModel() { StatusCode = (int)response.StatusCode }, responseJsonString);
                }

                // Перевірка, чи відповідь є JSON-масивом
                if (!responseJsonString.TrimStart().StartsWith("["))
                {
                    // If the body is an array, it is then parsed and ordered by ReceiptNumber, and
                    // the last (highest) element is returned. An empty array "[]" therefore yields
                    // (null, ""), which differs from the exception result only by the missing
                    // message.
                    return (new VexelPayHistoryModel(), responseJsonString);
                }

                // Парсинг JSON в список об'єктів
                var historyList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<VexelPayHistoryModel>>(responseJsonString);

                // Повернення останнього елемента списку
                return (historyList.OrderBy(x => x.ReceiptNumber).LastOrDefault(), string.Empty);
            }
            catch (Exception ex)
            {
                // Exceptions give a null model with the exception message.
                GlobalInfo.WriteLog(nameof(GetLastHistoryAsync), nameof(DALVARIOPaxTerminalApi), ex.Message);
                return (null, ex.Message);
            }
        }

    }
}
