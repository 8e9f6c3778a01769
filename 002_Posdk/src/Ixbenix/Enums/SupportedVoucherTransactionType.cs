namespace Pos_dk.Enums
{
    public enum SupportedVoucherTransactionType
    {
        P_Og_H = 11001,
        Credit_Note = 11006
    }
}
