/*
 * Edits payment types in a grid, and also which of them are active on the current computer.
 * LoadData marks a payment IsActive when its Id appears among GlobalInfo.ComputerPayments, and
 * sets OriginalCopy on each row. SaveChanges inserts new payments and updates changed ones, adding
 * or removing the computer link to match IsActive. It then refreshes GlobalInfo.ComputerPayments
 * before reloading, because the reload reads IsActive from that shared list.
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
    public partial class AdminPaymentView : UserControl
    {
        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        private readonly AddData _addData;
        private readonly DeleteData _deleteData;
        private readonly ObservableCollection<PaymentModel> _payments =
            new ObservableCollection<PaymentModel>();

        public AdminPaymentView()
        {
            InitializeComponent();

            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();

            dgPayments.ItemsSource = _payments;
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
                _payments.Clear();

                // The Ids are collected once per load. Example: links for payments 1 and 3 make
                // rows 1 and 3 active and leave row 2 inactive.
                List<int> paymentIds = GlobalInfo.ComputerPayments.Select(b => b.PaymentId).ToList();

                var list = await _getData.PaymentAsync();

                foreach (var payment in list)
                {
                    payment.IsActive = paymentIds.Contains(payment.Id) ? true : false;
                    // OriginalCopy is set after IsActive is derived, so it holds the activation
                    // state shown at load time.
                    payment.OriginalCopy = payment.Clone();
                    _payments.Add(payment);
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error loading payments:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // Id 0 with IsNew makes SaveChanges insert this row. It starts active, so saving it
            // also links it to this computer; the gift card expiry defaults to today and the text
            // fields to empty strings.
            var newPayment = new PaymentModel
            {
                Id = 0,
                CountryId = 0,
                Name = string.Empty,
                CountryName = string.Empty,
                IsInternalPayment = false,
                IsActive = true,
                IsActiveInPurchase = false,
                IsRevenue = false,
                GiftCardNo = string.Empty,
                GiftCardExpirationDate = DateTime.Today,
                DebitName = string.Empty,
                CreditName = string.Empty,
                DebitAccountNumber = string.Empty,
                CreditAccountNumber = string.Empty,
                IsCash = false,
                IsCredit = false,
                IsExternalGiftCard = false,
                IsNew = true
            };

            _payments.Add(newPayment);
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

                // Any exception stops the loop: rows already written stay written, the shared list
                // is not refreshed, and the grid is not reloaded.
                foreach (var item in _payments)
                {
                    if (item.IsNew)
                    {
                        await _addData.PaymentAsync(item);

                        // A new payment only gets a computer link when it is left active; the link
                        // uses item.Id as it stands after the insert call.
                        if (item.IsActive)
                        {
                            await _addData.ComputerPaymentAsync(item.Id);
                        }

                        insertedCount++;

                    }
                    else if (item.HasChanges())
                    {
                        // For an existing changed row, the link is added when the row is active
                        // and removed when it is inactive, so toggling IsActive moves the payment
                        // on or off this computer. Unchanged rows make no calls.
                        await _updateData.PaymentAsync(item);

                        if (item.IsActive)
                        {
                            await _addData.ComputerPaymentAsync(item.Id);
                        }
                        else
                        {
                            await _deleteData.ComputerPaymentAsync(item.Id);
                        }

                        updatedCount++;
                    }
                }

                // This must run before LoadData, because the reload derives IsActive from this
                // list; a stale list would show the old activation state.
                GlobalInfo.ComputerPayments = await _getData.ComputerPaymentAsync();

                new MessageBoxCustom(
                    $"Save completed.\nInserted: {insertedCount}\nUpdated: {updatedCount}",
                    MessageType.Info,
                    MessageButtons.Ok).ShowDialog();

                await LoadData();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error saving payments:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }
    }
}
