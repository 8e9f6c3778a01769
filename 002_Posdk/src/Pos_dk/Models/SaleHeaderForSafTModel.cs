/*
 * Flat record of one sale: computer and sale ids, amount, VAT amount, card payment, date, payment
 * id and info, user id and a License string.
 */
using System;

namespace Pos_dk.Models
{
    public class SaleHeaderForSafTModel
    {
        public int ComputerId { get; set; }
        public int Id { get; set; }
        public decimal Amount { get; set; }
        public decimal VatAmount { get; set; }
        public decimal CardPayment { get; set; }
        public DateTime Date { get; set; }
        public int PaymentId { get; set; }
        public string PaymentInfo { get; set; }
        public int UserId { get; set; }
        public string License { get; set; }
    }
}
