/*
 * Outcome of a terminal transaction, either succeeded or failed, numbered from 1.
 */
namespace Pos_dk.Common
{
    public enum SupportedTerminalTransactions
    {
        Succeed = 1,
        Failed = 2
    }
}
