namespace Pos_dk.Services.CashDro
{
    /// <summary>
    /// Operation types of the cash machine's startOperation call; the number is sent as the
    /// "type" parameter. Charge, Withdrawal, Payment and Sale are the machine's load, unload,
    /// pay-out and sale-with-change operations; the numbers of Income and TransferToCassette are
    /// to be checked against the machine's web service documentation.
    /// </summary>
    public enum CashDroTransactionType
    {
        Charge = 1,
        Withdrawal = 2,
        Payment = 3,
        Sale = 4,
        Income = 16,
        TransferToCassette = 17
    }
}
