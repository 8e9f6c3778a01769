/*
 * Empty type with no members; its type alone carries any meaning.
 */
namespace Pos_dk.Common.MessengerClasses
{
    public class UpdateStartAmountMessage
    {

    }
}
