/*
 * Result of a sync call: a success flag, the inserted, updated and deleted counts, and error,
 * status-code and response text strings.
 */
namespace Pos_dk.Models.PosCloud
{
    public class ResponseModel
    {
        public bool Success { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int DeletedCount { get; set; }
        public string ErrorMessage { get; set; }
        public string StatusCode { get; set; }
        public string responseText { get; set; }
    }
}
