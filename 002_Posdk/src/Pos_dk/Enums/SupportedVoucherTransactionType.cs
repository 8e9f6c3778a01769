namespace Pos_dk.Enums
{
    // The same SAF-T event types as SAFTEventTypeId, under the names DBConnection uses.
    public enum SupportedVoucherTransactionType
    {
        P_Og_H = SAFTEventTypeId.OpenCashBox,
        Credit_Note = SAFTEventTypeId.Payment
    }
}
