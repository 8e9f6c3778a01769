namespace Pos_dk.Models.Restaurant
{
    public class OptionChoiceViewModel
    {
    }
}
