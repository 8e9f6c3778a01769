namespace Pos_dk.Models.CashDro
{
    public class CashDroModel
    {
    }
}
