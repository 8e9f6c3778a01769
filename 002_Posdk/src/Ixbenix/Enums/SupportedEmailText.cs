namespace Ixbenix.Enums
{
    public enum SupportedEmailText
    {
        AccountingEmail = 1,
        CustomerOrderEmail = 2,
        CustomerInvoiceEmail = 3
    }
}
