using System.Windows.Controls;

namespace Pos_dk.Helper
{
    /// <summary>
    /// A template column with a fixed key, so that the saved width, order and visibility of the sale
    /// window's columns can be found again whatever their (translated) header says.
    /// </summary>
    public class IdentifiableDataGridColumn : DataGridTemplateColumn
    {
        public string ColumnKey { get; set; }
    }
}
