/*
 * Flat data that pairs order fields such as Order_id, Customer_id and Order_datetime with one
 * item's id, quantity, price and text. It has no logic and no change notification.
 */
using System;

namespace Pos_dk.Models
{
    /// <summary>
    /// A Class for Website Order
    /// </summary>
    public class WebSiteOrder
    {
        /// <summary>
        /// A Property
        /// </summary>
        public int Order_id { get; set; }
        public int Customer_id { get; set; }
        public DateTime Order_datetime { get; set; }
        public string Order_Lines_id { get; set; }
        public int Item_id { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Price is a double, unlike the decimal prices in VarePris, so values can carry binary
        /// rounding.
        /// </summary>
        public double Price { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public int OfferId { get; set; }
        public int TaxId { get; set; }
        public int Item_number { get; set; }

    }
}
