using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Lets the cashier choose among the items of the touched item's category. The first chosen
    /// item replaces the touched one (ItemLineProperty); the others are added as extra lines
    /// (itemTouchLineListProperty).
    /// </summary>
    public partial class OptionsForm : Window
    {
        public bool isItemDetailsChanged { get; private set; }
        public ItemModel ItemLineProperty { get; private set; }
        public List<ItemModel> itemTouchLineListProperty { get; private set; } = new List<ItemModel>();

        public OptionsForm(ItemModel item)
        {
            InitializeComponent();
            TextBlockItem.Text = item.DescriptionOrModelNo;
            Loaded += async (s, e) =>
            {
                try
                {
                    List<ItemModel> options = await new GetData().VarelagerFilterAsync("", 0, 0, item.CategoryId);
                    ListBoxOptions.ItemsSource = options.Where(x => x.Id != item.Id).ToList();
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("OptionsForm", "OptionsForm", ex.Message);
                }
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems holds the items in the order they were chosen
            List<ItemModel> chosen = ListBoxOptions.SelectedItems.Cast<ItemModel>().ToList();
            if (chosen.Count > 0)
            {
                ItemLineProperty = chosen[0];
                itemTouchLineListProperty = chosen.Skip(1).ToList();
                isItemDetailsChanged = true;
            }
            DialogResult = true;
        }
    }
}
