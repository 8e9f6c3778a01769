/*
 * Holds an HTTP reply's body, textual status code and success flag.
 */
namespace Pos_dk.Models
{
    public class HttpResponseModel
    {
        public string Content { get; set; }
        public string StatusCode { get; set; }
        public bool IsSuccessStatusCode { get; set; }
    }
}
