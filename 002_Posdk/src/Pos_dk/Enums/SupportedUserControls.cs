/*
 * Views numbered 1 to 15, matching SupportedMenus member for member. Members 7 and 13 end in a
 * double underscore and have no counterpart with a View suffix.
 */
namespace Pos_dk.Enums
{
    public enum SupportedUserControls
    {
        SaleStartView = 1,
        SaleView = 2,
        SaleEndView = 3,
        DailyReportEditView = 4,
        GroupView = 5,
        ItemCreateView = 6,
        InventoryStatus__ = 7,
        OfferView = 8,
        GiftCardView = 9,
        ReportingView = 10,
        CustomerView = 11,
        UserView = 12,
        OnlineOrder__ = 13,
        PurchaseView = 14,
        SettingView = 15
    }
}
