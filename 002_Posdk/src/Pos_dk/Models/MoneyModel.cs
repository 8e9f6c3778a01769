/*
 * One money denomination with its value and coin flag, plus a quantity and an amount tied to a
 * PaymentId.
 */
namespace Pos_dk.Models
{
    public class MoneyModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
        public bool IsCoin { get; set; }
        public int PaymentId { get; set; }
        public int Qty { get; set; }
        public decimal Amount { get; set; }
    }
}
