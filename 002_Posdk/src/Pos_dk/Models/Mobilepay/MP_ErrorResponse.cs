namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Error body of a failed MobilePay API call.
    /// </summary>
    public class MP_ErrorResponse
    {
        public int Status { get; set; }

        public int StatusCode { get; set; }

        public string Message { get; set; }
    }
}
