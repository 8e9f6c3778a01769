/*
 * Only two values are defined, 7 and 10; no other number has a member.
 */
namespace Pos_dk.Enums
{
    public enum SupportedTouchHeader
    {
        TouchTable = 7,
        NotTouchTable = 10
    }
}
