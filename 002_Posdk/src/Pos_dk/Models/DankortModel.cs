/*
 * Settings record keyed by Id and Pc_Id holding type, currency, Password, AuthCode, Token,
 * gratuity text, reference and fee options; every value is stored as given.
 */
using System;

namespace Pos_dk.Models
{
    public class DankortModel
    {
        public int Id { get; set; }
        public int Pc_Id { get; set; }
        public string Type { get; set; }
        public string Currency { get; set; }
        public string Password { get; set; }
        public string AuthCode { get; set; }
        public string Token { get; set; }
        public string Gratuity { get; set; }
        /// <summary>
        /// Fee is a flag and FeeAmount a separate decimal; setting one never changes the other.
        /// </summary>
        public bool Fee { get; set; }
        public string Refnr { get; set; }
        public string Param1 { get; set; }
        public bool KeyEntry { get; set; }
        public string Administration { get; set; }
        public decimal FeeAmount { get; set; }
    }
}
