/*
 * Holds one card transaction record as plain settable properties with no logic. Amounts are
 * decimal and the local transaction time is a DateTime. Identifiers such as card number, terminal,
 * device, reference and payment id are kept as strings.
 */
using System;

namespace Pos_dk.Models.DALVARIO
{
    public class DALVARIOTransactionModel 
    {
        public int Id { get; set; }

        public string merchant_name { get; set; }

        public string trx_response_code { get; set; }

        public string card_number { get; set; }

        public string currency { get; set; }
        public decimal trx_amount { get; set; }
        public DateTime local_trx_date { get; set; }
        public string card_scheme { get; set; }
        
        public string terminal_cp_id { get; set; }
        public string device_id { get; set; }
        public decimal tip_amount { get; set; }
        public string reference_number { get; set; }
        public string paymentId { get; set; }

    }
}
