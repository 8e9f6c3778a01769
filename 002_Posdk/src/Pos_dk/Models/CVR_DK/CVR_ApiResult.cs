namespace Pos_dk.Models.CVR_DK
{
    /// <summary>
    /// A company as the CVR API answers a search: name, address, contact data and VAT number.
    /// </summary>
    public class CVR_ApiResult
    {
        public string VAT { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
