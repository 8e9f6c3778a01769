/*
 * Event types numbered 1 to 23 without gaps, with underscores standing in for spaces in the member
 * names. Only X_report and Z_report carry Display names. Any code that reads a Display Name from
 * the other members must handle the case where that attribute is missing.
 */
using System.ComponentModel.DataAnnotations;

namespace Pos_dk.Enums
{
    public enum SupportedSAFTEventTypes
    {
        Employee_log_In = 1,
        Employee_log_Out = 2,
        Open_Cash_Drawer = 3,
        Close_Cash_Drawer = 4,
        Update_Of_POS_Application = 5,
        [Display(Name = "X report")] X_report = 6,
        [Display(Name = "Z report")] Z_report = 7,
        Suspend_Transaction = 8,
        Resume_Transaction = 9,
        Sales_Receipt = 10,
        Return_Receipt = 11,
        Copy_Receipt = 12,
        Pro_Forma_Receipt = 13,
        Delivery_Receipt = 14,
        Training_Receipt = 15,
        Other_Reports_Or_Receipts = 16,
        Cash_Withdrawal = 17,
        Export_Of_Journal_To_External_Storage_cash_Register = 18,
        Price_Change = 19,
        Price_Look_Up = 20,
        Training_Mode_On = 21,
        Training_Mode_Off = 22,
        Memory_Full_Cash_Register = 23
    }
}
