/*
 * Carries a dialog's open state and its title text.
 */
namespace Pos_dk.Models
{
    public class DialogBoxProgressBarModel
    {
        public bool IsOpen { get; set; }
        public string Title { get; set; }
    }
}
