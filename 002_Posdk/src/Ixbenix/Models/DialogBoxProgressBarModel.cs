namespace Ixbenix.Models
{
    public class DialogBoxProgressBarModel
    {
        public bool IsOpen { get; set; }
        public string Title { get; set; }
    }
}
