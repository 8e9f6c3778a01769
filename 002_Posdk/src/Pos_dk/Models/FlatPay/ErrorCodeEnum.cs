/*
 * Result codes: no error, invalid argument, or transaction not found.
 */
namespace Pos_dk.Models.FlatPay
{
    public enum ErrorCodeEnum
    {
        NO_ERROR,
        INVALID_ARG,
        TRANSACTION_NOT_FOUND
    }
}
