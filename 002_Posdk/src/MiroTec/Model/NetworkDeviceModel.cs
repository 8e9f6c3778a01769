/*
 * Holds one IP and MAC pair parsed from arp output by IpScanner.
 */
namespace MiroTec.Model
{
    public class NetworkDeviceModel
    {
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
    }
}
