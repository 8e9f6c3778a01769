/*
 * FlatPay transaction kinds, with the value 1 for sale and 2 for refund.
 */
namespace Pos_dk.Enums
{
    public enum SupportedFlatPayTransactionType
    {
        SALE = 1,
        REFUND = 2
    }
}
