namespace Pos_dk.Models.Mobilepay
{
    public class MP_ErrorResponse
    {
    }
}
