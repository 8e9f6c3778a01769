/*
 * Optional function lines numbered 1 to 21 without gaps. Code that stores or compares these
 * integers depends on each member keeping its number, so new entries should take a new value
 * instead of reusing or shifting an existing one.
 */
namespace Pos_dk.Enums
{
    public enum SupportedFunctionLines
    {
        Calander = 1,
        Export = 2,
        AddCustomer = 3,
        SpecialPrice = 4,
        Currency = 5,
        TakeAway = 6,
        PrintKitchen = 7,
        SpecialPriceAutoChange = 8,
        GroupPriceChange = 9,
        ExportInvoiceWithCustomerNo = 10,
        Color = 11,
        EmailAfterSale = 12,
        Table = 13,
        SendEmailWithPdf = 14,
        ExportImportCSV = 15,
        CreditSale = 16,
        AddCompanyNameToIngredients = 17,
        DALVARIOPaxTerminalCheckXReport = 18,
        DALVARIOPaxTerminalCheckHistory = 19,
        DALVARIOPaxTerminalCheckCloud = 20,
        SendEmailWhenOrderIsDone = 21

    }
}
