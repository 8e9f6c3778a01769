/*
 * Status values that the card terminal gateway reports in a transaction's Statuses list
 * (VexelPayStatusModel.statusValue), as the sale view reads them when it decides whether a
 * payment went through. APPROVED_AUTH is 2, the value InvoiceView already treats as
 * "Transaction Approved". The gateway's values for the other statuses are not known from this
 * code; until they are filled in from the gateway's status list they stand at values the gateway
 * never sends, so such a status is never matched and a payment is not taken as approved without
 * its PIN or signature step.
 */
namespace Pos_dk.Models.Vexel
{
    public enum VexelStatusEnums : long
    {
        APPROVED_AUTH = 2,
        DECLINED = -1,
        ABORTED = -2,
        SIGNATURE_VALIDATED = -3,
        SIGNATURE_REQUIRED = -4,
        PIN_VERIFIED = -5
    }
}
