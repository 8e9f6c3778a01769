/*
 * Two payment methods, numbered from 1, so no member has the value 0.
 */
namespace Pos_dk.Common.MobilePay
{
    public enum SupportedMobilePayPaymentMethods
    {
        WALLET = 1,
        CARD = 2
    }
}
