/*
 * Posts one day's sales account lines as finance vouchers to a remote accounting REST API, deletes
 * or checks a posted voucher by number, and finds the accounting year that covers a date. A single
 * HttpClient is built in the constructor with two token headers read from GlobalInfo company
 * settings, and every request reuses it, so those settings must be loaded before an instance is
 * created. AddAccountingDaily first resolves the accounting year, then reads the day's lines
 * through GetData and builds one voucher entry per line. It strips null properties from the JSON,
 * posts it, and on success stores the returned voucher number through UpdateData. Failures are
 * written with GlobalInfo.WriteLog instead of being thrown; only GetAccountingDaily reports its
 * outcome, as a bool.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.E_conomic;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pos_dk.Services.E_conomic
{
    public class EconomicApi
    {
        private readonly HttpClient httpClient;
        private GetData _getData;
        private UpdateData _updateData;
        public EconomicApi()
        {
            httpClient = new HttpClient();
            // The tokens are read once, at construction, so a later change to the company settings
            // does not reach an existing instance.
            httpClient.DefaultRequestHeaders.Add("X-AppSecretToken", GlobalInfo.CompanyInfo.AccountingIntegration.AppSecretToken);
            httpClient.DefaultRequestHeaders.Add("X-AgreementGrantToken", GlobalInfo.CompanyInfo.AccountingIntegration.AgreementGrantToken);
            _getData = new GetData();
            _updateData = new UpdateData();
        }
        /// <summary>
        /// A voucherNumber of 0 (the default) sends no voucher number at all; a positive value is
        /// set on every entry and on the request body.
        /// </summary>
        public async Task AddAccountingDaily(DateTime date,int voucherNumber=0)
        {
            try
            {
                List<AccountCSVModel> accountingList = new List<AccountCSVModel>();
                // The year is resolved before any data is read, so a date outside every accounting
                // year, or a failed lookup, ends the method with no database read and no post.
                string accountingYears =await GetAccountingYearForDate(date);
                if (string.IsNullOrWhiteSpace(accountingYears))
                    return;
                // Selecting the option with Id 3 switches to the reconciled sales lines. Both
                // queries cover only the single day, date to date.
                if (GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected && x.Id == 3))
                {
                    accountingList = await _getData.AccountSalesWithReconciliationForCSVAsync(date, date);
                }
                else
                {
                    accountingList = await _getData.AccountSalesAsIsForCSVAsync(date, date);
                }
                // A day with no lines returns without a request, so no voucher number is stored
                // for it.
                if (accountingList.Count == 0)
                    return;
                EconomicEntriesModel entries = new EconomicEntriesModel();
                // A new model may hold a null array; an empty array lets ToList and the later
                // appends work.
                entries.financeVouchers = entries.financeVouchers ?? Array.Empty<EconomicFinanceVoucherModel>();
                List<EconomicFinanceVoucherModel> financeVouchers= entries.financeVouchers.ToList();
              
                foreach(AccountCSVModel item in accountingList)
                {
                    EconomicFinanceVoucherModel vouchersModel = new EconomicFinanceVoucherModel();
                    // Lines with a positive TaxId also get a VAT code, looked up in
                    // GlobalInfo.Taxs by id. If no tax has that id, FirstOrDefault returns null
                    // and reading VatCode throws; the outer catch logs this, and nothing is posted
                    // for the whole day.
                    if (item.TaxId>0)
                    {
                        vouchersModel = new EconomicFinanceVoucherModel();
                        vouchersModel.amount = item.Amount;
                        vouchersModel.text = GlobalInfo.CompanyInfo.AccountingIntegration.Text;
                        vouchersModel.account = new EconomicAccountModel { accountNumber = TryParse.ReturnIntFromText(item.Account) };
                        vouchersModel.currency = new EconomicCurrencyModel { code = GlobalInfo.CompanyInfo.CountryCurrency };
                        vouchersModel.date = item.Date;
                        vouchersModel.type = "financeVoucher";
                        vouchersModel.vatAccount = new EconomicContraVatAccountModel { vatCode = GlobalInfo.Taxs.FirstOrDefault(x => x.Id == item.TaxId).VatCode };
                        if (voucherNumber > 0)
                            vouchersModel.voucher = voucherNumber > 0 ? new EconomicVoucherModel { voucherNumber = voucherNumber } : null;
                    }
                    else
                    {
                        // Lines without tax get the same fields, but no vatAccount.
                        vouchersModel = new EconomicFinanceVoucherModel();
                        vouchersModel.amount = item.Amount;
                        vouchersModel.text = GlobalInfo.CompanyInfo.AccountingIntegration.Text;
                        vouchersModel.account = new EconomicAccountModel { accountNumber = TryParse.ReturnIntFromText(item.Account) };
                        vouchersModel.currency = new EconomicCurrencyModel { code = GlobalInfo.CompanyInfo.CountryCurrency };
                        vouchersModel.date = item.Date;
                        vouchersModel.type = "financeVoucher";
                        vouchersModel.voucher = voucherNumber > 0 ? new EconomicVoucherModel { voucherNumber = voucherNumber } : null;
                    }
                    financeVouchers.Add(vouchersModel);
                }
                entries.financeVouchers = financeVouchers.ToArray();
                var apiRequestBody = new EconomicApiRequestBodyModel
                {
                    accountingYear = new EconomicAccountingYearModel { year = accountingYears },
                    entries = entries,
                    voucherNumber = voucherNumber > 0 ? voucherNumber : (int?)null
                };
                // The model is serialized and parsed back into a JObject so that null-valued
                // properties can be removed before sending. For example, with voucherNumber 0 both
                // voucher and voucherNumber are null and are dropped rather than sent as null.
                var jObject = JObject.Parse(JsonConvert.SerializeObject(apiRequestBody,Newtonsoft.Json.Formatting.None));

                // ToList collects the matches first, because removing properties while Descendants
                // is still being walked would change the sequence under enumeration.
                jObject.Descendants()
                       .OfType<JProperty>()
                       .Where(p => p.Value.Type == JTokenType.Null)
                       .ToList()
                       .ForEach(p => p.Remove());
                var content = new StringContent(JsonConvert.SerializeObject(jObject), Encoding.UTF8, "application/json");
                // Junalnr fills the {Junalnr} placeholder of the configured BaseUrl. The delete
                // and get methods use the same base and append "/" and a voucher identifier.
                string appId = GlobalInfo.CompanyInfo.AccountingIntegration.Junalnr.ToString() ?? "";
                string url = GlobalInfo.CompanyInfo.AccountingIntegration.BaseUrl.Replace("{Junalnr}", appId);
                var response = await httpClient.PostAsync(url, content);
                var json = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // A successful response is parsed as a JSON array. The voucherNumber of its
                    // first element is stored against the day's report for the same date range.
                    JArray result= JArray.Parse(json);
                    int vNumber = TryParse.ReturnIntFromText(result[0]?["voucherNumber"]?.ToString());
                    await _updateData.DailyReportBogforingIdAsync(vNumber, date, date);
                }
                else
                {
                    // On a non-success status the code and response body are logged, and nothing
                    // is stored for the day.
                    GlobalInfo.WriteLog("AddAccountingDaily", response.StatusCode.ToString(), json);
                }
            }catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddAccountingDaily", "", ex.Message);
            }

        }
        /// <summary>
        /// Sends a DELETE for the given voucher number. The result is only logged on failure and is
        /// never returned to the caller.
        /// </summary>
        public async Task DeleteAccountingDaily(int voucherNumber)
        {
            try
            {
                EconomicEntriesModel entries = new EconomicEntriesModel();
                entries.financeVouchers = entries.financeVouchers ?? Array.Empty<EconomicFinanceVoucherModel>();
                List<EconomicFinanceVoucherModel> financeVouchers = entries.financeVouchers.ToList();
                entries.financeVouchers = financeVouchers.ToArray();
                string appId = GlobalInfo.CompanyInfo.AccountingIntegration.Junalnr.ToString() ?? "";
                // With Junalnr 5 and voucherNumber 12, "{Junalnr}" in the base URL becomes 5 and
                // "/12" is appended.
                string url = GlobalInfo.CompanyInfo.AccountingIntegration.BaseUrl.Replace("{Junalnr}", appId)+"/"+voucherNumber.ToString();
                var response = await httpClient.DeleteAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    JArray result = JArray.Parse(json);
                }
                else
                {
                    GlobalInfo.WriteLog("AddAccountingDaily", response.StatusCode.ToString(), json);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddAccountingDaily", "", ex.Message);
            }

        }
        /// <summary>
        /// Returns true only when the GET succeeds and its body deserializes into
        /// EconomicApiRequestBodyModel without throwing. An error status or an exception is logged
        /// and gives false. The argument is appended to the URL unchanged, so the caller must
        /// supply the year-and-voucher form the remote side expects.
        /// </summary>
        public async Task<bool> GetAccountingDaily(string yearAndVoucherNumber)
        {
            try
            {
                
                string appId = GlobalInfo.CompanyInfo.AccountingIntegration.Junalnr.ToString() ?? "";
                string url = GlobalInfo.CompanyInfo.AccountingIntegration.BaseUrl.Replace("{Junalnr}", appId) + "/" + yearAndVoucherNumber;
                var response = await httpClient.GetAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    var data = JsonConvert.DeserializeObject<EconomicApiRequestBodyModel>(json);
                    return true;
                }
                else
                {
                    GlobalInfo.WriteLog("AddAccountingDaily", response.StatusCode.ToString(), json);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddAccountingDaily", "", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the year string of the first accounting year whose range contains voucherDate.
        /// It returns an empty string on an HTTP failure, on no match or on an exception, and
        /// AddAccountingDaily treats empty as "do not post".
        /// </summary>
        private async Task<string> GetAccountingYearForDate(DateTime voucherDate)
        {
            try
            {
                // This endpoint does not depend on BaseUrl but still carries the token headers set
                // in the constructor.
                string url = "https://restapi.e-conomic.com/accounting-years";
                var response = await httpClient.GetAsync(url);
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    GlobalInfo.WriteLog("GetAccountingYearForDate", response.StatusCode.ToString(), json);
                    return string.Empty;
                }
                var accountingYearsResponse = JsonConvert.DeserializeObject<EconomicAccountingYearsResponseModel>(json);
                // Both bounds are inclusive, so a voucher dated exactly on fromDate or toDate
                // matches. The dates are parsed with DateTime.Parse under the current culture; a
                // value that fails to parse throws, and the catch below logs it.
                var accountingYearList = accountingYearsResponse
                       .collection
                       .FirstOrDefault(y =>
                           DateTime.Parse(y.fromDate) <= voucherDate
                        && DateTime.Parse(y.toDate) >= voucherDate);

                if (accountingYearList == null)
                {
                    GlobalInfo.WriteLog("GetAccountingYearForDate", "NoAccountingYearFound", $"Date {voucherDate:yyyy-MM-dd} does not match any accounting year");
                    return string.Empty;   // Voucher date outside all existing accounting years
                }

                return accountingYearList.year;
            }
            catch (Exception ex)
            {
                // The full exception text is logged, including the stack trace, unlike the
                // Message-only logging in the other methods.
                GlobalInfo.WriteLog("GetAccountingYearForDate", "", ex.ToString());
            }
            return string.Empty;
        }
    }
}
