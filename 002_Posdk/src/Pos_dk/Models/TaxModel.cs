/*
 * Holds one tax rate record, Percent as a decimal, in plain settable properties that raise no
 * change notification.
 */
namespace Pos_dk.Models
{
    public class TaxModel
    {
        public TaxModel() { }
        public int Id { get; set; }
        public int CountryId { get; set; }
        public string Name { get; set; }
        public decimal Percent { get; set; }
        public bool DefaultTax { get; set; }
        public string AccountNo { get; set; }
        public string VatAcountNo { get; set; }
        public string VatCode { get; set; }
    }
}
