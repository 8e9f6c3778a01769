/*
 * Sends raw printer language (ZPL for the Zebra label printer) to the label printer of this computer
 * (ComputerModel.LabelPrinter) through RawPrinterHelper.SendBytesToPrinter, as one RAW document. The
 * ZPL is sent as UTF-8, which the labels select with ^CI28. Failures throw, so callers can show them.
 */
using System;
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
            string printerName = GlobalInfo.CompanyInfo?.Computer?.LabelPrinter;
            byte[] bytes = Encoding.UTF8.GetBytes(zpl ?? string.Empty);
            IntPtr pBytes = Marshal.AllocCoTaskMem(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, pBytes, bytes.Length);
                if (!RawPrinterHelper.SendBytesToPrinter(printerName, pBytes, bytes.Length))
                    throw new InvalidOperationException("The label could not be sent to the printer '" + printerName + "'.");
            }
            finally
            {
                Marshal.FreeCoTaskMem(pBytes);
            }
        }
    }
}
