/*
 * One downloaded row: the table name, id, primary key, row date, the row's data as a string, and
 * an error message.
 */
using System;

namespace Pos_dk.Models.PosCloud
{
    public class DownloadDataModel
    {
        public String TableName { get; set; }
        public long Id { get; set; }
        public string PrimaryKey { get; set; }
        public DateTime RowDate { get; set; }
        public string Data { get; set; }
        public string ErrorMessage { get; set; }
    }
}
