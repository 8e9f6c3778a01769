/*
 * Activation types; None is 0 and is therefore the default value of this enum type.
 */
namespace Pos_dk.Enums
{
    public enum SupportedActivationTypes
    {
        None = 0,
        Trial = 1,
        Full = 2,
        Rent = 3
    }
}
