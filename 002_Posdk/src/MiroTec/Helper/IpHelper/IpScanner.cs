/*
 * Checks whether the card terminal configured in GlobalInfo can be reached on the local network
 * and is the device it claims to be. GetTerminalStatus checks that the stored IP and MAC are
 * present, pings the IP, then reads the ARP cache through GetArpTable and tests the result with
 * VerifyDevice and CheckUniqueIP. The result is a readable string, and an empty string means every
 * check passed. GetMacAddressFromArpTable reads the same "arp -a" output separately and returns
 * only the MAC listed for one IP. When the ping or the arp process fails, the error is logged
 * through GlobalInfo.WriteLog and treated as a negative result rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using MiroTec.Model;
using Pos_dk.Helper;

namespace MiroTec.Helper.IpHelper
{
    public static class IpScanner
    {
        /// <summary>
        /// Returns "" when every check passes. Otherwise it returns the message of the first check
        /// that fails, in this order: empty IP, empty MAC, ping, IP/MAC pairing, IP uniqueness.
        /// </summary>
        public static string GetTerminalStatus()
        {
            string terminalIp = GlobalInfo.VexelPayInfo.IpAddress;
            string terminalMac = GlobalInfo.VexelPayInfo.Mac;

            string error = "";

            if (string.IsNullOrWhiteSpace(terminalIp))
            {
                error = "Ip address is empty";
                return error;
            }

            if (string.IsNullOrWhiteSpace(terminalMac))
            {
                error = "Mac address is empty";
                return error;
            }

            // The ping runs before the ARP table is read. For a host on the same subnet, a
            // successful ping normally leaves a fresh entry in the ARP cache for arp -a to list.
            bool isPingable = PingDevice(terminalIp);
            if (!isPingable)
            {
                error = "The Card terminal with IP " + terminalIp + " is NOT connected to your router.";
                return error;
            }

            List<NetworkDeviceModel> arpTable = GetArpTable();
            // Both checks are computed from the same snapshot before either is tested, so a
            // pairing failure is reported ahead of a duplicate IP even when both apply.
            bool isDeviceVerified = VerifyDevice(arpTable, terminalIp, terminalMac);
            bool isIpUnique = CheckUniqueIP(arpTable, terminalIp);

            if (!isDeviceVerified)
            {
                error = "The Card terminal with IP " + terminalIp + " and MAC " + terminalMac + " is NOT connected to your router.";
                return error;
            }

            if (!isIpUnique)
            {
                // This check just ensures that only 1 device has the same IP
                error = "Another device is using the IP address " + terminalIp + ".";
                return error;
            }

            return error;
        }

        /* "arp" command provides a list of devices that connected to your device */
        public static List<NetworkDeviceModel> GetArpTable()
        {
            // The list stays empty when arp fails or its output has no matching lines, so callers
            // see no devices rather than an exception.
            List<NetworkDeviceModel> arpDevices = new List<NetworkDeviceModel>();

            try
            {
                string output;
                using (Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "arp",
                        Arguments = "-a",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                })
                {
                    process.Start();
                    // The output is read to the end before WaitForExit, so the child process
                    // cannot block on a full stdout buffer while this thread waits for it.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                Regex regex = new Regex(@"(\d+\.\d+\.\d+\.\d+)\s+([\da-fA-F]{2}(-|:)[\da-fA-F]{2}(-|:)[\da-fA-F]{2}(-|:)[\da-fA-F]{2}(-|:)[\da-fA-F]{2}(-|:)[\da-fA-F]{2})");
                MatchCollection matches = regex.Matches(output);

                foreach (Match match in matches)
                {
                    arpDevices.Add(new NetworkDeviceModel
                    {
                        IPAddress = match.Groups[1].Value,
                        MACAddress = match.Groups[2].Value
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetArpTable", "Error", ex.Message);
                Console.WriteLine("Error retrieving ARP table: " + ex.Message);
            }
            return arpDevices;
        }

        public static bool VerifyDevice(List<NetworkDeviceModel> devices, string ipAddress, string macAddress)
        {
            foreach (var device in devices)
            {
                // The IP must match exactly, while the MAC comparison ignores case but not
                // separators: "AA-BB-CC-DD-EE-FF" matches "aa-bb-cc-dd-ee-ff" but not
                // "aa:bb:cc:dd:ee:ff".
                if (device.IPAddress == ipAddress && device.MACAddress.Equals(macAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool CheckUniqueIP(List<NetworkDeviceModel> devices, string ipAddress)
        {
            int count = 0;
            foreach (var device in devices)
            {
                if (device.IPAddress == ipAddress)
                {
                    count++;
                }
            }
            return count <= 1; // Should return true if count equals 1 or 0
        }

        // This method calls "Ping" command to determine whether the device is on the same network or not
        public static bool PingDevice(string ipAddress)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // Send blocks the calling thread for up to 3000 ms. An unreachable host
                    // returns a status other than Success, while an address that cannot be
                    // resolved throws and is caught below.
                    PingReply reply = ping.Send(ipAddress, 3000); // 3-second timeout

                    if (reply.Status == IPStatus.Success)
                    {
                        Console.WriteLine($"Ping successful: {ipAddress}");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine($"Ping failed: {ipAddress}");
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PingDevice", "Error", ex.Message);
                Console.WriteLine($"Error pinging {ipAddress}: {ex.Message}");
            }
            return false;
        }

        // This method calls "arp -a" command to get the MAC address
        public static string GetMacAddressFromArpTable(string ipAddress)
        {
            try
            {
                string output;
                using (Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "arp",
                        Arguments = "-a",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                })
                {
                    process.Start();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                
                // Match the IP address and capture surrounding MAC address
                string pattern = @"\b" + Regex.Escape(ipAddress) + @"\b.*?(([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2})";
                Match match = Regex.Match(output, pattern);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetMacAddressFromArpTable", "Error", ex.Message);
                Console.WriteLine("Error retrieving MAC address: " + ex.Message);
            }
            // Null means either the arp call failed or the IP was not listed.
            return null;
        }
    }
}
