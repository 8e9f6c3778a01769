/*
 * Sale item kinds numbered 101 to 107 instead of starting at 1.
 */
namespace Pos_dk.Enums
{
    public enum SupportedSaleItems
    {
        Discount = 101,
        Item = 102,
        PayCredit = 103,
        GiftCard = 104,
        GiftCardPayment = 105,
        TilSplit = 106,
        Splitbetaling = 107
    }
}
