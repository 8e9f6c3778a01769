/*
 * Barcode print targets: 1 for invoice, 2 for order.
 */
namespace Pos_dk.Enums
{
    public enum SupportedPrintBarcode
    {
        invoice = 1,
        order = 2
    }
}
