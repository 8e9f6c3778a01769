/*
 * Settings holder whose constructor gives a starting value to each of its nine properties, so no
 * string property starts out null.
 */
namespace Pos_dk.Models
{
    public class CashGuardSettingModel
    {
        public CashGuardSettingModel()
        {
            AutoPayoutAll = false;
            AutoRegretAll = false;
            CashRegisterName = "CR 2";
            CashierName = "Cashier 8";
            // ComPortName and ConnectToIp start as empty strings, not null, while UsesComPort
            // starts true and ConnectOverPort starts at 3101.
            ComPortName = "";
            ConnectOverPort = 3101;
            ConnectToIp = "";
            IsPremiumFamily = true;
            UsesComPort = true;
        }

        public bool AutoRegretAll { get; set; }
        public bool AutoPayoutAll { get; set; }
        public bool IsPremiumFamily { get; set; }
        public bool UsesComPort { get; set; }
        public string ComPortName { get; set; }
        public string ConnectToIp { get; set; }
        public int ConnectOverPort { get; set; }

        public string CashRegisterName { get; set; }
        public string CashierName { get; set; }
    }
}
