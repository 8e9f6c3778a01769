/*
 * Report search criteria numbered 1 to 13 without gaps, from period through account.
 */
namespace Pos_dk.Enums
{
    public enum SupportedSearchOptions
    {
        Period = 1,
        Seller = 2,
        Customer = 3,
        AllItems = 4,
        Item = 5,
        AllGroups = 6,
        Group = 7,
        GroupDetails = 8,
        Credit = 9,
        CreditNote = 10,
        Supplier = 11,
        GiftCard = 12,
        Account = 13
    }
}
