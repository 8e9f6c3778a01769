/*
 * Menu entries numbered 1 to 15. Each Display Name holds a string such as "CartOutline" rather
 * than a label, and InventoryStatus and OnlineOrder have empty strings there. The numbers match
 * SupportedUserControls member for member: StartSale and SaleStartView are both 1, Setting and
 * SettingView are both 15.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedMenus
    {
        [Display(Name = "LockOpenVariantOutline")]StartSale = 1,
        [Display(Name = "CartOutline")]Sale = 2,
        [Display(Name = "LockOutline")]EndSale = 3,
        [Display(Name = "Calculator")]DailyReport = 4,
        [Display(Name = "CategoryOutline")]Group = 5,
        [Display(Name = "TagOutline")]Item = 6,
        [Display(Name = "")]InventoryStatus = 7,
        [Display(Name = "SaleOutline")]Offer = 8,
        [Display(Name = "CardGiftcard")]GiftCard = 9,
        [Display(Name = "ReportBar")]Reporting = 10,
        [Display(Name = "UserSupervisor")]Customer = 11,
        [Display(Name = "UserOutline")]Employee = 12,
        [Display(Name = "")]OnlineOrder = 13,
        [Display(Name = "InvoiceOutline")]PaymentRegistration = 14,
        [Display(Name = "Settings")]Setting = 15,
    }
}
