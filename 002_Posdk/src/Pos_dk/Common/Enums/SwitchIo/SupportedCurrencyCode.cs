/*
 * Currencies with readable names in their Display attributes and fixed integer values, which are
 * not in ascending order.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Common.Enums.SwitchIo
{
    public enum SupportedCurrencyCode
    {
        [Display(Name = "Danish Krone")]
        DKK = 208,

        [Display(Name = "Euro")]
        EUR = 978,

        [Display(Name = "US Dollar")]
        USD = 840,

        [Display(Name = "British Pound")]
        GBP = 826,

        [Display(Name = "Swedish Krona")]
        SEK = 752,

        [Display(Name = "Norwegian Krone")]
        NOK = 578,

        [Display(Name = "Swiss Franc")]
        CHF = 756
    }
}
