/*
 * Lets the user edit the sale action buttons in a grid bound to one observable collection.
 * LoadData fills the collection from the repository and sets OriginalCopy on each row. Add New
 * appends an unsaved row flagged IsNew. Save walks the rows, inserting the flagged ones and
 * updating those whose HasChanges is true, then reloads. Each row's delete button removes that one
 * row from the store and then from the grid.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Setting.DalvarioAdmin
{
    public partial class ActionButtonsView : UserControl
    {
        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        private readonly AddData _addData;
        private readonly DeleteData _deleteData;

        /// <summary>
        /// Backs the grid; because it is observable, the Clear, Add and Remove calls in the
        /// handlers update the grid without rebinding.
        /// </summary>
        private readonly ObservableCollection<SaleActionButtonsModel> _payments =
            new ObservableCollection<SaleActionButtonsModel>();

        public ActionButtonsView()
        {
            InitializeComponent();

            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();

            dgPayments.ItemsSource = _payments;
            // The first fetch waits for Loaded, and the data is fetched again each time the
            // control raises Loaded.
            Loaded += PaymentControl_Loaded;
        }

        private async void PaymentControl_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // Clearing first means a refresh discards rows added or edited but not yet saved;
                // if the fetch then throws, the grid stays empty and the error is shown.
                _payments.Clear();

                var list = await _getData.SaleActionButtonsAsync();

                foreach (var payment in list)
                {
                    // OriginalCopy is set at load time, before the row reaches the grid where the
                    // user can edit it.
                    payment.OriginalCopy = payment.Clone();
                    _payments.Add(payment);
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error loading ActionButtons:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // Id 0 together with IsNew marks a row that exists only in the grid, so SaveChanges
            // inserts it rather than updating it; Show starts false and Queue at 10 until the user
            // edits them.
            var newPayment = new SaleActionButtonsModel
            {
                Id = 0,
                ComputerId = GlobalInfo.ComputerId,
                Name = string.Empty,
                Show = false,
                Queue = 10,
                IsNew = true
            };

            _payments.Add(newPayment);
            // Selecting and scrolling bring the blank row into view so it can be filled in
            // directly.
            dgPayments.SelectedItem = newPayment;
            dgPayments.ScrollIntoView(newPayment);
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadData();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await SaveChanges();
        }

        private async Task SaveChanges()
        {
            try
            {
                int insertedCount = 0;
                int updatedCount = 0;

                // Rows are written one at a time in grid order, and a row that is new is only
                // inserted, even if edited. If any call throws, later rows are skipped, no reload
                // happens, and the error dialog replaces the summary.
                foreach (var item in _payments)
                {
                    if (item.IsNew)
                    {
                        await _addData.SaleActionButtonsAsync(item);
                        insertedCount++;
                    }
                    else if (item.HasChanges())
                    {
                        await _updateData.SaleActionButtonsAsync(item);
                        updatedCount++;
                    }      
                }

                new MessageBoxCustom(
                    $"Save completed.\nInserted: {insertedCount}\nUpdated: {updatedCount}",
                    MessageType.Info,
                    MessageButtons.Ok).ShowDialog();

                // Reloading replaces every row, including the ones that were flagged IsNew, with
                // what the store now returns.
                await LoadData();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error saving ActionButtons:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }

        private async void DeleteLineButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn)
                {
                    // The button's Tag carries the row Id, and the first row with that Id is the
                    // one deleted. Example: Tag 7 deletes row 7 once the user answers Yes; if no
                    // row has Id 7, nothing happens.
                    int id = int.Parse(btn.Tag.ToString());
                    var pp1 = _payments.FirstOrDefault(x => x.Id == id);
                    if (pp1 == null)
                        return;

                    if (new MessageBoxCustom($"Are you sure you want to delete: {pp1.Name} ?", MessageType.Warning, MessageButtons.YesNo).ShowDialog().Value)
                    {
                        // The store delete runs before the grid removal, so a failed delete leaves
                        // the row visible and reports the error.
                        await _deleteData.SaleActionButtonsAsync(id);
                        _payments.Remove(pp1);
                    }
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error deleting ActionButtons:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }
    }
}
