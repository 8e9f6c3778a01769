/*
 * Log entry for one event on a computer: the receipt number, a name, a description, an event type
 * id and the request text.
 */
namespace Pos_dk.Models.PosPlus
{
    public class PosPlusLogModel
    {
        public int Id { get; set; }
        public int ComputerId { get; set; }
        public int ReceiptNumber { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Sweden_PosPlusEventTypeId { get; set; }
        public string RequestModel { get; set; }
    }
}
