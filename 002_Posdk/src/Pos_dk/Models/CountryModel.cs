/*
 * Plain data record for a country: id, name, code, currency text, two flags and an int
 * DecimalPlace count.
 */
namespace Pos_dk.Models
{
    public class CountryModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsRounding { get; set; }
        public bool IsTss { get; set; }
        public string CountryCode { get; set; }
        public string CountryCurrency { get; set; }
        public int DecimalPlace { get; set; }
    }
}
