namespace Pos_dk.Services.CashDro
{
    public enum CashDroTransactionType
    {
    }
}
