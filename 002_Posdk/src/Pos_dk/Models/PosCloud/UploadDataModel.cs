/*
 * One change sent upstream. It carries the client id, current version, table name, a
 * single-character operation, the row id, the row data as a string, relation column names, API
 * credentials and the operation time.
 */
using System;

namespace Pos_dk.Models.PosCloud
{
    public class UploadDataModel
    {        
        public int AspNetDALVARIOClientId { get; set; }
        public long CurrentVersion { get; set; }
        public string TableName { get; set; }
        public Char Operation { get; set; }
        public String Id { get; set; }
        /// <summary>
        /// PrimaryKey starts null, the same value any unset string property has, so a row sent
        /// without a key carries null.
        /// </summary>
        public string PrimaryKey { get; set; } = null;
        public String Data { get; set; }
        public string RelationTableParentColumnName { get; set; }
        public string RelationTableChildColumnName { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public System.DateTime OperationDate { get; set; }
    }
}
