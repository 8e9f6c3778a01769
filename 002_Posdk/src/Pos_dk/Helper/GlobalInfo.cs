/*
 * Holds the application's process-wide state in one static class: login and user data, company and
 * computer settings, payment and fiscal configuration, lookup lists, default folder and file
 * paths, and values shown in the UI. Properties with a backing field raise StaticPropertyChanged
 * from their setters, which lets WPF bindings to static properties refresh; plain auto-properties
 * and public fields change silently. A few helpers sit beside the state: a visual-tree search,
 * converters from lists to DataTable objects with fixed column layouts, an append-only log writer
 * that caps file size and drops repeats, and a print spooler restart. Nothing here takes a lock,
 * so all threads read and write the same fields directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Pos_dk.Models;
using Pos_dk.Models.PosCloud;
using System.IO;
using System.IO.Ports;
using System.ServiceProcess;
using Pos_dk.DBModels;
using Pos_dk.Fiskaly;
using System.Data;
using Pos_dk.Models.FlatPay;
using Pos_dk.Models.Mobilepay;
using System.Printing;
using System.Windows.Threading;
using System.Timers;
using Pos_dk.Models.User;
using Pos_dk.Models.VexelPay;
using Pos_dk.Models.PosPlus;
using Pos_dk.Models.SAFT;
using System.Data.SqlTypes;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace Pos_dk.Helper
{
    public static class GlobalInfo
    {
        public static bool IsGetAllInfoDone = false;
        public static int KeyUpWaitingTime = 400;
        /// <summary>
        /// Uses the file-dialog filter layout: display text, a '|' separator, then the wildcard
        /// patterns separated by ';'.
        /// </summary>
        public static readonly string DialogFilter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png";
        public static List<ItemTouchModel> TouchLineList = new List<ItemTouchModel>();


        public static string Username { get; set; }
        private static string fuldnavn;
        /// <summary>
        /// The setter stores the value and then raises StaticPropertyChanged with the property
        /// name, even when the new value equals the old one; every notifying property below repeats
        /// this pattern, and ExportInvoice adds one more step.
        /// </summary>
        public static string Fuldnavn
        {
            get
            {
                return fuldnavn;
            }
            set
            {
                fuldnavn = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(Fuldnavn)));
            }
        }

        public static List<UserRightModel> UserRights { get; set; }

        private static string internetConnectionIcon;
        public static string InternetConnectionIcon
        {
            get
            {
                return internetConnectionIcon;
            }
            set
            {
                internetConnectionIcon = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(InternetConnectionIcon)));
            }
        }

        public static int UserId { get; set; }

        public static string Userlanguage { get; set; }

        public static List<string> CustomerNameList { get; set; }
        public static List<string> SupplierNameList { get; set; }
        public static List<string> GroupNameList { get; set; }
        public static List<string> UserListSrting { get; set; }
        public static Dictionary<string, string> CountryLanguage { get; set; }
        public static List<FunctionLineModel> FunctionsList { get; set; }
        public static List<TaxModel> Taxs { get; set; }


        public static string Version { get; set; }
        public static int ComputerId { get; set; }
        public static bool IsTssComputer { get; set; }

        /// <summary>
        /// A public field rather than a property, so assigning it raises no notification;
        /// DynamicDecimalFormatConverter and DynamicStringFormatExtension read its DecimalPlace, so
        /// it must be set before either is first used.
        /// </summary>
        public static CompanyModel CompanyInfo;

        public static string ImgOpenClose { get; set; } = "None";


        /// <summary>
        /// Starts as an empty list rather than null, so callers can enumerate it before anything is
        /// loaded; CurrencyList, UserControlsCache, AccountantDataOptions and UserFunctionRights do
        /// the same, while most other list properties here start as null.
        /// </summary>
        public static List<CountryModel> Countries { get; set; } = new List<CountryModel>();

        public static string EcrId { get; set; } = "EvmeBexPos";

        public static string EvmeBexName { get; set; } = "EvmeBex";
        public static string EvmeBexPosName { get; set; } = "EvmeBexPos";


        public static string Server { get; set; }

        /// <summary>
        /// Custom .NET date pattern: two-digit day, two-digit month and four-digit year joined by
        /// dashes.
        /// </summary>
        public static string DateOnlyFormat { get; set; } = "dd-MM-yyyy";

        public static bool VisKredit { get; set; } = false;

        /// <summary>
        /// Searches the visual tree depth-first and returns the first ScrollViewer found, which is
        /// the element itself if it already is one; returns null when the subtree holds none.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer)
            { return o; }
            // Each child's whole subtree is searched before its next sibling, so a ScrollViewer
            // nested under an earlier child wins over a direct later child. VisualTreeHelper only
            // accepts Visual or Visual3D elements here.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Inverse of Where: keeps the items for which the predicate is false, and like Where it is
        /// evaluated lazily, only when the result is enumerated.
        /// </summary>
        public static IEnumerable<T> ExceptWhere<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            return source.Where(x => !predicate(x));
        }

        /// <summary>
        /// Builds one column per property of T, named after the property, then one row per list
        /// item with the property values in the same order; an empty list gives a table with
        /// columns and no rows.
        /// </summary>
        public static DataTable ToDataTable<T>(this List<T> iList)
        {
            DataTable dataTable = new DataTable();
            // Properties are read from the declared type T, so extra properties of derived item
            // types do not become columns.
            PropertyDescriptorCollection propertyDescriptorCollection =
                TypeDescriptor.GetProperties(typeof(T));
            for (int i = 0; i < propertyDescriptorCollection.Count; i++)
            {
                PropertyDescriptor propertyDescriptor = propertyDescriptorCollection[i];
                Type type = propertyDescriptor.PropertyType;

                // DataColumn does not accept Nullable<T> as its type, so a property of type int?
                // becomes an int column.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    type = Nullable.GetUnderlyingType(type);


                dataTable.Columns.Add(propertyDescriptor.Name, type);
            }
            // One buffer is reused for every row; Rows.Add copies the values into the new row, so
            // overwriting the buffer for the next item does not alter earlier rows.
            object[] values = new object[propertyDescriptorCollection.Count];
            foreach (T iListItem in iList)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = propertyDescriptorCollection[i].GetValue(iListItem);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }

        /// <summary>
        /// Lays out download records in a fixed five-column shape; the column names, order and
        /// types are what consumers of the table rely on, so they must change together with them.
        /// </summary>
        public static DataTable ToCloudDataTable(List<DownloadDataModel> list)
        {
            var dt = new DataTable();
            dt.Columns.Add("TableName", typeof(string));
            dt.Columns.Add("Id", typeof(long));
            dt.Columns.Add("PrimaryKey", typeof(string));
            dt.Columns.Add("RowDate", typeof(DateTime));
            dt.Columns.Add("Data", typeof(string));

            foreach (var item in list)
            {
                // Values are matched to columns by position; a null Data becomes DBNull.Value,
                // while the other fields are stored as given.
                dt.Rows.Add(
                    item.TableName,
                    item.Id,
                    item.PrimaryKey,
                    item.RowDate,
                    (object)item.Data ?? DBNull.Value
                );
            }
            return dt;
        }

        /// <summary>
        /// Builds a table of sale lines with seventeen columns in a fixed order and type, suited to
        /// a table-valued parameter, where columns are matched by position rather than by name, so
        /// reordering columns here shifts every value.
        /// </summary>
        public static DataTable BuildSaleLineTvp(IEnumerable<SaleLineToDBModel> rows)
        {
            var dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("VareID", typeof(int));
            dt.Columns.Add("Antal", typeof(int));
            dt.Columns.Add("OfferId", typeof(int));
            dt.Columns.Add("TaxId", typeof(int));
            dt.Columns.Add("UnitId", typeof(int));
            dt.Columns.Add("PriceAsIs", typeof(decimal));
            dt.Columns.Add("TotalPriceAsIs", typeof(decimal));
            dt.Columns.Add("PriceWithTax", typeof(decimal));
            dt.Columns.Add("TotalTaxValue", typeof(decimal));
            dt.Columns.Add("Indkøbspris", typeof(decimal));
            dt.Columns.Add("IsPrinted", typeof(bool));
            dt.Columns.Add("Varenr", typeof(string));
            dt.Columns.Add("Kommentar", typeof(string));
            dt.Columns.Add("Beskrivelse", typeof(string));
            dt.Columns.Add("Enhed", typeof(string));
            dt.Columns.Add("IsCompleted", typeof(bool));


            // OrderBy is a stable sort, so lines with equal Id keep their input order. Only the
            // four text fields are mapped from null to DBNull.Value; the numeric and boolean
            // values are passed as they are.
            foreach (var r in rows.OrderBy(x => x.Id)) // preserve SaleOrder client order
                dt.Rows.Add(
                    r.Id, r.VareID, r.Antal, r.OfferId, r.TaxId, r.UnitId,
                    r.PriceAsIs, r.TotalPriceAsIs, r.PriceWithTax, r.TotalTaxValue, r.Indkøbspris,
                    r.IsPrinted,
                    (object)r.Varenr ?? DBNull.Value,
                    (object)r.Kommentar ?? DBNull.Value,
                    (object)r.Beskrivelse ?? DBNull.Value,
                    (object)r.Enhed ?? DBNull.Value,
                    r.IsCompleted
                );

            return dt;
        }

        public static UserListClass UsersRights { get; set; }

        /// <summary>
        /// Opbevares i GlobalInfo ved login 
        /// </summary>
        public static DalModel ComputerDal = new DalModel();

        /// <summary>
        /// Raised with a null sender by the notifying setters. WPF listens for a static event with
        /// this exact name and signature to refresh bindings to static properties, so renaming it
        /// or changing its type stops those updates.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static int _PurchaseItemCount;

        public static int PurchaseItemCount
        {
            get
            {
                return _PurchaseItemCount;
            }
            set
            {
                _PurchaseItemCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(PurchaseItemCount)));
            }
        }

        private static decimal _PurchaseAmount;
        public static decimal PurchaseAmount
        {
            get
            {
                return _PurchaseAmount;
            }
            set
            {
                _PurchaseAmount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(PurchaseAmount)));
            }
        }

        private static int _PurchaseInvoiceCount;
        public static int PurchaseInvoiceCount
        {
            get
            {
                return _PurchaseInvoiceCount;
            }
            set
            {
                _PurchaseInvoiceCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(PurchaseInvoiceCount)));
            }
        }

        private static string _AntalVare;
        public static string AntalVare
        {
            get
            {
                return _AntalVare;
            }
            set
            {
                _AntalVare = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AntalVare)));
            }
        }
        private static string _AntalBilag;
        public static string AntalBilag
        {
            get
            {
                return _AntalBilag;
            }
            set
            {
                _AntalBilag = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AntalBilag)));
            }
        }
        private static string _Belob;
        public static string Belob
        {
            get
            {
                return _Belob;
            }
            set
            {
                _Belob = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(Belob)));
            }
        }


        private static int _SpecialPriceLevel = 0;
        public static int SpecialPriceLevel
        {
            get
            {
                return _SpecialPriceLevel;
            }
            set
            {
                _SpecialPriceLevel = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(SpecialPriceLevel)));
            }
        }

        public delegate void SpecialPriceChange(int SpecialPrice);

        public delegate void ExportChange(bool export);
        /// <summary>
        /// Raised by the ExportInvoice setter with the new value, after the property-change
        /// notification.
        /// </summary>
        public static event ExportChange OnChangeExport;

        private static bool _ExportInvoice;
        /// <summary>
        /// Setting this first notifies bindings, then calls OnChangeExport with the new value; any
        /// exception from that call is caught and written to the log under ExportInvoice, so the
        /// assignment itself does not fail.
        /// </summary>
        public static bool ExportInvoice
        {
            get
            {
                return _ExportInvoice;
            }
            set
            {
                _ExportInvoice = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(ExportInvoice)));

                try
                {
                    OnChangeExport(value);
                }
                catch (Exception e)
                {
                    WriteLog("ExportInvoice", "Error", e.Message);
                }
            }
        }

        private static List<TerminalModel> _Terminals;
        public static List<TerminalModel> Terminals
        {
            get
            {
                return _Terminals;
            }
            set
            {
                _Terminals = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(Terminals)));
            }
        }



        private static List<VerifoneP400AdminFunctionModel> _VerifoneP400AdminFunctions;
        public static List<VerifoneP400AdminFunctionModel> VerifoneP400AdminFunctions
        {
            get
            {
                return _VerifoneP400AdminFunctions;
            }
            set
            {
                _VerifoneP400AdminFunctions = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(VerifoneP400AdminFunctions)));
            }
        }


        private static List<CurrencyModel> _CurrencyList = new List<CurrencyModel>();
        public static List<CurrencyModel> CurrencyList
        {
            get
            {
                return _CurrencyList;
            }
            set
            {
                _CurrencyList = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CurrencyList)));
            }
        }


        private static string evmeBexPosVersion;

        public static string EvmeBexPosVersion
        {
            get { return evmeBexPosVersion; }
            set
            {
                evmeBexPosVersion = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(EvmeBexPosVersion)));
            }
        }

        /// <summary>
        /// Starts collapsed, so the icon stays hidden until something assigns Visible.
        /// </summary>
        private static Visibility uploadBackUpIconVisibility = Visibility.Collapsed;
        public static Visibility UploadBackUpIconVisibility
        {
            get { return uploadBackUpIconVisibility; }
            set
            {
                uploadBackUpIconVisibility = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(UploadBackUpIconVisibility)));
            }
        }

        private static string evmeBexPosLicense = "EvmeBexPos";

        public static string EvmeBexPosLicense
        {
            get { return evmeBexPosLicense; }
            set
            {
                evmeBexPosLicense = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(EvmeBexPosLicense)));
            }
        }


        /// <summary>
        /// Default folders end with a backslash so file names can be appended directly; the log
        /// file, dal.lic and the Purchase and Certificate folders sit under the data folder.
        /// </summary>
        public static string EvmeBexDataFolder { get; set; } = @"c:\evmebexpos\Data\";
        public static string EvmeBexLogFilePath { get; set; } = @"c:\evmebexpos\Data\log.csv";
        public static string EvmeBexFolder { get; set; } = @"c:\evmebexpos\";
        public static string EvmeBexPdfPath { get; set; } = @"c:\evmebexpos\pdf\";
        public static string EvmeBexIconPath { get; set; } = @"c:\evmebexpos\Images\logo.ico";
        public static string EvmeBexPurchasePath { get; set; } = @"c:\evmebexpos\Data\Purchase\";
        public static string EvmeBexDalPath { get; set; } = @"c:\evmebexpos\Data\dal.lic";
        /// <summary>
        /// Resolved once, when the class is initialized, from the current user's desktop folder,
        /// with a backslash appended.
        /// </summary>
        public static string Desktop { get; set; } = $@"{Environment.GetFolderPath(Environment.SpecialFolder.Desktop)}\";

        //DALVARIOPosCloud
        public static string DALVARIOBaseUrl { get; set; } = "https://api.posvendor.example:7243/api";
        public static string DALVARIOUserName { get; set; } = "admin";
        public static string DALVARIOPassword { get; set; } = "YOUR_CLOUD_PASSWORD";
        public static string CloudServiceName { get; set; } = "DALVARIOPosCloud";


        private static string appName = $"{"DALVARIO "}";

        public static string AppName
        {
            get { return appName; }
            set
            {
                appName = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AppName)));
            }
        }

        private static int appId = 0;
        public static int AppId
        {
            get { return appId; }
            set
            {
                appId = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AppId)));
            }
        }

        private static string appTitle = "";
        public static string AppTitle
        {
            get { return appTitle; }
            set
            {
                appTitle = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AppTitle)));
            }
        }

        private static string dalvaRioPhoneNo = "+45 00 00 00 00";
        public static string DALVARIOPhoneNo
        {
            get { return dalvaRioPhoneNo; }
            set
            {
                dalvaRioPhoneNo = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(DALVARIOPhoneNo)));
            }
        }

        private static string dalvaRioVersion = "";
        public static string DALVARIOVersion
        {
            get { return dalvaRioVersion; }
            set
            {
                dalvaRioVersion = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(DALVARIOVersion)));
            }
        }

        public static string DALVARIOReportEmail { get; set; } = "support@posvendor.example";

        public static string EvmeBexCertificatePath { get; set; } = @"c:\evmebexpos\Data\Certificate\";
        public static string EvmeBexUpdatesPath { get; set; } = @"c:\evmebexpos\Updates\";
        public static string EvmeBexBackupPath { get; set; } = @"c:\evmebexpos\Backup\";
        public static string EvmeBexLogsPath { get; set; } = @"c:\evmebexpos\Logs\";

        public static string VeriFoneSvarFile { get; set; } = @"C:\tmp\PWEtrayTest\svar.txt";

        public static string VeriFoneKommandoFile { get; set; } = @"c:\tmp\PWEtrayTest\kommando.txt";

        public static string VeriFonePointWareFolder { get; set; } = @"c:\tmp\PWEtrayTest\";

        public static string VeriFonePointWareInvoiceFolder { get; set; } = @"c:\tmp\PWEtrayTest\";

        /// <summary>
        /// Includes the leading dot, so it can be appended directly to a file name.
        /// </summary>
        public static string ImageExtn { get; set; } = ".png";

        public static string ConnectionString { get; set; }
        public static string EvmeBexUpdatePath { get; set; }

        public static List<string> SpecialPriceList { get; set; }


        public static string OrderTypeContentInCustomerInfo1 { get; set; }
        public static string OrderTypeContentInCustomerInfo2 { get; set; }
        public static string OrderTypeContentInCustomerInfo3 { get; set; }



        public static List<string> VarenrStegkodeModelnr = new List<string>();

        public static bool AutoUploadImageToWebSite { get; set; }

        private static string saleStartEndIcon = "None";
        public static string SaleStartEndIcon
        {
            get { return saleStartEndIcon; }
            set
            {
                saleStartEndIcon = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(SaleStartEndIcon)));
            }
        }

        private static string title;

        public static string Title
        {
            get { return title; }
            set
            {
                title = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        private static string dailyReportIcon;
        public static string DailyReportIcon
        {
            get { return dailyReportIcon; }
            set
            {
                dailyReportIcon = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(DailyReportIcon)));
            }
        }

        private static string customerName;
        public static string CustomerName
        {
            get { return customerName; }
            set
            {
                customerName = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CustomerName)));
            }
        }

        private static int customerId;
        public static int CustomerId
        {
            get { return customerId; }
            set
            {
                customerId = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CustomerId)));
            }
        }



        public static FlatPayModel FlatPay { get; set; }
        public static string FlatPayPortalUserName { get; set; }
        public static string FlatPayPortalPassword { get; set; }


        public static Response FiskalyAuthenticationModel { get; set; }

        public static Models.Fiskaly.FiskalySettingModel FiskalySetting { get; set; } = new Models.Fiskaly.FiskalySettingModel();

        public static List<UserControlModel> UserControlsCache { get; set; } = new List<UserControlModel>();

        public static List<PaymentModel> ActivePayments { get; set; }
        public static List<ComputerPaymentModel> ComputerPayments { get; set; }

        public static string PreviousUserLanguage { get; set; }


        private static bool showDialogBoxProgressBar;

        public static bool ShowDialogBoxProgressBar
        {
            get { return showDialogBoxProgressBar; }
            set
            {
                showDialogBoxProgressBar = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(ShowDialogBoxProgressBar)));
            }
        }

        private static string _CashDrowwerConnectedColor = "#FF696876";
        public static string CashDrowwerConnectedColor
        {
            get
            {
                return _CashDrowwerConnectedColor;
            }
            set
            {
                _CashDrowwerConnectedColor = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CashDrowwerConnectedColor)));
            }
        }

        /// <summary>
        /// Website betaling
        /// </summary>
        public static Models.WordPress.WordPress_Info WordPressInfo { get; set; }

        public static Pos_dk.Models.Mobilepay.MobilePayBasInfo_Model MobilePayInfo { get; set; }

        public static List<WebServiceDBModel> WordPressWebService { get; set; }

        /// <summary>
        /// VexelPay - Payment Terminal
        /// </summary>
        public static VexelPayModel VexelPayInfo { get; set; }


        /// <summary>
        /// Pos+ base information for payment website
        /// </summary>
        public static PosPlusBaseModel PosPlusBaseInfo { get; set; }

       

        #region SAF-T event codes
        public static List<EventTypeModel> EventTypes { get; set; }
        #endregion

        public static ApplicationKeyModel ApplicationKey { get; set; }

        public static HardwareModel Hardware { get; set; }

        public static int PaymentFlatPayId { get; set; }

        /// <summary>
        /// Appends one line of the form timestamp;name:title;details to the log file. Nothing is
        /// written when the file already exceeds 500 MB or when the same name, title and details
        /// were logged less than 60 seconds earlier, and every failure, such as a missing folder or
        /// a locked file, is swallowed so logging never throws to the caller.
        /// </summary>
        public static void WriteLog(string name, string title, string details)
        {
            try
            {
                if (System.IO.File.Exists(GlobalInfo.EvmeBexLogFilePath) && new FileInfo(GlobalInfo.EvmeBexLogFilePath).Length > 524288000 /* 500 MB */) return;
                string current = $"{name}:{title}:{details}";
                var now = DateTime.Now;

                // Example: logging the same message at 0 s and 30 s writes it once; at 61 s it is
                // written again, and the 60-second window then restarts from 61 s.
                if (_lastError == current && (now - _lastErrorTime).TotalSeconds < 60) return;

                _lastError = current;
                _lastErrorTime = now;

                // Local time with milliseconds, in the same day-month-year order as
                // DateOnlyFormat.
                string timestamp = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
                // Append mode creates the file when it is missing; the writer is disposed after
                // each line, so no handle stays open between calls.
                using (var writer = new StreamWriter(EvmeBexLogFilePath, true))
                {
                    writer.WriteLine($"{timestamp};{name}:{title};{details}");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the most recent message and its time are remembered, so two different messages
        /// alternating within a minute are both written every time.
        /// </summary>
        private static string _lastError = "";
        private static DateTime _lastErrorTime = DateTime.MinValue;

        public static List<AccountantDataOptionModel> AccountantDataOptions { get; set; } = new List<AccountantDataOptionModel>();

        public static List<AccountantSentEmaiOptionModel> AccountantSentEmaiOptions { get; set; }
        public static List<EmailTextModel> EmailTexts { get; set; }

        /// <summary>
        /// Stops the Windows Spooler service unless it is already stopped or stopping, starts it
        /// again, and waits up to 10 seconds for each state. Any failure, such as a wait that times
        /// out or missing rights to control the service, is logged instead of thrown.
        /// </summary>
        public static void RestartPrintSpooler()
        {
            var service = new ServiceController("Spooler");
            try
            {
                if (service.Status != ServiceControllerStatus.Stopped &&
                    service.Status != ServiceControllerStatus.StopPending)
                {
                    service.Stop();
                    // WaitForStatus throws when the service has not reached the state within 10
                    // seconds, which skips the Start call and lands in the catch block.
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                }

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                WriteLog("Failed to restart Print Spooler:\n", "RestartPrintSpooler", ex.Message);
            }
            finally
            {
                // Disposed in finally so the service handle is released whether the restart worked
                // or not.
                service.Dispose();
            }
        }

        public static bool DALVARIOAdmin { get; set; } = false;

        public static List<Models.User.UserFunctionRightModel> UserFunctionRights { get; set; } = new List<Models.User.UserFunctionRightModel>();

        /// <summary>
        /// A private static auto-property serving as the backing store for StoreName; it starts as
        /// an empty string, not null.
        /// </summary>
        private static string storeName { get; set; } = string.Empty;

        public static string StoreName
        {
            get { return storeName; }
            set
            {
                storeName = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(StoreName)));
            }
        }
    }

}
