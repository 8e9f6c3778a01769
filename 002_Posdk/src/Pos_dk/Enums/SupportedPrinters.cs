/*
 * A single printer kind, with the value 0, which is also the enum's default.
 */
namespace Pos_dk.Enums
{
    public enum SupportedPrinters
    {
        BlueTooth_printer = 0
    }
}
