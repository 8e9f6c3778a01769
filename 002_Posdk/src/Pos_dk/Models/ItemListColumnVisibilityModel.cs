/*
 * Plain data holder pairing a column name with whether it is visible.
 */
namespace Pos_dk.Models
{
    public class ItemListColumnVisibilityModel
    {
        public string ColumnName { get; set; }
        public bool IsVisible { get; set; }
    }
}
