/*
 * FlatPay service paths, each taken from the member name via ToString().
 */
namespace Pos_dk.Enums
{
    public enum SupportedFlatPayEndPoints
    {
        transactionlistener = 1,
        cancel = 2,
        guid = 3,
        xreport = 4,
        zreport = 5
    }
}
