namespace Ixbenix.Common.MessengerClasses
{
    internal class ChangeToSaleTabMessage
    {
    }
}
