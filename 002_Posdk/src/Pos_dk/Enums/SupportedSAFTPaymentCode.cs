/*
 * Payment codes numbered 12001 to 12011, plus Other at 12999, which leaves 12012 to 12998 unused.
 * Each Display Name holds the Danish wording for its code. Because the numbers come in a fixed
 * block instead of starting at 1, casting an arbitrary small integer to this enum gives a value
 * with no named member.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedSAFTPaymentCode
    {
        [Display(Name = "Kontant")] Cash = 12001,
        [Display(Name = "Debitorkort (Dankort)")] DebitCard = 12002,
        [Display(Name = "Kreditkort")] CreditCard = 12003,
        [Display(Name = "Bankkonto")] BankAccount = 12004,
        [Display(Name = "Gavekort")] GiftToken = 12005,
        [Display(Name = "Kundekonto")] CustomerCard = 12006,
        [Display(Name = "Loyalitetsprogram/bonusopsparing/mærker")] LoyaltyStamps = 12007,
        [Display(Name = "Flaskepant og andre varer med pantværdi")] BottleDeposit = 12008,
        [Display(Name = "Check")] Check = 12009,
        [Display(Name = "Tilgodebevis")] CreditNote = 12010,
        [Display(Name = "Mobiltelefonløsninger/mobilePay")] MobilePhoneApps = 12011,
        [Display(Name = "Øvrige")] Other = 12999
    }
}
