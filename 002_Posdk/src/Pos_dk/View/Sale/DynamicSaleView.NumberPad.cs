/*
 * Drives the sale screen's table switching, on-screen number pad and input events. TableClick
 * saves the lines of the open table through SaveTableOrder, claims the clicked table, loads its
 * stored lines through GetTableItems and sets TableNo; it prints an order when a save returned an
 * invoice number. BtNumberClickLogic writes pad keys into the TextBox held in focusedControl,
 * which Tb_GotFocus, DescriptionTb_GotFocus and Tb_LostFocus keep up to date, and falls back to
 * tbInput. Text in tbInput starting with "S " runs an item search, and a newer keystroke makes
 * older results be dropped. The comment handlers rewrite a line by calling DeleteLine and then
 * AddItem with the same Id, and re-sort the list by Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.View.HelperView;
using Pos_dk.View.HelperView.Restaurant;
using SaleLine = Pos_dk.Models.SaleLineModel;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using ListView = System.Windows.Controls.ListView;
using MaterialDesignThemes.Wpf;
using Path = System.IO.Path;
using Pos_dk.Enums;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Pos_dk.View.Sale;

/// <summary>
///     Interaction logic for DynamicSaleView.xaml
/// </summary>
public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// isSaleBtnClicked makes the method always end with TableNo empty, whatever branch ran;
    /// otherwise TableNo follows the clicked button's final colour.
    /// </summary>
    private async Task TableClick(Button thisButton, bool isSaleBtnClicked)
    {
        GlobalInfo.WriteLog("TableClick", "DynamicSaleView", "start TableClick");
        // Pending payment amounts are zeroed first, so a half-entered payment never moves on to
        // another table.
        PaymentId = 0;
        DankortProperty = 0;
        CashProperty = 0;
        RefaundProperty = 0;
        tbKreditTotal.Text = "";



        // Button names are "bt" followed by the table id, and dropping the first two characters
        // leaves the id, e.g. "bt12" gives 12. An id missing from TableDictionart throws
        // KeyNotFoundException.
        var clickedTableId = TryParse.ReturnIntFromText(thisButton.Name.Substring(2, thisButton.Name.Length - 2));
        var clickedTbaleName = TableDictionart[clickedTableId];
        var invoiceNo = 0;

        // The table that is already open was clicked: its lines are saved and the table is closed.
        if (clickedTbaleName == TableNo)
        {
            GlobalInfo.WriteLog("TableClick", "DynamicSaleView", "start save");
            await _deleteData.TableAssignmentAsync(clickedTbaleName);
            // The returned invoice number drives the order printing at the end. "Order" is used
            // when the localized attachment text is null.
            invoiceNo = await dbconnection.SaveTableOrder(TableNo, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
            GlobalInfo.WriteLog("TableClick", "DynamicSaleView", "end save ");
            await _addData.LogAsync(new LogModel
            {
                Class = GetType().Name,
                FunctionName = gf.GetCurrentFunctionName("TableClick"),
                Event = SupportedLogEvents.CloseTableClick.ToString(),
                Data = JsonConvert.SerializeObject(SaleItemsList),
                Comment = "Save data and Close Table: " + TableNo
            });

            // Red marks a table that holds saved lines. An empty table gets its default background
            // back.
            if (SaleItemsList.Count > 0)
            {
                thisButton.Background = Brushes.Red;
            }
            else
            {
                thisButton.ClearValue(BackgroundProperty);
            }

            SaleItemsList.Clear();
        }
        else if (clickedTbaleName != TableNo && !string.IsNullOrEmpty(TableNo))
        {

            await _deleteData.TableAssignmentAsync(TableNo);


            // A positive result other than this computer's id means another computer holds the
            // table. The progress dialog then stays open for 4 seconds, and the table is still
            // opened afterwards.
            var assigned = await _addData.TableAssignmentAsync(clickedTbaleName);
            if (assigned > 0 && assigned != GlobalInfo.ComputerId)
            {

                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await Task.Delay(4000);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            // Reverse lookup from the open table's name to its id. With no match, FirstOrDefault
            // yields a default pair whose Key is 0.
            var tableId = TableDictionart.Where(x => x.Value == TableNo).FirstOrDefault().Key;
            // Every child is cast to Button, so any other kind of child throws
            // InvalidCastException.
            foreach (Button b in ListBoxItems.Children)
            {
                if (thisButton != b && b.Name == "bt" + tableId.ToString())
                {


                    if (SaleItemsList.Count > 0)
                    {
                        b.Background = Brushes.Red;
                    }
                    else
                    {
                        b.ClearValue(BackgroundProperty);
                    }
                    // The old table is saved only when its button is found. The break stops the
                    // loop after the first match.
                    invoiceNo = await dbconnection.SaveTableOrder(TableNo, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
                    await _addData.LogAsync(new LogModel
                    {
                        Class = GetType().Name,
                        FunctionName = gf.GetCurrentFunctionName("TableClick"),
                        Event = SupportedLogEvents.CloseTableClick.ToString(),
                        Data = JsonConvert.SerializeObject(SaleItemsList),
                        Comment = "Save data and Close Table: " + TableNo + ", Table changed from " + TableNo + " to " + clickedTbaleName
                    });

                    SaleItemsList.Clear();

                    break;
                }
            }



            thisButton.Background = Brushes.YellowGreen;
            List<SaleLine> list_itemlines = await GetTableItems(TableDictionart[clickedTableId]);
            if (list_itemlines.Count > 0)
            {
                var list_previousOrder = new List<SaleLine>();
                if (SaleItemsList.Count > 0)
                {
                    list_previousOrder = SaleItemsList.ToList();
                }

                SaleItemsList = new ObservableCollection<SaleLine>(list_itemlines);
                if (list_previousOrder.Count > 0)
                {
                    SaleItemsList.AddRange(new ObservableCollection<SaleLine>(list_previousOrder));
                }
            }
        }
        else if (string.IsNullOrEmpty(TableNo))
        {
            var assigned = await _addData.TableAssignmentAsync(clickedTbaleName);
            if (assigned > 0 && assigned != GlobalInfo.ComputerId)
            {

                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await Task.Delay(4000);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }

            thisButton.Background = Brushes.YellowGreen;
            List<SaleLine> list_itemlines = await GetTableItems(TableDictionart[clickedTableId]);
            if (list_itemlines.Count > 0)
            {
                // Clear followed by AddRange keeps the same collection instance, unlike the
                // replacement in the branch above.
                SaleItemsList.Clear();
                SaleItemsList.AddRange(new ObservableCollection<SaleLine>(list_itemlines));
            }

            await _addData.LogAsync(new LogModel
            {
                Class = GetType().Name,
                FunctionName = gf.GetCurrentFunctionName("TableClick"),
                Event = SupportedLogEvents.OpenTableClick.ToString(),
                Data = JsonConvert.SerializeObject(SaleItemsList),
                Comment = "Save data and Close Table: " + TableDictionart[clickedTableId]
            });
        }

        // After the first branch the button is red or has its default background, so TableNo
        // becomes empty and the table is closed.
        if (!isSaleBtnClicked)
        {
            if (thisButton.Background is SolidColorBrush brush && brush.Color == Colors.YellowGreen)
            {
                TableNo = TableDictionart[clickedTableId];
            }
            else
            {
                TableNo = string.Empty;
            }
        }
        else
        {
            TableNo = string.Empty;
        }

        // The customer display gets the list only on computers that are not in restaurant mode.
        if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
            cd.SaleItemsList = SaleItemsList;
        }
        await UpdateTotalPrice();
        // invoiceNo is positive only after a save in the first two branches. Opening a table from
        // an empty state never prints.
        if (invoiceNo > 0)
        {
            if (GlobalInfo.CompanyInfo.Computer.PrintAfterOrder)
            {
                await _printServices.Print80(invoiceNo, SupportedPrint.Order);
            }

            if (GlobalInfo.CompanyInfo.Computer.IsKitchenPrinterActive)
            {
                await _printServices.Print80Kitchen(invoiceNo, SupportedPrint.Order);
            }
        }
        GlobalInfo.WriteLog("TableClick", "DynamicSaleView", "end TableClick");
    }

    /// <summary>
    /// Fills the TableItems field instead of returning a list. Ids run 1, 2, 3 from the count.
    /// Unlike GetTableItems, it does not copy IsCompleted or GroupId.
    /// </summary>
    private async Task TableGet(string tableName)
    {
        TableItems.Clear();
        var list_cartLines = await _getData.TableLinesAsync(tableName);

        foreach (var line in list_cartLines)
        {
            var sl = new SaleLine();
            sl.BordeId = line.BordeId;
            sl.UnitId = line.UnitId;
            sl.Id = TableItems.Count + 1;
            sl.ItemId = line.ItemId;
            sl.TaxId = line.TaxId;
            sl.OfferId = line.OfferId;
            sl.Quantity = line.Quantity;
            sl.TaxPercent = (int)line.TaxPercent;
            sl.Comment = line.Comment;
            sl.ItemNumber = line.ItemNumber;
            sl.UnitName = line.UnitName;
            sl.PriceAsIs = line.DecimalPriceAsIs.NumberFormat();
            sl.TotalPriceAsIs = line.TotalPriceAsIs;
            sl.TotalTaxValue = line.TotalTaxValue;
            sl.PriceWithTax = line.PriceWithTax;
            sl.TotalPriceWithTax = line.TotalPriceWithTax;
            sl.Modelnr = line.Modelnr;
            sl.Description = line.Description;
            sl.IsItemIncluded = true;
            sl.IsComment = false;
            sl.IsPrinted = line.IsPrinted;
            sl.IsChanged = true;
            sl.IsOffer = false;
            TableItems.Add(sl);
        }
    }

    /// <summary>
    /// Builds fresh SaleLine objects from the stored table lines, each marked included and changed.
    /// Ids step by 10, so three lines get 1, 11 and 21.
    /// </summary>
    private async Task<List<SaleLine>> GetTableItems(string tableName)
    {
        var lines = new List<SaleLine>();
        var list_cartLines = await _getData.TableLinesAsync(tableName);
        var id = 1;
        foreach (var line in list_cartLines)
        {
            var sl = new SaleLine();
            sl.ItemNumber = line.ItemNumber;
            sl.BordeId = line.BordeId;
            sl.UnitId = line.UnitId;
            sl.Id = id;
            sl.ItemId = line.ItemId;
            sl.TaxId = line.TaxId;
            sl.OfferId = line.OfferId;
            sl.Quantity = line.Quantity;
            sl.TaxPercent = (int)line.TaxPercent;
            sl.Comment = line.Comment;
            sl.ItemNumber = line.ItemNumber;
            sl.UnitName = line.UnitName;
            sl.PriceAsIs = line.DecimalPriceAsIs.NumberFormat();
            sl.TotalPriceAsIs = line.TotalPriceAsIs;
            sl.TotalTaxValue = line.TotalTaxValue;
            sl.PriceWithTax = line.PriceWithTax;
            sl.TotalPriceWithTax = line.TotalPriceWithTax;
            sl.Modelnr = line.Modelnr;
            sl.Description = line.Description;
            sl.IsItemIncluded = true;
            sl.IsComment = false;
            sl.IsCompleted = line.IsCompleted;
            sl.IsPrinted = line.IsPrinted;
            sl.IsChanged = true;
            sl.IsOffer = false;
            sl.GroupId = line.GroupId;
            lines.Add(sl);
            id = id + 10;
        }

        return lines;
    }

    /// <summary>
    /// Highlights the clicked section button in DarkViolet and resets the others to gray. The id
    /// comes from the button name after its two-character prefix and is kept in touchHeaderId.
    /// </summary>
    private async void TouchHeader_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in ListBoxSections.Children)
        {
            ((Button)item).BorderBrush = Brushes.Gray;
        }


        var btn = sender as Button;
        btn.BorderBrush = Brushes.DarkViolet;
        var id = TryParse.ReturnIntFromText(btn.Name.Substring(2, btn.Name.Length - 2));

        touchHeaderId = id;
        if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
            // In restaurant mode the path title comes from the button content: a TextBlock's text,
            // the first TextBlock inside a StackPanel, or else "Menu".
            await DrawTouchLinesRestaurant(id);
            var headerText = btn.Content as TextBlock;
            if (headerText != null)
            {
                //Category name
                PathTitle.Text = headerText.Text;
            }
            else
            {
                var headerPanel = btn.Content as StackPanel;
                if (headerPanel != null)
                {
                    var headerTitle = headerPanel.Children.OfType<TextBlock>().FirstOrDefault();
                    PathTitle.Text = headerTitle?.Text;
                }
                else
                {
                    PathTitle.Text = "Menu";
                }
            }
        }
        else
        {
            await DrawTouchLines(id);
        }
    }

    /// <summary>
    /// Each pad button carries its key as CommandParameter. Buttons without one are ignored.
    /// </summary>
    private async void BtNumber_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is not null)
        {
            var commandValue = btn.CommandParameter.ToString();
            await BtNumberClickLogic(commandValue);
        }
    }

    #region BtNumber
    /// <summary>
    /// Resolves the target TextBox, then applies the key: digits, "*", "+", "-", "C"/"c" and ",".
    /// Any exception is logged and shown in a message box.
    /// </summary>
    private async Task BtNumberClickLogic(string commandValue)
    {

        try
        {
            if (Keyboard.FocusedElement is TextBox _focusedControl)
            {
                focusedControl = _focusedControl;
            }
            else
            {
                focusedControl = tbInput;
            }

            // While the customer-info or start-amount grid is visible, the focused element is cast
            // to TextBox directly. Focus on anything else throws, and the catch below reports it.
            if (gridCustomerInfo.Visibility == Visibility.Visible)
            {
                focusedControl = (TextBox)Keyboard.FocusedElement;
            }

            if (gridStartAmount.Visibility == Visibility.Visible)
            {
                focusedControl = (TextBox)Keyboard.FocusedElement;
            }

            if (focusedControl == null)
            {
                tbInput.Focus();
                focusedControl = tbInput;
            }

            // A SelectionStart of 0 is treated as the end of the text, so digits append. For
            // example, with "12" and the caret at the start, caretIndex is 2 and pressing 5 gives
            // "125".
            var caretIndex = 0;
            if (focusedControl != null)
            {
                if (focusedControl.SelectionStart == 0)
                {
                    caretIndex = focusedControl.Text.Length;
                }
                else
                {
                    caretIndex = focusedControl.SelectionStart;
                }
            }
            

         //This section of the code handles keyboard command logic based on the provided commandValue
         switch (commandValue)
        {
               
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                    if (focusedControl != null)
                    {
                        // Counts the '.' characters before and after the insert. Each extra one
                        // moves the caret one step further: caret 3 with one new dot gives
                        // Select(5, 0).
                        var noneOfCommaCount = 0;
                        var plusCount = 0;
                        if (focusedControl.Text.Contains("."))
                        {
                            noneOfCommaCount = focusedControl.Text.Contains(".")
                                ? focusedControl.Text.Split('.').Count() - 1
                                : 0;
                        }

                        focusedControl.Text = focusedControl.Text.Insert(caretIndex, commandValue);

                        if (focusedControl.Text.Contains("."))
                        {
                            plusCount = focusedControl.Text.Split('.').Count() - 1 - noneOfCommaCount;
                        }

                        if (focusedControl != null)
                            focusedControl?.Select(caretIndex + plusCount + 1, 0);
                    }
                    else
                    {
                        tbInput.Text += commandValue;
                    }

                    break;

                // "*" always goes to tbInput, whichever box has focus.
                case "*":
                    tbInput.Text += "*";
                    break;
                //+
                case "+":
                    // "+" runs DiversPlusFunc only when tbInput holds text. Either way, tbInput is
                    // cleared.
                    if (tbInput.Text.Length > 0)
                    {
                        await DiversPlusFunc();
                        tbInput.Text = "";
                    }
                    else
                    {
                        tbInput.Text = "";
                    }

                    break;
                //-
                case "-":
                    // "-" runs DiversMinusFunc even when tbInput is empty.
                    await DiversMinusFunc();
                    tbInput.Text = "";
                    break;
                ///==cancel button==///
                case "C":
                case "c":
                    isBtnSaleClicked = false;
                    if (focusedControl != null)
                    {
                        focusedControl.Text = "";
                    }
                    else if (tbInput.Text != "")
                    {
                        System.Windows.Forms.SendKeys.SendWait("{BACKSPACE}");
                    }
                    // With a card amount pending on terminal 1, an abort for this ECR id is sent
                    // to the terminal. An ArgumentException from the send is shown to the user.
                    if ((DankortProperty > 0) && GlobalInfo.CompanyInfo.TerminalId == 1)
                    {
                        var abortParameters = new AbortParameters.Builder()
                            .EcrId(GlobalInfo.EcrId)
                            .Build();
                        try
                        {
                            Messenger.Send(abortParameters);
                        }
                        catch (ArgumentException ex)
                        {
                            _ = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                        }
                    }

                    // Payment state is always reset. The full payment reset runs only when the
                    // cart is empty.
                    ResetPaymentWithOutTotal();
                    if (SaleItemsList.Count == 0)
                    {
                        ResetPaymentDetails();
                    }

                    break;
                ///==comma button==///
                case ",":
                    // Only one comma is ever appended. A second press moves the caret to just
                    // after the existing comma.
                    if (focusedControl != null)
                    {
                        if (!focusedControl.Text.Contains(","))
                        {
                            focusedControl.Text += ",";
                        }
                        else if (focusedControl.Text.Contains(","))
                        {
                            //if the textbox has comma don't add the value to the end of the app put it right of the comma
                            var index = focusedControl.Text.IndexOf(",");
                            focusedControl.Select(index + 1, 0);
                        }
                    }
                    else if (!tbInput.Text.Contains(","))
                    {
                        var index = tbInput.Text.IndexOf(",");
                        tbInput.Text += ",";
                        tbInput.Select(index + 1, 0);
                    }

                    break;
            }


            // Keeps tbInput's caret at the end after any key while it has focus.
            if (tbInput.IsFocused)
            {
                if (tbInput?.Text.Length > 0)
                {
                    tbInput.Select(tbInput.Text.Length, 0);
                }
            }
            
        }
        catch (Exception exception)
        {
            GlobalInfo.WriteLog("BtNumber_Click", "DynamicSaleView", exception.Message);
            _ = new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
        }
    }
    #endregion
    /// <summary>
    /// Zeroes the payment id and the cash, card and refund amounts, and re-enables the cash and
    /// card buttons. The sale lines and totals are left untouched.
    /// </summary>
    private void ResetPaymentWithOutTotal()
    {
        PaymentId = 0;
        CashProperty = 0;
        DankortProperty = 0;
        RefaundProperty = 0;
        imageBtnCash.IsEnabled = true;
        imageBtnCard.IsEnabled = true;

        BtnSaleEnable();
    }

    private async void TbInput_TextChanged(object sender, TextChangedEventArgs e)
    {
        var text = sender as TextBox;
        // Search mode needs at least one character after "S " (Trim drops the trailing space),
        // e.g. "S m" searches for "m".
        if (text.Text.StartsWith("S ") || text.Text.StartsWith("s "))
        {
            if (text.Text.Trim().Length > 1)
            {
                // The search call does not take the token. Instead, a result is dropped after it
                // returns if a newer keystroke has since cancelled its token.
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                var t = text.Text.Substring(2);
                try
                {
                    var result = await _getData.ItemsSearchAsync(t);
                    if (!token.IsCancellationRequested)
                    {
                        // The suggestion popup opens only when the search returned at least one
                        // item.
                        gridListbox.IsOpen = result?.Count > 0;
                        listboxItemAuto.ItemsSource = result;
                    }
                }
                catch (OperationCanceledException)
                {

                }


                return;
            }
        }

        // Any text outside search mode closes the popup and clears the suggestions.
        gridListbox.IsOpen = false;
        listboxItemAuto.ItemsSource = null;
    }

    private void TbInput_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Up and Down move focus into the suggestion list at its first item, unless the key
        // already came from a list item.
        if (e.Key == Key.Down || e.Key == Key.Up)
        {
            if (listboxItemAuto.ItemsSource != null && !(e.OriginalSource is ListBoxItem))
            {
                listboxItemAuto.Focus();
                listboxItemAuto.SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Records the box for the number pad. Thread.Sleep blocks the UI thread for 500 ms before the
    /// text is selected.
    /// </summary>
    private void Tb_GotFocus(object sender, RoutedEventArgs e)
    {
        tbtxtFoucuse = false;
        focusedControl = (TextBox)sender;
        Thread.Sleep(500);
        (sender as TextBox).SelectAll();
    }

    /// <summary>
    /// Comment lines are skipped. When descriptions are read-only, the item comment popup opens
    /// instead, prefilled with the line's Kommentar. BeginInvoke at Input priority runs this after
    /// the current focus change has finished.
    /// </summary>
    private void DescriptionTb_GotFocus(object sender, RoutedEventArgs e)
    {
        var text = sender as TextBox;
        var selectedLine = text.DataContext as SaleLine;
        if (selectedLine.IsComment)
        {
            return;
        }

        if (GlobalInfo.CompanyInfo.Computer.IsDescriptionReadOnly)
        {
            Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        listViewItems.SelectedItem = selectedLine;
                        gridItemComment.Visibility = Visibility.Visible;
                        tbItemComment.Text = selectedLine.Kommentar ?? "";
                        tbItemComment.Focus();
                    }),
                    DispatcherPriority.Input);
            return;
        }

        tbtxtFoucuse = false;

        focusedControl = (TextBox)sender;
        Thread.Sleep(500);
    }

    /// <summary>
    /// Hides the on-screen keyboard through the main window when it is a Master, clears and
    /// collapses the comment popup, and returns focus to tbInput.
    /// </summary>
    private void btngCloseItemCommentPopUp_Click(object sender, RoutedEventArgs e)
    {
        var shape = Application.Current.MainWindow as Master;
        shape?.HideKeyboard();
        tbItemComment.Text = "";
        gridItemComment.Visibility = Visibility.Collapsed;
        GlobalFunctions.Close();
        tbInput.Focus();
    }

    private async void BtnAddItemComment_Click(object sender, RoutedEventArgs e)
    {
        var shape = Application.Current.MainWindow as Master;
        shape?.HideKeyboard();
        // In restaurant mode the comment becomes its own zero-priced line, built from DiversItem
        // with IsComment set.
        if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
            var venu = new MenuNodeVmCopy
            {
                ItemId = DiversItem.ItemId,
                Title = tbItemComment.Text,
                Price = 0,
                GroupId = DiversItem.GroupId,
                Quantity = 1,
                UnitId = DiversItem.UnitId,
                TaxId = DiversItem.TaxId,
                ItemNumber = DiversItem.ItemNumber,
                Weight = 0,
                Volume = 0,
                TaxPercent = DiversItem.TaxPercent,
                IsComment = true
            };
            AddExtraItem(venu, true);
            gridItemComment.Visibility = Visibility.Collapsed;
            tbItemComment.Text = "";
            tbInput.Focus();

            return;
        }

        // Otherwise the selected line is removed and added again with its own Id and quantity, so
        // the Id sort below puts it back in place. A selected SaleLine is required.
        var selectedItem = listViewItems.SelectedItem as SaleLine;
        DeleteLine(selectedItem.Id);
        selectedItem.Kommentar = tbItemComment.Text;
        await AddItem(selectedItem, selectedItem.Quantity, selectedItem.Id);
        tbItemComment.Text = "";
        gridItemComment.Visibility = Visibility.Collapsed;

        var view2 = (CollectionView)CollectionViewSource.GetDefaultView(listViewItems.ItemsSource);
        view2.SortDescriptions.Clear();
        view2.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));
        view2.Refresh();
        tbInput.Focus();
    }

    /// <summary>
    /// Applies tbInput's text as Kommentar. Nothing happens during a sale, on an empty cart, or
    /// when there is no included, grouped, non-comment line.
    /// </summary>
    private async void BtComment_Click(object sender, RoutedEventArgs e)
    {
        if (isBtnSaleClicked)
        {
            return;
        }

        if (SaleItemsList.Count == 0)
        {
            return;
        }
        
        var lastItem = SaleItemsList.Where(x => x.IsItemIncluded && x.GroupId > 0 && !x.IsComment).ToList();
        if (lastItem.Count() == 0)
        {
            return;
        }
        // When every grouped non-comment line is included, the user chooses: OK comments all of
        // them, Cancel comments only the last one. When some are excluded, all included lines get
        // the comment without a prompt.
        if (SaleItemsList.Where(x => x.GroupId > 0 && !x.IsComment).Count() == lastItem.Count())
        {
            if (new MessageBoxCustom("Add comment to all items?", MessageType.Confirmation, MessageButtons.OkCancel).ShowDialog().Value)
            {
                foreach (var line in lastItem)
                {
                    DeleteLine(line.Id);
                    line.Kommentar = tbInput.Text;
                    await AddItem(line, line.Quantity, line.Id);

                }
            }
            else
            {
                var selectedItem = lastItem.LastOrDefault();
                DeleteLine(selectedItem.Id);
                selectedItem.Kommentar = tbInput.Text;
                await AddItem(selectedItem, selectedItem.Quantity, selectedItem.Id);
            }
        }
        else
        {
            foreach (var line in lastItem)
            {
                DeleteLine(line.Id);
                line.Kommentar = tbInput.Text;
                await AddItem(line, line.Quantity, line.Id);

            }
        }

            tbInput.Text = "";

        var view2 = (CollectionView)CollectionViewSource.GetDefaultView(listViewItems?.ItemsSource);
        view2?.SortDescriptions?.Clear();
        view2?.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));
        view2?.Refresh();
    }

    /// <summary>
    /// Clears the tracked box, so the next pad key resolves its target again from keyboard focus.
    /// </summary>
    private void Tb_LostFocus(object sender, RoutedEventArgs e)
    {
        tbtxtFoucuse = true;

        focusedControl = null;
    }

    private async void CheckBoxAllItem_Click(object sender, RoutedEventArgs e)
    {
        // A null checkbox state counts as unchecked. Totals are recomputed after every line is
        // toggled.
        if (checkBoxAllItem.IsChecked.GetValueOrDefault())
        {
            SaleItemsList.Update(x => x.IsItemIncluded = true);
        }
        else
        {
            SaleItemsList.Update(x => x.IsItemIncluded = false);
        }

        await UpdateTotalPrice();
    }

    private void TbInput_GotFocus(object sender, RoutedEventArgs e)
    {
        tbInput.Focus();
    }


    /// <summary>
    /// Handles the MouseDoubleClick event of a ListBoxItem control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
    private void ListboxItemAuto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // Only the text before the first '|' of the current item's string goes into tbInput,
            // e.g. "123|Cola" gives "123".
            var val = listboxItemAuto.Items.CurrentItem?.ToString() ?? "";
            var splittedVal = val.Split('|');
            try
            {
                tbInput.Text = splittedVal[0];
            }
            catch (Exception)
            {
                return;
            }

            gridListbox.IsOpen = false;
            listboxItemAuto.ItemsSource = null;
        }
        catch (Exception exception)
        {
            GlobalInfo.WriteLog("ListboxItemAuto_MouseDoubleClick", "DynamicSaleView", exception.Message);
            return;
        }

        tbInput.Focus();
    }





    private void Beskrivelse_TextChanged(object sender, TextChangedEventArgs e)
    {
    }
}
