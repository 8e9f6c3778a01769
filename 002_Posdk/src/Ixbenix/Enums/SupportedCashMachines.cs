namespace Ixbenix.Enums
{
    public enum SupportedCashMachines
    {
        CashDro = 1
    }
}
