/*
 * Links a quantity and amount of one MoneyId to a PengOptalingId and a PaymentId.
 */
namespace Pos_dk.Models
{
    public class PengOptalingMoneyModel
    {
        public int Id { get; set; }
        public int PengOptalingId { get; set; }
        public int MoneyId { get; set; }
        public int Qty { get; set; }
        public decimal Amount { get; set; }
        public int PaymentId { get; set; }
    }
}
