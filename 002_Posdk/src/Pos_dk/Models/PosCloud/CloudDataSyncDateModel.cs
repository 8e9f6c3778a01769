/*
 * Tracks sync progress for each table: the last sync date as a string, the table and primary-key
 * column names, created and changed times, a client id, and API credentials.
 */
using System;

namespace Pos_dk.Models.PosCloud
{
    public class CloudDataSyncDateModel
    {
        public int Id { get; set; }
        public string LastSyncDate { get; set; }
        public string TableName { get; set; }
        public string PKColumn { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastChange { get; set; }
        public int AspNetDALVARIOClientId { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
    }
}
