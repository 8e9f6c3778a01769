/*
 * Predefined SAF-T ids of the event types a cash transaction is booked under (EventTypeModel.PredefinedBasicID),
 * as ExecuteSql names them; the numbers are the ones its lines note (11001 opening, 11006 payment).
 */
namespace Pos_dk.Enums
{
    public enum SAFTEventTypeId
    {
        OpenCashBox = 11001,
        Payment = 11006
    }
}
