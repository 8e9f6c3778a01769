/*
 * Drives three serial devices: a RADWAG scale, an LED customer display and a serial printer. The
 * scale methods share one SerialPort field. Each call sets the port name from the constructor,
 * opens the port, sends a command and closes it in finally. So calls must not overlap, and every
 * failure is rethrown as ArgumentException. The display and printer methods instead open their own
 * short-lived ports, and they log or show errors without rethrowing. The display text is laid out
 * as two 20-character lines, with the second line headed by TotalText.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Pos_dk.View;

namespace Pos_dk.Helper
{
    class RADWAG_Weight
    {
        string pName;
        /// <summary>
        /// Shared by getWeight, zero and tare. Its name is replaced with pName before every Open,
        /// which is only allowed while the port is closed, so each method closes it in finally.
        /// </summary>
        SerialPort sp = new SerialPort("COM15", 4800);

        /// <summary>
        /// Label printed at the start of the display's second line, before the total amount.
        /// </summary>
        public string TotalText { get; set; }

        /// <summary>
        /// Takes the label from the language table when the key exists, and falls back to "Total"
        /// when the key is missing or its value is null or empty.
        /// </summary>
        public RADWAG_Weight(string portName)
        {
            pName = portName;
            if(GlobalInfo.CountryLanguage.ContainsKey("CustomerDisplayLabelTotal"))
            {
                TotalText = GlobalInfo.CountryLanguage["CustomerDisplayLabelTotal"]?.ToString();
            }
           if(string.IsNullOrEmpty(TotalText)) TotalText = "Total";
        }

        /// <summary>
        /// Asks the scale for a reading and returns it multiplied by 1000 and truncated to an int.
        /// No accepted reply, a read timeout or a parse failure all end as an ArgumentException.
        /// </summary>
        public int getWeight()
        {
            try
            {
                sp.PortName = pName;
                sp.Open();
                sp.ReadTimeout = 500;

                string readLine = "ingen ting";
                string retval = "";
                string[] lines;
                bool retry = false;

                // Drops bytes left from earlier traffic, so the first ReadLine sees a reply to
                // this request.
                sp.DiscardInBuffer();
                int count = 0;
                // Sends at most 10 requests and stops at the first reply that passes the check
                // below.
                while (!retry && count < 10)
                {
                    count += 1;
                    sp.Write("SUI\r\n");
                    Thread.Sleep(150);
                    // With ReadTimeout at 500 ms, a silent scale makes ReadLine throw
                    // TimeoutException. That exits the loop straight into the catch instead of
                    // trying again.
                    readLine = sp.ReadLine();
                    log(readLine);
                    lines = readLine.Split(' ');
                    // A reply counts only if splitting on single spaces gives at least 11 fields,
                    // field index 8 has at least three characters, and the line echoes "SUI".
                    // Field 8 is taken as the weight.
                    if (lines.Length >= 11 && lines[8].Length >= 3 && readLine.Contains("SUI"))
                    {
                        retry = true;
                        retval = lines[8];
                        // Swapping the point for a comma lets Convert.ToSingle, which parses with
                        // the current culture, read the value when that culture uses a comma as
                        // its decimal separator.
                        retval = retval.Replace(".", ",");
                    }
                }

                // Example: a weight field of "0,250" gives 0.25 × 1000 = 250. If no reply passed
                // the check, retval is still "", so Convert.ToSingle throws and the catch turns
                // that into an ArgumentException.
                return (int)(Convert.ToSingle(retval) * 1000);
            }
            catch (Exception ex)
            {
                log(ex.Message);
                throw new ArgumentException(ex.Message);
            }
            finally
            {
                sp.Close();
            }
        }

        /// <summary>
        /// Sends the "Z" command and closes the port without reading any reply.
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
                throw new ArgumentException(ex.Message);
            }
            finally
            {
                sp.Close();
            }
        }

        /// <summary>
        /// Sends the "T" command the same way as zero, with no reply read.
        /// </summary>
        public void tare()
        {
            try
            {
                sp.PortName = pName;
                sp.Open();
                sp.Write("T\r\n");
            }
            catch (Exception ex)
            {
                log(ex.Message);
                throw new ArgumentException(ex.Message);
            }
            finally
            {
                sp.Close();
            }
        }

        /// <summary>
        /// Appends a timestamp, the text and a blank line to a fixed file at the root of drive C.
        /// </summary>
        void log(string strLogText)
        {
            // Create a writer and open the file:
            StreamWriter log;

            if (!File.Exists("C:\\Weight_logfile.txt"))
            {
                log = new StreamWriter("C:\\Weight_logfile.txt");
            }
            else
            {
                log = File.AppendText("C:\\Weight_logfile.txt");
            }

            // Write to the file:
            log.WriteLine(DateTime.Now);
            log.WriteLine(strLogText);
            log.WriteLine();

            // Close stream
            log.Close();
        }

        /// <summary>
        /// Clears the LED display and shows the company name on it. It does nothing when the
        /// configured port is not among the system's port names, compared case-insensitively.
        /// </summary>
        public void ClearDisplay()
        {
            SerialPort _port = null;
            try
            {
                var ports = SerialPort.GetPortNames();
                bool isPort = ports.Any(x => x.Equals(GlobalInfo.CompanyInfo.SerialPortOfLED, System.StringComparison.OrdinalIgnoreCase));
                if (!isPort) return;

                _port = new SerialPort(GlobalInfo.CompanyInfo.SerialPortOfLED, 9600, Parity.None, 8, StopBits.One);
                _port.Handshake = Handshake.None;
                _port.Encoding = Encoding.ASCII;
                _port.Open();
                if (_port.IsOpen)
                {
                    byte[] MyBytes = { 0x0C };
                    _port.Write(MyBytes, 0, 0x01);
                    // The same one-byte command is written twice before any text is sent.
                    _port.Write(MyBytes, 0, 0x01);
                    _port.BaseStream.Flush();
                    _port.Write(GlobalInfo.CompanyInfo.Navn);
                    // The pause gives the driver time to send the text before Close.
                    Thread.Sleep(100);
                    _port.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so a display fault never stops the caller.
                GlobalInfo.WriteLog("ClearDisplay", "Error", ex.Message);
            }
            finally
            {
                _port?.Close();
            }
        }

        /// <summary>
        /// Writes one 40-character message: a 20-character item line with the price right-aligned,
        /// then TotalText and the total right-aligned in the next 20 characters. Unlike
        /// ClearDisplay, this method does not check first that the port exists.
        /// </summary>
        public void writeTextToLedDisplay(string beskrivelse, string linePrice, string total)
        {
            SerialPort _port = null;
            try
            {
                // klink engelsk vest europæisk ASCII for at undgå fejl med LED display
                // Navnet på dansk varer navn kan sommetider indeholde æ,ø,å og det giver fejl i LED display
                beskrivelse = beskrivelse?.Replace("ø", "oe");
                // Only these lowercase letters are mapped. Any other non-ASCII character is sent
                // as '?' by the ASCII encoding.
                beskrivelse = beskrivelse?.Replace("å", "aa");
                beskrivelse = beskrivelse?.Replace("æ", "ae");
                _port = new SerialPort(GlobalInfo.CompanyInfo.SerialPortOfLED, 9600, Parity.None, 8, StopBits.One);
                _port.PortName = GlobalInfo.CompanyInfo.SerialPortOfLED;
                _port.Handshake = Handshake.None;
                _port.Encoding = Encoding.ASCII;
                _port.Open();

                if (_port.IsOpen)
                {
                    byte[] MyBytes = { 0x0C };
                    _port.Write(MyBytes, 0, 0x01);
                    _port.Write(MyBytes, 0, 0x01);

                    int length1 = 0;
                    int x = 0;
                    int maxTekstLeangth = 0;
                    string blanks = "";
                    string msg = "";
                    string linie = "";

                    length1 = linePrice.ToString().Length;
                    // 19 leaves room for the single space before the price. Example: linePrice
                    // "12,50" gives a maximum of 14, so "Milk" gets 10 blanks: 4 + 10 + 1 + 5 = 20
                    // characters.
                    maxTekstLeangth = 19 - length1;
                    if (beskrivelse.Length > maxTekstLeangth)
                    {
                        beskrivelse = beskrivelse.Substring(0, maxTekstLeangth);
                        linie = beskrivelse + " " + linePrice;
                    }
                    else if (beskrivelse.Length < maxTekstLeangth)
                    {
                        x = maxTekstLeangth - beskrivelse.Length;
                        while (x > 0)
                        {
                            blanks += " ";
                            x--;
                        }
                        linie = beskrivelse + blanks + " " + linePrice;
                    }
                    else
                    {
                        linie = beskrivelse + " " + linePrice;
                    }
                    length1 = 0;
                    x = 0;
                    blanks = "";


                    // Example: "Total" and "125,00" give 20 - 5 - 6 = 9 blanks, and x ends at 0.
                    // When the sum is over 20, x stays negative and the label is cut below. For
                    // example, a 17-character total makes x = -2 and the label "Tot".
                    x = 20 - TotalText.Length - total.Length;
                    while (x > 0)
                    {
                        blanks += " ";
                        x--;
                    }

                    _port.BaseStream.Flush();
                    if (linie.Length == 20)
                    {
                        msg = linie + TotalText.Substring(0, TotalText.Length + x) + blanks + total;
                    }
                    else
                    {
                        // When the item line is not exactly 20 characters, 20 spaces take its
                        // place so the total still lands on the second line.
                        msg = "                    " + TotalText + blanks + total;
                    }

                    _port.Write(msg);
                    Thread.Sleep(100);
                    _port.Close();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("writeTextToLedDisplay", "Error", ex.Message);
            }
            finally
            {
                _port?.Close();
            }
        }

        /// <summary>
        /// Opens the given port with default SerialPort settings apart from the name, and sends
        /// "2000" followed by a newline.
        /// </summary>
        public void writeTextToBluetoothPrinter(string com)
        {
            try
            {
                SerialPort _port = new SerialPort();
                _port.PortName = com;
                _port.Open();

                if (_port.IsOpen)
                {
                    _port.WriteLine("2000");
                    _port.Close();
                }
                else
                {
                    // Shows a generic "Error" dialog when Open returned without an exception but
                    // the port is not open.
                    MessageBoxCustom messageBoxCustom = new MessageBoxCustom("Error", Pos_dk.View.MessageType.Error, Pos_dk.View.MessageButtons.Ok);
                    messageBoxCustom.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("writeTextToBluetoothPrinter", "Error", ex.Message);
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, Pos_dk.View.MessageType.Error, Pos_dk.View.MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }
        }
    }
}
