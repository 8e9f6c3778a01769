/*
 * Lookup key kinds, numbered from 0 instead of from 1.
 */
namespace Pos_dk.Enums
{
    public enum VarenrStegkodeModelnr
    {
        Varenr = 0,
        Modelnr = 1,
        Stregkode = 2
    }
}
