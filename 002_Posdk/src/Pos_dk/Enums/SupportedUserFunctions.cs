/*
 * User permissions numbered 1 to 6, from deleting orders onward.
 */
namespace Pos_dk.Enums
{
    public enum SupportedUserFunctions
    {
        DeleteOrder = 1,
        ChangePriceOnSale = 2,
        DeleteItem = 3,
        ChangeItemUnit = 4,        
        XReport = 5,
        Invintory = 6
    }
}
