/*
 * Print kinds numbered 1 to 3: invoice, order and last saved.
 */
namespace Pos_dk.Enums
{
    public enum SupportedPrint
    {
        Invoice = 1,
        Order = 2,
        LastSaved = 3
    }
}
