namespace Ixbenix.Common.MessengerClasses
{
    public class UpdateStartAmountMessage
    {

    }
}
