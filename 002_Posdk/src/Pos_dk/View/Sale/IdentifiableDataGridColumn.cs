using System.Windows.Controls;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// A sale-line grid column with a fixed key, so its order and width can be stored per column
    /// and laid out again from the stored rows.
    /// </summary>
    public class IdentifiableDataGridColumn : DataGridTemplateColumn
    {
        public string ColumnKey { get; set; }
    }
}
