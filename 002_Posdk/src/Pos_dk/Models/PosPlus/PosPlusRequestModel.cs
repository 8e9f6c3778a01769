/*
 * PosPlusRequestModel carries brutto as an integer, a breakdown per VAT rate, a refund flag, the
 * print type, receipt number, date string and control-unit identifiers. PosPlusSaleHeader links a
 * sale header and computer to a stored response string. PosPlusVatRateModel holds one integer for
 * each rate.
 */
using System;
using Newtonsoft.Json;

namespace Pos_dk.Models.PosPlus
{
    public class PosPlusRequestModel
    {
        public int brutto { get; set; }
        public PosPlusVatRateModel vatRateToSum { get; set; }
        public bool refund { get; set; }
        public string printType { get; set; }
        public int receiptNumber { get; set; }
        public string date { get; set; }
        public string applicationPackage { get; set; }
        public string controlUnitSerial { get; set; }

    }
    public class PosPlusSaleHeader
    {
        public int Id { get; set; }
        public int SaleHeaderId { get; set; }
        public string PosPlusResponse { get; set; }
        public DateTime Date { get; set; }
        public int ComputerId { get; set; }
        public int ReceiptNumber { get; set; }
        public DateTime LastChanged { get; set; }
    }
    public class PosPlusVatRateModel
    {
        /// <summary>
        /// Under Newtonsoft.Json, JsonProperty maps each rate to a numeric key, so Tax25 is written
        /// and read as "25". For example, {"0":0,"6":0,"12":0,"25":500} fills only Tax25, with 500.
        /// </summary>
        [JsonProperty("0")]
        public int Tax0 { get; set; }
        [JsonProperty("6")]
        public int Tax6 { get; set; }
        [JsonProperty("12")]
        public int Tax12 { get; set; }
        [JsonProperty("25")]
        public int Tax25 { get; set; }
    }
} 
