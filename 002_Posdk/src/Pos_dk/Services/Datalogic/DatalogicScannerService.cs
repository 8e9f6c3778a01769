/*
 * Reads barcodes from a serial-port scanner on a background task and raises each finished code
 * through the BarcodeScanned event. StartListening starts Run on the thread pool, and
 * StopListeningAsync cancels the shared token source, waits for Run to end, then clears both
 * fields so listening can start again. Run waits for company settings, opens the configured port,
 * splits incoming bytes into codes at CR or LF, and reopens the port after errors. The input
 * helpers write a code into a WPF text control and then raise an Enter key-down on it.
 */
using Pos_dk.Helper;
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Pos_dk.Services.Datalogic
{
    public class DatalogicScannerService
    {
        /// <summary>
        /// Non-null from StartListening until StopListeningAsync finishes, even if Run has already
        /// returned early, so it also acts as the "already started" flag.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _listenerTask;

        /// <summary>
        /// Raised on the thread-pool thread that runs Run, not on the UI thread, so WPF handlers
        /// must marshal to the dispatcher before touching controls.
        /// </summary>
        public event EventHandler<string> BarcodeScanned;

        public DatalogicScannerService() { }

        public void StartListening()
        {
            // A second call while a listener exists is ignored, so only one Run loop ever reads
            // the port.
            if (_cts != null)
                return; // retas igang

            _cts = new CancellationTokenSource();
            _listenerTask = Task.Run(() => Run(_cts.Token));
        }

        public async Task StopListeningAsync()
        {
            if (_cts == null)
                return;

            _cts.Cancel();

            try
            {
                // Waiting here means the port has been disposed by Run's using block before the
                // token source is disposed.
                await _listenerTask;
            }
            catch (OperationCanceledException)
            {
                // Forventet
            }
            finally
            {
                _cts.Dispose();
                // Clearing both fields lets a later StartListening create a fresh listener.
                _cts = null;
                _listenerTask = null;
            }
        }

        private void Run(CancellationToken token)
        {
            //While the CompanyInfo isn't set, wait 1 second, at most 5 times
            int count = 5;
            // Gives up after five one-second waits if settings are still null or CountryId is 0;
            // WaitOne returns true when the token is cancelled, which ends Run at once.
            while (GlobalInfo.CompanyInfo == null || GlobalInfo.CompanyInfo?.CountryId == 0)
            {
                if (token.WaitHandle.WaitOne(1000))
                    return;
                count--;
                if (count <= 0)
                    return;
            }

            // A missing port setting, the literal "Non" or a blank name makes Run return, so no
            // event is ever raised until the service is stopped and started again.
            string portName = GlobalInfo.CompanyInfo?.Computer.ScannerSerialPort ?? "Non";

            if (portName == "Non" || string.IsNullOrWhiteSpace(portName))
                return;

            // The outer loop reopens the port after any failure, with a two-second pause, until
            // cancellation is requested.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Fixed at 9600 baud, 8 data bits, no parity and one stop bit; the 500 ms
                    // ReadTimeout makes Read give control back twice a second so cancellation is
                    // noticed.
                    using var port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One)
                    {
                        Handshake = Handshake.None,
                        //DtrEnable = typicalt true for seriel scanner.
                        DtrEnable = true,
                        RtsEnable = true,
                        Encoding = System.Text.Encoding.ASCII,
                        ReadTimeout = 500
                    };

                    port.Open();
                    // Drops bytes received before the listener was ready, so they are not merged
                    // into the first code.
                    port.DiscardInBuffer();

                    byte[] buffer = new byte[256];
                    // The builder keeps characters across Read calls, because one scan can arrive
                    // split over several reads.
                    var builder = new System.Text.StringBuilder();

                    while (!token.IsCancellationRequested && port.IsOpen)
                    {
                        int bytesRead;
                        try
                        {
                            bytesRead = port.Read(buffer, 0, buffer.Length);
                        }
                        catch (TimeoutException)
                        {
                            continue;
                        }

                        if (bytesRead <= 0)
                            continue;

                        // Bytes outside printable ASCII 32 to 126 are kept as '·' rather than
                        // dropped, so the code keeps its length.
                        for (int i = 0; i < bytesRead; i++)
                        {
                            byte b = buffer[i];

                            // CR or LF ends a code; a CRLF pair gives one code because the second
                            // terminator finds the builder empty, e.g. bytes "123\r\n" raise "123"
                            // once.
                            if (b == 13 || b == 10)
                            {
                                if (builder.Length > 0)
                                {
                                    string code = builder.ToString().Trim();
                                    if (code.Length > 0)
                                    {
                                        // Handlers run synchronously on this thread, so a slow
                                        // handler delays reading further bytes.
                                        BarcodeScanned?.Invoke(this, code);
                                    }
                                    builder.Clear();
                                }
                            }
                            else
                            {
                                // Filtrer ikke-printable tegn (valgfrit)
                                builder.Append((b < 32 || b > 126) ? '·' : (char)b);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // Open and read failures are logged and retried after the pause unless
                    // cancellation was requested meanwhile.
                    GlobalInfo.WriteLog("Run", GetType().Name, ex.Message);
                    if (token.IsCancellationRequested)
                        return;

                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// For a TextBox the barcode replaces the selection and the caret goes after it, e.g. Text
        /// "ABCD" with SelectionStart 1 and SelectionLength 2 becomes "A" + barcode + "D".
        /// PasswordBox and RichTextBox content is replaced entirely. Other element types get
        /// nothing, not even the Enter.
        /// </summary>
        private void ApplyBarcodeToInput(IInputElement target, string barcode)
        {
            switch (target)
            {
                case TextBox tb:
                    int start = tb.SelectionStart;
                    int length = tb.SelectionLength;
                    string before = tb.Text.Substring(0, start);
                    string after = tb.Text.Substring(start + length);
                    tb.Text = before + barcode + after;
                    tb.Focus();
                    tb.CaretIndex = (before + barcode).Length;
                    break;

                case PasswordBox pb:
                    pb.Password = barcode;
                    pb.Focus();
                    break;

                case RichTextBox rtb:
                    rtb.Focus();
                    rtb.Document.Blocks.Clear();
                    rtb.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(barcode)));
                    var pointer = rtb.CaretPosition.DocumentEnd;
                    rtb.CaretPosition = pointer;
                    break;

                default:
                    return;
            }

            // Simulate Enter key press
            PressEnterOnElement(target);
        }

        private void PressEnterOnElement(IInputElement target)
        {
            if (target is not UIElement uiElement)
                return;

            // An element that is not in a presentation source, such as one not shown in a window,
            // gets no key event.
            var source = PresentationSource.FromVisual(uiElement);
            if (source == null)
                return;

            // Raising KeyDownEvent directly on the element, with timestamp 0, fires only that
            // routed event; no PreviewKeyDown or text input comes with it.
            var eventArgs = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, Key.Return)
            {
                RoutedEvent = Keyboard.KeyDownEvent
            };

            uiElement.RaiseEvent(eventArgs);
        }
    }
}
