namespace Pos_dk.Models
{
    public class AccountantDataOptionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        // The name the settings page's accountant options (SettingView) check the same value under.
        public bool IsActive { get => IsSelected; set => IsSelected = value; }
    }
}
