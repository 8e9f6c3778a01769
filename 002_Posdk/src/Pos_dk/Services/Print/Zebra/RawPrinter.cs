/*
 * Sends raw printer language (ZPL for the Zebra label printer) to a named Windows printer through
 * the spooler (winspool, the P/Invoke declarations of RawPrinterHelper), as one RAW document.
 * SendZpl uses the label printer of this computer (ComputerModel.LabelPrinter); the ZPL is sent as
 * UTF-8, which the labels select with ^CI28. Failures throw, so callers can show them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Pos_dk.Helper;

namespace Pos_dk.Services.Print.Zebra
{
    public static class RawPrinter
    {
        /// <summary>Sends <paramref name="zpl"/> to the label printer of this computer.</summary>
        public static void SendZpl(string zpl)
        {
            SendBytes(GlobalInfo.CompanyInfo?.Computer?.LabelPrinter, Encoding.UTF8.GetBytes(zpl ?? string.Empty));
        }

        /// <summary>Writes <paramref name="bytes"/> unchanged to the printer <paramref name="printerName"/>.</summary>
        public static void SendBytes(string printerName, byte[] bytes)
        {
            if (!RawPrinterHelper.OpenPrinter(printerName.Normalize(), out IntPtr hPrinter, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Printer '" + printerName + "' could not be opened.");

            IntPtr pBytes = Marshal.AllocCoTaskMem(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, pBytes, bytes.Length);

                var doc = new RawPrinterHelper.DOCINFOA
                {
                    pDocName = "Label",
                    pDataType = "RAW"
                };
                if (!RawPrinterHelper.StartDocPrinter(hPrinter, 1, doc))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "The print job could not be started on '" + printerName + "'.");

                try
                {
                    if (!RawPrinterHelper.StartPagePrinter(hPrinter))
                        throw new Win32Exception(Marshal.GetLastWin32Error(), "The page could not be started on '" + printerName + "'.");

                    bool written = RawPrinterHelper.WritePrinter(hPrinter, pBytes, bytes.Length, out int dwWritten);
                    int error = Marshal.GetLastWin32Error();
                    RawPrinterHelper.EndPagePrinter(hPrinter);

                    if (!written || dwWritten != bytes.Length)
                        throw new Win32Exception(error, "Only " + dwWritten + " of " + bytes.Length + " bytes were sent to '" + printerName + "'.");
                }
                finally
                {
                    RawPrinterHelper.EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pBytes);
                RawPrinterHelper.ClosePrinter(hPrinter);
            }
        }
    }
}
