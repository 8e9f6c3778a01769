/*
 * Code-behind for a WPF user control that creates its own ContainerManagerViewModel as DataContext
 * and routes input from a search box and a result list into it. Enter in the search box only
 * copies ItemNo into SearchItemId. Picking a result row by Enter or double-click takes the text
 * before the first '|' as the id, hides the list and runs SearchItemByIdCommand. A create button
 * opens an ItemEditView in OverlayHost and awaits a TaskCompletionSource that CloseEditOverlay
 * completes when the editor reports save or close.
 */
using Pos_dk.Models.Restaurant;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.View.Item
{
    public partial class ContainerManagerViewOld : UserControl
    {
        /// <summary>
        /// Set while an edit overlay is open; completed with true on save and false on close.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<bool>? _editOverlayTcs;
        private ItemEditView? _itemEditViewOverlay;
        public ContainerManagerViewOld()
        {
            InitializeComponent();
            // Every handler casts DataContext to this view model type.
            this.DataContext = new ContainerManagerViewModel();
        }

        #region Keyboard events
        /// <summary>
        /// Down jumps from the input to the first result row when results exist, unless the key
        /// came from a list item, so that arrow navigation inside the list is left alone.
        /// </summary>
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (((ContainerManagerViewModel)this.DataContext).SearchItems.Count > 0)
                {
                    var _orginalSource = e.OriginalSource;
                    if (_orginalSource is not ListBoxItem)
                    {
                        ResultListbox.Focus();

                        ResultListbox.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Enter copies ItemNo into SearchItemId but does not run a search command itself.
        /// </summary>
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ((ContainerManagerViewModel)this.DataContext).SearchItemId = ((ContainerManagerViewModel)this.DataContext).ItemNo;
            }
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerManagerViewModel)this.DataContext).ListVisibility = Visibility.Collapsed;
            tbSearch.Focus();
        }
        #endregion

        #region Mouse events
        /// <summary>
        /// Only double-clicks on a row's TextBlock pick the row.
        /// </summary>
        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                if (!string.IsNullOrWhiteSpace(((ContainerManagerViewModel)this.DataContext).SelectedItem))
                {
                    GetSelectedRow();
                }
            }
        }

        /// <summary>
        /// Enter on a ListBoxItem with a non-blank SelectedItem picks that row; Escape just hides
        /// the list.
        /// </summary>
        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (e.OriginalSource is ListBoxItem)
                {
                    if (!string.IsNullOrWhiteSpace(((ContainerManagerViewModel)this.DataContext).SelectedItem))
                    {
                        GetSelectedRow();
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                ((ContainerManagerViewModel)this.DataContext).ListVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The part before the first '|' of the row text is trimmed and used as the id, so "77 |
        /// Bread" gives "77". Exceptions are logged and not rethrown, and focus is not moved.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                char delimiter = '|';
                string[] substrings = ((ContainerManagerViewModel)this.DataContext).SelectedItem.Split(delimiter);

                ((ContainerManagerViewModel)this.DataContext).SearchItemId = substrings[0]?.Trim();
                ((ContainerManagerViewModel)this.DataContext).ListVisibility = Visibility.Collapsed;
                ((ContainerManagerViewModel)this.DataContext).SearchItemByIdCommand.Execute(null);
            }
            catch (Exception ex)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("GetSelectedRow", "OfferView", ex.Message);
            }
        }

        private async void CreateNewItem_Click(object sender, RoutedEventArgs e)
        {
            await ShowEditItemOverlayAsync("", 0);
        }

        /// <summary>
        /// Shows a fresh ItemEditView and awaits until its save or close event fires; it returns
        /// true only for save.
        /// </summary>
        private async Task<bool> ShowEditItemOverlayAsync(string barcode, int itemId)
        {
            _editOverlayTcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            _itemEditViewOverlay = new ItemEditView(barcode, itemId, false);
            _itemEditViewOverlay.SaveClicked += (_, _) => CloseEditOverlay(saved: true);
            _itemEditViewOverlay.CloseClicked += (_, _) => CloseEditOverlay(saved: false);
            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_itemEditViewOverlay);
            OverlayHost.Visibility = Visibility.Visible;
            return await _editOverlayTcs.Task;
        }

        /// <summary>
        /// TrySetResult and the null reset make any later close event a no-op.
        /// </summary>
        private void CloseEditOverlay(bool saved)
        {
            OverlayHost.Children.Clear();
            OverlayHost.Visibility = Visibility.Collapsed;
            _itemEditViewOverlay = null;
            _editOverlayTcs?.TrySetResult(saved);
            _editOverlayTcs = null;
        }
        #endregion

    }
}
