/*
 * Each click handler call adds a new table tile to the layout canvas at (100,100), shaped from the
 * combo box's selected text, where the tile's own drag handling then lets it be moved.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Sale
{
    public partial class TableLayoutDesignerViewOld : UserControl
    {
        public TableLayoutDesignerViewOld()
        {
            InitializeComponent();
        }
        private void AddTable_Click(object sender, RoutedEventArgs e)
        {
            var table = new TableItemView();

            string shape = ((ComboBoxItem)ShapeComboBox.SelectedItem)
                               .Content.ToString().ToLower();

            table.SetShape(shape);

            Canvas.SetLeft(table, 100);
            Canvas.SetTop(table, 100);

            LayoutCanvas.Children.Add(table);
        }
    }
}
