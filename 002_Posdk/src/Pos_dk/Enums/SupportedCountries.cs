/*
 * Countries numbered 1 to 9, except Netherlands, which breaks the sequence with the value 125.
 */
namespace Pos_dk.Enums
{
    public enum SupportedCountries
    {
        Denmark = 1,
        Sweden = 2,
        Germany = 3,
        Britain = 4,
        Finland = 5,
        Kuwait = 6,
        Norway = 7,
        France = 8,
        Iraq = 9,
        Netherlands = 125
    }
}
