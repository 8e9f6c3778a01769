namespace Pos_dk.Models.SAFT
{
    public class AddressModel
    {
    }
}
