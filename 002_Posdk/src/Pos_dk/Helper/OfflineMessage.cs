namespace Pos_dk.Helper
{
    /// <summary>
    /// Notes that GlobalFunctions.PrintDanishMessage prints on the receipt printer when a sale
    /// goes through without the check it asks for (Alder: the customer's age was not checked).
    /// </summary>
    public enum OfflineMessage
    {
        Alder = 1
    }
}
