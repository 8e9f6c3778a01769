/*
 * Status values that the card terminal gateway reports in a transaction's Statuses list
 * (VexelPayStatusModel.statusValue), as the sale view reads them when it decides whether a
 * payment went through. APPROVED_AUTH is 2, the value InvoiceView already treats as
 * "Transaction Approved"; ABORTED is 13, the last status the cancel button of VexelPayDialogBox
 * waits for. The gateway's values for the other statuses are not known from this code: they are
 * set apart from the values the code already reads (2, 10, 12 for the card removed, 13) and are
 * to be checked against the gateway's status list (README).
 */
namespace Pos_dk.Models.Vexel
{
    public enum VexelStatusEnums : long
    {
        APPROVED_AUTH = 2,
        DECLINED = 3,
        ABORTED = 13,
        SIGNATURE_VALIDATED = 6,
        SIGNATURE_REQUIRED = 5,
        PIN_VERIFIED = 4
    }
}
