namespace Ixbenix.Enums
{
    public enum SupportedSaleStatus
    {
        SaleStarted = 1,
        SaleEnded = 2
    }
}
