/*
 * Five payment states, numbered 1 to 5, so no member has the value 0.
 */
namespace Pos_dk.Common.MobilePay
{
    public enum SupportedMobilePayPaymentStates
    {
        CREATED = 1,
        AUTHORIZED = 2,
        ABORTED = 3,
        EXPIRED = 4,
        TERMINATED = 5
    }
}
