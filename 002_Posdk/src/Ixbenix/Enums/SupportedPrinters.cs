namespace Ixbenix.Enums
{
    public enum SupportedPrinters
    {
        BlueTooth_printer = 0
    }
}
