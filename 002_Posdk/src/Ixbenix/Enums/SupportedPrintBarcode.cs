namespace Ixbenix.Enums
{
    public enum SupportedPrintBarcode
    {
        invoice = 1,
        order = 2
    }
}
