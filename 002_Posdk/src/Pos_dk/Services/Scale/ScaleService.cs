/*
 * Reads a weight from a serial-port scale. The scale model named at construction decides which
 * protocol, baud rate and parsing rule is used. GetWeight is the single entry point: the ACS-A
 * path waits for an event handler to fill a shared field, some models go to their own private
 * readers, and DIBAL, CAS-PRPLUS-B, aeADAM and RADWAG share the reusable port sp and the generic
 * digit filter. zero and Tare send one-line commands on that same port. ReadStableOnce is a
 * separate static routine that tries several COM ports and returns the first stable "ST,GS/NT"
 * line as a Reading.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Pos_dk.Services.Scale
{
    public class ScaleService
    {
        private string pName;
        private string wName;
        /// <summary>
        /// Shared between GetWeight's ACS-A wait loop and SerialPort_DataReceived, which runs on
        /// the port's event thread; zero means "no reading yet", so a genuine zero reading keeps
        /// the loop polling until the countdown ends.
        /// </summary>
        private float floatWeight = 0;
        /// <summary>
        /// Countdown of 100 ms polls for the ACS-A wait; it is static, so every instance shares it.
        /// </summary>
        private static int _irunningCount = 0;
        /// <summary>
        /// Static and recreated for each ACS-A read, so it is shared by all instances; the
        /// DataReceived handler checks its IsOpen before reading.
        /// </summary>
        private static SerialPort _serialPort;
        /// <summary>
        /// Reused by the generic GetWeight path, zero and Tare, and PortName is overwritten with
        /// pName before each Open; the baud stays at 4800 unless the CAS-PRPLUS-B branch has set it
        /// to 9600, which then persists for later calls on this instance.
        /// </summary>
        private SerialPort sp = new SerialPort("COM15", 4800);
        private string ACS_A_Data = "";
        /// <summary>
        /// Example: "ST,GS   +1.250 kg" gives group 1 "GS", group 2 "+1.250" and group 3 "kg";
        /// lines not starting with ST are rejected.
        /// </summary>
        private static readonly Regex StablePat = new Regex(@"^ST,(GS|NT)\s+([+-]?\d+(?:[.,]\d+)?)\s*([A-Za-z]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Only stores the port name and scale model; no port is opened until a read or command
        /// runs.
        /// </summary>
        public ScaleService(string portName, string weightName)
        {
            this.pName = portName;
            this.wName = weightName;
        }

        /// <summary>
        /// The unit of the returned number depends on the branch: ACS-A returns the first reported
        /// integer as is, the generic path multiplies by 1000, Kern-TSFB by 10, Datalogic returns
        /// the digits as an integer, and OHAUS and Steinberg convert to grams. Any escaping
        /// exception is logged, shown in a dialog and turned into 0.
        /// </summary>
        public float GetWeight()
        {
            try
            {
                floatWeight = 0;
                // 30 polls of 100 ms give about 3 seconds for the ACS-A scale to push a value.
                _irunningCount = 30;

                var weight = "ingen ting";
                if (wName == "ACS-A")
                {
                    _serialPort = new SerialPort(pName, 9600)
                    {
                        Parity = Parity.None,
                        DataBits = 8,
                        StopBits = StopBits.One,
                    };
                    // The handler, not this method, parses the data and sets floatWeight; this
                    // method only waits for it.
                    _serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    _serialPort.ReadTimeout = 3000;

                    try
                    {
                        _serialPort.Open();
                        // Ends as soon as the handler sets a non-zero weight, or after the
                        // countdown runs out, in which case 0 is returned.
                        while (_irunningCount > 0 && floatWeight == 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            _irunningCount--;
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetWeight", "Read weight from ACS-A. ACS_A_Data:" + ACS_A_Data, ex.Message);
                        MessageBoxCustom messageBoxCustom = new MessageBoxCustom("ACS_A_Data:" + ACS_A_Data + ", Error:" + ex.Message, View.MessageType.Error, View.MessageButtons.Ok);
                        messageBoxCustom.ShowDialog();
                    }
                    finally
                    {
                        // Closing here makes any late DataReceived call return early through its
                        // IsOpen check.
                        _serialPort.Close();
                    }
                    return floatWeight;
                }
                else if (wName == "Kern-TSFB")
                {
                    return KernTSFB();
                }
                else if (wName == SupportedScales.Datalogic.GetDisplayName())
                {
                    return GetDataLogicWeight();
                }
                else if (wName == SupportedScales.OHAUS_Valor7000.GetDisplayName())
                {
                    return GetOHAUS_Valor7000Weight();
                }
                else if (wName == SupportedScales.Steinberg_SBS_PW_305C.GetDisplayName())
                {
                    return GetSBS_PW_305CWeight();
                }
                else
                {
                    // The remaining models share sp, and each branch below sends its own poll
                    // command.
                    sp.PortName = pName;
                    sp.Open();
                    sp.ReadTimeout = 500;

                    int indx = 0;
                    bool spCheck = false;
                    // This text holds no digits or dots, so an unmatched model name falls through
                    // the switch and getCleanMaturence turns it into "0", giving a result of 0.
                    weight = "ingen ting";

                    switch (wName)
                    {
                        case "DIBAL":
                            sp.Write("W\r\n");
                            System.Threading.Thread.Sleep(100);
                            weight = sp.ReadExisting();
                            break;

                        case "CAS-PRPLUS-B":
                            // This model needs 9600 baud, so the port is reopened with the new
                            // rate after the open at the default rate above.
                            sp.Close();
                            sp.PortName = pName;
                            sp.BaudRate = 9600;
                            sp.Open();
                            sp.ReadTimeout = 500;
                            sp.Write("W1\r\n");
                            System.Threading.Thread.Sleep(100);
                            weight = sp.ReadExisting();
                            break;

                        case "aeADAM":
                            sp.Write("P\r\n");
                            System.Threading.Thread.Sleep(100);
                            weight = sp.ReadExisting();
                            break;

                        case "RADWAG":
                            // Up to 10 polls, 150 ms apart; a reply longer than 20 characters
                            // counts as complete, and setting indx to 10 also ends the loop.
                            while (!spCheck && indx < 10)
                            {
                                indx += 1;
                                sp.Write("SUI\r\n");
                                System.Threading.Thread.Sleep(150);
                                weight = sp.ReadExisting();
                                if (weight.Length > 20)
                                {
                                    spCheck = true;
                                    indx = 10;
                                }
                            }
                            break;
                    }

                    // Example: a reply "ST,+ 1.234kg" keeps "1.234", which becomes "1,234" and
                    // then "1.234" again, so 1.234 × 1000 gives 1234; any sign is dropped by the
                    // filter.
                    float fw = Convert.ToSingle(getCleanMaturence(weight).Replace(',', '.'), CultureInfo.InvariantCulture) * 1000;
                    return fw;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetWeight", "ScaleService", ex.Message);
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
                return 0;
            }
            finally
            {
                // Runs for every branch, including those that return early, so sp is never left
                // open after GetWeight.
                sp.Close();
            }
        }

        #region Tara / Zero
        /// <summary>
        /// Sends the command without reading any reply; failures go only to the local weight log
        /// file.
        /// </summary>
        public void zero()
        {
            try
            {
                sp.PortName = pName;
                sp.Open();
                sp.Write("Z\r\n");
            }
            catch (Exception ex)
            {
                log(ex.Message);
            }
            finally
            {
                sp.Close();
            }
        }

        /// <summary>
        /// Same pattern as zero, but failures are written to both the global log and the local
        /// weight log.
        /// </summary>
        public void Tare()
        {
            try
            {
                sp.PortName = pName;
                sp.Open();
                sp.Write("T\r\n");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Tare", "ScaleService", ex.Message);
                log(ex.Message);
            }
            finally
            {
                sp.Close();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each character is tested alone against the regex, and one character matches only when it
        /// is a digit; dots are kept by the extra check, so only digits and dots survive, and
        /// signs, letters and spaces are dropped.
        /// </summary>
        private string getCleanMaturence(string data)
        {
            string maturence = "";
            Regex regex = new Regex(@"^[-+]?[0-9]?[.]*\.?[0-9]+$");
            for (int i = 0; i < data.Length; i++)
            {
                if (regex.IsMatch(data[i].ToString()) || data[i] == '.')
                    maturence += data[i].ToString();
            }

            // Fewer than four kept characters count as no reading: "0.5" (3 characters) becomes
            // "0", while "0.50" is kept.
            if (maturence.Length < 4)
                maturence = "0";

            // The comma is turned back into a dot by the caller before invariant-culture parsing.
            maturence = maturence.Replace(".", ",");

            return maturence;
        }

        /// <summary>
        /// Each entry is a timestamp line, the text and a blank line; the relative file name
        /// resolves against the process's current directory.
        /// </summary>
        private void log(string strLogText)
        {
            StreamWriter log;

            if (!File.Exists("Weight_logfile.txt"))
            {
                log = new StreamWriter("Weight_logfile.txt");
            }
            else
            {
                log = File.AppendText("Weight_logfile.txt");
            }
            // Write to the file:
            log.WriteLine(DateTime.Now);
            log.WriteLine(strLogText);
            log.WriteLine();

            // Close the stream:
            log.Close();
        }

        private void SerialPort_DataReceived1(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = (SerialPort)sender;
            // Wait for all data to be received
            System.Threading.Thread.Sleep(200);

            // Read the weight value
            ACS_A_Data = serialPort.ReadExisting().Trim();
            serialPort.DataReceived -= SerialPort_DataReceived;
        }

        /// <summary>
        /// Waits 100 ms for the rest of the frame, then takes the first space-separated token; only
        /// a token that parses as a whole integer updates floatWeight, so "1250 g" gives 1250 and
        /// "12.50 kg" leaves it unchanged.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!_serialPort.IsOpen) return;
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                // Wait for all data to be received
                System.Threading.Thread.Sleep(100);

                // Read the weight value
                string data = serialPort.ReadExisting().Trim();
                if (!string.IsNullOrEmpty(data))
                {
                    string[] weightValues = data.Split(' ');
                    int weight;
                    if (weightValues.Length > 0 && int.TryParse(weightValues[0], out weight))
                    {
                        floatWeight = Convert.ToSingle(weightValues[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SerialPort_DataReceived", "ScaleService", ex.Message);
                Console.WriteLine("Read weight Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the port name stored in the company computer settings, not pName; the result is the
        /// first number in the reply times 10.
        /// </summary>
        private int KernTSFB()
        {
            string portName = GlobalInfo.CompanyInfo.Computer.SerialPortOfWeifgt;
            int baudRate = 9600;

            using (var port = new SerialPort(
                portName, baudRate, Parity.None, 8, StopBits.One))
            {
                port.NewLine = "\r";
                port.ReadTimeout = 3000;
                port.Open();

                // send print S (C if RS232)
                port.Write("S\r");
                // Whatever is already buffered is read right away and joined with what arrives
                // during the 100 ms pause.
                string data = port.ReadExisting();

                // wait for response
                System.Threading.Thread.Sleep(100);
                data = data + port.ReadExisting();

                // find first number (int or decimal, allowing comma or dot)
                var match = System.Text.RegularExpressions.Regex.Match(
                data, @"([+-]?\d+(?:[.,]\d+)?)");

                // Example: a reply "   12.3 kg" matches "12.3", which × 10 rounds to 123; a reply
                // with no digits returns 0.
                if (match.Success)
                    return (int)Math.Round(double.Parse(match.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture) * 10);

                else
                    return 0;
            }
        }
        /// <summary>
        /// 7 data bits with even parity; the reply bytes are stripped to digits and minus signs and
        /// parsed as a whole integer.
        /// </summary>
        private int GetDataLogicWeight()
        {
            var port = new SerialPort(pName)
            {
                BaudRate = 9600,
                Parity = Parity.Even,  // critical for 7-bit
                DataBits = 7,          // critical for ASCII
                StopBits = StopBits.One,
                Encoding = System.Text.Encoding.ASCII,
                NewLine = "\r"
            };

            try
            {
                port.Open();

                // Send Step-11 ASCII command: 'W' + CR (0x57 0x0D)
                byte[] cmd = new byte[] { 0x57, 0x0D };
                port.Write(cmd, 0, cmd.Length);

                // Give scale time to respond
                System.Threading.Thread.Sleep(200);

                // Read raw bytes
                int bytesToRead = port.BytesToRead;
                byte[] buffer = new byte[bytesToRead];
                port.Read(buffer, 0, bytesToRead);

                // ---- Handle 7-bit ASCII (strip parity bit) ----
                string data = Decode7BitToNumeric(buffer);

                // Debug raw decode
                string raw = Decode7Bit(buffer);

                // Example: bytes spelling " 01.250kg" keep "01250", which parses to 1250; a reply
                // with no digits makes int.Parse throw, and the rethrow sends it to GetWeight's
                // dialog and 0.
                int weight = int.Parse(data.Replace(".", ""));

                return weight;

            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
                throw;
            }
            finally
            {
                if (port.IsOpen)
                    port.Close();
            }
            return 0;
        }

        /// <summary>
        /// Returns grams: the first decimal number in the reply is read as kilograms and multiplied
        /// by 1000.
        /// </summary>
        private int GetOHAUS_Valor7000Weight()
        {
            var weight = "0";
            const int baud = 9600;
            const int readTimeoutMs = 2000;
            int iWeight = 0;

            try
            {
                using (var sp = new SerialPort(pName, baud, Parity.None, 8, StopBits.One))
                {
                    sp.ReadTimeout = readTimeoutMs;
                    sp.Open();

                    // Valor 7000 standard ASCII query: IP + CR
                    sp.DiscardInBuffer();
                    sp.Write("IP\r");

                    // Give instrument time to respond
                    System.Threading.Thread.Sleep(250);

                    var resp = sp.ReadExisting();

                    // Extract numeric weight
                    var m = System.Text.RegularExpressions.Regex.Match(resp, @"[-+]?\d*\.\d+");
                    weight = m.Success ? m.Value : "0";
                }
            }
            catch (Exception ex)
            {
                weight = "0";
                Console.WriteLine("Read failed: " + ex.Message);
                throw;
            }

            // Example: 1.250 × 1000 = 1250 grams; the rethrow above means failures never reach
            // this point.
            if (double.TryParse(weight, NumberStyles.Any, CultureInfo.InvariantCulture, out var kilograms))
                iWeight = (int)Math.Round(kilograms * 1000.0);

            return iWeight;
        }

        // Decode by stripping parity bit (keep lower 7 bits)
        static string Decode7BitToNumeric(byte[] data)
        {
            StringBuilder sb = new StringBuilder();

            foreach (byte b in data)
            {
                // Clearing the top bit removes the parity bit: 0xB0 & 0x7F = 0x30, the character
                // '0'.
                byte raw = (byte)(b & 0x7F); // strip parity
                char c = (char)raw;

                if ((c >= '0' && c <= '9') || c == '-')
                    sb.Append(c);
            }

            return sb.ToString();
        }

        // Produce a debug string showing all ASCII characters after parity stripping
        static string Decode7Bit(byte[] data)
        {
            StringBuilder sb = new StringBuilder();

            foreach (byte b in data)
            {
                byte raw = (byte)(b & 0x7F);
                char c = (char)raw;
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Errors are only logged here, with no dialog, and give 0; the result is in signed grams.
        /// </summary>
        private int GetSBS_PW_305CWeight()
        {
            int weightAsInt = 0;

            try
            {
                using (var sp = new System.IO.Ports.SerialPort(pName, 9600, Parity.None, 8, StopBits.One))
                {
                    sp.Handshake = Handshake.None;
                    sp.DtrEnable = true;
                    sp.RtsEnable = true;      // critical for instant response
                    sp.ReadTimeout = 300;
                    sp.Open();

                    // Clears stale bytes so the regex sees only the reply to this command.
                    sp.DiscardInBuffer();

                    // send P<CR><LF> as per manual
                    byte[] cmd = System.Text.Encoding.ASCII.GetBytes("P\r\n");
                    sp.Write(cmd, 0, cmd.Length);

                    System.Threading.Thread.Sleep(150);   // give scale a tiny time

                    var resp = sp.ReadExisting();

                    // parse the Steinberg format deterministically
                    var m = System.Text.RegularExpressions.Regex.Match(
                        resp,
                        @"(?<sign>[-+])?\s*(?<value>\d+\.?\d*)\s*(?<unit>kg|g|lb|oz)",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    // Example: "-  1.25 kg" gives sign -1, value 1.25 and unit kg, so -1250 grams;
                    // with "2 lb", 2 × 453.59237 rounds to 907.
                    if (m.Success)
                    {
                        int sign = m.Groups["sign"].Value == "-" ? -1 : 1;
                        double val = double.Parse(m.Groups["value"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        string unit = m.Groups["unit"].Value.ToLowerInvariant();

                        double grams =
                            unit == "kg" ? val * 1000.0 :
                            unit == "g" ? val :
                            unit == "lb" ? val * 453.59237 :
                            unit == "oz" ? val * 28.349523 :
                            0.0;

                        weightAsInt = (int)Math.Round(sign * grams);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSBS_PW_305CWeight", "ScaleService", ex.Message);
            }
            return weightAsInt;
        }
        #endregion

        /// <summary>
        /// Result of ReadStableOnce: Stable is always true when created there, Mode holds GS or NT,
        /// and Raw holds the trimmed line that matched.
        /// </summary>
        public class Reading
        {
            public bool Stable { get; set; }
            public string Mode { get; set; }
            public double Value { get; set; }
            public string Unit { get; set; }
            public string Raw { get; set; }

            public Reading(bool stable, string mode, double value, string unit, string raw)
            {
                Stable = stable;
                Mode = mode;
                Value = value;
                Unit = unit;
                Raw = raw;
            }
        }

        /// <summary>
        /// Tries the preferred port first and then every other port the system lists, asking each
        /// one for a stable weight. It returns on the first line that matches StablePat and parses,
        /// and throws IOException only when no port yields one.
        /// </summary>
        public static ScaleService.Reading ReadStableOnce(
            string preferredPort = "COM21",
            int baud = 9600,
            int readTimeoutMs = 3000,
            bool tryAllPortsIfBusy = true,
            bool assertHandshake = true)
        {
            // Try preferred first, then all ports as fallback
            var names = SerialPort.GetPortNames().OrderBy(p => p, StringComparer.OrdinalIgnoreCase).ToList();
            // Removing and re-inserting puts the preferred port first even if the system did not
            // list it; Distinct below drops a case-different duplicate.
            names.Remove(preferredPort);
            names.Insert(0, preferredPort);

            foreach (var port in names.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    using var sp = new SerialPort(port, baud, Parity.None, 8, StopBits.One)
                    {
                        NewLine = "\r",
                        ReadTimeout = readTimeoutMs,
                        DtrEnable = assertHandshake,
                        RtsEnable = assertHandshake
                    };

                    // If the port throws on open, skip it
                    try { sp.Open(); }
                    catch (UnauthorizedAccessException)
                    {
                        // A busy port is skipped when tryAllPortsIfBusy is set; otherwise the
                        // exception escapes the whole method, because the outer catch filters
                        // exclude it.
                        if (tryAllPortsIfBusy) continue;
                        throw;
                    }

                    // Per manual: request stable weight
                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                    sp.Write("S\r");
                    // 500 ms for the reply, with one more 300 ms wait below if nothing arrived.
                    System.Threading.Thread.Sleep(500);

                    var buf = sp.ReadExisting();
                    if (string.IsNullOrWhiteSpace(buf))
                    {
                        System.Threading.Thread.Sleep(300);
                        buf = sp.ReadExisting();
                    }

                    if (!string.IsNullOrEmpty(buf))
                    {
                        // Replies may hold several CR/LF-separated lines, and the first one that
                        // matches and parses wins.
                        var lines = buf.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var raw in lines)
                        {
                            var line = raw.Trim();
                            var m = StablePat.Match(line);
                            if (m.Success)
                            {
                                var status = m.Groups[1].Value.ToUpperInvariant(); // GS or NT
                                var valueText = m.Groups[2].Value.Replace(',', '.');
                                var unit = m.Groups[3].Value;

                                if (double.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                                    return new Reading(true, status, v, unit, line);
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException) when (tryAllPortsIfBusy)
                {
                    // Port is in use; continue to next candidate
                    continue;
                }
                catch (Exception ex) when (tryAllPortsIfBusy || !(ex is UnauthorizedAccessException))
                {
                    // Other errors always move on to the next port; an UnauthorizedAccessException
                    // reaches this filter only when tryAllPortsIfBusy is true.
                    continue; // try next candidate
                }
            }

            // Reached when every candidate port failed, was busy or gave no stable line.
            throw new IOException($"No accessible serial port yielded a stable weight. Ensure {preferredPort} isn’t in use, then try again.");
        }
    }
}
