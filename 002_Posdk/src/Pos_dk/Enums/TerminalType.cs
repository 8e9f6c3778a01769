/*
 * Card terminal kinds as held in CompanyModel.TerminalId, for printing the terminal's answer that is
 * kept with a sale (FlatPaySaleHeaderModel.FlatpayResponse). The numbers follow the terminal ids the
 * rest of the program uses: 3 the FlatPay Connect client and 4 the PAX terminal (both answer JSON with
 * a cardholder receipt), 5 the Switchio terminal (its own JSON) and 2 the Dankort terminal (plain text).
 */
namespace Pos_dk.Enums
{
    public enum TerminalType
    {
        FlatPay_IP_BBS = 2,
        FlatPay_LAN = 3,
        FlatPay_USB = 4,
        FlatPay_IP = 5
    }
}
