/*
 * Carries one sales receipt header as plain settable properties: ids, creation date, seller and
 * customer, discount, payment amounts, totals, tax and weight figures. Nothing is validated or
 * derived, and no change notification is raised.
 */
using System;

namespace Pos_dk.Models
{
    /// <summary>
    /// Until a caller fills it, every property stays at 0, false, null or DateTime.MinValue.
    /// </summary>
    public class SalesHeaderClass
    {
        public int BilagnrId { get; set; }
        public DateTime Oprettelsesdato { get; set; }
        public int SalgerID { get; set; }
        public string SallerName { get; set; }
        public int KundeID { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal Kontant { get; set; }
        public decimal Dankort { get; set; }
        public int kreditId { get; set; }
        public string Kommentar { get; set; }
        public string Kommentar2 { get; set; }
        public bool Invoice { get; set; }
        public string BilagOrOrderOrLastOne { get; set; }
        public decimal TotalBelob { get; set; }
        public decimal TilbageBetaling { get; set; }
        public decimal KreditBelob { get; set; }
        public decimal GaveKortBelob { get; set; }
        /// <summary>
        /// NetAmount and VatAmount are stored separately and never checked against TotalBelob here.
        /// </summary>
        public decimal NetAmount { get; set; }
        public decimal VatAmount { get; set; }
        public decimal InvoiceWeight { get; set; }
        public int InvoiceItemsQuntity { get; set; }
        public int ComputerId { get; set; }
        public bool IsTssComputer { get; set; }
        public string FiskalySaleHeaderQR { get; set; }
        public int PaymentId { get; set; }
        public string InvoiceOrOrder { get; set; }
        public bool IsOrderPayedInWP { get; set; }
    }
}
