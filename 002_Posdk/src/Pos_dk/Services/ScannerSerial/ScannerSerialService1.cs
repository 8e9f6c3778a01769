/*
 * Reads barcodes from a serial scanner and weights from a serial scale. All ports use 9600 baud, 7
 * data bits, odd parity and one stop bit, with DTR and RTS raised. RunAsync keeps a port open,
 * splits the incoming bytes into lines at CR or LF and raises BarcodeScanned once per non-empty
 * line, reopening the port after errors until the token is cancelled. ReadWeightOnce asks the
 * scale for one reading and collects the first reply line, which TryParseWeight turns into
 * kilograms from its first number.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Text.RegularExpressions;
using System.Printing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using Pos_dk.Helper;

namespace Pos_dk.Services.ScannerSerial
{
    public class ScannerSerialService1
    {
        /// <summary>
        /// Used by RunAsync and ReadWeightOnce; ReadWeight always opens COM20 instead.
        /// </summary>
        private readonly string _portName;

        /// <summary>
        /// Receives each completed line, trimmed, with unprintable bytes replaced.
        /// </summary>
        public event EventHandler<string> BarcodeScanned;

        public ScannerSerialService1(string portName = "COM21")
        {
            _portName = portName;
        }
        public async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A new port object on each outer pass, so a lost connection is retried from
                    // scratch.
                    using (var sp = new SerialPort(_portName, 9600, Parity.Odd, 7, StopBits.One)
                    {
                        Handshake = Handshake.None,
                        DtrEnable = true,
                        RtsEnable = true,
                        Encoding = Encoding.ASCII,
                        ReadTimeout = SerialPort.InfiniteTimeout
                    })
                    using (token.Register(() => sp.Close()))
                    {
                        sp.Open();
                        // Drops bytes buffered before opening, so a stale partial scan is not
                        // joined to the next one.
                        sp.DiscardInBuffer();

                        
                        var buffer = new byte[256];


                        var line = new StringBuilder();

                        while (!token.IsCancellationRequested && sp.IsOpen)
                        {
                            // The infinite ReadTimeout lets this wait until data arrives. A read
                            // may return only part of a scan; the builder keeps the partial line
                            // between reads.
                            int n = await sp.BaseStream.ReadAsync(buffer, 0, buffer.Length, token);
                            if (n <= 0) continue;

                            for (int i = 0; i < n; i++)
                            {
                                byte ch = buffer[i];

                                // CR and LF both end a line. With CRLF the second terminator finds
                                // an empty builder and raises nothing, so 12345 followed by CR and
                                // LF gives a single event.
                                if (ch == 13 || ch == 10)
                                {
                                    if (line.Length > 0)
                                    {
                                        string barcode = line.ToString().Trim();
                                        if (barcode.Length > 0)
                                        {
                                            BarcodeScanned?.Invoke(this, barcode);
                                        }
                                        line.Clear();
                                        
                                    }

                                    // Ignore empty line / extra CR/LF
                                }
                                else
                                {
                                    // printable ASCII filter
                                    line.Append((ch >= 32 && ch <= 126) ? (char)ch : '·');
                                }
                            }
                        }
                    }
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    // Cancellation ends the method instead of reconnecting.
                    break;
                }
                catch (Exception ex)
                {
                    // After logging, the two-second delay below runs. If the token is cancelled
                    // during that delay, its OperationCanceledException leaves RunAsync, because
                    // it is thrown from inside this handler.
                    GlobalInfo.WriteLog("RunAsync","ScannerSerialService1",ex.Message);
                    // Port might be closed/unplugged/locked -> retry
                    await Task.Delay(2000, token);
                }
            }
        }
        
        /// <summary>
        /// Opens the fixed port COM20, sends W followed by the port's NewLine and prints one reply
        /// line. The 500 ms timeout is replaced by 2000 ms before any read, and a missing reply
        /// throws TimeoutException to the caller.
        /// </summary>
        public void ReadWeight()
        {
            using (var port = new SerialPort("COM20", 9600, Parity.Odd, 7, StopBits.One))
            {
                port.Handshake = Handshake.None;   // scale often needs this
                port.DtrEnable = true;
                port.RtsEnable = true;

                port.Encoding = Encoding.ASCII;
                port.ReadTimeout = 500;

                port.Open();

                // Many models: read continuous, or ask for a single reading.
                port.ReadTimeout = 2000;
                port.WriteLine("W");              // some models use "W"
                string reply = port.ReadLine();

                Console.WriteLine("Scale says: " + reply);
            }
        }
        /// <summary>
        /// Sends SI with a CR, then returns the parsed first non-empty reply line. It returns null
        /// when no line ends within the two-second window or when a read times out.
        /// </summary>
        public decimal? ReadWeightOnce()
        {
            using (var port = new SerialPort(_portName, 9600, Parity.Odd, 7, StopBits.One))
            {
                port.Handshake = Handshake.None;
                port.DtrEnable = true;
                port.RtsEnable = true;

                port.Encoding = Encoding.ASCII;
                port.ReadTimeout = 2000;

                port.Open();
                // Clears older output so that the answer to this request is what gets parsed.
                port.DiscardInBuffer();

                // SI = send immediate (default output)
                port.Write("SI\r");

                var buffer = new byte[256];
                var sb = new StringBuilder();

                var start = DateTime.UtcNow;

                while ((DateTime.UtcNow - start).TotalMilliseconds < 2000)
                {
                    try
                    {
                        // Blocks for up to the 2000 ms ReadTimeout; the elapsed-time check is only
                        // made between reads.
                        int n = port.Read(buffer, 0, buffer.Length);
                        for (int i = 0; i < n; i++)
                        {
                            byte ch = buffer[i];

                            // Control bytes other than CR and LF are dropped here, unlike in
                            // RunAsync, which replaces them with a placeholder character.
                            if (ch == 13 || ch == 10)
                            {
                                // end of message
                                if (sb.Length > 0)
                                {
                                    string msg = sb.ToString().Trim();
                                    return TryParseWeight(msg);
                                }
                            }
                            else if (ch >= 32 && ch <= 126)
                            {
                                sb.Append((char)ch);
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        break;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Example: SI,000.24 kg matches 000.24, which parses to 0.24 and, because the message
        /// contains kg, is returned as is.
        /// </summary>
        private decimal? TryParseWeight(string msg)
        {
            // Extract number from e.g. "SI,000.24 kg"
            var match = Regex.Match(msg, @"[-+]?\d+(\.\d+)?");
            if (!match.Success)
                return null;

            if (!decimal.TryParse(match.Value,
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out decimal w))
                return null;

            // Optional: normalize to kg
            if (msg.Contains("kg"))
                return w;
            // Checked after kg because kg also contains g; a reply of 150 g becomes 0.15.
            if (msg.Contains("g"))
                return w / 1000m;
            // Pounds to kilograms; for example, 2 lb gives 0.90718474.
            if (msg.Contains("lb"))
                return w * 0.45359237m;

            // With no recognised unit, the number is returned unchanged.
            return w;
        }
    }
}
