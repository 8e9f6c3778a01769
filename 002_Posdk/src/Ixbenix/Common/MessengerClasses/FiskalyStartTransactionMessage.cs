namespace Ixbenix.Common.MessengerClasses
{
    internal class FiskalyStartTransactionMessage
    {
    }
}
