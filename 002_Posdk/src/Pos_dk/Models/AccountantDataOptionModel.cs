namespace Pos_dk.Models
{
    public class AccountantDataOptionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
