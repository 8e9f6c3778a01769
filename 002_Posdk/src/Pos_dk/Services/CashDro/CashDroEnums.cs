/*
 * Kinds of CashDro operations and the states an operation goes through. The number of a
 * CashDroTransactionType is the operation type sent as "type" with startOperation. Sale (4) and
 * Payment (3) are the machine's sale-with-change and pay-out operations; Charge (1), Withdrawal (2),
 * Income (5) and TransferToCassette (6) are still to be checked against the machine's integration
 * manual before they are used on a machine.
 */
namespace Pos_dk.Services.CashDro
{
    public enum CashDroTransactionType
    {
        Charge = 1,
        Withdrawal = 2,
        Payment = 3,
        Sale = 4,
        Income = 5,
        TransferToCassette = 6
    }

    /// <summary>
    /// State of an operation as askOperation reports it: I = pending acknowledge, Q = queued,
    /// E = executing, F = finished; anything else is Unknown.
    /// </summary>
    public enum CashDroOperationState
    {
        Unknown,
        PendingAcknowledge,
        Queued,
        Executing,
        Finished
    }
}
