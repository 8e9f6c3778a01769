namespace Pos_dk.Services.CashDro
{
    /// <summary>
    /// State of a cash machine operation, read from the state letter askOperation returns:
    /// I = PendingAcknowledge, Q = Queued, E = Executing, F = Finished; any other letter is Unknown.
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
