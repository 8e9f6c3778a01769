/*
 * Party type with the value 1 for customer and 2 for supplier.
 */
namespace Pos_dk.Enums
{
    public enum SupportedSAFTCustSupType
    {
        Customer = 1,
        Supplier = 2
    }
}
