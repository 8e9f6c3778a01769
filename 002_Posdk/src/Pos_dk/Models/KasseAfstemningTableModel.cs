/*
 * One row with report ids, start amount, comment, status flags and creation time.
 */
using System;

namespace Pos_dk.Models
{
    public class KasseAfstemningTableModel
    {
        public int KasserapportId { get; set; }
        public int Kasenr { get; set; }
        public decimal StartBelob { get; set; }
        public string Kommontar { get; set; }
        /// <summary>
        /// Nullable, so it has three states: true, false, or null when unset.
        /// </summary>
        public bool? KasseBlevStemet { get; set; }
        public bool Status { get; set; }
        public DateTime Created { get; set; }
    }
}
