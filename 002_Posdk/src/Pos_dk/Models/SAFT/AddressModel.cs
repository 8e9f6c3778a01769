namespace Pos_dk.Models.SAFT
{
    /// <summary>
    /// A street or postal address as the SAF-T file writes it.
    /// </summary>
    public class AddressModel
    {
        public string Streetname { get; set; }
        public string Number { get; set; }
        public string Building { get; set; }
        public string AdditionalAddressDetails { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
    }
}
