/*
 * Wraps a payment terminal cloud API as JSON POST calls to relative paths on a configured base
 * URL. Each call sends the auth token from GlobalInfo.VexelPayInfo, usually with a transaction id,
 * and maps the reply into a response model. Non-200 replies and exceptions become models that
 * carry the error text, so most methods do not throw. GetZReportAsync ties three calls together
 * under one generated id: it posts a closing request, polls the status call until "Finished", then
 * reads the batch totals through the result call. GetXReportAsync sums the server's transaction
 * list into a fixed-width text report. The sealed outcome classes at the end group flags and
 * results for code outside this class.
 */
using Dapper;
using DocumentFormat.OpenXml.Drawing;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Services.DALVARIO;
using Pos_dk.Services.DALVARIO.SwitchIo;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Policy;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Pos_dk.Services.DALVARIO.SwitchIo
{
    /// <summary>
    /// Two HttpClient instances share one handler and one base URL and differ only in timeout. The
    /// long-timeout client serves only the closing request; every other post uses the short one.
    /// </summary>
    public class SwitchIoGsaApi
    {
        /// <summary>
        /// Has a 5-second timeout. When it expires, PostAsync throws a cancellation exception,
        /// which each method's catch turns into its error result.
        /// </summary>
        private readonly HttpClient _httpClient = null;
        /// <summary>
        /// Used only by the closing post in GetZReportAsync. Its 120-second timeout gives that
        /// single request far longer than the other calls get before HttpClient cancels it.
        /// </summary>
        private readonly HttpClient _httpClientZReport = null;
        public SwitchIoGsaApi()
        {
            HttpClientHandler handler = new HttpClientHandler();

            _httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
            // The base address is read once, here in the constructor, so later changes to
            // GlobalInfo.VexelPayInfo.BaseUrl do not reach an existing instance. A null or
            // malformed URL makes the Uri constructor throw, and the whole constructor fails with
            // it. Relative paths such as "status" follow standard URI resolution: if the base has
            // no trailing slash, its last segment is replaced rather than extended.
            _httpClient.BaseAddress = new Uri(GlobalInfo.VexelPayInfo.BaseUrl);


            _httpClientZReport = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(120)
            };

            _httpClientZReport.BaseAddress = new Uri(GlobalInfo.VexelPayInfo.BaseUrl);
        }

        // -------------------- MODELS --------------------

 
        public class SwitchIoGsaPaymentRequest
        {
            /// <summary>
            /// Serialized as "secureString" under the camelCase policy, which is the same key the
            /// anonymous request objects in the other methods use.
            /// </summary>
            public string SecureString { get; set; }
            /// <summary>
            /// The payment data is nested under "request", next to the token, rather than sent at
            /// the top level.
            /// </summary>
            public SwitchIoGsaPaymentData Request { get; set; }
        }

        /// <summary>
        /// Filled from the status reply. StatusCode is overwritten with the HTTP status after
        /// deserializing, and it stays 0 when an exception was caught.
        /// </summary>
        public class SwitchIoStatusResponseModel
        {
            public string TransactionId { get; set; }
            /// <summary>
            /// GetZReportAsync waits for the exact value "Finished" here. The error paths put the
            /// server's error message or the exception message in this field instead.
            /// </summary>
            public string Status { get; set; }
            public int StatusCode { get; set; }
        }

        /// <summary>
        /// Deserialized with Newtonsoft, which matches JSON keys to these properties without regard
        /// to case. GetTransactionResultAsync sets StatusCode to 200 on success and to 400 on every
        /// failure, whatever the actual HTTP code was.
        /// </summary>
        public class TransactionResultResponseModel
        {
            public string TransactionId { get; set; }
            public string TransactionType { get; set; }
            public string Aid { get; set; }
            public decimal Amount { get; set; }
            public decimal CashbackAmount { get; set; }
            public string AppLabel { get; set; }
            public string AuthCode { get; set; }
            public bool Reversal { get; set; }
            public string Brand { get; set; }
            public int Currency { get; set; }
            public DateTime DateTimeTerminal { get; set; }
            public DateTime DateTimeServer { get; set; }
            public EmvResponseData EmvResponseData { get; set; }
            public string Expiration { get; set; }
            public string InvoiceNumber { get; set; }
            /// <summary>
            /// When a result or last-transaction call fails, this field holds error text instead of
            /// a code, so a caller cannot tell the two apart by shape alone.
            /// </summary>
            public string ResponseCode { get; set; }
            public string ResponseMessage { get; set; }
            public string TerminalIdAcquirer { get; set; }
            public string TerminalIdIssuer { get; set; }
            public string MerchantIdAcquirer { get; set; }
            public string MerchantIdIssuer { get; set; }
            public string Pan { get; set; }
            public List<string> Tokens { get; set; }
            public string PanSequenceNumber { get; set; }
            public string Aosa { get; set; }
            public string CardHolderMessage { get; set; }
            public string MerchantMessage { get; set; }
            public decimal AvailableBalance { get; set; }
            public string SequenceNumber { get; set; }
            public List<string> CvmTypeList { get; set; }
            public string CardInputType { get; set; }
            public bool IsReversed { get; set; }
            public decimal TipAmount { get; set; }
            public string RefundId { get; set; }
            public string Par { get; set; }
            public string MonetToken { get; set; }
            public string CardToken { get; set; }
            public DccOffer DccOffer { get; set; }
            public string DccResult { get; set; }
            public decimal Surcharge { get; set; }
            public string ExternalTransactionId { get; set; }
            public int Odometer { get; set; }
            public string VehicleCode { get; set; }
            public string DriverNumber { get; set; }
            public string Cid { get; set; }
            public string AppCryptogram { get; set; }
            public string AuthorizationResponseCode { get; set; }
            /// <summary>
            /// GetLastAuthorizedTransactionAsync writes "Error" or the exception message here when
            /// its call fails.
            /// </summary>
            public string Status { get; set; }
            public bool CallReversal { get; set; }
            public string Conto { get; set; }
            public string LicensePlate { get; set; }
            /// <summary>
            /// Only GetTransactionResultAsync sets this field. A model returned by
            /// GetLastAuthorizedTransactionAsync leaves it at 0, even after a successful call.
            /// </summary>
            public int StatusCode { get; set; }
        }

        public class EmvResponseData
        {
            public string SmartCardScheme { get; set; }
            public string AuthorisationResponseCode { get; set; }
            public string IssuerAuthenticationData { get; set; }
        }

        /// <summary>
        /// Amounts and rates arrive as integers paired with exponent fields. Nothing in this class
        /// scales them or reads them.
        /// </summary>
        public class DccOffer
        {
            public string Type { get; set; }
            public string Currency { get; set; }
            public int AmountExponent { get; set; }
            public long ConvertedAmount { get; set; }
            public int RateExponent { get; set; }
            public long Rate { get; set; }
            public string Language { get; set; }
            public int EcbRateExponent { get; set; }
            public int EcbRate { get; set; }
            public int Markup { get; set; }
            public int CurrencyCode { get; set; }
        }

        /// <summary>
        /// Every non-200 branch parses the reply body into this type. A body that is not valid JSON
        /// throws inside the calling method's try block. An empty body yields null, and a following
        /// .Message access then throws into the same catch.
        /// </summary>
        public class SwitchIoErrorResponseModel
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// The body of a start request. StartTransactionAsync overwrites CurrencyCode in place for
        /// the country ids it knows.
        /// </summary>
        public class SwitchIoGsaPaymentData
        {
            public string TransactionId { get; set; }
            public int Amount { get; set; }
            public int CurrencyCode { get; set; }
        }

        public class SwitchIoGsaConfirmatinResponse
        {
            public string TransactionId { get; set; }
            /// <summary>
            /// The lower-case name still binds, because Newtonsoft matches "isConfirmed" and
            /// "IsConfirmed" alike when deserializing.
            /// </summary>
            public bool isConfirmed { get; set; }
        }

        /// <summary>
        /// IsOnline is numeric rather than bool. On failure, GetTerminalStatusAsync leaves it at 0
        /// and puts the error text in OnlineStatus.
        /// </summary>
        public class TerminalStatusModel
        {
            public string TerminalId { get; set; }
            public long DateTime { get; set; }
            public int IsOnline { get; set; }
            public string OnlineStatus { get; set; }
        }





        // Z-report responses
        public sealed class ZReportResponseModel
        {
            public string TransactionType { get; set; } // "Closing"
            public string ResponseCode { get; set; }    // "00"
            public string ResponseMessage { get; set; } // "APPROVED"
            public DateTime DateTimeTerminal { get; set; }
            public DateTime DateTimeServer { get; set; }
            /// <summary>
            /// This is the value GetZReportAsync returns. It is null when the result reply lacked
            /// totals or the call failed.
            /// </summary>
            public BatchTotalsModel BatchTotals { get; set; }
        }

        public sealed class BatchTotalsModel
        {
            public int BatchNumber { get; set; }
            public int ShiftNumber { get; set; }
            public int DebitsCount { get; set; }
            public long DebitsAmount { get; set; }  // cents
            public int CreditsCount { get; set; }
            public long CreditsAmount { get; set; } // cents
            public int AdjsCount { get; set; }
            public long AdjsAmount { get; set; }    // cents
        }

        // Fiscal Report - transaction List
        public sealed class XReportTotalsModel
        {
            public int TotalCount { get; set; }
            public int SalesCount { get; set; }
            public long SalesAmount { get; set; }
            public int RefundCount { get; set; }
            public long RefundAmount { get; set; }
            public int AdjustCount { get; set; }
            public long AdjustAmount { get; set; }

            /// <summary>
            /// Refunds are subtracted as positive sums, and adjustments are added with whatever
            /// sign they carry. Example: sales 15000, refunds 2500 and adjustments -300 give 12200,
            /// which prints as 122.00.
            /// </summary>
            public long NetAmount => SalesAmount - RefundAmount + AdjustAmount;
        }

        public sealed class SwitchIoTransactionItem
        {
            public string TransactionType { get; set; }  // "Sale", "Refund", "Adjust"
            public long Amount { get; set; } // minor units
        }

        #region Methods
        /// <summary>
        /// Returns the HTTP status as an int, or 0 when an exception was caught. A non-2xx reply
        /// does not throw: its code is returned like any other. The reply body is read but not
        /// inspected, so the transaction's progress is visible only through the status and result
        /// calls with data.TransactionId.
        /// </summary>
        public async Task<int> StartTransactionAsync(SwitchIoGsaPaymentData data, bool isRefund)
        {
            try
            {
                // The country id picks a numeric currency code. Ids 3, 5, 8 and 125 share 978, and
                // any other id leaves the CurrencyCode the caller set. The caller's data object is
                // changed in place.
                switch (GlobalInfo.CompanyInfo.CountryId)
                {
                    case 1:
                        data.CurrencyCode = 208;
                        break;

                    case 2:
                        data.CurrencyCode = 752;
                        break;

                    case 3:
                        data.CurrencyCode = 978;
                        break;
                    case 5:
                        data.CurrencyCode = 978;
                        break;

                    case 7: //norway
                        data.CurrencyCode = 578;
                        break;

                    case 8:
                        data.CurrencyCode = 978;
                        break;

                    case 125:
                        data.CurrencyCode = 978;
                        break;
                }

                // Both paths send the same body shape; only the URL path differs between a refund
                // and a payment.
                string transactionType = isRefund ? "refund" : "payment";

                var requestObj = new SwitchIoGsaPaymentRequest
                {
                    SecureString = GlobalInfo.VexelPayInfo.AuthToken,
                    Request = data
                };

                // With the camelCase policy the body becomes
                // {"secureString":…,"request":{"transactionId":…,"amount":…,"currencyCode":…}}.
                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                // If the 5-second timeout expires, PostAsync throws, and the catch below returns
                // 0.
                var response = await _httpClient.PostAsync(transactionType, jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();

                return (int)response.StatusCode;
            }
            catch (Exception ex)
            {
                // The catch blocks in ConfirmTransactionAsync, CancelTransactionAsync and
                // GetLastAuthorizedTransactionAsync write these same two labels, so the log line
                // alone does not show which call failed.
                GlobalInfo.WriteLog("StartTransactionAsync", "DALVARIOPaxTerminalApi", ex.Message);

                // Because 0 is never an HTTP status, a caller can tell a transport failure from
                // any reply the server sent.
                return 0;
            }
        }

        /// <summary>
        /// Asks the server for the state of the transaction whose id is passed in. Errors come back
        /// as a model rather than an exception. GetZReportAsync calls this in its polling loop.
        /// </summary>
        public async Task<SwitchIoStatusResponseModel> GetTransactionStatusAsync(string utl)
        {
            try
            {
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transactionId = utl
                };

                var jsonContent = new StringContent(
                JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync("status", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                int statusCode = (int)response.StatusCode;
                // Only exactly 200 counts as success; any other code, including other 2xx codes,
                // takes the error branch.
                if (statusCode == 200)
                {
                    var unifiedResponse = JsonConvert.DeserializeObject<SwitchIoStatusResponseModel>(responseBody);
                    unifiedResponse.StatusCode = statusCode;
                    return unifiedResponse;
                }
                else
                {
                    // The server's error text goes into Status. A caller comparing Status with
                    // "Finished" therefore sees the error text and keeps waiting.
                    var unifiedErrorResponse = JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(responseBody);
                    return new SwitchIoStatusResponseModel
                    {
                        TransactionId = "",
                        Status = unifiedErrorResponse.Message,
                        StatusCode = statusCode
                    };
                }
            }
            catch (Exception ex)
            {
                // StatusCode stays 0 here, unlike the error branch above. GetZReportAsync treats
                // this the same as an unfinished status and keeps polling until its minute runs
                // out.
                return new SwitchIoStatusResponseModel
                { TransactionId = "", 
                    Status = ex.Message 
                };
            }
        }

        /// <summary>
        /// Fetches the full outcome of a transaction by id from the "result" path, the same path
        /// GetReportResultAsync reads with a different model.
        /// </summary>
        public async Task<TransactionResultResponseModel> GetTransactionResultAsync(string utl)
        {
            try
            {
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transactionId = utl
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync("result", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                int statusCode = (int)response.StatusCode;
                if (statusCode == 200)
                {
                    TransactionResultResponseModel unifiedResponse = JsonConvert.DeserializeObject<TransactionResultResponseModel>(responseBody);
                    unifiedResponse.StatusCode = statusCode;
                    return unifiedResponse;
                }
                else
                {
                    // The error text is stored in ResponseCode, and StatusCode is fixed at 400
                    // rather than the actual HTTP code.
                    var unifiedErrorResponse = JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(responseBody);
                    return new TransactionResultResponseModel
                    {
                        TransactionId = "",
                        ResponseCode = unifiedErrorResponse.Message,
                        StatusCode = 400
                    };
                }
            }
            catch (Exception ex)
            {
                return new TransactionResultResponseModel { TransactionId = "", ResponseCode = ex.Message, StatusCode = 400 };
            }
        }

        /// <summary>
        /// Sends confirm=true or confirm=false for the given transaction id. A caller gets one of
        /// three shapes: the parsed reply on 200, isConfirmed=false with an empty id on any other
        /// status, or null after an exception. So the result must be null-checked before
        /// isConfirmed is read.
        /// </summary>
        public async Task<SwitchIoGsaConfirmatinResponse> ConfirmTransactionAsync(string utl, bool confirmation)
        {
            try
            {
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transactionId = utl,
                    confirm = confirmation
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync("confirm", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<SwitchIoGsaConfirmatinResponse>(responseBody);
                }
                else
                {
                    var unifiedErrorResponse = JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(responseBody);
                    return new SwitchIoGsaConfirmatinResponse
                    {
                        TransactionId = "",
                        isConfirmed = false
                    };
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("StartTransactionAsync", "DALVARIOPaxTerminalApi", ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Returns the parsed reply body whatever the HTTP status, so success and failure both
        /// arrive as this error model. An empty body deserializes to null. Only an exception
        /// produces a Message that is known to be filled in.
        /// </summary>
        public async Task<SwitchIoErrorResponseModel> CancelTransactionAsync(string utl)
        {
            try
            {
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transactionId = utl
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync("cancel", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                int statusCode = (int)response.StatusCode;
                return JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(responseBody);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("StartTransactionAsync", "DALVARIOPaxTerminalApi", ex.Message);
                return new SwitchIoErrorResponseModel
                {
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Sends only the token, with no transaction id. On a non-200 reply, Status is "Error".
        /// StatusCode is never set here, so it stays 0 on every path.
        /// </summary>
        public async Task<TransactionResultResponseModel> GetLastAuthorizedTransactionAsync()
        {
            try
            {
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                            Encoding.UTF8,
                            "application/json");

                var response = await _httpClient.PostAsync("last_transaction", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    TransactionResultResponseModel unifiedResponse = JsonConvert.DeserializeObject<TransactionResultResponseModel>(responseBody);
                    return unifiedResponse;
                }

                return new TransactionResultResponseModel
                {
                    TransactionId = "",
                    Status = "Error"
                };
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("StartTransactionAsync", "DALVARIOPaxTerminalApi", ex.Message);
                return new TransactionResultResponseModel { TransactionId = "", Status = ex.Message };
            }
        }  
        
        /// <summary>
        /// Reads the same "result" path as GetTransactionResultAsync but parses the reply as a Z
        /// report. On failure, the error text goes into ResponseCode and BatchTotals stays null.
        /// </summary>
        private async Task<ZReportResponseModel> GetReportResultAsync(string utl)
        {
            try
            {
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transactionId = utl
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync("result", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    ZReportResponseModel unifiedResponse = JsonConvert.DeserializeObject<ZReportResponseModel>(responseBody);
                    return unifiedResponse;
                }
                else
                {
                    SwitchIoErrorResponseModel unifiedErrorResponse = JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(responseBody);
                    return new ZReportResponseModel
                    {
                        ResponseCode = unifiedErrorResponse.Message
                    };
                }
            }
            catch (Exception ex)
            {
                return new ZReportResponseModel { ResponseCode = ex.Message};
            }
        }

        // Z-REPORT
        public async Task<BatchTotalsModel> GetZReportAsync(bool disablePrinting)
        {
            try
            {
                // The id is ApplicationId, a hyphen, then local time as day-month-year
                // hours:minutes:seconds. Two closings from the same application within one second
                // therefore get the same id.
                string transactionId = GlobalInfo.ComputerDal.ApplicationId.ToString() + "-" + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");

                // Unlike a payment, the id is nested under "transaction" together with an empty
                // stampType.
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transaction = new
                    {
                        id = transactionId,
                        stampType = ""
                    }
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClientZReport.PostAsync("closing", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();
                // Any non-2xx reply logs the status and body and returns null without polling.
                if (!response.IsSuccessStatusCode)
                {
                    GlobalInfo.WriteLog(
                        "GetZReportAsync",
                        "DALVARIOPaxTerminalApi",
                        $"Closing failed HTTP {(int)response.StatusCode}. Body: {responseBody}");
                    return null;
                }

                // Poll status
                var startTime = DateTime.Now;
                // The loop condition is true on first entry, so at least one status call runs
                // before this initial value is checked.
                SwitchIoStatusResponseModel statusResult = new SwitchIoStatusResponseModel();
                // Each pass waits 4 s and then asks for the status. Passes start only while less
                // than a minute has elapsed, which allows at most 15 of them. Because the last
                // pass can start just before the minute ends, the total can exceed a minute by one
                // delay plus one request.
                while (DateTime.Now - startTime < TimeSpan.FromMinutes(1))
                {
                    // The delay comes before the first poll too, so the earliest status check
                    // happens 4 s after the closing reply.
                    await Task.Delay(4000);
                    statusResult = await GetTransactionStatusAsync(transactionId);
                    // The comparison is exact and case-sensitive.
                    if (statusResult?.Status == "Finished")
                    {
                        break;
                    }
                }

                if (statusResult?.Status != "Finished")
                {
                    GlobalInfo.WriteLog(
                        "GetZReportAsync",
                        "DALVARIOPaxTerminalApi",
                        "Closing timed out. Last status: " + (statusResult?.Status ?? "null")
                        + " TransactionId: " + transactionId);
                    return null;
                }


                // Reads the result under the same id. Any error text returned in ResponseCode is
                // dropped, and the caller receives only BatchTotals.
                var result = await GetReportResultAsync(transactionId);
                return result.BatchTotals;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetZReportAsync", "DALVARIOPaxTerminalApi", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Has no try block, so exceptions from GetSuccessfulTransactionsAsync (a failed HTTP
        /// status, a timeout or malformed JSON) reach the caller.
        /// </summary>
        public async Task<string> GetXReportAsync(bool disablePrinting)
        {
            var items = await GetSuccessfulTransactionsAsync();

            // TotalCount includes items matching no category, so it can exceed SalesCount +
            // RefundCount + AdjustCount.
            var x = new XReportTotalsModel
            {
                TotalCount = items.Count
            };

            foreach (var it in items)
            {
                // A null type is treated as empty, and upper-casing with the invariant culture
                // makes "sale", "Sale" and "SALE" match alike. Example: Sale 1000, sale 500 and
                // Refund 200 give SalesCount 2, SalesAmount 1500, RefundCount 1 and RefundAmount
                // 200.
                var t = (it.TransactionType ?? string.Empty).ToUpperInvariant();

                if (t.StartsWith("SALE"))
                {
                    x.SalesCount++;
                    x.SalesAmount += it.Amount;
                }
                else if (t.StartsWith("REFUND"))
                {
                    x.RefundCount++;
                    x.RefundAmount += it.Amount;
                }
                else if (t.Contains("ADJ") || t.Contains("ADJUST"))
                {
                    x.AdjustCount++;
                    x.AdjustAmount += it.Amount;
                }
            }

            return BuildXReportString(x);
        }

        /// <summary>
        /// Asks for the terminal's state with immediateResult set, on the short-timeout client. An
        /// error reply or an exception comes back as a model with an empty TerminalId and the
        /// message in OnlineStatus.
        /// </summary>
        public async Task<TerminalStatusModel> GetTerminalStatusAsync()
        {
            try
            {
                // Cloud ECR API: POST /terminal
                var requestObj = new
                {
                    secureString = GlobalInfo.VexelPayInfo.AuthToken,
                    transaction = new
                    {
                        immediateResult = true
                    }
                };

                var jsonContent = new StringContent(
                    JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync("terminal", jsonContent);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<TerminalStatusModel>(responseBody);
                }

                // A non-200 body that parses to null makes err.Message throw, and the catch below
                // returns the exception message instead.
                var err = JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(responseBody);
                return new TerminalStatusModel { TerminalId = "", OnlineStatus = err.Message };
            }
            catch (Exception ex)
            {
                return new TerminalStatusModel { TerminalId = "", OnlineStatus = ex.Message };
            }
        }

        /// <summary>
        /// Throws on any non-2xx reply, using the server's message when the body has one and
        /// otherwise a text with the HTTP code. A body that deserializes to null yields an empty
        /// list. Items are returned as the server lists them, with no status filtering here.
        /// </summary>
        private async Task<List<SwitchIoTransactionItem>> GetSuccessfulTransactionsAsync()
        {
            var requestObj = new
            {
                secureString = GlobalInfo.VexelPayInfo.AuthToken
            };

            var json = JsonSerializer.Serialize(requestObj, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            // The using declarations dispose the content and the response when the method returns,
            // after the body string has already been read.
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            using var response = await _httpClient.PostAsync("transactions", content);
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                var err = JsonConvert.DeserializeObject<SwitchIoErrorResponseModel>(body);
                throw new Exception(err?.Message ?? $"transactions failed: HTTP {(int)response.StatusCode}");
            }

            return JsonConvert.DeserializeObject<List<SwitchIoTransactionItem>>(body)
                   ?? new List<SwitchIoTransactionItem>();
        }

        private string BuildXReportString(XReportTotalsModel x)
        {
            // Converts minor units to two decimals with the invariant culture, so the separator is
            // always a period; for example, -1234 becomes "-12.34".
            string Amt(long minor) => ((decimal)minor / 100m).ToString("0.00", CultureInfo.InvariantCulture);

            var sb = new StringBuilder();
            sb.AppendLine("================================");
            sb.AppendLine("            X REPORT             ");
            sb.AppendLine("================================");
            sb.AppendLine($"TOTAL transactions: {x.TotalCount}");
            sb.AppendLine("--------------------------------");
            // Counts are right-aligned in 4 characters and amounts in 10. A longer value is not
            // cut off; it widens its line instead.
            sb.AppendLine($"SALES    : {x.SalesCount,4}  {Amt(x.SalesAmount),10}");
            sb.AppendLine($"REFUNDS  : {x.RefundCount,4}  {Amt(x.RefundAmount),10}");
            sb.AppendLine($"ADJ      : {x.AdjustCount,4}  {Amt(x.AdjustAmount),10}");
            sb.AppendLine("--------------------------------");
            sb.AppendLine($"NET TOTAL:       {Amt(x.NetAmount),10}");
            sb.AppendLine("================================");

            return sb.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Groups the outcome of a sale for callers; nothing in this class creates or fills one.
    /// Attempt starts at 1.
    /// </summary>
    public sealed class SwitchioSaleOutcome
    {
        public bool Approved { get; set; }
        public bool Cancelled { get; set; }
        public bool Reversed { get; set; }
        public string TransactionId { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string ErrorMessage { get; set; }
        public int Attempt { get; set; } = 1;

        public SwitchioCloudEcrResult Result { get; set; }

        public object Payload { get; set; }
    }

    /// <summary>
    /// Pairs a success flag and an error message with a result object for a Z report.
    /// </summary>
    public sealed class SwitchioZReportOutcome
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public SwitchioCloudEcrResult Result { get; set; }
    }

    /// <summary>
    /// Carries both the totals and the printable text of an X report, along with a success flag and
    /// an error message.
    /// </summary>
    public sealed class SwitchioXReportOutcome
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public SwitchioCloudEcrXReportTotals Totals { get; set; }
        public string ReportText { get; set; }
    }

    public sealed class SwitchioTerminalStatusOutcome
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public SwitchioCloudEcrTerminalStatus Status { get; set; }
        /// <summary>
        /// True only when Status is not null and its IsOnline equals 1. When Status is null, the
        /// lifted comparison of null with 1 is false.
        /// </summary>
        public bool IsOnline => Status?.IsOnline == 1;
    }
}
