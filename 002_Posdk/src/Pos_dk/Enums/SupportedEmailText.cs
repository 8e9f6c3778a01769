/*
 * Kinds of email text, numbered 1 to 3.
 */
namespace Pos_dk.Enums
{
    public enum SupportedEmailText
    {
        AccountingEmail = 1,
        CustomerOrderEmail = 2,
        CustomerInvoiceEmail = 3
    }
}
