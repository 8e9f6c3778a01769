/*
 * WPF window for reviewing imported items in a grid: the user can select rows, clear a column,
 * save the selected unsaved rows through ItemImportRunner with live progress, and remove rows
 * already saved. Items is the single collection shared by the grid and every handler, so removals
 * and edits show up in the grid directly.
 */
using Pos_dk.Models.AI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Pos_dk.View.Item
{
    public partial class ItemImportReviewView : Window
    {
        public System.Collections.ObjectModel.ObservableCollection<ImportedItemModel> Items { get; }

        public ItemImportReviewView(List<ImportedItemModel> items)
        {
            InitializeComponent();
            Items = new System.Collections.ObjectModel.ObservableCollection<ImportedItemModel>(items);
            dataGridImportedItems.ItemsSource = Items;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void btnCreateAll_Click(object sender, RoutedEventArgs e)
        {
            // Only rows that are selected and not yet saved are sent, so clicking again after a
            // partial failure retries just the rows that still need it.
            var itemsToCreate = Items.Where(i => i.IsSelected && !i.IsSaved).ToList();
            if (itemsToCreate.Count == 0)
            {
                txtImportProgress.Text = "Nothing to save — all included items are already saved.";
                return;
            }

            // The button stays disabled during the run so a second click cannot start an
            // overlapping import.
            btnCreateAll.IsEnabled = false;
            // Progress<T> runs the callback on the UI context that created it, so the text block
            // can be updated from the runner's reports.
            var progress = new Progress<Services.AI.ImportProgress>(p =>
                txtImportProgress.Text = $"Item {p.Done} of {p.Total} — created: {p.Created}, failed: {p.Failed}");

            var result = await Services.AI.ItemImportRunner.RunAsync(itemsToCreate, progress);
            txtImportProgress.Text = $"Done. Created: {result.Created}, failed: {result.Failed}. Fix errors above and click Save again, or remove saved rows.";
            btnCreateAll.IsEnabled = true;
        }

        private void btnRemoveSaved_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot first, because removing from the collection while
            // enumerating it would throw.
            foreach (var item in Items.Where(i => i.IsSaved).ToList())
                Items.Remove(item);
        }

        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) checkbox state counts as unchecked.
            bool check = ((CheckBox)sender).IsChecked == true;
            foreach (var item in Items)
                item.IsSelected = check;
        }

        private void ClearColumn_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag names an ImportedItemModel property; an unknown name does nothing.
            // Decimal properties are reset to 0 and all others to an empty string.
            string column = ((Button)sender).Tag as string;

            var prop = typeof(ImportedItemModel).GetProperty(column);
            if (prop == null)
                return;

            object empty = prop.PropertyType == typeof(decimal) ? 0m : string.Empty;
            foreach (var item in Items)
                prop.SetValue(item, empty);
        }
    }
}
