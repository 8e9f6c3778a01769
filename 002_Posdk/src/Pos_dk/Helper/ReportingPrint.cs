/*
 * Prints a list of report rows as an A4 document with up to eight columns. Their x positions and
 * header titles come from the first row. The print call sets the A4 printer as the Windows default
 * if it is not already, works out the page count, and starts printing. Each PrintPage event draws
 * one header line plus up to 49 data rows. It then removes those rows from the list and decides
 * whether another page follows. The paging counters are fields shared by both methods; they reset
 * once the last page is printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Pos_dk.View;

namespace Pos_dk.Helper
{
    public class ReportingPrint
    {
        /// <summary>
        /// Rows per page including the header row, so each page holds 49 data rows.
        /// </summary>
        int maxLinesPerPager = 50;
        /// <summary>
        /// Row index on the current page. It sets the y position as 50 + 20 × row and goes back to
        /// 0 after each page.
        /// </summary>
        int linesPerPage = 0;
        /// <summary>
        /// Pages still to print. The print handler lowers it once per page.
        /// </summary>
        int pageAntal = 0;
        int pageNumber = 0;
        int totalPages = 0;

        /// <summary>
        /// X positions for the eight columns. They are read from the first row's size fields, and
        /// text that is not a number gives 0.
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
        /// Holds the caller's list itself, not a copy, so the print handler's RemoveRange empties
        /// the caller's list as pages print.
        /// </summary>
        List<InvoiceHeader> _list;
        PrintDocument printDocument = new System.Drawing.Printing.PrintDocument();

        string col1Header = "";
        string col2Header = "";
        string col3Header = "";
        string col4Header = "";
        string col5Header = "";
        string col6Header = "";
        string col7Header = "";
        string col8Header = "";
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);


        /// <summary>
        /// Attaches the page handler once, so every Print call on printDocument goes through it.
        /// </summary>
        public ReportingPrint()
        {
            
            printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintA4Rapportering_PrintPage);

        }

        /// <summary>
        /// Stores the list, reads the layout from the first row, makes the A4 printer the default,
        /// and starts printing. An empty list keeps the column layout from the previous call.
        /// </summary>
        public void PrintA4RapporteringSizeAndTitle(string name, List<InvoiceHeader> list)
        {
            try
            {
                _list = list;
                foreach(var item in list)
                {
                    colX1 = TryParse.ReturnIntFromText(item.size1);
                    colX2 = TryParse.ReturnIntFromText(item.size2);
                    colX3 = TryParse.ReturnIntFromText(item.size3);
                    colX4 = TryParse.ReturnIntFromText(item.size4);
                    colX5 = TryParse.ReturnIntFromText(item.size5);
                    colX6 = TryParse.ReturnIntFromText(item.size6);
                    colX7 = TryParse.ReturnIntFromText(item.size7);
                    colX8 = TryParse.ReturnIntFromText(item.size8);
                    col1Header = item.title1;
                    col2Header = item.title2;
                    col3Header = item.title3;
                    col4Header = item.title4;
                    col5Header = item.title5;
                    col6Header = item.title6;
                    col7Header = item.title7;
                    col8Header = item.title8;
                    break;
                }
                PrinterSettings ps = new PrinterSettings();
                string printerName = ps.PrinterName;
                if(printerName != GlobalInfo.CompanyInfo.PrinterNameA4)
                {
                    // Changes the Windows default printer and leaves it changed after printing.
                    SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameA4);
                }
                     

                int dataLinesPerPage = maxLinesPerPager - 1;
                // Ceiling division. For example, 100 rows give (100 + 48) / 49 = 3 pages. An empty
                // list gives 0, which is raised to 1 so one page with only the header still
                // prints.
                pageAntal = (list.Count() + dataLinesPerPage - 1) / dataLinesPerPage;
                if (pageAntal == 0) pageAntal = 1;
                totalPages = pageAntal;
                printDocument.DocumentName = name;
                printDocument.Print();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintA4RapporteringSizeAndTitle", "Error", ex.Message);
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, Pos_dk.View.MessageType.Error, Pos_dk.View.MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }
        }

        /// <summary>
        /// Draws one page: a blue rule at y = 50, the header row, a rule under it, then data rows
        /// until the page holds 50 rows or the list runs out.
        /// </summary>
        private void PrintA4Rapportering_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                string FONTNAME = "Times New Roman";
                float FONTSIZE = 10;
                int MARGIN = 20;
                int leftMargin = 50;
                int pagenumberX = 740;
                int pagenumberY = 1110;

                
                using StringFormat StFrmt = new StringFormat();
                StFrmt.Alignment = StringAlignment.Far;
                
                using Font f = new Font(FONTNAME, FONTSIZE);
                using Pen blue = new Pen(Brushes.Blue, 2);

                // Header linje
                e.Graphics.DrawLine(blue, 20, leftMargin, 800, leftMargin);
                // Header tekst
                e.Graphics.DrawString(col1Header, f, Brushes.Black, colX1, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col2Header, f, Brushes.Black, colX2, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col3Header, f, Brushes.Black, colX3, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col4Header, f, Brushes.Black, colX4, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col5Header, f, Brushes.Black, colX5, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col6Header, f, Brushes.Black, colX6, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col7Header, f, Brushes.Black, colX7, leftMargin + (MARGIN * linesPerPage));
                e.Graphics.DrawString(col8Header, f, Brushes.Black, colX8, leftMargin + (MARGIN * linesPerPage));
                // Næste linje
                linesPerPage++;
                // Footer linje
                e.Graphics.DrawLine(blue, 20, leftMargin + (MARGIN * linesPerPage), 800, leftMargin + (MARGIN * linesPerPage));

                foreach (var item in _list)
                {
                    e.Graphics.DrawString(item.Output1, f, Brushes.Black, colX1, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output2 == null ? "" : item.Output2, f, Brushes.Black, colX2, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output3, f, Brushes.Black, colX3, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output4 == null ? "" : item.Output4, f, Brushes.Black, colX4, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output5 == null ? "" : item.Output5, f, Brushes.Black, colX5, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output6 == null ? "" : item.Output6, f, Brushes.Black, colX6, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output7 == null ? "" : item.Output7, f, Brushes.Black, colX7, leftMargin + (MARGIN * linesPerPage));
                    e.Graphics.DrawString(item.Output8 == null ? "" : item.Output8, f, Brushes.Black, colX8, leftMargin + (MARGIN * linesPerPage));
                    linesPerPage++;
                    // The header used row 0, so this stops after 49 data rows.
                    if (linesPerPage == maxLinesPerPager)
                        break;
                }

                // linesPerPage - 1 is the number of data rows drawn, so only the printed rows are
                // removed. Example: 30 rows left gives 31 - 1 = 30, which empties the list.
                _list.RemoveRange(0, linesPerPage - 1);
                linesPerPage = 0;


                /// PAGE NUMBER
                if (pageAntal > 0)
                {
                    pageNumber++;
                    // A page number in the form "2(3)" is drawn at the bottom right, except when
                    // the whole report fits on one page.
                    if ((pageNumber == 1 && pageAntal > 1) || (pageNumber > 1))
                    {
                        e.Graphics.DrawString(pageNumber.ToString() + "(" + totalPages.ToString() + ")", f, Brushes.Black, pagenumberX, pagenumberY);
                    }
                }

                pageAntal--;
                // Setting HasMorePages makes the printing system raise this event again for the
                // next page.
                e.HasMorePages = (pageAntal > 0); // Hvis der er flere sider som skal printes
                // Reset
                if (pageAntal == 0)
                {
                    // Resets the counters so the next report starts numbering at 1.
                    pageNumber = 0;
                    totalPages = 0;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintA4Rapportering_PrintPage", "Error", ex.Message);
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, Pos_dk.View.MessageType.Error, Pos_dk.View.MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }

        }
    }
}
