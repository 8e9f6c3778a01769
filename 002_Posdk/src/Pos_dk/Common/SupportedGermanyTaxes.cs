/*
 * Two tax kinds, numbered from 1, so no member has the value 0.
 */
namespace Pos_dk.Common
{
    public enum SupportedGermanyTaxes
    {
        Steuer7 = 1,
        Steuer19 = 2
    }
}
