namespace Ixbenix.Models
{
	public class CurrencyModel
	{
		public int Id { get; set; }
		public string CurrencyCode { get; set; }
	}
}
