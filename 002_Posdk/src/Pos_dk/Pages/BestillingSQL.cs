/*
 * Looks up an order or invoice through stored procedures, then prints it across A4 pages or writes
 * it as a semicolon-separated CSV file; it also imports order lines from a CSV file and sends
 * collected item-number/quantity rows to the stock procedure as one table-valued parameter. A
 * lookup fills the shared linierList and, from the first result row only, the column x-positions
 * and header texts. Printing then hands control to the single PrintDocument, whose PrintPage
 * handler draws up to 48 lines per call and removes them from linierList until pageAntal counts
 * down to zero. The import tab fills the observable ItemsQtyList through AddItem, and
 * ButtonUdfore_Click sends and clears it on a worker thread. User-facing texts come from the
 * messageName dictionary, keyed "m1" to "m10".
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using System.Drawing.Printing;
using Newtonsoft.Json;
using Microsoft.Win32;
using Brushes = System.Drawing.Brushes;
using Pen = System.Drawing.Pen;

namespace Pos_dk.Pages
{
    public partial class Bestilling : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Row index on the current printed page; PrintPage resets it to 0 at the start and end of
        /// each page, so it is only meaningful inside that handler.
        /// </summary>
        private int linesPerPage = 0;
        /// <summary>
        /// Pages still to print. PrintOrderOrInvoice sets it and PrintPage decrements it once per
        /// page; it decides HasMorePages.
        /// </summary>
        private int pageAntal = 0;
        /// <summary>
        /// One-based number of the page being printed; it is incremented in PrintPage and reset to
        /// 0 together with totalPages after the last page.
        /// </summary>
        private int pageNumber;
        private int totalPages;

        /// <summary>
        /// The item whose description, number and Id AddItem copies into a new row; AddItem adds
        /// nothing while it is null and sets it back to null after a successful add.
        /// </summary>
        private ItemModel line;
        string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString1"].ConnectionString;

        /// <summary>
        /// Horizontal print positions for the eight output columns, read once per lookup from the
        /// size1..size8 columns of the first result row.
        /// </summary>
        int colX1 = 0;
        int colX2 = 0;
        int colX3 = 0;
        int colX4 = 0;
        int colX5 = 0;
        int colX6 = 0;
        int colX7 = 0;
        int colX8 = 0;

        /// <summary>
        /// Localized user texts; the constructor and every message box index it by keys such as
        /// "m1".
        /// </summary>
        Dictionary<string, string> messageName = new System.Collections.Generic.Dictionary<string, string>();
        DBConnection dBConnection = new DBConnection();
        GlobalFunctions gf = new GlobalFunctions();

        /// <summary>
        /// Buffer shared by lookup, printing and export. PrintPage removes printed rows from it, so
        /// it is empty once a print job completes, and each lookup clears it before refilling.
        /// </summary>
        List<BestillingClass> linierList = new List<BestillingClass>();
        /// <summary>
        /// Rows per printed page including the title row and the header row, so each page carries
        /// up to 48 data lines.
        /// </summary>
        int maxLinesPerPager = 50;

        /// <summary>
        /// Single document reused for every print; its PrintPage handler is attached once in the
        /// constructor.
        /// </summary>
        PrintDocument printDocument = new PrintDocument();

        /// <summary>
        /// Rows entered on the import tab. Because it is observable and set as
        /// listViewItems.ItemsSource, every Add and Clear shows up in the list at once.
        /// </summary>
        private ObservableCollection<ItemModel> ItemsQtyList
        {
            get;
            set;
        }

        /// <summary>
        /// Selects the data item of a list row when that row gets focus; a sender that is not a
        /// ListViewItem makes the cast throw, and that is silently ignored.
        /// </summary>
        private void Item_GotFocus(Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ListViewItem lvi = (ListViewItem)sender;

                listViewItems.SelectedItem = lvi.DataContext;
            }
            catch (System.Exception)
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #region Bestilling Properties

        /// <summary>
        /// Header texts for the printed page, filled from title0..title8 of the first result row;
        /// col0Header is drawn alone on the top row.
        /// </summary>
        string col0Header = "";
        string col1Header = "";
        string col2Header = "";
        string col3Header = "";
        string col4Header = "";
        string col5Header = "";
        string col6Header = "";
        string col7Header = "";
        string col8Header = "";
        #endregion

        /// <summary>
        /// Sets the Windows default printer by name; used before printing so the job goes to the
        /// configured A4 printer.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        public Bestilling()
        {
            InitializeComponent();

            // Makes this control the binding source, so the "{Binding}" expressions in the markup
            // resolve against it.
            this.DataContext = this;

            // Subscribed only here, so one Print call raises this handler once per page until
            // HasMorePages stays false.
            printDocument.PrintPage += new PrintPageEventHandler(PrintDocument1_PrintPage);

            // The language lookup is dispatched back to the UI thread; the awaited result replaces
            // messageName when it completes, and only then are the combo's entries read from it.
            var thread = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, this.GetType().Name, "");

                    // The two entries give combo indexes 0 and 1, which the button handlers turn into Valg
                    // 1 and 2.
                    cbInvoiceOROrder.Items.Add(messageName["m1"]);
                    cbInvoiceOROrder.Items.Add(messageName["m2"]);
                });
            });
            thread.Start();

            tbInput.Focus();

            ItemsQtyList = new ObservableCollection<ItemModel>();

            listViewItems.ItemsSource = ItemsQtyList;

            // The export-with-customer-number button is shown only when the user's function list
            // contains "ExportInvoiceWithCustomerNo".
            if (GlobalInfo.FunctionsList.Where(x => x.Name == "ExportInvoiceWithCustomerNo").Count() == 0)
            {
                btnExportWithCustomerNo.Visibility = Visibility.Hidden;
            }
        }
    
        #region Bestilling Events
        private void BtnPrintA4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The combo index is shifted by one, so index 0 sends Valg 1 and index 1 sends Valg 2;
            // with nothing selected the index is -1 and Valg becomes 0.
            PrintOrderOrInvoice(cbInvoiceOROrder.SelectedIndex + 1, tbInput.Text);
        }

        /// <summary>
        /// Runs SpBestilling for the chosen Valg and input, loads all rows into linierList and
        /// captures layout data from the first row. If any rows come back, it works out the page
        /// count and starts printing; otherwise it shows m3. Any exception, from SQL or from the
        /// printer, ends up in a message box.
        /// </summary>
        private void PrintOrderOrInvoice(int valg, string input)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnStr))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("dbo.SpBestilling", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("@Valg", valg));
                        cmd.Parameters.Add(new SqlParameter("@Input", input));

                        cmd.CommandTimeout = 120;

                        SqlDataReader dr = null;
                        dr = cmd.ExecuteReader();

                        // Cleared before reading so that rows from an earlier lookup or an
                        // unfinished print are not printed again.
                        linierList.Clear();
                        bool firstTime = true;

                        while (dr.Read())
                        {
                            linierList.Add(new BestillingClass
                            {                              
                                Output1 = dr["Output1"].ToString(),
                                Output2 = dr["Output2"].ToString(),
                                Output3 = dr["Output3"].ToString(),
                                Output4 = dr["Output4"].ToString(),
                                Output5 = dr["Output5"].ToString(),
                                Output6 = dr["Output6"].ToString(),
                                Output7 = dr["Output7"].ToString(),
                                Output8 = dr["Output8"].ToString(),                               
                            });

                            // Layout values are taken only from the first row; the same values in
                            // later rows are ignored.
                            if (firstTime)
                            {
                                colX1 = TryParse.ReturnIntFromText(dr["size1"].ToString());
                                colX2 = TryParse.ReturnIntFromText(dr["size2"].ToString());
                                colX3 = TryParse.ReturnIntFromText(dr["size3"].ToString());
                                colX4 = TryParse.ReturnIntFromText(dr["size4"].ToString());
                                colX5 = TryParse.ReturnIntFromText(dr["size5"].ToString());
                                colX6 = TryParse.ReturnIntFromText(dr["size6"].ToString());
                                colX7 = TryParse.ReturnIntFromText(dr["size7"].ToString());
                                colX8 = TryParse.ReturnIntFromText(dr["size8"].ToString());

                                // If reading title0 throws, for example because the result has no
                                // such column, col0Header keeps its previous value and the
                                // remaining titles are still read.
                                try
                                {
                                    col0Header = dr["title0"].ToString();
                                }
                                catch (Exception)
                                {
                                }
                                
                                col1Header = dr["title1"].ToString();
                                col2Header = dr["title2"].ToString();
                                col3Header = dr["title3"].ToString();
                                col4Header = dr["title4"].ToString();
                                col5Header = dr["title5"].ToString();
                                col6Header = dr["title6"].ToString();
                                col7Header = dr["title7"].ToString();
                                col8Header = dr["title8"].ToString();

                                firstTime = false;
                            }
                        }
                    }
                }

                if (linierList.Count() > 0)
                {
                    PrinterSettings ps = new PrinterSettings();

                    // Changes the system default printer only when the current default differs
                    // from the company's A4 printer.
                    if (ps.PrinterName != GlobalInfo.CompanyInfo.PrinterNameA4)
                    {
                        SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameA4);
                    }

                    // This is a ceiling division by the 48 data lines per page, i.e. (count + 47)
                    // / 48. For example, 100 rows give 147 / 48 = 3 pages, printed as 48, 48 and 4
                    // lines, and exactly 48 rows give 95 / 48 = 1 page.
                    pageAntal = (linierList.Count() + maxLinesPerPager - 3) / (maxLinesPerPager - 2);
                    // totalPages keeps the original count for the "n(total)" label while pageAntal
                    // counts down.
                    totalPages = pageAntal;
                    printDocument.DocumentName = input;

                    // Print raises PrintPage once per page, and each call consumes rows from
                    // linierList.
                    printDocument.Print();
                }
                else
                {
                    System.Windows.MessageBox.Show(messageName["m3"]);
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Draws one page: a title row, a header row framed by two lines, then data rows from the
        /// front of linierList until 50 rows are used. It then removes the printed rows, so the
        /// next call starts where this one stopped. The page label and HasMorePages are driven by
        /// pageAntal, which this handler decrements each time.
        /// </summary>
        private void PrintDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                #region Print Welcome
                string fontName = "Tahoma";
                float fontSize = 10;

                int rowSpace = 20;

                int startY = 50;  // Top position
                // Position of the page label near the bottom right of the page.
                int pageLabelX = 740;
                int pageLabelY = 1110;

                linesPerPage = 0;

                StringFormat strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Far;

                Font printFont = new Font(fontName, fontSize);

                Pen blackPen = new Pen(Brushes.Blue, 2);
                // The title row uses the x-position of column 3.
                e.Graphics.DrawString(col0Header, printFont, Brushes.Black, colX3, (startY + (rowSpace * linesPerPage)));
                linesPerPage++;

                e.Graphics.DrawLine(blackPen, 20, (startY + (rowSpace * linesPerPage)), 800, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col1Header, printFont, Brushes.Black, colX1, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col2Header, printFont, Brushes.Black, colX2, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col3Header, printFont, Brushes.Black, colX3, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col4Header, printFont, Brushes.Black, colX4, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col5Header, printFont, Brushes.Black, colX5, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col6Header, printFont, Brushes.Black, colX6, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col7Header, printFont, Brushes.Black, colX7, (startY + (rowSpace * linesPerPage)));
                e.Graphics.DrawString(col8Header, printFont, Brushes.Black, colX8, (startY + (rowSpace * linesPerPage)));
                linesPerPage++;

                e.Graphics.DrawLine(blackPen, 20, (startY + (rowSpace * linesPerPage)), 800, (startY + (rowSpace * linesPerPage)));
                #endregion

                #region Lines
                // Columns 1, 2, 3, 5 and 6 are printed only when their value changes from the
                // previous line, so repeated values appear once per group. These are locals, so
                // each new page prints them again on its first line.
                string prevO1 = "";
                string prevO2 = "";
                string prevO3 = "";
                string prevO5 = "";
                string prevO6 = "";

                foreach (var line in linierList)
                {
                    if (prevO1 != line.Output1)
                    {
                        e.Graphics.DrawString(line.Output1, printFont, Brushes.Black, colX1, (startY + (rowSpace * linesPerPage)));
                        prevO1 = line.Output1;
                    }

                    if (prevO2 != line.Output2)
                    {
                        e.Graphics.DrawString(line.Output2, printFont, Brushes.Black, colX2, (startY + (rowSpace * linesPerPage)));
                        prevO2 = line.Output2;
                    }

                    if (prevO3 != line.Output3)
                    {
                        e.Graphics.DrawString(line.Output3, printFont, Brushes.Black, colX3, (startY + (rowSpace * linesPerPage)));
                        prevO3 = line.Output3;
                    }

                    // Columns 4, 7 and 8 are printed on every line regardless of repeats.
                    e.Graphics.DrawString(line.Output4, printFont, Brushes.Black, colX4, (startY + (rowSpace * linesPerPage)));

                    if (prevO5 != line.Output5)
                    {
                        e.Graphics.DrawString(line.Output5, printFont, Brushes.Black, colX5, (startY + (rowSpace * linesPerPage)));
                        prevO5 = line.Output5;
                    }

                    if (prevO6 != line.Output6)
                    {
                        e.Graphics.DrawString(line.Output6, printFont, Brushes.Black, colX6, (startY + (rowSpace * linesPerPage)));
                        prevO6 = line.Output6;
                    }

                    e.Graphics.DrawString(line.Output7, printFont, Brushes.Black, colX7, (startY + (rowSpace * linesPerPage)));
                    e.Graphics.DrawString(line.Output8, printFont, Brushes.Black, colX8, (startY + (rowSpace * linesPerPage)));


                    linesPerPage++;

                    // 50 rows minus the title and header rows leaves 48 data lines on a full page.
                    if (linesPerPage == maxLinesPerPager)
                    {
                        break;
                    }
                }

                // linesPerPage counts the two heading rows as well, so subtracting 2 gives the
                // number of data lines drawn; for example, a last page with 4 lines has
                // linesPerPage 6 and removes 4.
                linierList.RemoveRange(0, linesPerPage - 2);  //De 2 første linjer skal lige tilbage i listen
                linesPerPage = 0;

                //Pages
                if (pageAntal > 0)
                {
                    pageNumber++;
                    // The "n(total)" label is drawn on every page of a multi-page job and left out
                    // when the job has only one page.
                    if ((pageNumber == 1 && pageAntal > 1) || (pageNumber > 1))
                    {
                        e.Graphics.DrawString(pageNumber.ToString() + "(" + totalPages.ToString() + ")", printFont, Brushes.Black, pageLabelX, pageLabelY);
                    }
                     
                }
                #endregion

                pageAntal--;

                // HasMorePages is set only while pages remain; when it is left false, the print
                // job ends after this page.
                if (pageAntal > 0)
                    e.HasMorePages = true;

                // Resets the counters after the last page so the next job starts at page 1.
                if (pageAntal == 0)
                {
                    pageNumber = 0;
                    totalPages = 0;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ExportOrderOrInvoice(cbInvoiceOROrder.SelectedIndex + 1, tbInput.Text);
        }
        private void BtnExport2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ExportOrderOrInvoice2(cbInvoiceOROrder.SelectedIndex + 1, tbInput.Text);
        }

        /// <summary>
        /// Asks for a folder, runs SpExportCSV, and writes three columns per row to
        /// "&lt;folder&gt;\&lt;input&gt;.csv" with ";" between fields. An empty result shows m6 and
        /// writes no file; any exception is shown in a message box.
        /// </summary>
        private void ExportOrderOrInvoice(int valg, string input)
        {
            try
            {
                string path = "";

                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                dialog.ShowDialog();

                // The input text becomes the file name as-is; the path is built before the cancel
                // check but is not used when no folder was chosen.
                path = dialog.SelectedPath + "\\" + input + ".csv";

                // A cancelled dialog leaves SelectedPath empty, which ends the export with message
                // m4 before any database call.
                if (string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    System.Windows.MessageBox.Show(messageName["m4"]);
                    return;
                }

                using (SqlConnection conn = new SqlConnection(ConnStr))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("dbo.SpExportCSV", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("@Valg", valg));
                        cmd.Parameters.Add(new SqlParameter("@Input", input));

                        cmd.CommandTimeout = 120;

                        SqlDataReader dr = null;
                        dr = cmd.ExecuteReader();

                        linierList.Clear();

                        while (dr.Read())
                        {
                            // Every '.' in the third value becomes ',' so decimals use a comma;
                            // for example, "12.50" is written as "12,50".
                            linierList.Add(new BestillingClass
                            {
                                Output1 = dr["Output1"].ToString(),
                                Output2 = dr["Output2"].ToString(),
                                Output3 = dr["Output3"].ToString().Replace('.', ',')
                            });
                        }
                    }
                }

                if (linierList.Count() > 0)
                {
                    var seperator = ";";
                    StringBuilder sb = new StringBuilder();

                    foreach (BestillingClass line in linierList)
                    {
                        sb.AppendLine(line.Output1 + seperator + line.Output2 + seperator + line.Output3);
                    }

                    // WriteAllText replaces an existing file with the same name without asking.
                    File.WriteAllText(path, sb.ToString());

                    System.Windows.MessageBox.Show(messageName["m5"] + path);
                }
                else
                {
                    System.Windows.MessageBox.Show(messageName["m6"]);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Works the same way as ExportOrderOrInvoice, but calls SpExportCSV2 and writes five
        /// columns, turning decimal points into commas in columns 3 to 5.
        /// </summary>
        private void ExportOrderOrInvoice2(int valg, string input)
        {
            try
            {
                string path = "";

                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                dialog.ShowDialog();

                path = dialog.SelectedPath + "\\" + input + ".csv";

                if (string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    System.Windows.MessageBox.Show(messageName["m4"]);
                    return;
                }

                using (SqlConnection conn = new SqlConnection(ConnStr))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("dbo.SpExportCSV2", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter("@Valg", valg));
                        cmd.Parameters.Add(new SqlParameter("@Input", input));

                        cmd.CommandTimeout = 120;

                        SqlDataReader dr = null;
                        dr = cmd.ExecuteReader();

                        linierList.Clear();

                        while (dr.Read())
                        {
                            linierList.Add(new BestillingClass
                            {
                                Output1 = dr["Output1"].ToString(),
                                Output2 = dr["Output2"].ToString(),
                                Output3 = dr["Output3"].ToString().Replace('.', ','),
                                Output4 = dr["Output4"].ToString().Replace('.', ','),
                                Output5 = dr["Output5"].ToString().Replace('.', ',')
                            });
                        }
                    }
                }

                if (linierList.Count() > 0)
                {
                    var seperator = ";";
                    StringBuilder sb = new StringBuilder();

                    foreach (BestillingClass line in linierList)
                    {
                        sb.AppendLine(line.Output1 + seperator + line.Output2 + seperator + line.Output3 + seperator + line.Output4 + seperator + line.Output5);
                    }

                    File.WriteAllText(path, sb.ToString());

                    System.Windows.MessageBox.Show(messageName["m5"] + path);
                }
                else
                {
                    System.Windows.MessageBox.Show(messageName["m6"]);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void BtMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Ctrl+L opens the language window for this page; the check reads the live Ctrl state, so
        /// either Ctrl key works together with L.
        /// </summary>
        private void Grid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))  // Ctrl + L
            {
                if (e.Key == Key.L)
                {
                    var userLanguage = new LanguageView("Bestilling", this.GetType().Name);
                    userLanguage.Show();
                }
            }
        }
        #endregion

        #region Import Events
        /// <summary>
        /// Requires a customer name (otherwise shows m10), then lets the user pick a CSV file. It
        /// first calls SpImportOrder with Valg 1, passing Add (0) and the user id, and then calls
        /// it with Valg 2 once per file line, using that line's first two ";"-separated fields. It
        /// shows m9 when the whole file has been processed.
        /// </summary>
        private void BtnImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (tbCustomerName.Text != "")
            {
                int Add = 0;

                OpenFileDialog dlg = new OpenFileDialog
                {
                    Filter = "csv files (*.csv)| *.csv"
                };

                dlg.ShowDialog();

                try
                {
                    // A cancelled file dialog leaves FileName empty, so the import stops before
                    // any database call.
                    if (string.IsNullOrEmpty(dlg.FileName))
                    {
                        return;
                    }

                    using (SqlConnection conn = new SqlConnection(ConnStr))
                    {
                        conn.Open();

                        // The Valg 1 call runs before the file is read, so it has already happened
                        // even if reading the file fails later.
                        using (SqlCommand cmd = new SqlCommand("dbo.SpImportOrder", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.Add(new SqlParameter("@Valg", 1));
                            cmd.Parameters.Add(new SqlParameter("@Input1", Add));
                            cmd.Parameters.Add(new SqlParameter("@Input2", GlobalInfo.UserId));

                            cmd.CommandTimeout = 120;

                            cmd.ExecuteReader();
                        }
                        conn.Close();
                    }

                    StreamReader str = new StreamReader(File.OpenRead(dlg.FileName));
                    while (!str.EndOfStream)
                    {
                        // A line without a ";" has no words[1], so it throws; the catch shows the
                        // error and the lines after it are not imported.
                        string[] words = str.ReadLine().Split(';');

                        // Lines with an empty first field, such as blank lines, are skipped.
                        if (words[0] != "")
                        {
                            using (SqlConnection conn = new SqlConnection(ConnStr))
                            {
                                conn.Open();

                                using (SqlCommand cmd = new SqlCommand("dbo.SpImportOrder", conn))
                                {
                                    cmd.CommandType = CommandType.StoredProcedure;

                                    cmd.Parameters.Add(new SqlParameter("@Valg", 2));
                                    cmd.Parameters.Add(new SqlParameter("@Input1", words[0]));
                                    cmd.Parameters.Add(new SqlParameter("@Input2", words[1]));

                                    cmd.CommandTimeout = 120;

                                    SqlDataReader dr = null;
                                    dr = cmd.ExecuteReader();

                                    while (dr.Read())
                                    {
                                        // A returned Add value of "0" means the procedure reports
                                        // the line's first field as not added; message m7 + value
                                        // + m8 is shown and the import continues.
                                        if (dr["Add"].ToString() == "0")
                                        {
                                            System.Windows.MessageBox.Show(messageName["m7"] + words[0] + messageName["m8"]);
                                        }
                                    }
                                }
                                conn.Close();
                            }
                        }
                    }
                    str.Close();

                    System.Windows.MessageBox.Show(messageName["m9"]);
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(messageName["m10"]);
            }
        }
        #endregion

        #region Print Logo

        /// <summary>
        /// Decodes the first frame of an image stream, scales it to exactly width×height pixels at
        /// 96 DPI with low-quality scaling, and returns it PNG-encoded in a new stream. Because it
        /// has just been written, the returned stream is positioned at its end, so a reader must
        /// rewind it first.
        /// </summary>
        public static MemoryStream LowPng(System.IO.MemoryStream original, int width, int height)
        {
            return GetPngStream(GetBitmapFrame(original, width, height, BitmapScalingMode.LowQuality));
        }

        /// <summary>
        /// Draws the frame into a width×height DrawingVisual using the given scaling mode and
        /// renders that into a 96 DPI bitmap.
        /// </summary>
        private static BitmapFrame Resize(BitmapFrame photo, int width, int height, BitmapScalingMode scalingMode)
        {
            DrawingGroup dGroup = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(dGroup, scalingMode);
            dGroup.Children.Add(new ImageDrawing(photo, new System.Windows.Rect(0, 0, width, height)));

            DrawingVisual dVisual = new DrawingVisual();
            DrawingContext dContext = dVisual.RenderOpen();
            dContext.DrawDrawing(dGroup);

            var result = new RenderTargetBitmap(
                width,
                height,
                96,
                96,
                System.Windows.Media.PixelFormats.Default);

            // The drawing context must be closed before Render, because the visual's content is
            // committed only on Close.
            dContext.Close();
            result.Render(dVisual);

            BitmapFrame bitmapFrame = BitmapFrame.Create(result);

            return bitmapFrame;
        }

        /// <summary>
        /// Encodes one frame as PNG into a new MemoryStream, which is not rewound.
        /// </summary>
        private static MemoryStream GetPngStream(BitmapFrame photo)
        {
            var result = new System.IO.MemoryStream();

            PngBitmapEncoder p = new PngBitmapEncoder()
            {
                Frames = { photo }
            };
            p.Save(result);

            return result;
        }

        /// <summary>
        /// Only the first frame of the source is used. The scale factors combine the wanted pixel
        /// size with a DPI correction, because source.Width and source.Height are in 96-DPI units
        /// rather than pixels.
        /// </summary>
        private static BitmapFrame GetBitmapFrame(MemoryStream original, int width, int height, BitmapScalingMode mode)
        {
            MemoryStream input = original;
            TransformedBitmap tb = new TransformedBitmap();

            BitmapDecoder srcDecoder = BitmapDecoder.Create(input, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            BitmapSource source = srcDecoder.Frames[0];

            double dpiScaleX = 96.0 / source.DpiX;
            double dpiScaleY = 96.0 / source.DpiY;
            tb.BeginInit();

            // Example: a 300×150 pixel image at 300 DPI has a Width of 96 units. For width 200,
            // the scale is (200 / 96) × (96 / 300) ≈ 0.667, which gives 300 × 0.667 = 200 pixels.
            tb.Transform = new ScaleTransform((width / source.Width) * dpiScaleX,
                (height / source.Height) * dpiScaleY);

            tb.Source = source;
            tb.EndInit();

            BitmapFrame bitmapFrame = BitmapFrame.Create(tb);
            // The second pass through Resize fixes the output at exactly width×height at 96 DPI.
            return Resize(bitmapFrame, width, height, mode);
        }
        #endregion

        #region StregKode

        /// <summary>
        /// Enter in the item-number box moves to the quantity box and selects its text, so typing
        /// replaces the old quantity.
        /// </summary>
        private void TbVarenr_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    tbAntal.Focus();
                    tbAntal.SelectAll();
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Adds one row built from the field line and the quantity box to ItemsQtyList. An item
        /// whose Id is already in the list is not added again; instead focus returns to the
        /// item-number box with its text selected. Exceptions are swallowed, so a failed add leaves
        /// the inputs as they were.
        /// </summary>
        private void AddItem()
        {
            try
            {
                if (!string.IsNullOrEmpty(tbAntal.Text) && line != null)
                {
                    #region StregKode

                    var item = new ItemModel();

                    // The quantity text is parsed through TryParse.ReturnIntFromText rather than
                    // int.Parse.
                    item.Quantity = TryParse.ReturnIntFromText(tbAntal.Text);
                    item.Beskrivelse = line.Beskrivelse;
                    item.Stregkode = line.ItemNumber.ToString() ?? "";
                    item.Id = line.Id;

                    if (ItemsQtyList.Where(x => x.Id == line.Id).Count() == 0)
                    {
                        ItemsQtyList.Add(item);

                        tbAntal.Text = "";
                        tbVarenr.Text = "";

                        line = null;

                        tbVarenr.Focus();

                        // Enabling Udfør here is the only way it becomes clickable again after a
                        // send, because the send disables it.
                        ButtonUdfore.IsEnabled = true;
                    }
                    else
                    {
                        tbVarenr.Focus();
                        tbVarenr.SelectAll();
                    }

                    #endregion
                }
            }
            catch (System.Exception)
            {

            }
        }

        private void TbAntal_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                AddItem();
            }
        }

        private void ButtonIndseat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddItem();
        }

        /// <summary>
        /// Sends every entered row to SpUpdateAllItemsInVarelager with Valg 2 on a worker thread,
        /// so the UI stays responsive, and then removes the sent rows on the UI thread. The button is
        /// disabled before the thread starts, which blocks a second send of the same list; a failed
        /// send is shown and enables it again.
        /// </summary>
        private void ButtonUdfore_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ItemsQtyList.Count > 0)
            {
                try
                {
                    tbVarenr.Focus();

                    ButtonUdfore.IsEnabled = false;
                    // Read on the UI thread: only these rows are sent, and only they are removed after.
                    var sent = ItemsQtyList.ToList();

                    new Thread(() =>
                    {
                        try
                        {
                            // The list is converted to a DataTable so it can be passed as one
                            // table-valued parameter.
                            DataTable PriceChangeInput = GlobalInfo.ToDataTable(sent);

                            #region SqlConstrUpdate
                            using (SqlConnection sqlConn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString1"].ConnectionString))
                            {
                                sqlConn.Open();

                                SqlCommand sqlComm = new SqlCommand("dbo.SpUpdateAllItemsInVarelager", sqlConn);

                                sqlComm.CommandType = CommandType.StoredProcedure;

                                sqlComm.Parameters.AddWithValue("@Valg", 2);
                                // Structured marks the DataTable as a table-valued parameter, so all
                                // rows travel in a single call.
                                sqlComm.Parameters.AddWithValue("@List", PriceChangeInput).SqlDbType = System.Data.SqlDbType.Structured;

                                // Allows up to 1200 seconds for the whole list to be processed.
                                sqlComm.CommandTimeout = 1200;
                                sqlComm.ExecuteNonQuery();

                                sqlConn.Close();
                            }
                            #endregion

                            // ItemsQtyList is bound to listViewItems, so the sent rows are removed
                            // through the Dispatcher on the UI thread rather than from the worker.
                            Dispatcher.Invoke(new ThreadStart(() =>
                            {                          
                                foreach (var item in sent) ItemsQtyList.Remove(item);
                            }));
                        }
                        catch (System.Exception ex)
                        {
                            // Thrown on the worker, so the catch around the thread never sees it.
                            Dispatcher.Invoke(() =>
                            {
                                System.Windows.MessageBox.Show(ex.Message);
                                ButtonUdfore.IsEnabled = true;
                            });
                        }
                    }).Start();
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);

                    ButtonUdfore.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes in the combo box or list boxes
        /// inside the tabs also reach this handler. Whenever the Bestillingsliste tab is selected,
        /// its list's DataContext is set to null, which empties the list bound through "{Binding}".
        /// </summary>
        private void TabControBestillingsliste_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Bestillingsliste.IsSelected)
                {
                    listViewBestillingList.DataContext = null;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Søg kunde, antal linier og antal items
        /// <summary>
        /// The search list box is handed to gf together with the typed text and the customer name
        /// list, and the returned list box replaces the field.
        /// </summary>
        private void TbInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            listboxSearch = gf.TxtBox_TextChanged(listboxSearch, tbInput.Text, GlobalInfo.CustomerNameList);
        }

        /// <summary>
        /// Items are text of the form "value|…". Enter copies the part before the first '|' into
        /// the input box and closes the list; Escape closes the list without copying.
        /// </summary>
        private void ListboxSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.OriginalSource is ListBoxItem)
                {
                    var listboxIndex = (e.OriginalSource as ListBoxItem).Content as string;
                    var newArray = listboxIndex.Split('|');

                    if (e.Key == Key.Return)
                    {
                        // Setting Text raises TbInput_TextChanged again, which passes the chosen
                        // text back into the search.
                        tbInput.Text = newArray[0];

                        listboxSearch.Visibility = Visibility.Hidden;
                        listboxSearch.ItemsSource = null;

                        tbInput.Focus();
                    }
                    if (e.Key == Key.Escape)
                    {
                        listboxSearch.Visibility = Visibility.Hidden;
                        listboxSearch.ItemsSource = null;

                        tbInput.Focus();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Key handling for the input box is passed to gf, and the list box it returns replaces the
        /// field.
        /// </summary>
        private void TbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            listboxSearch = gf.TxtBox_PreviewKeyDown(sender, e, listboxSearch);
        }
        #endregion


        #region Hent online ordre
        private void BtnGetOrders_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PrintClicked(object sender, RoutedEventArgs e) {
        }

        private void ExportClicked(object sender, RoutedEventArgs e) {
        }
        /// <summary>
        /// Selects an order's data item when its list row gets focus; a cast failure is swallowed,
        /// as in Item_GotFocus.
        /// </summary>
        private void Order_GotFocus(Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ListViewItem lvi = (ListViewItem)sender;

                listViewOrders.SelectedItem = lvi.DataContext;
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
    
    }
}
