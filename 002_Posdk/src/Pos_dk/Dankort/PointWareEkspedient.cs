/*
 * Exchanges commands, receipts and answers through text files in folders configured in GlobalInfo.
 * The constructor makes sure the exchange folder exists and starts three file watchers: bon.txt
 * for receipt text, kommando.txt for command text, and the answer file, whose content is kept in
 * pointAnswer. StartTransaction and AdministrationCommand each write one command line of
 * dash-prefixed options into the command file, replacing what was there. The receipt handler keeps
 * the last text seen in myOldStr, so each change is shown either as a whole new receipt or as just
 * the appended part.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Threading;
using System.Windows.Forms;
using Pos_dk.Helper;

namespace Pos_dk.Dankort
{
    class PointWareEkspedient
    {
        /// <summary>
        /// Full receipt text from the previous successful bon.txt read; each new read is compared
        /// with it to find what changed.
        /// </summary>
        private string myOldStr = "";
        /// <summary>
        /// Last content decoded from the answer file, replaced on each change event that reads the
        /// file successfully.
        /// </summary>
        public string pointAnswer = "";
        
        public PointWareEkspedient()
        {
            // The folder must exist before it is used as a watcher Path, because FileSystemWatcher
            // rejects a directory that does not exist.
            MakeMissingDirectorys(GlobalInfo.VeriFonePointWareFolder);
            // Each watcher raises Changed events for one file name only. Because the NotifyFilter
            // also includes access changes, a single write can raise Changed more than once.
            FileSystemWatcher watcher = new FileSystemWatcher
            {
                Path = (GlobalInfo.VeriFonePointWareFolder),
                NotifyFilter = NotifyFilters.LastWrite
                 | NotifyFilters.LastAccess
                | NotifyFilters.FileName
                | NotifyFilters.DirectoryName,
                Filter = (@"bon.txt")
            };
            watcher.Changed += new FileSystemEventHandler(OnBonChanged);
            watcher.EnableRaisingEvents = true;
            FileSystemWatcher watcher2 = new FileSystemWatcher
            {
                Path = (GlobalInfo.VeriFonePointWareFolder),
                NotifyFilter = NotifyFilters.LastWrite
                 | NotifyFilters.LastAccess
                | NotifyFilters.FileName
                | NotifyFilters.DirectoryName,
                Filter = (@"kommando.txt")
            };
            watcher2.Changed += new FileSystemEventHandler(OnCmdChanged);
            watcher2.EnableRaisingEvents = true;
            // The answer file can live in a different folder, so this watcher takes its directory
            // and name from the full VeriFoneSvarFile path.
            FileSystemWatcher watcher3 = new FileSystemWatcher
            {
                Path = Path.GetDirectoryName(GlobalInfo.VeriFoneSvarFile),
                NotifyFilter = NotifyFilters.LastWrite
                 | NotifyFilters.LastAccess
                | NotifyFilters.FileName
                | NotifyFilters.DirectoryName,
                Filter = Path.GetFileName(GlobalInfo.VeriFoneSvarFile)
            };
            watcher3.Changed += new FileSystemEventHandler(OnAnswerChanged);
            watcher3.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Builds one command line from the transaction type and the CompanyInfo settings, then
        /// writes it to the command file. A setting whose value still equals its own option name
        /// (for example DanPassword == "password") counts as unset, and its option is left out. An
        /// unset type, currency or amount, or a missing token for a type that needs one, sets
        /// nonset, and then nothing is written.
        /// </summary>
        public void StartTransaction(string transactionType, string amount)
        {
            string scom, strcom;
            int nonset = 0;

            strcom = "";
            // The type is the last space-separated word. For "Card Purchase", LastIndexOf gives 4
            // and Substring(5, 13 - 4 - 1 = 8) gives "Purchase". With no space, LastIndexOf is -1
            // and the whole string is used.
            scom = transactionType.Substring(transactionType.LastIndexOf(' ') + 1, transactionType.Length - transactionType.LastIndexOf(' ')-1);

            if (scom == "type")
                nonset = 1;
            else
                strcom = strcom + "-type " + scom;

            if (GlobalInfo.CompanyInfo.DanKeyEntry == true)
                strcom = strcom + " -keyentry";
          
            if (GlobalInfo.CompanyInfo.DanCurrency == "currency")
                nonset = 1;
            else
                strcom = strcom + " -currency " + GlobalInfo.CompanyInfo.DanCurrency;

            if (amount == "amount")
                nonset = 1;
            else
                strcom = strcom + " -amount " + amount;

            if (GlobalInfo.CompanyInfo.DanPassword != "password")
                strcom = strcom + " -password " + GlobalInfo.CompanyInfo.DanPassword;

            // Offline types get -authCode only when an auth code is set. Without one a message is
            // shown, but the command is still written because nonset is not changed here.
            if (GlobalInfo.CompanyInfo.DanAuthCode == "authCode")
            {
                if (scom == "Offline" || scom == "ForcedOfflineSignature" || scom == "OfflineRefund")
                {
                    MessageBox.Show("You should enter authCode for offline transaction types\n");
                }
            }
            else
            {                
                if (scom == "Offline" || scom == "ForcedOfflineSignature" || scom == "OfflineRefund")
                    strcom = strcom + " -authCode " + GlobalInfo.CompanyInfo.DanAuthCode;
            }

            // For these types a missing token shows a message and blocks the write by raising
            // nonset.
            if (GlobalInfo.CompanyInfo.DanToken == "token")
            {
                if (scom == "SupplementalAuthorization" || scom == "Capture" || scom == "Reversal")
                {
                    MessageBox.Show("You must enter a token number for this transaction type\n");
                    nonset = nonset + 1;
                }
            }
            else
            {
                if (scom == "SupplementalAuthorization" || scom == "Capture" || scom == "Reversal")
                    strcom = strcom + " -token " + GlobalInfo.CompanyInfo.DanToken;
            }

            if (GlobalInfo.CompanyInfo.DanGratuity != "gratuity")
                strcom = strcom + " -gratuity " + GlobalInfo.CompanyInfo.DanGratuity;
            // The fee is added only when it is positive; a zero or negative fee leaves the option
            // out.
            if (GlobalInfo.CompanyInfo.DanFeeAmount > 0)
                strcom = strcom + " -fee " + GlobalInfo.CompanyInfo.DanFeeAmount.ToString();

            if (GlobalInfo.CompanyInfo.DanRefnr != "refnr")
                strcom = strcom + " -refnr " + GlobalInfo.CompanyInfo.DanRefnr;
            if (GlobalInfo.CompanyInfo.DanParam1 != "param1")
                strcom = strcom + " -param1 " + GlobalInfo.CompanyInfo.DanParam1;

           // Example: type "Card Purchase", amount "100", key entry off, a currency set and every
           // other setting at its placeholder gives "-type Purchase -currency <currency> -amount
           // 100".
           if (nonset == 0)
            {
                // FileMode.Create truncates any existing command file, so each write leaves only
                // the newest command line.
                FileStream fs = new FileStream(GlobalInfo.VeriFoneKommandoFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                fs.Seek(0, SeekOrigin.Begin);
                StreamWriter WriteStream = new StreamWriter(fs);
                WriteStream.WriteLine(strcom);
                WriteStream.Close();
                fs.Close();
            }
        }
        /// <summary>
        /// Creates each missing directory along a backslash-separated path, one level at a time.
        /// The first segment, such as a drive "C:", is only the starting prefix and is never
        /// created; for "C:\a\b" the loop checks and creates "C:\a" and then "C:\a\b".
        /// </summary>
        private void MakeMissingDirectorys(string allpath)
        {
            string[] path ;

            path = allpath.Split('\\');
            int i = 0;
            string makepath = "";

            foreach (string folder in path)
            {
                if (i == 0)
                {
                    makepath = folder;
                    i++;
                }
                else
                {
                    makepath = makepath + "\\" + folder;
                    if (!Directory.Exists(makepath))
                    {
                         Directory.CreateDirectory(makepath); 
                    }
                }
            }
        }
        private void ClearReceiptBox()
        {
        }

        private void AppendTextReceiptBox(string text)
        {
        }
        /// <summary>
        /// Reads bon.txt as ISO-8859-1 and passes on only what differs from myOldStr.
        /// </summary>
        private void OnBonChanged(object source, FileSystemEventArgs e)
        {
            string buf;
            byte[] Buffer = new byte[100000];
            try
            {
                // This path check ignores case, unlike the exact comparisons in the command and
                // answer handlers.
                if (string.Equals(e.FullPath, Path.Combine(GlobalInfo.VeriFonePointWareFolder, "bon.txt"), StringComparison.OrdinalIgnoreCase))
                {
                    FileStream inFS = new FileStream(e.FullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    // A single Read of at most 100000 bytes; only bytesRead bytes are decoded, so
                    // anything beyond that is cut off.
                    int bytesRead = inFS.Read(Buffer, 0, 100000);
                    inFS.Close();
                    buf = Encoding.GetEncoding("ISO-8859-1").GetString(Buffer, 0, bytesRead);
                    // Text shorter than last time counts as a new receipt and is shown in full.
                    if (buf.Length < myOldStr.Length)          /* new post */
                    {
                        AppendTextReceiptBox(buf);
                    }
                    else if (myOldStr != buf.Substring(0, myOldStr.Length))  /* new kvittering */
                    {
                        // Text that is as long or longer, but no longer starts with the old text,
                        // is also shown in full.
                        AppendTextReceiptBox(buf);
                    }
                    else if (buf.Length != myOldStr.Length)   /* opdatering */
                        AppendTextReceiptBox(buf.Substring(myOldStr.Length, buf.Length - myOldStr.Length));

                    // Append example: old "AB" and new "ABCD" pass only "CD". myOldStr changes
                    // only after a successful read, so after an IOException the next event still
                    // compares against the older text.
                    myOldStr = buf;
                }
            }

            catch (IOException)
            { }

            catch (Exception ex)
            {
                // An IOException is ignored and the next change event reads the file again. Other
                // exceptions are logged with the handler and class name.
                GlobalInfo.WriteLog("OnBonChanged", "PointWareEkspedient", ex.Message);
            }
        }
        /// <summary>
        /// On a change to the command file, the receipt display is cleared and the command text is
        /// read into a local.
        /// </summary>
        private void OnCmdChanged(object source, FileSystemEventArgs e)
        {
            byte[] Buffer = new byte[100000];
            string buf;

            try
            {
                if (e.FullPath == GlobalInfo.VeriFoneKommandoFile)
                {
                    
                    /* Clear old in */
                    ClearReceiptBox();

                    /* Change new in to show */
                    FileStream inFS = new FileStream(GlobalInfo.VeriFoneKommandoFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    inFS.Read(Buffer, 0, 100000);
                    inFS.Close();
                    buf = Encoding.ASCII.GetString(Buffer);
                }
            }
            catch (IOException)
            { }

            catch (Exception ex)
            {
                GlobalInfo.WriteLog("OnCmdChanged", "PointWareEkspedient", ex.Message);
            }
        }

        private void OnAnswerChanged(object source, FileSystemEventArgs e)
        {
            byte[] Buffer = new byte[100000];
            try
            {
                // Exact, case-sensitive match against the configured answer path.
                if (e.FullPath == GlobalInfo.VeriFoneSvarFile)
                {
                    FileStream inFS = new FileStream(GlobalInfo.VeriFoneSvarFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    inFS.Read(Buffer, 0, 100000);
                    inFS.Close();
                    Encoding ascii = Encoding.ASCII;
                    // The whole 100000-byte buffer is decoded as ASCII, not just the bytes read.
                    // After the file's text, pointAnswer therefore holds '\0' characters, up to
                    // 100000 characters in total.
                    pointAnswer = ascii.GetString(Buffer);                   
                }
            }

            catch (IOException)
            { }

            catch (Exception ex)
            {
                GlobalInfo.WriteLog("OnAnswerChanged", "PointWareEkspedient", ex.Message);
            }
        }

        private void AnswerBox_TextChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Writes an administrative command to the command file. It returns an empty string when
        /// the command is written, or a message when no function is chosen. admincom "x" with
        /// password "pw" writes "-x -password pw"; a password equal to the placeholder "password"
        /// is left out.
        /// </summary>
        public string AdministrationCommand(string admincom, string password)
        {
            string scom = "";

            // An empty selection returns the message before anything is written.
            if (admincom == "")
                return "You must select one of the adminstrative functions in setting";
            else
                scom = scom + "-" + admincom;
            if (password != "password")
                scom = scom + " -password " + password;

            FileStream fs = new FileStream(GlobalInfo.VeriFoneKommandoFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            fs.Seek(0, SeekOrigin.Begin);
            StreamWriter WriteStream = new StreamWriter(fs);
            WriteStream.WriteLine(scom);
            WriteStream.Close();
            fs.Close();

            return "";
        }
    }

}
