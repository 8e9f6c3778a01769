/*
 * One row change: a single-character operation code, a string id, an operation time and untyped
 * Data.
 */
using System;

namespace Pos_dk.Models.PosCloud
{
    public class RowModel
    {
        public char Operation { get; set; }
        public String Id { get; set; }
        public DateTime OperationDate { get; set; }
        public Object Data { get; set; }
    }
}
