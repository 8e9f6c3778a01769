namespace Ixbenix.Common.MobilePay
{
    public enum SupportedMobilePayPaymentMethods
    {
        WALLET = 1,
        CARD = 2
    }
}
