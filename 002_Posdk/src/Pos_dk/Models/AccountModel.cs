/*
 * Plain data record for an account: an id, a name and several flags, with IsPurchase held as an
 * int.
 */
namespace Pos_dk.Models
{
    public class AccountModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Moms { get; set; }
        public bool IsSaleItem { get; set; }
        public bool IsTaxData { get; set; }
        public int IsPurchase { get; set; }
        public bool IsMoneyIn { get; set; }
        public bool IsVisible { get; set; }
    }
}
