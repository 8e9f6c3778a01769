using Pos_dk.Models;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Pos_dk.Helper
{
    public class ReportingPrintString
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);
        int linesPerPage = 0, pageAntal = 0, pageNumber, totalPages;
        private int maxLinesPerPager = 48;
        PrintDocument printDocument = new PrintDocument();
        int colX1, colX2, colX3, colX4, colX5, colX6, colX7, colX8, colX9, colX10;
        string col1Header = "", col2Header = "", col3Header = "", col4Header = "", col5Header = "", col6Header = "", col7Header = "", col8Header = "", col9Header = "", col10Header = "", customerName = "";
        List<ReportStringModel> _list;

        public ReportingPrintString() 
        {
            printDocument.PrintPage += new PrintPageEventHandler(PrintA4Rapportering_PrintPage);
        }

        public void PrintA4RapporteringSizeAndTitle(string name, List<ReportStringModel> list)
        {
            try
            {
                customerName = name;
                _list = list;
                foreach (var item in list)
                {
                    colX1 = TryParse.ReturnIntFromText(item.size1);
                    colX2 = TryParse.ReturnIntFromText(item.size2);
                    colX3 = TryParse.ReturnIntFromText(item.size3);
                    colX4 = TryParse.ReturnIntFromText(item.size4);
                    colX5 = TryParse.ReturnIntFromText(item.size5);
                    colX6 = TryParse.ReturnIntFromText(item.size6);
                    colX7 = TryParse.ReturnIntFromText(item.size7);
                    colX8 = TryParse.ReturnIntFromText(item.size8);
                    colX9 = TryParse.ReturnIntFromText(item.size9);
                    colX10 = TryParse.ReturnIntFromText(item.size10);
                    col1Header = item.title1;
                    col2Header = item.title2;
                    col3Header = item.title3;
                    col4Header = item.title4;
                    col5Header = item.title5;
                    col6Header = item.title6;
                    col7Header = item.title7;
                    col8Header = item.title8;
                    col9Header = item.title9;
                    col10Header = item.title10;
                    break;
                }

                PrinterSettings settings = new PrinterSettings();
                if (settings.PrinterName != GlobalInfo.CompanyInfo.PrinterNameA4)
                {
                    SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameA4);
                }
                int itemsPerPage = maxLinesPerPager - 2;
                pageAntal = Math.Max(1, (list.Count() + itemsPerPage - 1) / itemsPerPage);
                totalPages = pageAntal;
                printDocument.DocumentName = "Print";   
                printDocument.Print();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintA4RapporteringSizeAndTitle", "ReportingPrintString", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void PrintA4Rapportering_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                string fontName = "Times New Roman";
                float fontSize = 10;
                int yPos = 50;
                int lineHigth = 20;
                int footerX = 740, footerY = 1110;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Far;

                Font printFont = new Font(fontName, fontSize);
                Pen blackPen = new Pen(Brushes.Blue, 1);

                e.Graphics.DrawString(GlobalInfo.CompanyInfo.Navn + " " + "CVRnr:" + GlobalInfo.CompanyInfo.CVR, printFont, Brushes.Black, colX1, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(customerName, printFont, Brushes.Black, colX5, yPos + (lineHigth * linesPerPage));

                linesPerPage++;

                //Print title
                e.Graphics.DrawString(col1Header, printFont, Brushes.Black, colX1, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col2Header, printFont, Brushes.Black, colX2, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col3Header, printFont, Brushes.Black, colX3, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col4Header, printFont, Brushes.Black, colX4, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col5Header, printFont, Brushes.Black, colX5, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col6Header, printFont, Brushes.Black, colX6, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col7Header, printFont, Brushes.Black, colX7, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col8Header, printFont, Brushes.Black, colX8, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col9Header, printFont, Brushes.Black, colX9, yPos + (lineHigth * linesPerPage));
                e.Graphics.DrawString(col10Header, printFont, Brushes.Black, colX10, yPos + (lineHigth * linesPerPage));
                linesPerPage++;
                e.Graphics.DrawLine(blackPen, 20, yPos + (lineHigth * linesPerPage), 800, yPos + (lineHigth * linesPerPage));
                foreach (var item in _list)
                {
                    string itemOutput = item.Output2.Length > 10 ? item.Output2.Substring(0, 10) : item.Output2;

                    e.Graphics.DrawString(item.Output1, printFont, Brushes.Black, colX1, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(itemOutput, printFont, Brushes.Black, colX2, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output3, printFont, Brushes.Black, colX3, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output4 ?? "", printFont, Brushes.Black, colX4, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output5 ?? "", printFont, Brushes.Black, colX5, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output6 ?? "", printFont, Brushes.Black, colX6, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output7 ?? "", printFont, Brushes.Black, colX7, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output8 ?? "", printFont, Brushes.Black, colX8, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output9 ?? "", printFont, Brushes.Black, colX9, yPos + (lineHigth * linesPerPage));
                    e.Graphics.DrawString(item.Output10 ?? "", printFont, Brushes.Black, colX10, yPos + (lineHigth * linesPerPage));

                    linesPerPage++;
                    // here we enerate number of lines and end processing if reach the page number
                    if (linesPerPage == maxLinesPerPager)
                    {
                        break;
                    }
                }
                _list.RemoveRange(0, linesPerPage - 2);
                linesPerPage = 0;

                if (pageAntal > 0)
                {
                    pageNumber++;
                    if ((pageNumber == 1 && pageAntal > 1) || (pageNumber > 1))
                    {
                        e.Graphics.DrawString(pageNumber.ToString() + "(" + totalPages.ToString() + ")", printFont, Brushes.Black, footerX, footerY);
                    }
                }
                pageAntal--;
                e.HasMorePages = (pageAntal > 0);
                if (pageAntal == 0)
                {
                    pageNumber = 0; totalPages = 0;
                }
                format.Dispose(); printFont.Dispose(); blackPen.Dispose();
            }
            catch (Exception ex)
            {
                linesPerPage = 0; pageAntal = 0; pageNumber = 0; totalPages = 0;
                e.HasMorePages = false;
                GlobalInfo.WriteLog("PrintA4Rapportering_PrintPage", "ReportingPrintString", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        public string PrintA4RapporteringSizeAndTitlePDF(string name, List<ReportStringModel> list)
        {
            try
            {
                int _footerX = 740, _footerY = 1090;
                int max = 52;
                string pdfFile = "";
                pageNumber = 0;
                totalPages = 0;
                _list = list;
                foreach (var item in list)
                {
                    colX1 = TryParse.ReturnIntFromText(item.size1);
                    colX2 = TryParse.ReturnIntFromText(item.size2);
                    colX3 = TryParse.ReturnIntFromText(item.size3);
                    colX4 = TryParse.ReturnIntFromText(item.size4);
                    colX5 = TryParse.ReturnIntFromText(item.size5);
                    colX6 = TryParse.ReturnIntFromText(item.size6);
                    colX7 = TryParse.ReturnIntFromText(item.size7);
                    colX8 = TryParse.ReturnIntFromText(item.size8);
                    colX9 = TryParse.ReturnIntFromText(item.size9);
                    colX10 = TryParse.ReturnIntFromText(item.size10);
                    col1Header = item.title1??"";
                    col2Header = item.title2 ?? "";
                    col3Header = item.title3 ?? "";
                    col4Header = item.title4 ?? "";
                    col5Header = item.title5 ?? "";
                    col6Header = item.title6 ?? "";
                    col7Header = item.title7 ?? "";
                    col8Header = item.title8 ?? "";
                    col9Header = item.title9 ?? "";
                    col10Header = item.title10 ?? "";
                    break;
                }

                int itemsPerPage = max - 2;
                pageAntal = Math.Max(1, (list.Count() + itemsPerPage - 1) / itemsPerPage);
                totalPages = pageAntal;

                using (PdfSharp.Pdf.PdfDocument pdf1 = new PdfSharp.Pdf.PdfDocument())
                {
                    while (pageAntal > 0)
                    {
                        PdfSharp.Pdf.PdfPage page1 = pdf1.AddPage();
                        page1.Width = 827;
                        page1.Height = 1169;

                        PdfSharp.Drawing.XGraphics gfx1 = PdfSharp.Drawing.XGraphics.FromPdfPage(page1);

                        string fontName = "Times New Roman";
                        float fontSize = 10;
                        int yPos = 50;
                        int lineHigth = 20;

                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Far;

                        PdfSharp.Drawing.XFont printFont1 = new PdfSharp.Drawing.XFont(fontName, fontSize);
                        PdfSharp.Drawing.XPen pen1 = new PdfSharp.Drawing.XPen(PdfSharp.Drawing.XColor.FromArgb(0, 0, 0), 1);
                        gfx1.DrawString(GlobalInfo.CompanyInfo.Navn + " " + GlobalInfo.CompanyInfo.CVR, printFont1, PdfSharp.Drawing.XBrushes.Black, colX1, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(name, printFont1, PdfSharp.Drawing.XBrushes.Black, colX5, yPos + (lineHigth * linesPerPage));

                        linesPerPage++;
                        gfx1.DrawLine(pen1, 20, yPos + (lineHigth * linesPerPage) +5, 800, yPos + (lineHigth * linesPerPage) + 5);

                        //Print title
                        gfx1.DrawString(col1Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX1, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col2Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX2, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col3Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX3, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col4Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX4, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col5Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX5, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col6Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX6, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col7Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX7, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col8Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX8, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col9Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX9, yPos + (lineHigth * linesPerPage));
                        gfx1.DrawString(col10Header, printFont1, PdfSharp.Drawing.XBrushes.Black, colX10, yPos + (lineHigth * linesPerPage));

                        linesPerPage++;

                        foreach (var item1 in _list)
                        {
                            string itemOutput = item1.Output2.Length > 10 ? item1.Output2.Substring(0, 10) : item1.Output2;
                            gfx1.DrawString(item1.Output1, printFont1, PdfSharp.Drawing.XBrushes.Black, colX1, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(itemOutput, printFont1, PdfSharp.Drawing.XBrushes.Black, colX2, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output3 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX3, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output4 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX4, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output5 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX5, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output6 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX6, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output7 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX7, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output8 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX8, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output9 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX9, yPos + (lineHigth * linesPerPage));
                            gfx1.DrawString(item1.Output10 ?? "", printFont1, PdfSharp.Drawing.XBrushes.Black, colX10, yPos + (lineHigth * linesPerPage));

                            linesPerPage++;

                            // here we enerate number of lines and end processing if reach the page number
                            if (linesPerPage == max)
                            {
                                break;
                            }
                        }
                        int itemRemove = Math.Min(linesPerPage - 2, _list.Count);
                        _list.RemoveRange(0, itemRemove);
                        linesPerPage = 0;

                        if (pageAntal > 0)
                        {
                            pageNumber++;
                            if ((pageNumber == 1 && pageAntal > 1) || (pageNumber > 1))
                            {
                                gfx1.DrawString(pageNumber.ToString() + "(" + totalPages.ToString() + ")", printFont1, PdfSharp.Drawing.XBrushes.Black, _footerX, _footerY);
                            }
                        }

                        pageAntal--;
                        if (pageAntal == 0)
                        {
                            pdfFile = GlobalInfo.EvmeBexPdfPath +  "data.pdf";
                            pdf1.Save(pdfFile);
                            pageNumber = 0;
                            totalPages = 0;
                        }
                    }
                }
                return pdfFile;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintA4RapporteringSizeAndTitle", "ReportingPrintString", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            return "";
        }

    }

}
