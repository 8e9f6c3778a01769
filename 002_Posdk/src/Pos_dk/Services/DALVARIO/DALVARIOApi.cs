/*
 * Wraps an HTTP service used for point-of-sale activation, payment transaction lookup and
 * table-level data sync. Every public call first calls GetToken, which logs in with the user name
 * and password read from GlobalInfo, and then builds its own HttpClient carrying that bearer
 * token. Most failures don't throw. They are logged through GlobalInfo.WriteLog and returned as an
 * empty string, zero, an empty or one-item list, or a model whose ErrorMessage is filled, so
 * callers must check those values. The sync methods cover fetching client entries, reserving a new
 * id, uploading rows, downloading rows past an id and date, marking downloaded rows, and fetching
 * and purging deletions.
 */
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.PosCloud;
using Pos_dk.Models.DALVARIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pos_dk.Services.DALVARIO
{
    public class DALVARIOApi
    {
        /// <summary>
        /// Request body for UpdateIsDownloadedAsync, serialized to JSON and sent as a multipart
        /// file part. Rows holds the Id of each downloaded item. It starts as an empty list, so an
        /// object built without setting it serializes as [] rather than null.
        /// </summary>
        public class UploadIsDownloadedDataRequest
        {
            public int AspNetDALVARIOClientId { get; set; }
            public string TableName { get; set; }
            public string PrimaryKey { get; set; }
            public string ApiKey { get; set; }
            public string ApiSecret { get; set; }

            /// <summary>
            /// Rows keeps the order of the items it was built from.
            /// </summary>
            public List<long> Rows { get; set; } = new List<long>();
        }
        /// <summary>
        /// Connection settings are copied from GlobalInfo once, in the constructor, so an instance
        /// keeps using the values that were current when it was created. Paths are appended to _url
        /// with a leading slash, for example _url + "/Auth/login".
        /// </summary>
        private readonly string _url;
        private readonly string _userName;
        private readonly string _password;
        public DALVARIOApi()
        {
            _url = GlobalInfo.DALVARIOBaseUrl;
            _userName = GlobalInfo.DALVARIOUserName;
            _password = GlobalInfo.DALVARIOPassword;
        }

        /// <summary>
        /// Returns the token from /Auth/login, or an empty string on a non-success status or any
        /// exception. Callers don't check for an empty result and still send it as the Bearer
        /// value, so the server's reply to that request decides the outcome.
        /// </summary>
        public async Task<string> GetToken()
        {

            HttpClient client = new HttpClient();
            // 600 seconds gives the login a ten-minute limit, well above HttpClient's default of
            // 100 seconds.
            client.Timeout = TimeSpan.FromSeconds(600);
            string token = string.Empty;

            try
            {
                // Newtonsoft uses the anonymous members' names as the JSON keys, so the body is
                // {"emailAddress":…,"password":…} exactly as spelled here.
                var request = new { emailAddress = _userName, password = _password };
                string json = JsonConvert.SerializeObject(request);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                var response = await client.PostAsync(_url + "/Auth/login", content);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var modelResponse = JsonConvert.DeserializeObject<TokenResponseModel>(responseContent);
                    // If the body deserializes to null, this line throws, the catch logs the
                    // error, and an empty token is returned.
                    token = modelResponse.Token;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetToken", "DALVARIOApi", ex.Message);
            }
            return token;

        }

        /// <summary>
        /// Returns the response body verbatim as the result, with no JSON parsing. A non-success
        /// status or an exception gives an empty string.
        /// </summary>
        public async Task<string> ValidatePosAsync(string computerId, int licenseId)
        {
            string podId = string.Empty;
            try
            {
                string token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(600);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // The computer id is URL-encoded because it may contain reserved characters. For
                // example, "a+b=" becomes "a%2Bb%3D", and a space becomes "+".
                string _computerId = WebUtility.UrlEncode(computerId);
                string url = _url + $"/Activation/ValidatePos?computerId={_computerId}&licenseId={licenseId}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    podId = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ValidatePosAsync", "DALVARIOApi", ex.Message);
            }
            return podId;
        }

        /// <summary>
        /// Registers this computer and returns the raw response body, or an empty string on
        /// failure. No timeout is set here, so HttpClient's 100-second default applies.
        /// </summary>
        public async Task<string> AddPosAsync(List<string> customer, string enciptedPcId)
        {
            string podId = string.Empty;
            try
            {
                var token = await GetToken();
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // The customer list is serialized as a JSON array under the key "code".
                var requestModel = new { code = customer, encryptedComputerId = enciptedPcId };
                var json = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                var response = await client.PostAsync(_url + "/Activation", content);

                if (response.IsSuccessStatusCode)
                {
                    podId = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddPosAsync", "DALVARIOApi", ex.Message);
            }
            return podId;
        }

        /// <summary>
        /// Returns one of three shapes. Blank input gives an empty model with an empty message and
        /// makes no request. Success gives the deserialized model with an empty message. A
        /// non-success status or an exception gives null with the response body or the exception
        /// message.
        /// </summary>
        public async Task<(DALVARIOTransactionModel Result, string ErrorMessage)> GetLastTransactionAsync(string terminalCPId, string lastPaymentId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(terminalCPId) || string.IsNullOrWhiteSpace(lastPaymentId))
                    return (new DALVARIOTransactionModel(), "");

                string token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(600);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // Both values go into the query string without escaping, so they must already be
                // URL-safe.
                string url = $"{_url}/Transactions/GetLastTransactionByReferenceNumber?terminalId={terminalCPId}&referenceNumber={lastPaymentId}";

                var response = await client.GetAsync(url);
                // The body is read before the status is checked, so the same text can serve as the
                // result on success and as the error message on failure.
                string responseString = await response.Content.ReadAsStringAsync(); // Read once

                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<DALVARIOTransactionModel>(responseString);
                    return (result, string.Empty);
                }
                else
                {
                    return (null, responseString);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetLastTransactionAsync", "DALVARIOApi", ex.Message);
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// Returns the client entries for the given id. Failure leaves the initial empty list. A
        /// body of literal "null" deserializes to null, and that null is what gets returned.
        /// </summary>
        public async Task<List<AspNetDALVARIOClientModel>> GetCouldServersAsync(int aspNetDALVARIOClientId)
        {
            List<AspNetDALVARIOClientModel> servers = new List<AspNetDALVARIOClientModel>();
            try
            {
                string token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(600);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // Encoding an int's decimal text changes nothing (42 stays "42"). The call only
                // keeps the query built the same way as in ValidatePosAsync.
                string clientId = WebUtility.UrlEncode(aspNetDALVARIOClientId.ToString());
                string url = _url + "/IxbenixCloudDataSync/getAspNetDALVARIOClients" + $"?id={clientId}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    servers = JsonConvert.DeserializeObject<List<AspNetDALVARIOClientModel>>(responseString);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ValidatePosAsync", "DALVARIOApi", ex.Message);
            }
            return servers;
        }

        /// <summary>
        /// Asks the server for the next id for a table and primary key column. Any failure returns
        /// 0, so a caller can't tell a failure from a server that answers 0.
        /// </summary>
        public async Task<int> GetTableNewIdFromCouldAsync(string tableName, string primaryKey, int aspNetDALVARIOClientId)
        {
            int id = 0;
            try
            {
                string token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(600);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // tableName and primaryKey are inserted without escaping, so names with spaces or
                // '&' would change the query.
                string url = _url + $"/IxbenixCloudDataSync/getTableNewId?tableName={tableName}&primaryKey={primaryKey}&aspNetDALVARIOClientId={aspNetDALVARIOClientId}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    id = JsonConvert.DeserializeObject<int>(responseString);
                }
                else
                {
                    // HttpResponseMessage.ToString writes the status line and headers, not the
                    // body.
                    GlobalInfo.WriteLog("ValidatePosAsync", "DALVARIOApi", response.ToString());
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ValidatePosAsync", "DALVARIOApi", ex.Message);
            }
            return id;
        }

        /// <summary>
        /// Uploads any object as JSON, sent as a multipart form file part. Returns the server's
        /// ResponseModel, completed with the raw response text and the status name.
        /// </summary>
        public async Task<ResponseModel> PostDataAsync(object model)
        {
            var result = new ResponseModel();

            try
            {
                var token = await GetToken();

                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                // Uploads are limited to three minutes.
                client.Timeout = TimeSpan.FromMinutes(3);
                client.BaseAddress = new Uri(_url);
                string json = JsonConvert.SerializeObject(model);


                // The JSON is wrapped as stream content so it can be attached as a file part with
                // its own content-type header.
                var content = new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(json)));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                using (var multipartContent = new MultipartFormDataContent())
                {
                    // The server receives the payload as a form field named "file" with the file
                    // name "data.json".
                    multipartContent.Add(content, "file", "data.json");

                    var response = await client.PostAsync("/api/IxbenixCloudDataSync/uploadData", multipartContent);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        result = JsonConvert.DeserializeObject<ResponseModel>(responseContent);
                    }
                    else
                    {
                        // The log call runs before ErrorMessage is set on the next line, so it
                        // receives whatever the new ResponseModel held.
                        GlobalInfo.WriteLog(result.ErrorMessage, $"_dalvaRioApi.PostDataAsync", json);
                        result.ErrorMessage = $"❌ Server returned error: {response.StatusCode}";
                    }

                    // PostAsync buffers the whole response by default, so this second read returns
                    // the same text as the first. It is stored for both success and failure.
                    result.responseText = await response.Content.ReadAsStringAsync();
                    // The status is stored as the enum name, for example "OK" or
                    // "InternalServerError", not as the number.
                    result.StatusCode = response.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is appended and logged only when one exists. The
                // combined message always goes to the console.
                result.ErrorMessage = $"💥 Critical failure in PostDataAsync: {ex.Message}";
                if (ex.InnerException != null)
                {
                    result.ErrorMessage += $" → Inner: {ex.InnerException.Message}";
                    GlobalInfo.WriteLog(ex.Message, $"_dalvaRioApi.PostDataAsync", ex.InnerException.Message);
                }
                Console.WriteLine(result.ErrorMessage);
            }

            return result;
        }

        /// <summary>
        /// Downloads rows of one table changed since lastSyncDate with primary key above
        /// biggerThanId. Success with nothing to send yields an empty list. Failure yields a list
        /// with one item whose ErrorMessage is set, so callers must look at that field before
        /// treating items as rows.
        /// </summary>
        public async Task<List<DownloadDataModel>> GetDataAsync(int aspNetDALVARIOClientId, DateTime lastSyncDate, string tableName, string PKColumn, long biggerThanId, string apiKey, string apiSecret)
        {
            string exceptionError = "";

            try
            {
                var token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(3);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // The date is sent in invariant form to the millisecond, for example 14:05:09.007,
                // with a literal 'T' and no offset. The server receives the clock value as given,
                // whatever its Kind. EscapeDataString throws on a null argument, so a null table
                // name, column, key or secret ends in the catch and becomes an error item.
                string endpoint = _url + $"/IxbenixCloudDataSync/getDataByTableName" +
                                  $"?aspNetDALVARIOClientId={aspNetDALVARIOClientId}" +
                                  $"&lastSyncDate={lastSyncDate.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}" +
                                  $"&tableName={Uri.EscapeDataString(tableName)}" +
                                  $"&PKColumn={Uri.EscapeDataString(PKColumn)}" +
                                  $"&biggerThanId={biggerThanId}" +
                                  $"&apiKey={Uri.EscapeDataString(apiKey)}" +
                                  $"&apiSecret={Uri.EscapeDataString(apiSecret)}";

                var response = await client.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<List<DownloadDataModel>>(json);

                    // A body of "null" gives an empty list here rather than null.
                    return result ?? new List<DownloadDataModel>();
                }
                else
                {
                    var errorResponse = await response.Content.ReadAsStringAsync();
                    exceptionError = errorResponse;
                    // The log records the status and query values, but not apiKey or apiSecret.
                    GlobalInfo.WriteLog(response.StatusCode.ToString(), "GetDataAsync", $"{aspNetDALVARIOClientId}, {lastSyncDate}, {tableName}, {biggerThanId}");
                }
            }
            catch (Exception ex)
            {
                exceptionError = ex.Message;
                GlobalInfo.WriteLog(ex.Message, "GetDataAsync", ex.InnerException?.Message);
            }
            return new List<DownloadDataModel>()
            {
                new DownloadDataModel()
                {
                    ErrorMessage = exceptionError
                }
            };
        }

        /// <summary>
        /// Fetches deletion records for the client. It uses the same return contract as
        /// GetDataAsync: a possibly empty list on success, or a single item carrying ErrorMessage
        /// on failure.
        /// </summary>
        public async Task<List<DownloadDataModel>> GetDeletedDataAsync(int aspNetDALVARIOClientId, string apiKey, string apiSecret)
        {
            string exceptionError = "";

            try
            {
                var token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(3);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string endpoint = _url + $"/IxbenixCloudDataSync/getDeletedData" +
                                  $"?aspNetDALVARIOClientId={aspNetDALVARIOClientId}" +
                                  $"&apiKey={Uri.EscapeDataString(apiKey)}" +
                                  $"&apiSecret={Uri.EscapeDataString(apiSecret)}";

                var response = await client.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<List<DownloadDataModel>>(json);

                    return result ?? new List<DownloadDataModel>();
                }
                else
                {
                    var errorResponse = await response.Content.ReadAsStringAsync();
                    exceptionError = errorResponse;
                    GlobalInfo.WriteLog(response.StatusCode.ToString(), "GetDeletedDataAsync", $"{aspNetDALVARIOClientId}");
                }
            }
            catch (Exception ex)
            {
                exceptionError = ex.Message;
                GlobalInfo.WriteLog(ex.Message, "GetDeletedDataAsync", ex.InnerException?.Message);
            }
            return new List<DownloadDataModel>()
            {
                new DownloadDataModel()
                {
                    ErrorMessage = exceptionError
                }
            };
        }

        /// <summary>
        /// Asks the server to purge deletion records for the client, passing lastDeletedDate in the
        /// same millisecond format as GetDataAsync. The request is a GET.
        /// </summary>
        public async Task<ResponseModel> DeleteDeletedDataAsync(int aspNetDALVARIOClientId, DateTime lastDeletedDate, string apiKey, string apiSecret)
        {
            string exceptionError = "";

            try
            {
                var token = await GetToken();
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(3);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string endpoint = _url + $"/IxbenixCloudDataSync/deleteDeletedData" +
                                  $"?aspNetDALVARIOClientId={aspNetDALVARIOClientId}" +
                                  $"&lastDeletedDate={lastDeletedDate.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}" +
                                  $"&apiKey={Uri.EscapeDataString(apiKey)}" +
                                  $"&apiSecret={Uri.EscapeDataString(apiSecret)}";

                var response = await client.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ResponseModel>(json);

                    // A body of "null" gives a fresh ResponseModel, so success never returns null.
                    return result ?? new ResponseModel();
                }
                else
                {
                    var errorResponse = await response.Content.ReadAsStringAsync();
                    exceptionError = errorResponse;
                    GlobalInfo.WriteLog(response.StatusCode.ToString(), "DeleteDeletedDataAsync", $"{aspNetDALVARIOClientId}, {lastDeletedDate}");
                }
            }
            catch (Exception ex)
            {
                exceptionError = ex.Message;
                GlobalInfo.WriteLog(ex.Message, "DeleteDeletedDataAsync", ex.InnerException?.Message);
            }
            // Failure returns a model with only ErrorMessage set. Unlike the upload methods,
            // StatusCode and responseText stay unset.
            return new ResponseModel()
            {
                ErrorMessage = exceptionError
            };
        }

        /// <summary>
        /// Reports which downloaded rows were received, sending each item's Id through the same
        /// multipart upload as PostDataAsync. items must not be null: the projection runs before
        /// the try block, so an exception there reaches the caller instead of becoming an
        /// ErrorMessage.
        /// </summary>
        public async Task<ResponseModel> UpdateIsDownloadedAsync(int aspNetDALVARIOClientId
            , string tableName, string PKColumn, string apiKey, string apiSecret, List<DownloadDataModel> items)
        {
            var result = new ResponseModel();

            UploadIsDownloadedDataRequest request = new UploadIsDownloadedDataRequest
            {
                AspNetDALVARIOClientId = aspNetDALVARIOClientId,
                TableName = tableName,
                PrimaryKey = PKColumn,
                ApiKey = apiKey,
                ApiSecret = apiSecret,
                Rows = items.Select(x => x.Id).ToList()
            };
            try
            {
                var token = await GetToken();

                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                client.Timeout = TimeSpan.FromMinutes(3);
                client.BaseAddress = new Uri(_url);
                string json = JsonConvert.SerializeObject(request);


                var content = new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(json)));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                using (var multipartContent = new MultipartFormDataContent())
                {
                    multipartContent.Add(content, "file", "data.json");

                    // The path starts with "/", so it resolves against the host root in the same
                    // way as the upload in PostDataAsync.
                    var response = await client.PostAsync("/api/IxbenixCloudDataSync/uploadIsDownloaded", multipartContent);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        result = JsonConvert.DeserializeObject<ResponseModel>(responseContent);
                    }
                    else
                    {
                        // The logged projection contains only the client id, table, key column and
                        // row ids, and leaves out ApiKey and ApiSecret. The log tag and the catch
                        // messages below reuse the PostDataAsync labels.
                        GlobalInfo.WriteLog(result.ErrorMessage, $"_dalvaRioApi.PostDataAsync", JsonConvert.SerializeObject(new { request.AspNetDALVARIOClientId, request.TableName, request.PrimaryKey, request.Rows }));
                        result.ErrorMessage = $"❌ Server returned error: {response.StatusCode}";
                    }

                    // The response is buffered, so this read repeats the text already parsed on
                    // success.
                    result.responseText = await response.Content.ReadAsStringAsync();
                    result.StatusCode = response.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = $"💥 Critical failure in PostDataAsync: {ex.Message}";
                if (ex.InnerException != null)
                {
                    result.ErrorMessage += $" → Inner: {ex.InnerException.Message}";
                    GlobalInfo.WriteLog(ex.Message, $"_dalvaRioApi.PostDataAsync", ex.InnerException.Message);
                }
                Console.WriteLine(result.ErrorMessage);
            }

            return result;
        }
    }
}
