/*
 * Sale status with the value 1 for started and 2 for ended.
 */
namespace Pos_dk.Enums
{
    public enum SupportedSaleStatus
    {
        SaleStarted = 1,
        SaleEnded = 2
    }
}
