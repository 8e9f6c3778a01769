namespace Ixbenix.Models
{
    public class HttpResponseModel
    {
        public string Content { get; set; }
        public string StatusCode { get; set; }
        public bool IsSuccessStatusCode { get; set; }
    }
}
