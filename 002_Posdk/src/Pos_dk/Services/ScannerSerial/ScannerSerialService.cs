/*
 * Listens to a barcode scanner on a serial port in the background and raises BarcodeScanned for
 * each line it reads. StartListening launches RunAsync on the thread pool under a new
 * CancellationTokenSource. StopListeningAsync cancels it, waits for it to end and clears the state
 * so listening can be started again. Only one listener runs at a time, since a non-null _cts marks
 * a running loop.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;

using Pos_dk.Helper;

namespace Pos_dk.Services.ScannerSerial
{
    public class ScannerSerialService
    {
        private readonly string _portName;

        // Cancellation + background task handles
        private CancellationTokenSource _cts;
        /// <summary>
        /// Task.Run unwraps the task of the async lambda, so this completes only when the reading
        /// loop has ended.
        /// </summary>
        private Task _listenerTask;

        public event EventHandler<string> BarcodeScanned;

        public ScannerSerialService(string portName)
        {
            _portName = portName;
        }

        public void StartListening()
        {
            if (_cts != null) return; // already running

            _cts = new CancellationTokenSource();
            // Run object on ThreadPool so UI stays reactive
            _listenerTask = Task.Run(() => RunAsync(_cts.Token));
        }

        /// <summary>
        /// Does nothing when listening was never started. Errors from the listener other than
        /// cancellation are rethrown here, but the finally block still resets the fields.
        /// </summary>
        public async Task StopListeningAsync()
        {
            if (_cts == null) return;

            _cts.Cancel();

            try
            {
                await _listenerTask; // observe completion (no awaiting here is also fine)
            }
            catch (OperationCanceledException)
            {
                // expected on cancel
            }
            finally
            {
                // Disposed only after the listener task has ended, when no code still reads its
                // token.
                _cts.Dispose();
                _cts = null;
                _listenerTask = null;
            }
        }

        /// <summary>
        /// Public, so it can also be awaited directly with a caller's own token instead of through
        /// StartListening.
        /// </summary>
        public async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var sp = new SerialPort(_portName, 9600, Parity.Odd, 7, StopBits.One)
                    {
                        Handshake = Handshake.None,
                        DtrEnable = true,
                        RtsEnable = true,
                        Encoding = Encoding.ASCII,
                        ReadTimeout = SerialPort.InfiniteTimeout // <-- IMPORTANT for ReadAsync
                    })
                    using (token.Register(() => sp.Close()))
                    {
                        sp.Open();
                        // Discards bytes that arrived before opening, so a partial old scan is not
                        // joined to the next one.
                        sp.DiscardInBuffer();

                        var buffer = new byte[256];
                        var line = new StringBuilder();

                        while (!token.IsCancellationRequested && sp.IsOpen)
                        {
                            // Returns as soon as any bytes are available, so one scan may arrive
                            // over several reads; the builder keeps the partial line between them.
                            int n = await sp.BaseStream.ReadAsync(buffer, 0, buffer.Length, token);
                            if (n <= 0) continue;

                            for (int i = 0; i < n; i++)
                            {
                                byte ch = buffer[i];

                                // CR and LF both end a scan. For CRLF the second byte meets an
                                // empty builder, so each scan raises exactly one event.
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
                    // Cancellation leaves the method, which lets the awaiting StopListeningAsync
                    // finish.
                    break;
                }
                catch (Exception ex )
                {
                    // A lost or busy port is logged and reopened after two seconds. Cancellation
                    // during that wait ends the method with OperationCanceledException, which
                    // StopListeningAsync catches.
                    GlobalInfo.WriteLog("RunAsync","ScannerSerialService",ex.Message);
                    // Port might be closed/unplugged/locked -> retry
                    await Task.Delay(2000, token);
                }
            }
        }
    }
}
