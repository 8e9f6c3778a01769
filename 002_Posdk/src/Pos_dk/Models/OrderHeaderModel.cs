/*
 * Header of one order or invoice: totals, payment split, customer contact fields, seller and user
 * names, print and progress flags and a QR text. Each property is independent and nothing
 * recomputes totals.
 */
using System;

namespace Pos_dk.Models
{
    public class OrderHeaderModel
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Comment { get; set; }
        public string Comment2 { get; set; }
        /// <summary>
        /// Cash, Dankort and Amount are stored separately: setting Cash to 60 and Dankort to 40
        /// leaves Amount unchanged, so callers must keep it at 100 themselves; the same holds for
        /// NetAmount and VatAmount.
        /// </summary>
        public decimal Cash { get; set; }
        public decimal Dankort { get; set; }
        public decimal Amount { get; set; }

        public int CustomerLineId { get; set; }
        public int CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerPostalCode { get; set; }
        public string CustomerTlf { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerCVR { get; set; }

        public string UserName { get; set; }
        public int CompanyInformationI { get; set; }
        public string SallerName { get; set; }
        public bool IsPrinted { get; set; }

        /// <summary>
        /// Free text; no enum or check restricts its value.
        /// </summary>
        public string InvoiceOrOrder { get; set; }

        public decimal NetAmount { get; set; }
        public decimal VatAmount { get; set; }
        public decimal TotalWeight { get; set; }
        public int ComputerId { get; set; }
        public bool IsTss { get; set; }
        public string FiskalySaleHeaderQR { get; set; }
        public bool IsOrderInProgress { get; set; }
    }
}
