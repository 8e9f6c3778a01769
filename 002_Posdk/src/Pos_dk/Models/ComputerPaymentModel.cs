/*
 * Plain data holder pairing a computer id with a payment id and payment name.
 */
namespace Pos_dk.Models
{
    public class ComputerPaymentModel
    {
        public int Id { get; set; }
        public int ComputerId { get; set; }
        public int PaymentId { get; set; }
        public string PaymentName { get; set; }
    }
}
