namespace Pos_dk.Models.SAFT
{
    /// <summary>
    /// The company's postal address as stored in the database; CountryId points at a country.
    /// </summary>
    public class CompanyInformationPostalModel
    {
        public string Streetname { get; set; }
        public string Number { get; set; }
        public string Building { get; set; }
        public string AdditionalAddressDetails { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public int CountryId { get; set; }
    }
}
