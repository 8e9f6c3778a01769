/*
 * Record pairing a numeric Id with a CurrencyCode string.
 */
namespace Pos_dk.Models
{
	public class CurrencyModel
	{
		public int Id { get; set; }
		public string CurrencyCode { get; set; }
	}
}
