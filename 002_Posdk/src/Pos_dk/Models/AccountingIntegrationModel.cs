/*
 * Settings record for one accounting integration: the sending computer id, the service BaseUrl,
 * two token strings, an active flag, and the date from which data is uploaded.
 */
using System;

namespace Pos_dk.Models
{
    public class AccountingIntegrationModel
    {
        public int Id { get; set; }
        public int SendDataFromComputerId { get; set; }
        public string Name { get; set; }
        public string BaseUrl { get; set; }
        /// <summary>
        /// Both tokens are held as ordinary string properties with no handling in this class.
        /// </summary>
        public string AppSecretToken { get; set; }
        public string AgreementGrantToken { get; set; }
        public string Comment { get; set; }
        public bool IsActive { get; set; }
        public int Junalnr { get; set; }
        public string Text { get; set; }
        public DateTime StartDateToUploadData { get; set; }
    }
}
