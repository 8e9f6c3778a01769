/*
 * Two user flows, numbered from 1, so no member has the value 0.
 */
namespace Pos_dk.Common.MobilePay
{
    public enum SupportedMobilePayUserFlows
    {
        QR = 1,
        WEB_REDIRECT = 2
    }
}
