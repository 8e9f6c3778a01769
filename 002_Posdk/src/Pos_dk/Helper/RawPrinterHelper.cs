/*
 * Sends raw bytes straight to a Windows printer through the winspool spooler, which passes RAW
 * data on unchanged. SendBytesToPrinter is the core path: it opens the printer, starts a document
 * and a page, writes one unmanaged buffer, then ends or closes each level it opened.
 * SendFileToPrinter and OpenCashDrawer copy their input into unmanaged memory and call it.
 * OpenCashDrawer runs that write on a pool thread, then either posts a message or records an
 * event, depending on the cash drawer port in GlobalInfo. GetStatus opens the printer named in
 * GlobalInfo itself, writes a fixed three-byte sequence and reports only to the console.
 */
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace Pos_dk.Helper
{
	public class RawPrinterHelper
	{
		/// <summary>
		/// Marshaled as a pointer to a sequential block of three ANSI string pointers, the layout
		/// StartDocPrinter reads when called with level 1, so the field order must stay as
		/// declared.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class DOCINFOA
		{
            [MarshalAs(UnmanagedType.LPStr)]
			public string pDocName;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DOC_INFO_1
		{
			public string pDocName;
			public string pOutputFile;
			public string pDatatype;
		}
		#region Open / Close Printer
		/// <summary>
		/// The A entry points are bound explicitly with ANSI strings, so printer and document names
		/// are converted to the system code page; the last argument points to printer defaults and
		/// every caller here passes zero.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out nint hPrinter, nint pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(nint hPrinter);
		#endregion
		#region Start / End Job Printer
		[DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(nint hPrinter, int level, [In][MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(nint hPrinter);
        #endregion

        #region Start / End Page Printer
        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(nint hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(nint hPrinter);
		#endregion

		#region Write To Printer
		/// <summary>
		/// pBytes must point to unmanaged memory holding at least dwCount bytes; dwWritten receives
		/// how many the spooler accepted.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(nint hPrinter, nint pBytes, int dwCount, out int dwWritten);
		#endregion

		#region PrintBytes To Raw Printer
		// Send an array of bytes to the printer. 
		public static bool SendBytesToPrinter(string szPrinterName,nint pBytes, int dwCount)
		{

			int dwWritten = 0;
			nint hPrinter= new IntPtr(0);
			DOCINFOA di = new DOCINFOA();
			bool bSuccess = false;

			// RAW makes the spooler hand the bytes to the printer unchanged, so the buffer must
			// already be in the printer's own command language.
			di.pDocName = "My C#.NET RAW Document";
			di.pDataType = "RAW";

			// Open the printer. 
			if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
			{
				// Start a document. 
				if (StartDocPrinter(hPrinter, 1, di))
				{

					// Start a page. 
					if (StartPagePrinter(hPrinter))
					{
						// Write your bytes. 
						bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
						EndPagePrinter(hPrinter);
					}
					EndDocPrinter(hPrinter);

				}
				ClosePrinter(hPrinter);
			}
			// If you did not succeed, GetLastError may give more information
			// about why not.
			if (bSuccess == false)
			{
				int dwError = Marshal.GetLastWin32Error();
			}
			return bSuccess;
		}


		#endregion

		#region SendFileToPrinter
		// When the function is given a file name, it opens the file and sends
		// the contents of the file to the printer.
		public static bool SendFileToPrinter(string szPrinterName, string szFileName)
		{
			// Open the file.
			using FileStream fs = new FileStream(szFileName, FileMode.Open, FileAccess.Read);
			// Create a BinaryReader on the file.
			using BinaryReader br = new BinaryReader(fs);
			Byte[] bytes = new Byte[fs.Length];
			bool bSuccess = false;
			// Unmanaged pointer.
			nint pUnmanagedBytes = new IntPtr(0);
			// Convert.ToInt32 throws OverflowException for files larger than int.MaxValue bytes; a
			// missing file already throws from the FileStream constructor.
			int nLength = Convert.ToInt32(fs.Length);
			// Read contents of the file into the array.
			bytes = br.ReadBytes(nLength);
			// Allocate some unmanaged memory for those bytes.
			pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
			// Copy the managed byte array into the unmanaged array.
			Marshal.Copy(bytes, 0, pUnmanagedBytes, nLength);
			// Send the unmanaged bytes to the printer.
			bSuccess = SendBytesToPrinter(szPrinterName, pUnmanagedBytes, nLength);
            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem(pUnmanagedBytes);
			return bSuccess;
		}
        public static async Task<bool> OpenCashDrawer(string szPrinterName, string szString)
        {
            try
            {
                bool sent = false;
                // The blocking spooler calls run on a thread pool thread; sent is written inside
                // the lambda and read after the await.
                await Task.Run(() =>
                {
                    IntPtr pBytes = IntPtr.Zero;
                    try
                    {
                        // The count is the character count. StringToCoTaskMemAnsi writes one byte
                        // per character for single-byte code page text, plus a terminating null
                        // that is not sent. A null string gives a zero pointer and a count of
                        // zero.
                        int dwCount = szString?.Length ?? 0;
                        pBytes = Marshal.StringToCoTaskMemAnsi(szString);
                        sent = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
                    }
                    finally
                    {
                        if (pBytes != IntPtr.Zero)
                        {
                            Marshal.FreeCoTaskMem(pBytes);
                        }
                    }
                }).ConfigureAwait(true); // 👈 Ensures continuation happens on original context
                // A failed write returns false before any message is posted or event recorded.
                if (!sent)
                {
                    return false;
                }

                // Resume on UI thread automatically if user started from UI

                if (!string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.CashDrawerComPort) && GlobalInfo.CompanyInfo.CashDrawerComPort.StartsWith("COM"))
                {
                    Messenger.Send<string>("CheckCashDrawerComPort");
                }
                else
                {
                    EventModel model = new EventModel() { EventTypeID = 3 };
                    AddData repository = new AddData();
                    await repository.EventAsync(model);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the spooler work, from reading CompanyInfo or from
                // the event write, is logged by its message only and reported as false.
                GlobalInfo.WriteLog(nameof(OpenCashDrawer), "Error", ex.Message);
                return false;
            }
        }

        public static void GetStatus()
        {
            string printerName = GlobalInfo.CompanyInfo.PrinterNameSmall;
            // Correct DLE EOT command to request status
            byte[] dleEOT = new byte[] { 0x10, 0x04, 0x02 };
            IntPtr hPrinter;
            // The printer name comes from CompanyInfo.PrinterNameSmall instead of a parameter, and
            // only a document is started here, with no page.
            if (OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                try
                {
                    RawPrinterHelper.DOCINFOA doc = new RawPrinterHelper.DOCINFOA
                    {
                        pDocName = "Check Cash Drawer Status",
                        pOutputFile = null,
                        pDataType = "RAW"
                    };
                    if (!StartDocPrinter(hPrinter, 1, doc))
                    {
                        Console.WriteLine("Failed to start document printing.");
                        // Returning inside the try still runs the finally, so the handle is
                        // closed.
                        return;
                    }
                    IntPtr unmanagedBytes = Marshal.AllocHGlobal(dleEOT.Length);
                    Marshal.Copy(dleEOT, 0, unmanagedBytes, dleEOT.Length);

                    int bytesWritten;
                    // The outcome goes only to the console; nothing is read back from the printer
                    // and callers get no result.
                    if (WritePrinter(hPrinter, unmanagedBytes, dleEOT.Length, out bytesWritten))
                    {
                        Console.WriteLine("Status command sent successfully.");
                    }
                    else
                    {
                        Console.WriteLine("Failed to send status command.");
                    }

                    Marshal.FreeHGlobal(unmanagedBytes);
                    EndDocPrinter(hPrinter);
                } finally
                {
                    ClosePrinter(hPrinter);
                }
            }
            else
            {
                Console.WriteLine("Failed to open printer.");
            }
        }


        #endregion
    }
}
