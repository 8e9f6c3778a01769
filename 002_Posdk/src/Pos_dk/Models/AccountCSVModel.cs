/*
 * Plain data holder pairing a tax entry (id, name, value and its title) with an account, amount
 * and description; Date is kept as text, while DayStart and DayEnd are DateTime values.
 */
using System;

namespace Pos_dk.Models
{
    public class AccountCSVModel
    {
        public int Id { get; set; }
        public int TaxId { get; set; }
        public string TaxName { get; set; }
        public string Date { get; set; }
        public decimal TaxValue { get; set; }
        public string Account { get; set; }
        public decimal Amount { get; set; }
        public string TaxValueTitle { get; set; }
        public string Description { get; set; }
        public DateTime DayStart { get; set; }
        public DateTime DayEnd { get; set; }
    }
}
