/*
 * Loads reference data through the data access layer into the shared static GlobalInfo, so the
 * rest of the POS can read it, and starts the WooCommerce and accountant background jobs. Each
 * public method uses the one GetData instance and writes its results into GlobalInfo instead of
 * returning them. Call order matters: GetCompanyInfo sets CompanyInfo, ComputerId and
 * AccountantDataOptions, and RunWordPressApis, RunAccountentService and GetCashDroInfo then read
 * them. Most methods catch exceptions and show them in an error dialog instead of rethrowing, so a
 * failed load leaves earlier GlobalInfo values in place. BindingProxy is a small WPF Freezable
 * that carries one bindable value.
 */
using System.Collections.Generic;
using System.Linq;
using Pos_dk.DBModels;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.Accountant;
using Pos_dk.View;
using static System.Collections.Specialized.BitVector32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.CompilerServices;
using Pos_dk.Models.WordPress;
using Pos_dk.Services.WordPress_3_0;
using Pos_dk.Models.SAFT;

namespace Pos_dk.Helper
{
    public class BackGroundFunctions
    {
        /// <summary>
        /// Created once in the constructor, so every loader in this class goes through the same
        /// data access object.
        /// </summary>
        GetData _getData;
        public BackGroundFunctions()
        {
            _getData = new GetData();
        }
        /// <summary>
        /// Builds GlobalInfo.CompanyInfo from the last company row, then overlays the settings of
        /// the computer returned by ComputerByNameAsync, the country's rounding rules, the cash
        /// machine, the accounting integration, Dankort and FlatPay data. The loads before the try
        /// block are not caught, so a failure there reaches the caller. A failure inside the try
        /// shows a dialog, and the method still goes on to load the accountant options and email
        /// texts.
        /// </summary>
        public async Task GetCompanyInfo()
        {
            GlobalInfo.CountryLanguage = new Dictionary<string, string>();
            GlobalInfo.CountryLanguage.Clear();
            GlobalInfo.CompanyInfo = new CompanyModel();

            List<CountryLanguageModel> CountryLanguageList = await _getData.CountryLanguageAsync();

            // With duplicate keys the first value wins. For example, two rows with key "da" keep
            // the earlier row's value instead of throwing from Dictionary.Add.
            foreach (var item in CountryLanguageList)
            {
                if (!GlobalInfo.CountryLanguage.ContainsKey(item.Key))
                {
                    GlobalInfo.CountryLanguage.Add(item.Key, item.Value);
                }
            }

            GlobalInfo.Taxs = await _getData.TaxsAsync();
            GlobalInfo.Terminals = await _getData.TerminalsAsync();
            GlobalInfo.VerifoneP400AdminFunctions = await _getData.VerifoneP400AdminFunctionAsync();

            // Replaces the empty CompanyModel created above, so all the per-computer fields below
            // are written onto this loaded object.
            GlobalInfo.CompanyInfo = await _getData.CompanyLastRowAsync();
            ComputerModel pcInfo = await _getData.ComputerByNameAsync();
            // RunWordPressApis reads ComputerId later to decide whether this machine runs the
            // WooCommerce workers.
            GlobalInfo.ComputerId = pcInfo.Id;
            DankortModel dankortInfo = await _getData.DankortInfoAsync();
            GlobalInfo.Countries = await _getData.CountriesAsync();
            // Matches the company's CountryId against the loaded list. The result is null when no
            // country has that id, and IsRounding and DecimalPlace then keep the company row's
            // values.
            CountryModel sSelectedCountry = GlobalInfo.Countries.FirstOrDefault(X => X.Id == GlobalInfo.CompanyInfo.CountryId);
            try
            {
                //computer or pc info
                GlobalInfo.CompanyInfo.ReceiptFoder = pcInfo.ReceiptFoder;
                GlobalInfo.CompanyInfo.AutoOpenCashDrowerForCash = pcInfo.AutoOpenCashDrowerForCash;
                GlobalInfo.CompanyInfo.AutoOpenCashDrowerForDankort = pcInfo.AutoOpenCashDrowerForDankort;
                GlobalInfo.CompanyInfo.Tax = pcInfo.Tax;
                GlobalInfo.CompanyInfo.ShowCustomerDisplay = pcInfo.ShowCustomerDisplay;
                GlobalInfo.CompanyInfo.PrinterNameA4 = pcInfo.PrinterNameA4;
                GlobalInfo.CompanyInfo.PrinterNameSmall = pcInfo.PrinterNameSmall;
                GlobalInfo.CompanyInfo.SerialPortOfWeifgt = pcInfo.SerialPortOfWeifgt;
                GlobalInfo.CompanyInfo.SerialPortOfLED = pcInfo.SerialPortOfLED;
                GlobalInfo.CompanyInfo.SerialPortOfBlueTooth = pcInfo.SerialPortOfBlueTooth;
                GlobalInfo.CompanyInfo.WeightName = pcInfo.WeightName;
                GlobalInfo.CompanyInfo.ReceiptSize = pcInfo.ReceiptSize;
                GlobalInfo.CompanyInfo.Type = pcInfo.Type;
                GlobalInfo.CompanyInfo.Omsatning = pcInfo.Omsatning;
                GlobalInfo.CompanyInfo.CashDrawerComPort = pcInfo.CashDrawerComPort;
                GlobalInfo.CompanyInfo.IsGotTrialVersion = pcInfo.IsGotTrialVersion;
                GlobalInfo.CompanyInfo.YomaniReceiptPath = pcInfo.YomaniReceiptPath;
                GlobalInfo.CompanyInfo.TouchButtonSize = pcInfo.TouchButtonSize;
                GlobalInfo.CompanyInfo.IsMobilePayIntegrated = pcInfo.IsMobilePayIntegrated;
                GlobalInfo.CompanyInfo.EvmeBexPosId = pcInfo.EvmeBexPosId;
                GlobalInfo.CompanyInfo.LabelPrinter = pcInfo.LabelPrinter;
                GlobalInfo.CompanyInfo.AutoPrintPos = pcInfo.AutoPrintPos;

                if (!string.IsNullOrEmpty(pcInfo.PrinterKitchen))
                {
                    GlobalInfo.CompanyInfo.Computer.PrinterKitchen = pcInfo.PrinterKitchen;
                }
                // A TerminalId of 0 or less on the computer row leaves the company's TerminalId
                // unchanged.
                if(pcInfo.TerminalId > 0)
                {
                    GlobalInfo.CompanyInfo.TerminalId = pcInfo.TerminalId;
                }
                if (sSelectedCountry != null)
                {
                    GlobalInfo.CompanyInfo.IsRounding = sSelectedCountry.IsRounding;
                    GlobalInfo.CompanyInfo.DecimalPlace = sSelectedCountry.DecimalPlace;
                }
                // Computer must be set before GetCashDroInfo, which reads CompanyInfo.Computer and
                // attaches the cash machine settings to that same object.
                GlobalInfo.CompanyInfo.Computer = pcInfo;

                #region cash machine
                await GetCashDroInfo();
                #endregion

                #region SAFT
                GlobalInfo.CompanyInfo.IsSAFT = pcInfo.IsSAFT;
                #endregion

                #region Accountant
                List<AccountingIntegrationModel> accountantIntegrationInfo = await _getData.AccountingIntegrationAsync();
                // A null list and an empty list both skip the assignment. With several rows, only
                // the first is used.
                if (accountantIntegrationInfo?.Count > 0)
                {
                    GlobalInfo.CompanyInfo.AccountingIntegration = accountantIntegrationInfo.FirstOrDefault();
                }
                #endregion
                #region Dankort
                // Without a Dankort row, every Dan* field keeps the value loaded from the company
                // row.
                if (dankortInfo != null)
                {
                    GlobalInfo.CompanyInfo.DanAdministration = dankortInfo.Administration;
                    GlobalInfo.CompanyInfo.DanAuthCode = dankortInfo.AuthCode;
                    GlobalInfo.CompanyInfo.DanCurrency = dankortInfo.Currency;
                    GlobalInfo.CompanyInfo.DanFee = dankortInfo.Fee;
                    GlobalInfo.CompanyInfo.DanGratuity = dankortInfo.Gratuity;
                    GlobalInfo.CompanyInfo.DanKeyEntry = dankortInfo.KeyEntry;
                    GlobalInfo.CompanyInfo.DanParam1 = dankortInfo.Param1;
                    GlobalInfo.CompanyInfo.DanPassword = dankortInfo.Password;
                    GlobalInfo.CompanyInfo.DanRefnr = dankortInfo.Refnr;
                    GlobalInfo.CompanyInfo.DanToken = dankortInfo.Token;
                    GlobalInfo.CompanyInfo.DanType = dankortInfo.Type;
                    GlobalInfo.CompanyInfo.DanFeeAmount = dankortInfo.FeeAmount;
                }
                #endregion


                #region FlatPay 
                GlobalInfo.FlatPay = await _getData.FlatPayAsync();
                // The portal credentials are taken from the company row, not from the FlatPayAsync
                // result.
                GlobalInfo.FlatPayPortalUserName = GlobalInfo.CompanyInfo.FlatPayPortalUserName;
                GlobalInfo.FlatPayPortalPassword = GlobalInfo.CompanyInfo.FlatPayPortalPassword;
                #endregion
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"{ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

          
            // These two loads sit outside the try, so they still run after an error dialog above,
            // and their own exceptions propagate to the caller.
            GlobalInfo.AccountantDataOptions = await _getData.AccountantDataOptionAsync();
            GlobalInfo.EmailTexts = await _getData.EmailTextsAsync();
        }

        /// <summary>
        /// If FunctionsList was null and the load then fails, it is left as an empty list. If it
        /// already held data, that data stays.
        /// </summary>
        public async Task GetFunctionsList()
        {
            try
            {
                if (GlobalInfo.FunctionsList == null)
                {
                    GlobalInfo.FunctionsList = new List<FunctionLineModel>();
                }
                GlobalInfo.FunctionsList = await _getData.FunctionLineAsync();
            }

            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// The work runs on a thread pool thread through Task.Run, so error dialogs are marshalled
        /// to the UI thread with Dispatcher.Invoke. A non-null SpecialPriceList marks the texts as
        /// loaded, so later calls do nothing.
        /// </summary>
        public async Task GetLanguageInfo()
        {
            await Task.Run(() =>
            {
                try
                {
                    if (GlobalInfo.SpecialPriceList == null)
                    {
                        try
                        {
                            // Texts come from the "GlobalInfo" language section. A missing key
                            // throws KeyNotFoundException and skips every assignment after it.
                            Dictionary<string, string> globalInfoLanguage = Language.GetUserLanguage("GlobalInfo");
                            GlobalInfo.OrderTypeContentInCustomerInfo1 = globalInfoLanguage["m1"];
                            GlobalInfo.OrderTypeContentInCustomerInfo2 = globalInfoLanguage["m2"];
                            GlobalInfo.OrderTypeContentInCustomerInfo3 = globalInfoLanguage["m3"];
                            // Appends to the existing list, so m4 to m6 are added after whatever
                            // VarenrStegkodeModelnr already holds.
                            GlobalInfo.VarenrStegkodeModelnr.Add(globalInfoLanguage["m4"]);
                            GlobalInfo.VarenrStegkodeModelnr.Add(globalInfoLanguage["m5"]);
                            GlobalInfo.VarenrStegkodeModelnr.Add(globalInfoLanguage["m6"]);
                            // Keys m7 through m17 give eleven entries, stored in key order.
                            GlobalInfo.SpecialPriceList = new List<string>();
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m7"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m8"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m9"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m10"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m11"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m12"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m13"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m14"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m15"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m16"]);
                            GlobalInfo.SpecialPriceList.Add(globalInfoLanguage["m17"]);
                            GlobalInfo.SpecialPriceLevel = 0;
                        }

                        catch (Exception ex)
                        {
                            Application.Current.Dispatcher.Invoke(() => new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() => new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog());
                }
            });
        }
        /// <summary>
        /// Loads the payment methods and drops FlatPay when this month's FlatPay total is over
        /// 10000. It then publishes the active non-cash methods and the FlatPay id.
        /// </summary>
        public async Task GetPayments()
        {
            try
            {
                var payments = await _getData.PaymentAsync();
                PaymentModel flatPayPaymentModel = payments.FirstOrDefault(x => x.Name == "FlatPay");
                // Id > 0 is false both when there is no FlatPay row (the value is null) and when
                // its Id is 0.
                if(flatPayPaymentModel?.Id > 0)
                {
                    double totalMonthlyFlatPay = await _getData.FlatPayMonthlyPayementByCurrentMonthAsync();
                    if (totalMonthlyFlatPay > 10000)
                    {
                        // Example: a monthly total of 12000 removes the FlatPay entry, so it is
                        // left out of ActivePayments and PaymentFlatPayId becomes 0. A total of
                        // exactly 10000 keeps it.
                        payments.Remove(flatPayPaymentModel);
                    }
                }
                GlobalInfo.ActivePayments = new List<PaymentModel>();
                // Cash and inactive methods are excluded, and ActivePayments is rebuilt as a new
                // list on every call.
                GlobalInfo.ActivePayments.AddRange(payments.Where(x=>x.IsActive && !x.IsCash));
                GlobalInfo.ComputerPayments = await _getData.ComputerPaymentAsync();

                // The result is 0 when FlatPay is missing, inactive, marked as cash or removed
                // above.
                GlobalInfo.PaymentFlatPayId = payments.FirstOrDefault(x => (x.IsActive && !x.IsCash && x.Name == "FlatPay"))?.Id ?? default(int);

            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        public async Task GetEventTypes()
        {
            try
            {
                var eventTypes = await _getData.EventTypesAsync();
                GlobalInfo.EventTypes = new List<EventTypeModel>();
                foreach (var eventType in eventTypes)
                {
                    // Copies only these five fields into new EventTypeModel objects. Any other
                    // properties of the returned items are not carried over.
                    GlobalInfo.EventTypes.Add(new EventTypeModel
                    {
                        Id = eventType.Id,
                        BasicType = eventType.BasicType,
                        DanishDescription = eventType.DanishDescription,
                        EnglishDescription = eventType.EnglishDescription,
                        PredefinedBasicID = eventType.PredefinedBasicID
                    });
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        public async Task GetMobilePayInfo()
        {
            try
            {
                // On failure, the previous MobilePayInfo stays in GlobalInfo.
                GlobalInfo.MobilePayInfo = await _getData.MobilePayAsync();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        public async Task GetVexelPayInfo()
        {
            try
            {
                // On failure, the previous VexelPayInfo stays in GlobalInfo.
                GlobalInfo.VexelPayInfo = await _getData.VexelPayAsync();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Starts the category, product and order WooCommerce workers only when the web service
        /// settings name this computer and hold a non-blank FTP user name and password.
        /// </summary>
        public async Task RunWordPressApis()
        {
            try
            {
                GlobalInfo.WordPressWebService = await _getData.WordPress_WebServiceAsync();

                // The setting's Link must equal the computer id as text; for example, ComputerId 7
                // needs Link "7". ComputerId is set by GetCompanyInfo, so that method must run
                // first.
                if (GlobalInfo.WordPressWebService.Any(x => x.Name == "WP_WebService_Pc_Id" && x.Link == (GlobalInfo.ComputerId.ToString() ?? "")))
                {
                    if (GlobalInfo.WordPressWebService.Any(x => x.Name == "FtpUserName" && !string.IsNullOrWhiteSpace(x.Link)))
                    {
                        if (GlobalInfo.WordPressWebService.Any(x => x.Name == "FtpPassword" && !string.IsNullOrWhiteSpace(x.Link)))
                        {
                            GlobalInfo.WordPressInfo = new WordPress_Info();
                            GlobalInfo.WordPressInfo.PcId = GlobalInfo.ComputerId;
                            // Each setting is looked up by its Name, and a missing row gives null
                            // for that field.
                            GlobalInfo.WordPressInfo.WcApiBaseUrl = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WC_API_BaseUrl")?.Link;
                            GlobalInfo.WordPressInfo.WpApiBaseUrl = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WP_API_BaseUrl")?.Link;
                            GlobalInfo.WordPressInfo.FtpUsername = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "FtpUserName")?.Link;

                            GlobalInfo.WordPressInfo.FtpPassword = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "FtpPassword")?.Link;

                            GlobalInfo.WordPressInfo.WcApiKey = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WC_Api_Key")?.Link;

                            GlobalInfo.WordPressInfo.WcApiSecret = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WC_Api_Secret")?.Link;

                            GlobalInfo.WordPressInfo.FTPImageUrl = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "FTP_Image_Url")?.Link;

                            GlobalInfo.WordPressInfo.HttpImageUrl = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "Http_Image_Url")?.Link;

                            // The run interval is stored as text in Link and converted with
                            // TryParse.ReturnIntFromText.
                            GlobalInfo.WordPressInfo.WpApiRunsInSeconds = TryParse.ReturnIntFromText(GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WP_Api_Runs_In_Seconds")?.Link);

                            GlobalInfo.WordPressInfo.WpUserName = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WP_UserName")?.Link;

                            GlobalInfo.WordPressInfo.WpApplicationPassword = GlobalInfo.WordPressWebService.FirstOrDefault(x => x.Name == "WP_ApplicationPassword")?.Link;

                            if (!string.IsNullOrWhiteSpace(GlobalInfo.WordPressInfo.FtpUsername) &&
                                !string.IsNullOrWhiteSpace(GlobalInfo.WordPressInfo.FtpPassword))
                            {
                                if(GlobalInfo.ComputerId == GlobalInfo.WordPressInfo.PcId)
                                {
                                    // Each worker is started on a new service object held only in
                                    // a local variable.
                                    var wooCommerceCategoryApiService = new WooCommerceApiCategory();
                                    wooCommerceCategoryApiService.StartCategoryWorker();

                                    var wpProductService = new WooCommerceApiProduct();
                                    wpProductService.StartProductWorker();

                                    var wpOrderService = new WooCommerceApiOrder();
                                    wpOrderService.StartOrderWorker();
                                }
                              
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        public async Task GetPosPlusBaseInfo()
        {
            try
            {
                GlobalInfo.PosPlusBaseInfo = await _getData.PosPlusBaseAsync();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Sends the Swedish report only when the company is in Sweden and the option with Id 1 is
        /// selected. The Danish report is sent for every country, Sweden included. It needs
        /// CompanyInfo and AccountantDataOptions from GetCompanyInfo.
        /// </summary>
        public async Task RunAccountentService()
        {
            try
            {
                GlobalInfo.AccountantSentEmaiOptions = await _getData.AccountantSentEmaiOptionsAsync();
                var swedishAccountentService = new SwedishAccountingReportService();
                var danishAccountentService = new DanishAccountingReportService();
                if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden)
                {
                    if (GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected && x.Id == 1))
                    {
                        await swedishAccountentService.SendEmailToAccountent();
                    }
                   
                }
                await danishAccountentService.SendEmailToAccountent();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Sets CashDro on the ComputerModel already attached to CompanyInfo. If Computer is null,
        /// the assignment throws and the error dialog is shown.
        /// </summary>
        public async Task GetCashDroInfo()
        {
            try
            {
                ComputerModel computer = GlobalInfo.CompanyInfo.Computer;
                Models.CashDro.CashDroModel cashDroModel = await _getData.ComputerCashMachineAsync();
                computer.CashDro = cashDroModel;
            }
            catch (Exception ex)
            {
                new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
    }

    /// <summary>
    /// A Freezable with a single Data dependency property, so a binding can set Data and other
    /// bindings can read it from an instance.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override so that WPF can create new instances, for example when
        /// cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so Data defaults to null.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
