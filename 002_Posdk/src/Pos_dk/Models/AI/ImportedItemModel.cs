namespace Pos_dk.Models.AI
{
    public class ImportedItemModel
    {
    }
}
