/*
 * Resets and configures the sale screen for a user, lays out action buttons and item grid columns
 * from stored configuration, reloads stored orders into the sale list, and exposes the bindable
 * properties that the totals and payment logic write. The sale list is the shared state.
 * GlobalTotal sums it. Outside restaurant mode, its CollectionChanged handler drives
 * UpdateButtonsState and the dirty flag. DrawActionButtons and DrawDataGridColumns capture the
 * buttons and columns defined in XAML before clearing their containers, then re-add those same
 * instances by stored name.
 */
using Microsoft.Web.WebView2.Wpf;
using Notifications.Wpf;
using Pos_dk.Common.MessengerClasses;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.View.HelperView.Restaurant;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Pos_dk.Enums;
using Pos_dk.Models.User;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs synchronously despite its name. It clears the sale through ClearAll(true) and
        /// empties the input, table and customer, then refocuses the input and closes any overlay.
        /// Clearing TableNo also collapses the table badge through TableNoVisibility.
        /// </summary>
        public void ResetForNewUserAsync()
        {
            isTouchIconClickked = false;
            ClearAll(true);
            tbInput.Text = "";
            TableNo = string.Empty;
            Customer = new CustomerModel();
            tbInput.Focus();
            CloseOverlay(null);
        }

        public async Task StartNewUserAsync()
        {
            // The X report button stays visible only if the user has an enabled right whose
            // function id is the XReport value. Otherwise it is collapsed, and nothing in this
            // method shows it again.
            if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)SupportedUserFunctions.XReport))
            {
                btnPrintX.Visibility = Visibility.Collapsed;
            }
            gf.ApplyUserRightsToTabs(SaleTabControl, SupportedMenus.Sale);

            RegisterMessenger();

            // When the computer is set to sign out on closing a table, the tables view opens
            // straight away and a 500 ms pause follows before the method returns.
            if (GlobalInfo.CompanyInfo.Computer.IsSignOutWhenClosingTable)
            {
                await OpenTablesBtnClickFunction();
                await Task.Delay(500);
            }
        }
        /// <summary>
        /// Sells a gift card as its own invoice. The current lines are discarded and the card
        /// number goes through Insert as if typed. After a two-second wait, the cash handler and
        /// then the sale handler run, so the card is settled in cash. Nothing happens while
        /// isBtnSaleClicked is true, and the flag is cleared afterwards.
        /// </summary>
        private async void SaleGiftCard(GiftCardModel model)
        {
            if (!isBtnSaleClicked)
            {
                SaleItemsList.Clear();
                tbInput.Text = model.Number;
                await Insert(model.Number);
                await Task.Delay(2000);
                BtKontant_Click(null, null);
                BtnSale_Click(null, null);
                isBtnSaleClicked = false;
            }
        }
        #region Touch Icon Dynamic PropertyNames

        /// <summary>
        /// Row height is 1.5 times the font size, so the default font size of 12 gives rows 18
        /// units high.
        /// </summary>
        public double DataGridRowHeight => DataGridFontSize * 1.5;

        public List<PriceLevelModel> PriceLevels
        {
            get => priceLevels;
            set
            {
                priceLevels = value;
                OnPropertyChanged(nameof(PriceLevels));
            }
        }

        public bool IsDescriptionReadOnly
        {
            get => _isDescriptionReadOnly;
            set
            {
                _isDescriptionReadOnly = value;
                OnPropertyChanged(nameof(IsDescriptionReadOnly));
            }
        }

        public bool IsPriceReadOnly
        {
            get => _isPriceReadOnly;
            set
            {
                _isPriceReadOnly = value;
                OnPropertyChanged(nameof(IsPriceReadOnly));
            }
        }

        #endregion

        /// <summary>
        /// This method is used to hide the name of the button icon and to change it with text
        /// </summary>
        private void ChangeButtonIconWithText()
        {
            // Without the ShowTextInsteadOfIcon setting, every button keeps its icon and this
            // method changes nothing.
            if (!GlobalInfo.CompanyInfo.Computer.ShowTextInsteadOfIcon)
            {
                return;
            }
            PopupBoxIconDiscount.Visibility = Visibility.Collapsed;
            TextBlockPopupBoxDiscount.Visibility = Visibility.Visible;
            popupBoxIconSaveOrder.Visibility = Visibility.Collapsed;
            TextBlockPopupBoxSaveOrder.Visibility = Visibility.Visible;
            popupBoxIconSaveOrderOne.Visibility = Visibility.Collapsed;
            TextBlockPopupBoxSaveOrderOne.Visibility = Visibility.Visible;

            // Each messageName entry whose key begins with imageBtn is treated as a button's
            // x:Name, and the entry's value becomes that button's wrapped text. Keys that match no
            // Button are skipped.
            foreach (var keyValuePair in messageName.Where(x => x.Key.StartsWith("imageBtn")))
            {
                if (FindName(keyValuePair.Key) is Button button)
                {
                    SetWrappedButtonText(button, keyValuePair.Value);
                }
            }
        }
        /// <summary>
        /// This method is used to replace the spaces with new lines
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string ReplaceSpacesWithNewLines(string text)
        {
            // Null, empty and whitespace-only text is returned unchanged. Otherwise each word goes
            // on its own line and runs of spaces collapse, so "Print  A4 copy" becomes the three
            // lines Print, A4 and copy.
            if (string.IsNullOrWhiteSpace(text)) return text;
            return string.Join("\n", text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// This method is used to set the wrapped text to the button
        /// </summary>
        /// <param name="button"></param>
        /// <param name="text"></param>
        private static void SetWrappedButtonText(Button button, string text)
        {
            // Stretched content lets the Viewbox fill the whole button face. With
            // StretchDirection.DownOnly, the 30-point text shrinks to fit small buttons but is
            // never enlarged on large ones.
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.VerticalContentAlignment = VerticalAlignment.Stretch;
            button.Content = new Viewbox
            {
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly,
                Child = new TextBlock
                {
                    Text = ReplaceSpacesWithNewLines(text),
                    FontSize = 30,
                    TextAlignment = TextAlignment.Center,
                    Padding = new Thickness(5, 0, 5, 0)
                }
            };
        }

        /// <summary>
        /// This method is used to show the action buttons at the bottom of the sale view
        /// </summary>
        private async Task DrawActionButtons()
        {
            // With no stored buttons, the layout from XAML is kept as it is.
            dbButtons = await _getData.SaleActionButtonsAsync();
            if (dbButtons.Count > 0)
            {
                // Showing ButtonMinus narrows ButtonPlus to a single grid column so the two sit
                // side by side.
                if (dbButtons.Any(x => x.Name == "ButtonMinus" && x.Show))
                {
                    ButtonMinus.Visibility = Visibility.Visible;
                    Grid.SetColumnSpan(ButtonPlus, 1);
                }

                // The two popup boxes and the list of existing buttons are captured before
                // Items.Clear, because the rebuild below re-adds these same instances rather than
                // creating new ones.
                FrameworkElement dc = LinqUpdates.FindElementByName(this, "popupBoxDicountMultiButtons");
                FrameworkElement dso = LinqUpdates.FindElementByName(this, "popupBoxSaveOrderMultiButtons");
                var controls = ActionButtonsControl.Items.OfType<Button>().ToList();
                // Existing buttons with plain string content get the shrink-to-fit multi-line
                // text. Buttons whose content is already a visual are left alone.
                foreach (Button item in ActionButtonsControl.Items.OfType<Button>())
                {
                    if (item.Content is string content)
                    {
                        SetWrappedButtonText(item, content);
                    }
                }

                ActionButtonsControl.Items.Clear();

                // Only entries with Show set are placed, in Queue order, so any XAML button
                // without such an entry drops out of the panel. A stored name that matches no
                // button is skipped. A matched button receives the entry's Comment, or an empty
                // string, as its CommandParameter.
                foreach (var btn in dbButtons.Where(x => x.Show).OrderBy(x => x.Queue))
                {
                    switch (btn.Name)
                    {
                        case "popupBoxDicountMultiButtons":
                            ActionButtonsControl.Items.Add(dc);
                            break;
                        case "popupBoxSaveOrderMultiButtons":
                            ActionButtonsControl.Items.Add(dso);
                            break;
                        default:
                            var button = controls.FirstOrDefault(x => x.Name == btn.Name);
                            if (button != null)
                            {
                                button.CommandParameter = btn.Comment ?? "";
                                ActionButtonsControl.Items.Add(button);
                            }
                            break;
                    }
                }
            }
        }

        private async Task DrawDataGridColumns()
        {
            // Follows the same rebuild pattern as the action buttons, keyed by the dataGridColumns
            // border set. A null or empty result keeps the XAML columns.
            var borders = await _getData.DynamicBorderAsync("dataGridColumns");

            if (borders?.Count > 0)
            {
                var columns = listViewItems.Columns
                    .OfType<IdentifiableDataGridColumn>()
                    .ToList();

                // Columns that are not IdentifiableDataGridColumn are not in the captured list, so
                // they disappear after this Clear. The captured ones return in order of the stored
                // X value, each with the stored Width applied as a fixed pixel width.
                listViewItems.Columns.Clear();

                foreach (var dbColumn in borders.Where(x => x.Show).OrderBy(x => x.X))
                {
                    var col = columns.FirstOrDefault(x => x.ColumnKey == dbColumn.BorderName);
                    if (col != null)
                    {
                        col.Width = new DataGridLength(dbColumn.Width);
                        listViewItems.Columns.Add(col);
                    }
                }
            }
        }

        private void ApplyBorderSettingsOld(IEnumerable<DynamicBorderModel> borders, string borderName, FrameworkElement target)
        {
            // Looks the entry up by name and copies its size and Canvas position onto the target.
            // A missing name leaves the target unchanged.
            var border = borders.FirstOrDefault(x => x.BorderName == borderName);
            if (border == null)
            {
                return;
            }

            target.Height = border.Height;
            target.Width = border.Width;
            Canvas.SetLeft(target, border.X);
            Canvas.SetTop(target, border.Y);
        }

        private void ApplyBorderSettings(DynamicBorderModel border, string borderName, FrameworkElement target, bool fillScreen = false)
        {
            if (border == null)
            {
                return;
            }

            // For TouchItemBorder with fillScreen, each call toggles between two layouts. If the
            // target is not already at full-screen height, it grows to the tab width minus 10 and
            // the tab height minus 100 at the top-left corner. Otherwise it returns to the stored
            // size and position. With an 800 by 600 tab, the first call gives 790 by 500 at (0,0),
            // and the next call restores the stored values.
            if (borderName == "TouchItemBorder" & fillScreen)
            {
                if (target.Height != SaleTabControl.ActualHeight - 100)
                {
                    target.Width = SaleTabControl.ActualWidth - 10;
                    target.Height = SaleTabControl.ActualHeight - 100;
                    Canvas.SetLeft(target, 0);
                    Canvas.SetTop(target, 0);
                }
                else
                {
                    target.Width = border.Width;
                    target.Height = border.Height;
                    Canvas.SetLeft(target, border.X);
                    Canvas.SetTop(target, border.Y);
                }
            }
            else
            {
                // Other targets are only changed when their size differs from the stored size, so
                // a target with the stored size but a different position keeps its position.
                if (target.Width != border.Width || target.Height != border.Height)
                {
                    target.Width = border.Width;
                    target.Height = border.Height;
                    Canvas.SetLeft(target, border.X);
                    Canvas.SetTop(target, border.Y);
                }
            }
        }

        private async void OpenOrder(OpenOrderMessage message)
        {
            // Both the header and the lines must be present; otherwise the current sale is left
            // untouched.
            if (message?.SaleHeader == null || message?.SaleLines == null)
            {
                return;
            }

            // The current lines are replaced first. Then the customer is loaded by id and the
            // export flag is set, which runs OnExportChange. Only after that are the lines added
            // and the totals recomputed.
            SaleItemsList.Clear();
            GetCustomer(message.SaleHeader.CustomerId.ToString() ?? "");
            IsExportInvoice = message.SaleHeader.Export;

            AddOrderToList(message.SaleLines);
            await UpdateTotalPrice();
        }

        /// <summary>
        /// Rebuilds the sale list from stored lines. Outside restaurant mode the lines are copied
        /// in order. In restaurant mode the order matters: a line whose description starts with +
        /// or - is attached to the most recent kitchen item, and such lines that come before any
        /// kitchen item are dropped.
        /// </summary>
        private void AddOrderToList(List<SaleLineModel> lines)
        {
            if (!GlobalInfo.CompanyInfo.Computer.IsRestaurant)
            {
                foreach (var line in lines)
                {
                    SaleItemsList.Add(line);
                }
            }
            else
            {
                SaleLineModel saleLine = null;
                foreach (var line in lines)
                {
                    // A line with a positive GroupId that is not a modifier is a kitchen item. It
                    // becomes the parent for the modifier lines that follow, and its Comment is
                    // copied to Kommentar.
                    if (line.GroupId > 0 && !line.Description.Trim().StartsWith("+") && !line.Description.Trim().StartsWith("-"))//for kitchen item
                    {
                        saleLine = line;
                        saleLine.Kommentar = saleLine.Comment;
                        SaleItemsList.Add(saleLine);

                        // A non-empty comment is re-added as a comment entry with zero price and
                        // zero quantity. Its title gets a normalised sign prefix, so " ++no onion"
                        // becomes "+ no onion". A comment without a leading sign gets an empty
                        // title.
                        if (!string.IsNullOrEmpty(line.Comment))//comment of kitchen item
                        {
                            string commentTitle = "";
                            if (line.Comment.Trim().StartsWith("+"))
                            {
                                commentTitle = "+ " + line.Comment.TrimStart(' ', '+');
                            }
                            else if (line.Comment.Trim().StartsWith("-"))
                            {
                                commentTitle = "- " + line.Comment.TrimStart(' ', '-');
                            }

                            var commentItem = new MenuNodeVmCopy()
                            {
                                ItemId = line.ItemId,
                                Title = commentTitle,
                                Price = 0,
                                GroupId = line.GroupId,
                                Quantity = 0,
                                UnitId = line.UnitId,
                                TaxId = line.TaxId,
                                ItemNumber = line.ItemNumber,
                                Weight = 0,
                                Volume = 0,
                                TaxPercent = line.TaxPercent,
                                IsComment = true
                            };

                            AddExtraItem(commentItem, false);
                        }
                        continue;
                    }
                    else if (line.GroupId == 0 && !line.Description.Trim().StartsWith("+") && !line.Description.Trim().StartsWith("-"))
                    {
                        // A GroupId of 0 marks a plain line. It is added as is and does not change
                        // the current parent.
                        SaleItemsList.Add(line);
                    }
                    else if (saleLine != null)//for extra kitchen items
                    {
                        // SelectedOrderItem is pointed at the parent before AddExtraItem runs.
                        // Unlike the comment entry, this modifier keeps the line's price with tax
                        // and its quantity.
                        SelectedOrderItem = saleLine;
                        string title = "";
                        if (line.Description.Trim().StartsWith("+"))
                        {
                            title = "+ " + line.Description.TrimStart(' ', '+');
                        }
                        else if (line.Description.Trim().StartsWith("-"))
                        {
                            title = "- " + line.Description.TrimStart(' ', '-');
                        }

                        var newMenuItem = new MenuNodeVmCopy()
                        {
                            ItemId = line.ItemId,
                            Title = title,
                            Price = line.PriceWithTax,
                            GroupId = line.GroupId,
                            Quantity = line.Quantity,
                            UnitId = line.UnitId,
                            TaxId = line.TaxId,
                            ItemNumber = line.ItemNumber,
                            Weight = 0,
                            Volume = 0,
                            TaxPercent = line.TaxPercent
                        };

                        AddExtraItem(newMenuItem, false);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the cash reconciliation status is true. In that case PengIkassen is
        /// awaited first, then the start amount from the reconciliation table is shown and the X
        /// report print button is enabled. Otherwise the label and button stay as they were.
        /// </summary>
        private async Task UpdateStartAmount()
        {
            var kasseAfstemmingStatus = await _getData.KasseAfstemningStatusAsync();
            if (kasseAfstemmingStatus.Status)
            {
                await PengIkassen();
                var kasseAfstemmingTable = await _getData.KasseAfstemningTableAsync();
                LabelStartBelob.Text = TryParse.NumberFormat(kasseAfstemmingTable.StartBelob);
                btnPrintX.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sums all lines with IsItemIncluded. With the computer's Tax setting, it adds
        /// TotalPriceAsIs to the price times quantity of each added modifier. For example, a line
        /// of 50 with one added modifier priced 5 at quantity 2 gives 60. Without the Tax setting,
        /// only TotalPriceWithTax is summed. A null list gives 0, and the sum passes through
        /// TryParse.Return2DecimalFromDecimal.
        /// </summary>
        public decimal GlobalTotal
        {
            get
            {
                decimal total = 0;
                if (GlobalInfo.CompanyInfo.Computer.Tax)
                    {
                        decimal totalWeb = SaleItemsList
                            ?.Where(x => x.IsItemIncluded)
                            .Sum(x => x.TotalPriceAsIs) ?? 0;

                        decimal totalKitchen = SaleItemsList
                        ?.Where(x => x.IsItemIncluded)
                        .Sum(x => x.Modifiers?.Where(m => m.IsAdded).Sum(m => m.Price * m.Quantity)) ?? 0;

                        total = totalWeb + totalKitchen;
                    }
                else
                {
                    total = SaleItemsList
                        ?.Where(x => x.IsItemIncluded)
                        .Sum(x => x.TotalPriceWithTax) ?? 0;
                }
                    return TryParse.Return2DecimalFromDecimal(total);
            }
        }

        public FiskalyModel FiskalyTransaction { get; set; }
        public ObservableCollection<SaleLineModel> SearchItemsList { get; set; }
        public ObservableCollection<SaleLineModel> SaleItemsList
        {
            get
            {
                return saleItemsList;
            }
            // Null assignments are ignored. The handler moves from the old collection to the new
            // one only outside restaurant mode. So in restaurant mode, button states refresh only
            // when the list is reassigned, and edits never raise IsSaleItemsListChanged.
            set
            {
                if (value == null) return;

                // Unsubscribe from previous collection
                saleItemsList.CollectionChanged -= SaleItemsList_CollectionChanged;

                saleItemsList = value;

                // Only subscribe for non-restaurant companies
                if (!GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                {
                    saleItemsList.CollectionChanged += SaleItemsList_CollectionChanged;
                }

                OnPropertyChanged(nameof(SaleItemsList));
                UpdateButtonsState();
            }
        }


        /// <summary>
        /// hasItems is true only for a non-null, non-empty list, and inRestaurant means a table
        /// number is set. Print A4 and email need an empty list and no table. The thermal printer
        /// needs an empty list or a restaurant computer. The editing, discount, split and copy
        /// buttons need lines, and the save-order popup also needs no table.
        /// </summary>
        private void UpdateButtonsState()
        {
            bool hasItems = saleItemsList?.Any() == true;
            bool inRestaurant = !string.IsNullOrWhiteSpace(TableNo);

            imageBtnThermalPrinter.IsEnabled = !hasItems || GlobalInfo.CompanyInfo.Computer.IsRestaurant;
            imageBtnPrintA4.IsEnabled = !hasItems && !inRestaurant;
            imageBtnEmail.IsEnabled = !hasItems && !inRestaurant;
            popupBoxDicountMultiButtons.IsEnabled = hasItems;
            imageBtnSaleComment.IsEnabled = hasItems;
            imageBtnUpdateLines.IsEnabled = hasItems;
            popupBoxSaveOrderMultiButtons.IsEnabled = !inRestaurant && hasItems;

            SplitInvoiceBtn.IsEnabled = hasItems;
            SwedishTakeAwayForTaxChangesBtn.IsEnabled = hasItems;
            updateItemAmountBtn.IsEnabled = hasItems; 
            imageBtnCopyLastItem.IsEnabled = hasItems;
        }

        private void SaleItemsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateButtonsState(); 
            IsSaleItemsListChanged = true;
        }

        /// <summary>
        /// Only a real change raises PropertyChanged. List edits set the flag to true, and no code
        /// here sets it back to false.
        /// </summary>
        public bool IsSaleItemsListChanged
        {
            get => _isDirty;
            private set
            {
                if (_isDirty == value) return;
                _isDirty = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSaleItemsListChanged)));
            }
        }

        public decimal DankortProperty
        {
            get
            {
                return dankortProperty;
            }
            set
            {
                // Math.Round uses banker's rounding, so 12.345 becomes 12.34. A zero amount
                // re-enables the card button and hides its amount fields; any other amount
                // disables the button and shows them.
                dankortProperty = Math.Round(value, 2);
                if (dankortProperty == 0)
                {
                    imageBtnCard.IsEnabled = true;
                    textBoxDankort.Visibility = Visibility.Hidden;
                    TextBlockDankort.Visibility = Visibility.Hidden;

                }
                else
                {
                    imageBtnCard.IsEnabled = false;
                    textBoxDankort.Visibility = Visibility.Visible;
                    TextBlockDankort.Visibility = Visibility.Visible;

                }
                OnPropertyChanged(nameof(DankortProperty));
            }
        }

        public decimal CashProperty
        {
            get
            {
                return cashProperty;
            }
            set
            {
                // Uses the same rounding and toggling as DankortProperty, applied to the cash
                // button and its fields.
                cashProperty = Math.Round(value, 2);
                if (cashProperty == 0)
                {
                    imageBtnCash.IsEnabled = true;
                    textBoxKontant.Visibility = Visibility.Hidden;
                    TextBlockKontant.Visibility = Visibility.Hidden;
                }
                else
                {
                    imageBtnCash.IsEnabled = false;
                    textBoxKontant.Visibility = Visibility.Visible;
                    TextBlockKontant.Visibility = Visibility.Visible;
                }
                OnPropertyChanged(nameof(CashProperty));
            }
        }

        public decimal RefaundProperty
        {
            get
            {
                return refaundProperty;
            }
            set
            {
                // After rounding, the change panel is collapsed for zero and shown for any other
                // amount.
                refaundProperty = Math.Round(value, 2);
                if (refaundProperty == 0)
                {
                    stackPanelRefaund.Visibility = Visibility.Collapsed;
                }
                else
                {
                    stackPanelRefaund.Visibility = Visibility.Visible;
                }
                OnPropertyChanged(nameof(RefaundProperty));
            }
        }

        public decimal AmountNotRounding
        {
            get
            {
                return amountNotRounding;
            }
            set
            {
                amountNotRounding = Math.Round(value, 2);
                // The comparison uses whatever TotalAmount holds at this moment. The panel hides
                // when the unrounded amount equals that total, and a later change to TotalAmount
                // does not recheck it.
                if (amountNotRounding == 0 || amountNotRounding == TotalAmount)
                {
                    stackPanelAmountNotRounding.Visibility = Visibility.Collapsed;
                }
                else
                {
                    stackPanelAmountNotRounding.Visibility = Visibility.Visible;
                }
                OnPropertyChanged(nameof(AmountNotRounding));
            }
        }

        public decimal TotalAmount
        {
            get
            {
                return totalAmount;
            }
            set
            {
                totalAmount = Math.Round(value, 2);
                OnPropertyChanged(nameof(TotalAmount));
                // The customer display receives the rounded total as text only when the display is
                // enabled and the computer is not in restaurant mode.
                if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                {
                    cd.TotalAmount = totalAmount.ToString();
                }
            }
        }

        public string TableNo
        {
            get => tableNo;
            set
            {
                tableNo = value;
                OnPropertyChanged(nameof(TableNo));
                // TableNoVisibility is computed from TableNo, so its change must be raised here
                // for bindings to update.
                OnPropertyChanged(nameof(TableNoVisibility));
            }
        }

        public Visibility PathTitleVisibility
        {
            get => pathTitleVisibility;
            set
            {
                pathTitleVisibility = value;
                OnPropertyChanged(nameof(PathTitleVisibility));
            }
        }

        public Visibility TableNoVisibility => string.IsNullOrWhiteSpace(TableNo)
            ? Visibility.Collapsed
            : Visibility.Visible;

        public Visibility ServiceButtonsVisibility
        {
            get => serviceButtonsVisibility;
            set
            {
                serviceButtonsVisibility = value;
                OnPropertyChanged(nameof(ServiceButtonsVisibility));
            }
        }

        private SaleLineModel DiversItem { get; set; }
        private ObservableCollection<ItemModel> Offer { get; set; }
        public bool ShowPrice
        {
            get { return _showPrice; }
            set
            {
                if (_showPrice != value)
                {
                    _showPrice = value;
                    OnPropertyChanged(nameof(ShowPrice));
                }
            }
        }

        public SaleLineModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Null is ignored. ChildObjectValueChanged moves from the previous item to the new
                // one, so only the selected line's property changes are observed.
                if (value is null) return;
                _selectedItem.PropertyChanged -= ChildObjectValueChanged;
                _selectedItem = value;
                _selectedItem.PropertyChanged += ChildObjectValueChanged;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool IsExportInvoice
        {
            get
            {
                return isExportInvoice;
            }
            set
            {
                isExportInvoice = value;
                // OnExportChange runs before bindings are notified.
                OnExportChange();
                OnPropertyChanged(nameof(IsExportInvoice));
            }
        }

        public double DataGridFontSize
        {
            // Uses the computer's DataGridSize when it is set and above 6, otherwise 12. So a size
            // of 5 or null gives 12, and 14 gives 14. The setter only raises the change
            // notification, so bindings re-read the computed value.
            get { return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 && null != GlobalInfo.CompanyInfo?.Computer?.DataGridSize ? (double)GlobalInfo.CompanyInfo?.Computer?.DataGridSize : 12d; }
            set
            {
                OnPropertyChanged(nameof(DataGridFontSize));
            }
        }

        /// <summary>
        /// These properties read the computer settings on every access and raise no change
        /// notification.
        /// </summary>
        public int TouchLineWidth => GlobalInfo.CompanyInfo.Computer.TouchLineWidth;
        public int TouchLineHeight => GlobalInfo.CompanyInfo.Computer.TouchLineHeight;
        public Thickness TouchLineMargin => new Thickness(2, 0, GlobalInfo.CompanyInfo.Computer.TouchLineMarginRight, GlobalInfo.CompanyInfo.Computer.TouchLineMarginBottom);
        public int TouchHeaderWidth => GlobalInfo.CompanyInfo.Computer.TouchHeaderWidth;
        public int TouchHeaderHeight => GlobalInfo.CompanyInfo.Computer.TouchHeaderHeight;
        public Thickness TouchHeaderMargin => new Thickness(2, 0, GlobalInfo.CompanyInfo.Computer.TouchHeaderMarginRight, GlobalInfo.CompanyInfo.Computer.TouchHeaderMarginBottom);
    }
}
