/*
 * Payment types whose numbers follow neither the declaration order nor an unbroken sequence. For
 * example, DankortNetherland is 23 and Kontant is 15, and 16, 17, 21 and 22 are unused, so stored
 * numbers must keep these exact values.
 */
namespace Pos_dk.Common
{
    public enum SupportedPayments
    {
        DankortDenmark = 1,
        MobilePayDenmark = 2,
        Overførsel = 3,
        DankortGermany = 4,
        DankortFinland = 5,
        DankortNetherland = 23,
        Justeat = 6,
        Gavekort = 7,
        Wolt = 8,
        Foodora = 9,
        MobilePayWeb = 10,
        WebShop = 11,
        Kontant = 15,
        DankortSweden = 12,
        MobilePaySweden = 13,
        Presentkort = 14,
        Swish = 18,
        Kontanter = 19,
        AtBetale = 20
    }
}
