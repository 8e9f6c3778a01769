/*
 * Numeric ids of external card terminals, kept clear of Terminal's 6–9.
 */
namespace Pos_dk.Enums
{
    public enum SupportedExternalTerminals
    {
        Verifone = 1,
        Viva = 2,
        FlatPay = 3,
        PaxA920Pro = 4,
        SwitchIoBK = 5
    }
}
