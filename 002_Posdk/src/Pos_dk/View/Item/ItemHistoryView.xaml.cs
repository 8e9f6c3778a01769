/*
 * Lists an item's history entries and shows the selected entry in a hosted ItemEditView built in
 * history mode. Each selection swaps in a freshly built edit view for that entry. The list is
 * locked and a progress bar is shown while the swap runs. Both this control's own close button and
 * the hosted edit view's close are forwarded through the single CloseClicked event.
 */
using Pos_dk.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Item
{
    public partial class ItemHistoryView : UserControl
    {
        private IList<ItemModel> _entries;

        public event EventHandler CloseClicked;

        public ItemHistoryView(IList<ItemModel> entries)
        {
            InitializeComponent();
            // A null argument becomes an empty list, so the Count check and ItemsSource never see
            // null.
            _entries = entries ?? new List<ItemModel>();

            LogsListBox.ItemsSource = _entries;
            // Only a non-empty list gets a preselected first row; an empty list starts with no
            // selection and no edit view.
            if (_entries.Count > 0)
                LogsListBox.SelectedIndex = 0;
        }

        private async void LogsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = LogsListBox.SelectedItem;
            // A cleared selection, or an item that is not an ItemModel, leaves the current edit
            // view in place.
            if (selected is not ItemModel history) return;

            // Lock the list and show the progress bar while the row is being
            // (re)loaded.
            LogsListBox.IsEnabled = false;
            Dispatcher.Invoke(() => LoadingProgressBar.Visibility = Visibility.Visible);

            // Detach the old view first.
            ItemEditHost.Content = null;
            try
            {
                // Give the panel a short pause before the edit view is built.
                await Task.Delay(50);

                // The view is keyed by both the item Id and the entry's HistoryId, so it shows
                // that historical record rather than the current item.
                var editView = new ItemEditView("", history.Id, isHistoryData: true, historyId: history.HistoryId,
                    isEnabledUI: true);
                editView.CloseClicked += ItemEditView_CloseClicked;
                ItemEditHost.Content = editView;
            }
            finally
            {
                // Runs even if building the view throws, so the list is never left disabled or the
                // bar left showing.
                LoadingProgressBar.Visibility = Visibility.Collapsed;
                LogsListBox.IsEnabled = true;
            }
        }

        private void ItemEditView_CloseClicked(object sender, EventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
