/*
 * Only one cash machine type is defined, with the value 1.
 */
namespace Pos_dk.Enums
{
    public enum SupportedCashMachines
    {
        CashDro = 1
    }
}
