/*
 * Backs the SQL console screen. Typed text either runs as a query whose first result set fills the
 * grid, or, by prefix, starts a SAF-T re-signing run for one sales invoice or a software install.
 * The control is its own DataContext, and Status, Query and Data raise PropertyChanged so the
 * bound text box, grid and status line follow them. F5 and the Execute button both reach RunQuery.
 * The release buttons, shown only on one named machine, rebuild an empty database, export stored
 * procedures and the update XML, then copy, zip and upload setup files.
 */
using Pos_dk.Repository;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using Pos_dk.Helper;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Pos_dk.Models.SAFT;
using Pos_dk.Models;
using System.Linq;
using Pos_dk.Enums;
using Pos_dk.SAFT;
using Pos_dk.Services.Update;
using System.Collections.Generic;
using System.Reflection;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for ExecuteSql.xaml.
    /// </summary>
    public partial class ExecuteSql : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used only by RunSaft to write the signed cash transactions and the SAF-T sale lines.
        /// </summary>
        private readonly AddData _addData;
        /// <summary>
        /// Used only by RunSaft to read the sale headers and each computer's last stored signature.
        /// </summary>
        private readonly GetData _getData;
        GlobalFunctions gf;
        private string status;
        private string query;
        private DataTable data;
        public ExecuteSql()
        {
            InitializeComponent();
            gf = new GlobalFunctions();
            data = new DataTable();
            // The starting text holds a runnable SELECT and, on the second line, a commented-out
            // stored-procedure call that the server ignores.
            query = "SELECT * FROM Computers" + Environment.NewLine;
            query += "--Exec ResetSale-" + Environment.NewLine;
            _getData = new GetData();
            _addData = new AddData();
            // Binding to itself is what lets the XAML bind to Query, Data and Status directly.
            DataContext = this;
            // The comparison is case-insensitive. Hiding the panel only affects the UI, so the
            // release handlers also check GlobalInfo.Server.
            if (Environment.MachineName.ToLower() != "devmachine")
            {
                releaseButtons.Visibility = Visibility.Collapsed;
            }
        }//end wnd load

        public string Status
        {
            get { return status; }
            // The setter raises PropertyChanged even when the value is unchanged, so assigning the
            // same text still refreshes the binding.
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        public string Query
        {
            get { return query; }
            set
            {
                query = value;
                OnPropertyChanged("Query");
            }
        }
        public DataTable Data
        {
            get { return data; }
            set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }


        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The handler is on the grid, so F5 and F8 work while focus is in the text box or the
        /// result grid. F8 leaves the screen for the login view.
        /// </summary>
        private async void Grid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F5:
                    await RunQuery();
                    break;
                case System.Windows.Input.Key.F8:
                    Switcher.Switch("Pos_dk.View.LoginView");
                    break;
            }
        }//end Grid_KeyDown
        /// <summary>
        /// The input is checked in order: the "u2bhelper" prefix, then the "install" prefix, then
        /// plain SQL. Every exception ends up in Status and is not rethrown.
        /// </summary>
        private async Task RunQuery()
        {
            Status = "";
            Data = new DataTable();
            Status = string.Empty;
            try
            {
                Status = "Start...";
                // The prefix check ignores case and surrounding whitespace, so "  DALVARIOHelper 1234"
                // also matches.
                if (Query.Trim().ToLower().StartsWith("u2bhelper"))
                {
                    Status = "DALVARIO Helper...";
                    // Splitting "u2bhelper 1234" on single spaces gives ["u2bhelper", "1234"], so
                    // RunSaft gets 1234. With a double space the second token is empty and fails
                    // IsNumeric, so nothing is signed but the end status is still shown.
                    var textAfterSpace = Query.Trim().Split(' ');//u2bhelper SalesInvoiceId
                    if (textAfterSpace[1].IsNumeric())
                    {
                        await RunSaft(textAfterSpace[1].ReturnIntFromText());
                    }
                    Status = $"runsaft End. {DateTime.Now}";
                }
                else if (Query.Trim().ToLower().StartsWith("install"))
                {
                    Status = "start InstallSoftware ...";
                    // This local instance shadows the gf field for the rest of this branch.
                    var gf = new GlobalFunctions();
                    gf.InstallSoftware();
                    Status = $"end InstallSoftware . {DateTime.Now}";
                }
                else
                {
                    using SqlConnection con = new SqlConnection(GlobalInfo.ConnectionString ?? "");
                    con.Open();
                    using SqlCommand sqlCommand = new SqlCommand(Query, con);
                    // The timeout is in seconds, so long queries get up to five minutes before
                    // they fail into the catch below.
                    sqlCommand.CommandTimeout = 300;
                    using SqlDataAdapter sda = new SqlDataAdapter(sqlCommand);
                    // Fill adds columns and rows to the table that Data already points to, so no
                    // PropertyChanged is raised for it.
                    sda.Fill(Data);
                    DataContext = null;
                    DataContext = this;
                    Status = $"Done.{DateTime.Now}: Rows: {Data?.Rows?.Count}";
                }
            }
            catch (Exception ex)
            {
                // The log entry names Grid_KeyDown even when the call came from the Execute
                // button.
                GlobalInfo.WriteLog(nameof(Grid_KeyDown), GetType().Name, ex.Message);
                Status = ex.Message;
            }
        }//end RunQuery

        void InfoMessageHandler(object sender, SqlInfoMessageEventArgs e)
        {
            // your message is embedded in e.message
            Status = e.Message;
        }

        /// <summary>
        /// The button's CommandParameter names the reset procedure (ResetSale, ResetSaleGerman or
        /// ResetSaleSweden) that CreateEmptyDataBase receives.
        /// </summary>
        private async void Btn_RunBeforeRelease_Click(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;
            if (GlobalInfo.Server.ToLower() != "devmachine" || button == null)
            {
                return;
            }
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Going two levels up from the output folder, e.g. from ...\bin\Release\ to the
            // project folder, finds the DB folder with the source MDF and LDF files.
            string updatePath = Path.GetFullPath(Path.Combine(baseDirectory, @"..\..\"));
            var sMdfPath = Path.Combine(updatePath, "DB", "Pos_dk.mdf");
            var sLdfPath = Path.Combine(updatePath, "DB", "Pos_dk_log.ldf");
            var procedureName = button.CommandParameter.ToString();
            try
            {
                using (SqlConnection con = new SqlConnection(GlobalInfo.ConnectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("dbo.CreateEmptyDataBase", con))
                    {
                        cmd.Parameters.AddWithValue("@ResetSpName", procedureName);
                        cmd.Parameters.AddWithValue("@SourceMdf", sMdfPath);
                        cmd.Parameters.AddWithValue("@Sourceldf", sLdfPath);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 120;
                        // The command is run only for its side effects and its results are never
                        // read.
                        cmd.ExecuteReader();
                    }
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(Btn_RunBeforeRelease_Click), GetType().Name, ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                // Returning here skips the stored-procedure export and the update XML, so a failed
                // database rebuild produces no package metadata.
                return;
            }
            await UpdateDatabase.GetStoredProceduresFromDbToLocalFile();
            // UpdateAssemblyFilerVersion runs first, and its result is handed to
            // CreateUpdateXmlFile.
            AutoUpdate.CreateUpdateXmlFile(AutoUpdate.UpdateAssemblyFilerVersion());
            new MessageBoxCustom("Done", MessageType.Info, MessageButtons.Ok).ShowDialog();
        }

        private void Btn_RunAfterRelease_Click(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Button)sender;
            if (GlobalInfo.Server.ToLower() != "devmachine" || button == null)
            {
                return;
            }
            string url = "ftp://ftp.vendor.example:21/pos_dk/setup";
            // "german" and "sweden" choose an upload subfolder. Any other parameter, including
            // "danish", uses the base setup folder.
            if (button.CommandParameter.ToString() == "german")
            {
                url = "ftp://ftp.vendor.example:21/pos_dk/setup/german";
            }
            else if (button.CommandParameter.ToString() == "sweden")
            {
                url = "ftp://ftp.vendor.example:21/pos_dk/setup/sweden";
            }
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Three levels up from the output folder reaches the solution folder that holds
            // PosSetup\Release.
            string msiPath = Path.GetFullPath(Path.Combine(baseDirectory, @"..\..\..", "PosSetup", "Release"));
            string destinationPath = @"C:\quamenix\Release";
            try
            {
                string sourceFile = Path.Combine(msiPath, @"PosSetup.msi");
                string destinationFile = Path.Combine(destinationPath, @"PosSetup.msi");
                // The copy overwrites existing files, so each release replaces the previous MSI
                // and Setup.exe in the staging folder.
                File.Copy(sourceFile, destinationFile, true);
                sourceFile = Path.Combine(msiPath, @"Setup.exe");
                destinationFile = Path.Combine(destinationPath, @"Setup.exe");
                File.Copy(sourceFile, destinationFile, true);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(MethodBase.GetCurrentMethod()?.Name!, GetType().Name, ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return;
            }
            AutoUpdate.CreateZip();
            AutoUpdate.UploadFiles(url);
            new MessageBoxCustom("Done", MessageType.Info, MessageButtons.Ok).ShowDialog();
        }


        /// <summary>
        /// Files are copied in list order and overwrite their targets. The first failure stops the
        /// loop, leaving the earlier copies in place, and is shown in a message box. An empty list
        /// copies nothing.
        /// </summary>
        public void CopyFiles(string sourceFolderPath, List<string> fileNames, string destinationFolderPath)
        {
            try
            {
                foreach (string fileName in fileNames)
                {
                    string sourceFilePath = Path.Combine(sourceFolderPath, fileName);
                    string destinationFilePath = Path.Combine(destinationFolderPath, fileName);

                    File.Copy(sourceFilePath, destinationFilePath, true);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(MethodBase.GetCurrentMethod()?.Name!, GetType().Name, ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Each sale header of the invoice is turned into one signed cash-transaction event and
        /// stored. After that the sale lines are written for SAF-T. Status shows progress such as
        /// "Runs: 3 of: 10".
        /// </summary>
        async Task RunSaft(int invoiceId)
        {
            var headers = await _getData.SaleHeaderForSafTAsync(invoiceId);
            int run = 0;
            var count = headers.Count;
            foreach (var item in headers)
            {
                if (item.ComputerId == 2)
                {
                    Console.Write(item.ComputerId);
                }
                run++;
                //StartCashTransactionContract
                var ct = new EventCashtransactionModel();
                ct.Nr = item.Id;
                ct.TransID = item.Id;
                // The ! only silences the null warning. If no event type with that predefined ID
                // is loaded, this throws, and RunQuery shows the message.
                ct.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SAFTEventTypeId.OpenCashBox)!.Id;//11001  !  Åbning er ØV
                // Zero or positive amounts are recorded with type C and the open-cash-box event.
                // Negative amounts get type D and the payment event.
                if (item.Amount >= 0)
                {
                    ct.AmntTp = char.Parse(SupportedSAFTAmntTps.C.ToString());
                    ct.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SAFTEventTypeId.OpenCashBox)!.Id; //11001  !  Åbning er ØV
                }
                else
                {
                    ct.AmntTp = char.Parse(SupportedSAFTAmntTps.D.ToString());
                    ct.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SAFTEventTypeId.Payment)!.Id;//11006  !  Betaling
                }
                ct.EmpID = item.UserId;
                ct.TransAmntIn = item.Amount;
                // The amount without VAT is derived, e.g. 125 with VatAmount 25 gives 100.
                ct.TransAmntEx = item.Amount - item.VatAmount;
                ct.DegitalPaymentTypeId = gf.GetPaymentCodeId(item.CardPayment, item.PaymentId, item.PaymentInfo);
                ct.TransDateTime = item.Date;
                // sign the data
                var lastSignature = await _getData.EventCashTransactionLastSignatureAsync(item.ComputerId);
                var digitalSignature = DigitalSignature.SignTransaction(ct, lastSignature, item.License);
                ct.Signature = digitalSignature.Signature;
                ct.KeyVersion = digitalSignature.KeyVersion;
                ct.CertificateData = digitalSignature.CertificateData;
                ct.ReceiptData = digitalSignature.ReceiptDataWithOutSignature;
                ct.IsSignatureValid = digitalSignature.IsSignatureValid;
                ct.ComputerId= item.ComputerId;
                await _addData.EventCashTransactionAsync(ct);

                Status = $"Runs: {run} of: {count}";
            }
            // This runs only after every header has been signed and saved. An exception in the
            // loop skips it.
            await _addData.SaleLineForSafTAsync(invoiceId);
            Status = $"Done.{DateTime.Now}: Rows: {headers?.Count}";

        }
        private async void Execute_Click(object sender, RoutedEventArgs e)
        {
            await RunQuery();
        }

        private void Btn_CreateZipFile_Click(object sender, RoutedEventArgs e)
        {
            // Both the source and the target of the zip are fixed absolute paths. No machine check
            // applies here.
            AutoUpdate.CreateReleaseZip(@"C:\Projects\Pos_dk\Pos_dk\bin\Release",@"C:\Projects\Pos_dk\PosSetup\Release\PosUpdate.zip");
            new MessageBoxCustom("Done", MessageType.Info, MessageButtons.Ok).ShowDialog();
        }

        private void Btn_TestSaftT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = "Select the folder containing main.py";
                    // This only preselects a folder. The user may pick any folder, and it is
                    // accepted only if it contains main.py.
                    dialog.SelectedPath = @"C:\Skat\ufst-xml-validation-v1.0.9";
                    dialog.ShowNewFolderButton = false;

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        string folderPath = dialog.SelectedPath;

                        // Check whether main.py exists
                        string pyFile = System.IO.Path.Combine(folderPath, "main.py");
                        if (!System.IO.File.Exists(pyFile))
                        {
                            new MessageBoxCustom("main.py was not found in the selected folder.", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                            return;
                        }

                        // Open Command Prompt, go to the folder, and run python main.py
                        var psi = new ProcessStartInfo
                        {
                            FileName = "cmd.exe",
                            Arguments = "/k python main.py",
                            WorkingDirectory = folderPath,
                            UseShellExecute = true
                        };

                        // Shell execution opens a new console. /k keeps it open after the script
                        // ends so its output can be read. python must resolve from cmd's PATH.
                        Process.Start(psi);
                    }
                }
            }
            catch (Exception fileEx)
            {
                // Failures are only logged, under the name SettingView, and the user sees no
                // message.
                GlobalInfo.WriteLog(MethodBase.GetCurrentMethod().Name, "SettingView", fileEx.Message);
            }
        }
    }//ens cls
}//end ns
