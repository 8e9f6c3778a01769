/*
 * Log entry: the class, function and event that logged it, free data and a comment, a DataId, the
 * computer and user names, and the creation time.
 */
using System;

namespace Pos_dk.Models
{
    public class LogModel
    {
        public int Id { get; set; }
        public string Class { get; set; }
        public string FunctionName { get; set; }
        public string Event { get; set; }
        public string Data { get; set; }
        public string Comment { get; set; }
        public long DataId { get; set; }
        public string ComputerName { get; set; }
        public string UserName { get; set; }
        public DateTime Created { get; set; }
    }
}
