/*
 * Sends sales receipts to a PosPlus control-unit web service over HTTP with Basic authentication,
 * and checks whether that service can be reached. The constructor sets up the client, credentials
 * and registration URL only for Swedish companies with PosPlus turned on, and leaves the client
 * null otherwise. PostTransactionAsync builds a request from sale lines via
 * GetPosPlusRequestModel, posts it up to three times until a success status, and records every
 * attempt through AddLog. The two availability checks return a HttpResponseModel instead of
 * throwing, and report NotActive when no client exists.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Pos_dk.Models;
using Pos_dk.Models.PosPlus;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Pos_dk.Services.PosPlus
{
    public class PosPlusApi
    {
        /// <summary>
        /// Null when the constructor returns early; both availability checks test for this and
        /// answer NotActive.
        /// </summary>
        private readonly HttpClient? _httpClient;
        private readonly string _url;
        private readonly AddData _addData;

        /// <summary>
        /// Reads GlobalInfo.CompanyInfo and PosPlusBaseInfo once here, so the URL and credentials
        /// stay fixed for this instance even if the settings change later.
        /// </summary>
        public PosPlusApi()
        {
            //Only used in sweden
            if (Helper.GlobalInfo.CompanyInfo.CountryId != (int)Enums.SupportedCountries.Sweden || !Helper.GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
                return;

            _addData = new AddData();

            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(10);

            // Basic credentials are "user:password" taken as ASCII bytes and then Base64-encoded,
            // as HTTP Basic authentication expects.
            string byteCode = Convert.ToBase64String(Encoding.ASCII.GetBytes(Helper.GlobalInfo.PosPlusBaseInfo.User + ":" + Helper.GlobalInfo.PosPlusBaseInfo.Password));

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", byteCode);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // The URL has the form BaseUrl + "/se" + CorporateId + "/registration/" +
            // CashRegisterName + "/kd", with no separator between "se" and the corporate id.
            _url = Helper.GlobalInfo.PosPlusBaseInfo.BaseUrl + "/se" + Helper.GlobalInfo.PosPlusBaseInfo.CorporateId
                + "/registration/" + Helper.GlobalInfo.PosPlusBaseInfo.CashRegisterName + "/kd";
        }

        public async Task<HttpResponseModel> PostTransactionAsync(
            int receiptNumber,
            List<SaleLineModel> items,
            DateTime date,

            bool isRefun,
            bool isCopy = false,
            PosPlusRequestModel? model = null)
        {
            // A caller can pass a ready model, and then the receipt number, items, date and flags
            // are not used.
            if (model == null)
                model = GetPosPlusRequestModel(receiptNumber, items, date, isRefun, isCopy);

            HttpResponseModel result = new HttpResponseModel();
            // These two settings overwrite whatever the model holds, including a model the caller
            // supplied.
            model.applicationPackage = Helper.GlobalInfo.PosPlusBaseInfo.ApplicationPackage;
            model.controlUnitSerial = Helper.GlobalInfo.PosPlusBaseInfo.ControlUnitSerial;

            // The JSON is serialized once; each attempt wraps it in new StringContent because the
            // content is disposed after every post.
            string jsonContent = JsonConvert.SerializeObject(model);

            int retryCount = 0;
            bool isSuccessStatusCode = false;
            // Makes up to three attempts and stops early on the first success status. Exceptions
            // and non-success codes both count as failed attempts, with no delay between them. The
            // result returned is that of the last attempt.
            while (retryCount < 3 && !isSuccessStatusCode)
            {
                try
                {
                    using (var content = new StringContent(jsonContent, Encoding.UTF8, "application/json"))
                    {
                        using var apiResponseModel = await _httpClient.PostAsync(_url, content);

                        isSuccessStatusCode = apiResponseModel.IsSuccessStatusCode;
                        result = new HttpResponseModel
                        {
                            Content = await apiResponseModel.Content.ReadAsStringAsync(),
                            IsSuccessStatusCode = apiResponseModel.IsSuccessStatusCode,
                            StatusCode = apiResponseModel.StatusCode.ToString()
                        };
                    }
                }
                catch (Exception ex)
                {
                    // On an exception, such as the 10-second client timeout or a network error,
                    // the inner exception's full text is stored as Content when there is one.
                    Helper.GlobalInfo.WriteLog("PostTransactionAsync", GetType().Name, ex.Message);
                    result = new HttpResponseModel
                    {
                        Content = ex.InnerException?.ToString() ?? ex.Message,
                        IsSuccessStatusCode = false,
                        StatusCode = "Error"
                    };
                }
                //regardless of anything, we need to produce a log record.
                await AddLog(model, result);
                // Because AddLog runs before this on every pass, a transaction that fails all
                // three times leaves three log records.
                retryCount++;
            }

            return result;
        }

        public async Task<HttpResponseModel> IsApiAvailableWorkAroundAsync()
        {
            if (_httpClient == null)
            {
                return new HttpResponseModel
                {
                    Content = "PosPlus is not active",
                    IsSuccessStatusCode = false,
                    StatusCode = "NotActive"
                };
            }

            try
            {
                // This check has its own 5-second limit, shorter than the client's 10-second
                // Timeout.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                using var response = await _httpClient.GetAsync(_url, cts.Token);

                // Available if the response is not 5xx, 401, 403 or 404
                int statusCode = (int)response.StatusCode;
                // Any reply below 500 other than 401, 403 and 404 counts as reachable, e.g. 400 or
                // 405 gives true, while 401 or 503 gives false.
                bool available = statusCode < 500 && statusCode != 401 && statusCode != 403 && statusCode != 404;

                return new HttpResponseModel
                {
                    Content = await response.Content.ReadAsStringAsync(),
                    IsSuccessStatusCode = available,
                    StatusCode = response.StatusCode.ToString()
                };
            }
            catch (Exception ex)
            {
                Helper.GlobalInfo.WriteLog("IsApiAvailableAsync", GetType().Name, ex.Message);
                return new HttpResponseModel
                {
                    Content = ex.InnerException?.Message ?? ex.Message,
                    IsSuccessStatusCode = false,
                    StatusCode = "Error"
                };
            }
        }

        public async Task<HttpResponseModel> IsApiAvailableAsync()
        {
            if (_httpClient == null)
            {
                return new HttpResponseModel
                {
                    Content = "PosPlus is not active",
                    IsSuccessStatusCode = false,
                    StatusCode = "NotActive"
                };
            }

            try
            {
                // Asks an unauthenticated endpoint whether this cash register name exists for the
                // corporate id, with the corporate type fixed to "se".
                string url = Helper.GlobalInfo.PosPlusBaseInfo.BaseUrl + "/noauth/activations/cash-register-name/existance";
                var requestBody = new
                {
                    corporateType = "se",
                    corporateId = Helper.GlobalInfo.PosPlusBaseInfo.CorporateId,
                    cashRegisterName = Helper.GlobalInfo.PosPlusBaseInfo.CashRegisterName
                };

                string body = JsonConvert.SerializeObject(requestBody);

                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync(url, content, cts.Token);

                // Here any status below 500 counts as available, so 401 or 404 still report the
                // service as reachable.
                return new HttpResponseModel
                {
                    Content = await response.Content.ReadAsStringAsync(),
                    IsSuccessStatusCode = (int)response.StatusCode < 500,
                    StatusCode = response.StatusCode.ToString()
                };
            }
            catch (Exception ex)
            {
                Helper.GlobalInfo.WriteLog("IsApiAvailableAsync", GetType().Name, ex.Message);
                return new HttpResponseModel
                {
                    Content = ex.InnerException?.Message ?? ex.Message,
                    IsSuccessStatusCode = false,
                    StatusCode = "Error"
                };
            }
        }

        private async Task AddLog(PosPlusRequestModel requestModel, HttpResponseModel response)
        {
            // Event type 1 is used for a success status and 3 otherwise; the status text and
            // response body become Name and Description, and the full request JSON is stored with
            // them.
            var logModel = new PosPlusLogModel()
            {
                Sweden_PosPlusEventTypeId = response.IsSuccessStatusCode ? 1 : 3,
                ReceiptNumber = requestModel.receiptNumber,
                Name = response.StatusCode,
                Description = response.Content
            };

            await _addData.SwedenPosPlusLogAsync(logModel, JsonConvert.SerializeObject(requestModel));
        }

        private PosPlusRequestModel GetPosPlusRequestModel(int receiptNumber, List<SaleLineModel> items, DateTime date, bool isRefun, bool isCopy)
        {
            try
            {
                // Sums tax per rate by tax id: 15 goes into Tax0, 9 into Tax6, 8 into Tax12 and 7
                // into Tax25; lines with any other tax id are left out of the VAT breakdown but
                // still count in brutto.
                decimal taxze = items.Where(x => x.TaxId == 15).Sum(x => x.TotalTaxValue);
                decimal tax6 = items.Where(x => x.TaxId == 9).Sum(x => x.TotalTaxValue);
                decimal tax12 = items.Where(x => x.TaxId == 8).Sum(x => x.TotalTaxValue);
                decimal tax25 = items.Where(x => x.TaxId == 7).Sum(x => x.TotalTaxValue);

                var model = new PosPlusVatRateModel
                {
                    Tax0 = GetPositiveIntValue(taxze),
                    Tax6 = GetPositiveIntValue(tax6),
                    Tax12 = GetPositiveIntValue(tax12),
                    Tax25 = GetPositiveIntValue(tax25)
                };

                // Truncate datetime to whole seconds (remove .XXX milliseconds)
                DateTime dateTimeWithoutMs = date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
                // A DateTimeOffset built from a Local or Unspecified DateTime takes the local UTC
                // offset, and one built from a Utc DateTime takes zero; after truncation,
                // 12:00:00.750 becomes 12:00:00.000, so the millisecond timestamp always ends in
                // 000.
                DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTimeWithoutMs);
                long unixTimestampInMilliseconds = dateTimeOffset.ToUnixTimeMilliseconds();

                // Brutto is the tax-inclusive total; refund totals become positive through
                // GetPositiveIntValue, and the refund flag carries the direction.
                decimal brutto = items.Sum(x => x.TotalPriceWithTax);
                return new PosPlusRequestModel
                {
                    brutto = GetPositiveIntValue(brutto),
                    vatRateToSum = model,
                    refund = isRefun,
                    printType = isCopy ? "Copy" : "Normal",
                    receiptNumber = receiptNumber,
                    date = unixTimestampInMilliseconds.ToString(),
                    applicationPackage = Helper.GlobalInfo.PosPlusBaseInfo.ApplicationPackage,
                    controlUnitSerial = Helper.GlobalInfo.PosPlusBaseInfo.ControlUnitSerial
                };
            }
            catch (Exception ex)
            {
                Helper.GlobalInfo.WriteLog("GetPosPlusRequestModel", GetType().Name, ex.Message);
                // On any failure an empty model is returned, which PostTransactionAsync still
                // posts after filling in the package and serial.
                return new PosPlusRequestModel();
            }
        }

        // the value must be positive, so we use Math.Abs and express it in hundredths
        private int GetPositiveIntValue(decimal input)
        {
            // Truncates to two decimals rather than rounding, then scales to hundredths: 12.345
            // gives 12.34 and then 1234, and -5.678 gives 567. An amount above about 21,474,836.47
            // makes Int32.Parse throw, which GetPosPlusRequestModel's handler catches.
            var value = (Math.Truncate(Math.Abs(input) * 100) / 100) * 100;//this is done to ensure tax is calculated correctly.
            return Int32.Parse(value.ToString("F0"));
        }
    }
}
