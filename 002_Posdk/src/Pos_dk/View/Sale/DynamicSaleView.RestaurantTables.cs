/*
 * Restaurant-table handling for the sale screen: opening, switching, closing, clearing and moving
 * tables, plus split payment, the card-terminal payment button and the CashDro cash view.
 * TableClick is the hub. Its branch depends on whether a sale was just saved, on the current
 * TableNo and on the clicked name. It saves the open lines with dbconnection.SaveTableOrder,
 * claims or releases the table through the data services, reloads the clicked table's lines and
 * toggles TableNo. The move handlers merge the open lines into the destination table's lines, save
 * them under the destination and then call TableClick. SaleItemsList, TableNo and the click-guard
 * flags are shared by all of them.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CashDro;
using Pos_dk.Repository;
using Pos_dk.Services;
using Pos_dk.Services.CashDro;
using Pos_dk.View.DialogBox;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        #region TableClick and Save bout and Clear table and move table
        /// <summary>
        /// A call with the table name alone: the call SaveInvoice makes once the sale is saved takes the
        /// paid-table branch; the others (open tables, restore, kitchen print) open or close the table.
        /// </summary>
        private Task<int> TableClick(string clickedTbaleName, [CallerMemberName] string caller = "")
        {
            // CallerMemberName fills in the calling method's name, so a call made from SaveInvoice
            // becomes the post-sale case. Every other caller gets the open/close/switch behaviour.
            return TableClick(clickedTbaleName, caller == nameof(SaveInvoice));
        }

        /// <summary>
        /// Returns the invoice number of the saved table order, or 0 when nothing was saved or the
        /// call was ignored. TableNo toggles: clicking the open table closes it, and clicking any
        /// other table opens that one. The post-sale branch returns before the toggling, display,
        /// printing and button-state steps further down.
        /// </summary>
        private async Task<int> TableClick(string clickedTbaleName, bool isSaleBtnClicked)
        {
            // Re-entry guard. While one call is running, a second call waits 500 ms and returns 0
            // without touching the table. The flag is released at both normal exits below.
            if (isBtnClickked)
            {
                // Ignore a second call when the button was clicked very fast
                await Task.Delay(500);
                return 0;
            }
            isBtnClickked = true;

            // Pending deleted-item prints run before the list changes. The payment fields are
            // reset so that no tender from the previous table carries over.
            await PrintDeleteItems();
            PaymentId = 0;
            DankortProperty = 0;
            CashProperty = 0;
            RefaundProperty = 0;
            tbKreditTotal.Text = "";
            int invoiceNo = 0;

            if (isSaleBtnClicked)
            {
                // After a sale with no lines left, the table row is deleted by name. The number it
                // returns is then used to remove that order's kitchen-progress entries, and the
                // table is marked closed.
                if (!SaleItemsList.Any())
                {
                    invoiceNo = await _deleteData.TableByTableNameAsync(clickedTbaleName);
                    await _deleteData.ItemKitchenProgressAsync(invoiceNo);
                    TableNo = string.Empty;
                }
                else
                {
                    // Lines remain after the sale, so they are saved back to the table. The
                    // localized "SavedAttachment" text is used, with "Order" as the fallback.
                    invoiceNo = await dbconnection.SaveTableOrder(TableNo, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
                }
                isBtnClickked = false;
                this.OpenTablesBtn.Content = new MaterialDesignThemes.Wpf.PackIcon() { Kind = MaterialDesignThemes.Wpf.PackIconKind.TableFurniture };
                return invoiceNo;
            }
            else if (clickedTbaleName == TableNo)
            {
                // Closing the open table: its assignment to this computer is released first, then
                // its lines are saved and logged.
                await _deleteData.TableAssignmentAsync(clickedTbaleName);


                invoiceNo = await dbconnection.SaveTableOrder(TableNo, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
                await _addData.LogAsync(new LogModel()
                {
                    Class = GetType().Name,
                    FunctionName = gf.GetCurrentFunctionName("TableClick"),
                    Event = SupportedLogEvents.CloseTableClick.ToString(),
                    Data = JsonConvert.SerializeObject(SaleItemsList),
                    Comment = "Save data and Close Table: " + TableNo
                });

                if (!isSaleBtnClicked)
                {
                    SaleItemsList.Clear();
                }
            }
            else if (clickedTbaleName != TableNo && !string.IsNullOrWhiteSpace(TableNo))
            {
                // Switching tables: the current table is released before the clicked one is
                // claimed.
                await _deleteData.TableAssignmentAsync(TableNo);

                int computerId = await _addData.TableAssignmentAsync(clickedTbaleName);
                // TableAssignmentAsync returns the id of the computer holding the table. A
                // positive id other than this computer's shows the progress dialog for 4 seconds
                // before the lines are loaded.
                if (computerId > 0 && computerId != GlobalInfo.ComputerId)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    await Task.Delay(4000);
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                }

                // The old table is only saved when it has lines that changed since it was loaded,
                // so reopening and switching away does not re-save or reprint it.
                if (SaleItemsList.Any() && IsSaleItemsListChanged)
                {
                    invoiceNo = await dbconnection.SaveTableOrder(TableNo, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
                }

                await _addData.LogAsync(new LogModel()
                {
                    Class = GetType().Name,
                    FunctionName = gf.GetCurrentFunctionName("TableClick"),
                    Event = SupportedLogEvents.CloseTableClick.ToString(),
                    Data = JsonConvert.SerializeObject(SaleItemsList),
                    Comment = "The table: " + TableNo + " is closed, and the table " + clickedTbaleName + " is open"
                });

                SaleItemsList.Clear();

                // The clicked table's stored lines replace the cleared list. An empty result
                // leaves the list empty.
                var aa = await GetRestaurantTableItems(clickedTbaleName);
                if (aa.Any())
                {
                    AddOrderToList(aa);
                }
            }
            else if (string.IsNullOrEmpty(TableNo))
            {
                // No table is open: claim the clicked table and load its lines, waiting with the
                // same 4-second dialog when another computer holds it.
                int computerId = await _addData.TableAssignmentAsync(clickedTbaleName);
                if (computerId > 0 && computerId != GlobalInfo.ComputerId)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    await Task.Delay(4000);
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                }


                var newItemsList = await GetRestaurantTableItems(clickedTbaleName);
                if (newItemsList.Count > 0)
                {
                    SaleItemsList.Clear();
                    AddOrderToList(newItemsList);
                    // Freshly loaded lines count as unchanged, so a later switch away without
                    // edits skips the save.
                    IsSaleItemsListChanged = false;
                }

                await _addData.LogAsync(new LogModel()
                {
                    Class = GetType().Name,
                    FunctionName = gf.GetCurrentFunctionName("TableClick"),
                    Event = SupportedLogEvents.OpenTableClick.ToString(),
                    Data = JsonConvert.SerializeObject(SaleItemsList),
                    Comment = "Save data and Close Table: " + clickedTbaleName
                });

            }

            // Example: TableNo "5" and clicked "5" gives empty (closed). TableNo "5" and clicked
            // "7" gives "7". TableNo empty and clicked "7" gives "7".
            if (TableNo != clickedTbaleName)
            {
                TableNo = clickedTbaleName;
            }
            else
            {
                TableNo = string.Empty;
            }

            if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant)
            {
                // The customer display shares the same collection instance, but only on
                // non-restaurant computers.
                cd.SaleItemsList = SaleItemsList;
            }

            await UpdateTotalPrice();
            // A positive invoice number means a table order was saved in this call. Only then are
            // the receipt and kitchen prints sent, each behind its own computer setting.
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

            UpdateButtonsState();
            isBtnClickked = false;

            // The tables button shows the open table's name, or the table icon when no table is
            // open.
            if (!String.IsNullOrWhiteSpace(TableNo))
            {
                this.OpenTablesBtn.Content = TableNo;
            }
            else
            {
                this.OpenTablesBtn.Content = new MaterialDesignThemes.Wpf.PackIcon() { Kind = MaterialDesignThemes.Wpf.PackIconKind.TableFurniture };
            }
            return invoiceNo;
        }

        /// <summary>
        /// Deletes the whole open table after confirmation, then resets TableNo, the tables button
        /// and the totals.
        /// </summary>
        private async void btnClearTable_Click(object sender, RoutedEventArgs e)
        {
            if (!await DeleteEveryThing("Are you sure you want to delete the table " + TableNo + "?"))
            {
                return;
            }

            await _deleteData.TableByTableNameAsync(TableNo);

            // The LED pole display on a COM port is cleared only when the customer display window
            // is not in use.
            if (!GlobalInfo.CompanyInfo.ShowCustomerDisplay && GlobalInfo.CompanyInfo.SerialPortOfLED.StartsWith("COM"))
            {
                serialPortComunication.ClearDisplay();
            }

            TableNo = "";
            this.OpenTablesBtn.Content = new MaterialDesignThemes.Wpf.PackIcon() { Kind = MaterialDesignThemes.Wpf.PackIconKind.TableFurniture };

            await UpdateTotalPrice();
            tbInput.Text = "";
        }

        /// <summary>
        /// Rebuilds the stored lines of a table as fresh SaleLineModel objects for the sale list.
        /// Ids are given in steps of 10 (1, 11, 21, …), not taken from storage. Each line is marked
        /// included, changed and not a comment or offer. An unknown table or one with no lines
        /// yields an empty list.
        /// </summary>
        private async Task<List<SaleLineModel>> GetRestaurantTableItems(string? tableName)
        {
            List<SaleLineModel> lines = new();
            List<SaleLineModel> linesFromTable = await _getData.RestaurantTableByTableNameAsync(tableName);

            int i = 1;

            foreach (var item in linesFromTable)
            {
                var a = new SaleLineModel()
                {
                    ItemNumber = item.ItemNumber,
                    HeaderId = item.HeaderId,
                    BordeId = item.BordeId,
                    UnitId = item.UnitId,
                    Id = i,
                    ItemId = item.ItemId,
                    TaxId = item.TaxId,
                    OfferId = item.OfferId,
                    Quantity = item.Quantity,
                    TaxPercent = (int)item.TaxPercent,
                    Comment = item.Comment,
                    UnitName = item.UnitName,
                    PriceAsIs = item.DecimalPriceAsIs.NumberFormat(),
                    TotalPriceAsIs = item.TotalPriceAsIs,
                    TotalTaxValue = item.TotalTaxValue,
                    PriceWithTax = item.PriceWithTax,
                    TotalPriceWithTax = item.TotalPriceWithTax,
                    Modelnr = item.Modelnr,
                    Description = item.Description,
                    IsItemIncluded = true,
                    IsComment = false,
                    IsCompleted = item.IsCompleted,
                    IsPrinted = item.IsPrinted,
                    IsChanged = true,
                    IsOffer = false,
                    GroupId = item.GroupId,
                };

                lines.Add(a);
                // Steps of 10 match the numbering MoveTableView_SaveClicked gives to merged lines.
                i += 10;
            }

            return lines;
        }

        /// <summary>
        /// Opens the move-table dialog for the table named in the clicked text block. It does
        /// nothing unless the "Table" function is enabled, the text is not blank and the open sale
        /// has lines.
        /// </summary>
        private async void tbTableNo_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!GlobalInfo.FunctionsList.Any(x => x.Name == "Table"))
            {
                return;
            }

            TextBlock? tableTextBlock = sender as TextBlock;

            if (string.IsNullOrWhiteSpace(tableTextBlock.Text))
            {
                return;
            }

            if (SaleItemsList.Count == 0)
            {
                return;
            }

            var paletteHelper = new MaterialDesignThemes.Wpf.PaletteHelper();
            var theme = paletteHelper.GetTheme();

            if (tableTextBlock is not null)
            {
                moveTableViewDialogBox.FirstTableList.Clear();

                // Each stored restaurant-table record holds a JSON list of tables in Data. Every
                // table except the clicked one becomes a move target, and the clicked one becomes
                // the source.
                var restaurantTables = await _getData.RestaurantTableAsync();
                foreach (var contentTbl in restaurantTables)
                {
                    if (!String.IsNullOrWhiteSpace(contentTbl.Data))
                    {
                        // A malformed JSON record or an unparsable colour throws. The empty catch
                        // then drops that record's remaining tables silently.
                        try
                        {
                            var tablesFromContent = System.Text.Json.JsonSerializer.Deserialize<List<View.HelperView.Table.TableDto>>(contentTbl.Data);
                            foreach (var token in tablesFromContent)
                            {
                                Brush foregoundColor;
                                // Text is drawn black on a white table and in the theme's primary
                                // colour on any other background, so the name stays readable.
                                if (new BrushConverter().ConvertFromString(token.BackgroundColor) is SolidColorBrush solidBrush && solidBrush.Color == Colors.White)
                                {
                                    foregoundColor = new BrushConverter().ConvertFromString("#000000") as Brush;
                                }
                                else
                                {
                                    foregoundColor = primaryHueMidBrush; // Color is no White
                                }

                                if (token.Name == tableTextBlock.Text)
                                {
                                    moveTableViewDialogBox.FromTable = new View.DialogBox.MoveTableView.TableModel
                                    {
                                        Name = token.Name,
                                        Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(token.BackgroundColor),
                                        ForgroundColor = foregoundColor
                                    };
                                }
                                else
                                {
                                    moveTableViewDialogBox.FirstTableList.Add(new View.DialogBox.MoveTableView.TableModel
                                    {
                                        Name = token.Name,
                                        Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(token.BackgroundColor),
                                        ForgroundColor = foregoundColor
                                    });
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // The destination name box is cleared so a name from an earlier move is not
                // reused.
                moveTableViewDialogBox.ToTableName.Text = "";
                moveTableViewDialogBox.DialogHost.IsOpen = true;
            }
        }

        /// <summary>
        /// Button-based move: the destination id is taken from the text after
        /// "ClickOnDistinationTable_" and matched to a button named "bt" + id. The source button is
        /// found through TableDictionart by the current TableNo.
        /// </summary>
        private async void MoveTableToAnotherTableOld(string input)
        {
            if (SaleItemsList.Count == 0)
            {
                return;
            }

            if (input.StartsWith("ClickOnDistinationTable_"))
            {

                var btnSourceId = TableDictionart.Where(x => x.Value == TableNo).FirstOrDefault().Key;
                Button destinationBtn = null;

                foreach (Button btn in ListBoxItems.Children)
                {
                    // For example, "ClickOnDistinationTable_12" matches the button "bt12", and
                    // TableDictionart[12] gives the destination table name.
                    var destinationId = TryParse.ReturnIntFromText(input.Substring("ClickOnDistinationTable_".Length));
                    if (btn.Name == "bt" + destinationId.ToString())
                    {
                        destinationBtn = btn;
                        var newItems = SaleItemsList.ToList();
                        SaleItemsList.Clear();
                        // The source table is deleted before the merged list is saved under the
                        // destination name. The moved lines are added after the destination's
                        // existing lines.
                        await _deleteData.TableByTableNameAsync(TableNo);

                        var itemsList = await GetTableItems(TableDictionart[destinationId]);
                        if (itemsList.Count > 0)
                        {
                            SaleItemsList.AddRange(new ObservableCollection<SaleLineModel>(itemsList));
                        }

                        SaleItemsList.AddRange(new ObservableCollection<SaleLineModel>(newItems));

                        var c = 0;
                        // Merged lines are renumbered 1, 2, 3, … in list order before saving.
                        foreach (var newItem in SaleItemsList)
                        {
                            c++;
                            newItem.Id = c;
                        }

                        await dbconnection.SaveTableOrder(TableDictionart[destinationId], SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
                        SaleItemsList.Clear();
                        // The destination button turns red, and the source button's background is
                        // reset to its style default.
                        btn.Background = System.Windows.Media.Brushes.Red;

                    }
                    else if (btn.Name == "bt" + btnSourceId.ToString())
                    {
                        btn.ClearValue(Control.BackgroundProperty);
                    }
                }
                if (destinationBtn != null)
                {
                    await TableClick(destinationBtn, false);
                }
            }
        }

        /// <summary>
        /// Handler for the move dialog's save. It moves every open line onto the named destination
        /// table and then opens that table. Nothing happens if the sale is empty, no table is open
        /// or a move is already running. The moveClickked flag is set after these checks and
        /// cleared at the end.
        /// </summary>
        private async void MoveTableView_SaveClicked(object sender, string destinationTableName)
        {
            if (SaleItemsList.Count == 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(tableNo))
            {
                return;
            }

            if (moveClickked)
            {
                return;
            }
            moveClickked = true;
            // The first saved line's HeaderId identifies the source order. When it is found, the
            // kitchen gets a print with the move noted as its comment.
            var headerId = SaleItemsList.FirstOrDefault(x => x.HeaderId > 0)?.HeaderId ?? 0;

            if (headerId > 0)
            {
                await _printServices.Print80Kitchen(headerId, SupportedPrint.Order, printComment: TableNo + " flyttet til → " + destinationTableName);
            }


            var newItems = SaleItemsList.ToList();
            // HeaderId is reset on the moved lines before they are merged into the destination
            // order.
            newItems.Update(X => X.HeaderId = 0);
            // The source order's header is read before the table is deleted, so its Date can be
            // passed to the destination save.
            var oldTable = await _getData.ImmediateBilagHeaderByTableNameAsync(TableNo);

            SaleItemsList.Clear();

            await _deleteData.TableByTableNameAsync(TableNo);

            var itemsList = await GetRestaurantTableItems(destinationTableName);
            if (itemsList.Count > 0)
            {
                SaleItemsList.AddRange(new ObservableCollection<SaleLineModel>(itemsList));
            }

            // Destination lines come first and moved lines follow. Example: two destination lines
            // and one moved line get Ids 1, 11 and 21.
            SaleItemsList.AddRange(new ObservableCollection<SaleLineModel>(newItems));

            var a = 1;
            foreach (var newItem in SaleItemsList)
            {
                newItem.Id = a;
                a += 10;
            }

            // oldTable is null when no header was found. The date argument is then null.
            await dbconnection.SaveTableOrder(destinationTableName, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order", oldTable?.Date);

            await _addData.LogAsync(new LogModel()
            {
                Class = GetType().Name,
                FunctionName = gf.GetCurrentFunctionName("MoveTableView_SaveClicked"),
                Event = SupportedLogEvents.CloseTableClick.ToString(),
                Data = JsonConvert.SerializeObject(SaleItemsList),
                Comment = "Move data from table: " + TableNo + ", to table " + destinationTableName
            });

            SaleItemsList.Clear();
            // TableNo still names the source table, so TableClick takes its switch branch. It
            // releases the source, claims the destination, skips the save because the list is
            // empty, and loads the merged lines saved just above.
            await TableClick(destinationTableName, false);
            moveClickked = false;

        }

        /// <summary>
        /// String-based move: the destination name is the text after "ClickOnDistinationTable_". It
        /// merges and saves like MoveTableView_SaveClicked, but without a kitchen print or the
        /// carried-over date.
        /// </summary>
        private async void MoveTableToAnotherTableOLDOLD(string input)
        {
            if (!input.StartsWith("ClickOnDistinationTable_"))
            {
                return;
            }

            if (SaleItemsList.Count == 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(tableNo))
            {
                return;
            }

            var destinationName = input.Substring("ClickOnDistinationTable_".Length);
            var newItems = SaleItemsList.ToList();
            newItems.Update(X => X.HeaderId = 0);

            SaleItemsList.Clear();
            await _deleteData.TableByTableNameAsync(TableNo);

            var itemsList = await GetRestaurantTableItems(destinationName);
            if (itemsList.Count > 0)
            {
                SaleItemsList.AddRange(new ObservableCollection<SaleLineModel>(itemsList));
            }

            SaleItemsList.AddRange(new ObservableCollection<SaleLineModel>(newItems));

            var a = 1;
            foreach (var newItem in SaleItemsList)
            {
                newItem.Id = a;
                a += 10;
            }
            await dbconnection.SaveTableOrder(destinationName, SaleItemsList.ToList(), GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");

            await _addData.LogAsync(new LogModel()
            {
                Class = GetType().Name,
                FunctionName = gf.GetCurrentFunctionName("MoveTableToAnotherTableOLDOLD"),
                Event = SupportedLogEvents.CloseTableClick.ToString(),
                Data = JsonConvert.SerializeObject(SaleItemsList),
                Comment = "Move data from table: " + TableNo + ", to table " + destinationName
            });
            SaleItemsList.Clear();
            await TableClick(destinationName, false);

        }
        #endregion

        #region Vexel
        /// <summary>
        /// Card-terminal payment. It needs at least one line and a nonzero card amount in
        /// DankortProperty. isBtnSaleClicked stays set while the payment runs and is reset when
        /// validation fails and at the end.
        /// </summary>
        private async void BankBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SaleItemsList.Count == 0 || DankortProperty == 0)
            {
                return;
            }

            isBtnSaleClicked = true;

            // The invoice date is read from the database clock, not from the local machine.
            invoiceDate = await _getData.DataBaseGetDateTimeNowAsync();

            if (!await SaleValidation())
            {
                isBtnSaleClicked = false;
                return;
            }


            GlobalInfo.WriteLog(nameof(BankBtn_Click), nameof(DynamicSaleView), "Start Clicked on Bank button event");

            // Item, touch, action and number input are disabled so the sale cannot change while
            // the terminal payment is pending.
            ItemListBorder.IsEnabled = false;
            TouchItemBorder.IsEnabled = false;
            ActionBorder.IsEnabled = false;
            NumberBorder.IsEnabled = false;
            btnSale.IsEnabled = false;

            await PayWithDALVARIOFromCloud();
            // Dispatcher.Invoke closes the payment dialog and clears its status on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                vexelPayDialogBox.DialogHost.IsOpen = false;
                vexelPayDialogBox.Status = "";
            });

            ItemListBorder.IsEnabled = true;
            TouchItemBorder.IsEnabled = true;
            ActionBorder.IsEnabled = true;
            NumberBorder.IsEnabled = true;
            tbInput.Focus();
            isBtnSaleClicked = false;

            GlobalInfo.WriteLog(nameof(BankBtn_Click), nameof(DynamicSaleView), "End Clicked on Bank button event");
        }
        #endregion

        #region ShowSplitInvoice_Click
        /// <summary>
        /// On restaurant computers this forwards to Undercover_Button_Click. Otherwise it splits
        /// the total into the number of parts typed in tbInput.
        /// </summary>
        private async void ShowSplitInvoice_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
            {
                Undercover_Button_Click(sender, e);
                return;
            }

            int qty = TryParse.ReturnIntFromText(tbInput.Text);

            // Split counts outside 2 to 15, or a zero total, undo any earlier split. The item-106
            // and item-107 lines are removed and every line is included again.
            if (qty > 15 || qty < 2 || TotalAmount == 0)
            {
                foreach (var item in SaleItemsList.Where(x => x.ItemNumber == 107 || x.ItemNumber == 106).ToList())
                {
                    SaleItemsList.Remove(item);
                }
                SaleItemsList.Update(x => x.IsItemIncluded = true);
                await UpdateTotalPrice();
                return;
            }

            // An item-106 line with the negated unrounded total cancels the amount. Item-107 lines
            // then carry the equal parts.
            var paymentReturn = new SaleLineModel(await _getData.ItemByIdentityAsync(106.ToString() ?? ""));
            var numberToSplit = AmountNotRounding;
            var splitPrice = AmountNotRounding / qty;
            // Parts under 1 stop the split before any line is added.
            if (splitPrice < 1) { return; }
            paymentReturn.PriceAsIs = (-1m * numberToSplit).ToString() ?? "";
            await AddItem(paymentReturn);

            var SplitbetalingItemModel = await _getData.ItemByIdentityAsync(107.ToString() ?? "");
            var splitbetalingModel = new SaleLineModel(SplitbetalingItemModel);
            var description_ = splitbetalingModel.Description;

            // Iterate to split amount
            for (var i = 1; i <= qty; i++)
            {

                // The same item-107 model is reused for each part. Its description gets " i/qty"
                // and its price the part amount with two decimals.
                splitbetalingModel.Description = description_ + string.Format(" {0}/{1}", i, qty);
                splitbetalingModel.PriceAsIs = splitPrice.ToString("N2");
                await AddItem(splitbetalingModel);
            }
            tbInput.Text = "";
            tbInput.Focus();

            // Only the first split line stays included and the last qty-1 are excluded. Example:
            // total 300 and qty 3, with each part added as its own line. This gives -300 and three
            // 100 lines. Two are excluded, so the payable total is 300 - 300 + 100 = 100.
            SaleItemsList.Where((item, index) => index < SaleItemsList.Count - (qty - 1)).Update(x => x.IsItemIncluded = true);
            SaleItemsList.Where((item, index) => (index >= SaleItemsList.Count - (qty - 1))).Update(x => x.IsItemIncluded = false);

            await UpdateTotalPrice();
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged on every set, so bound controls refresh even when the value is
        /// the same.
        /// </summary>
        public bool IsItemIncludedVisibility
        {
            get => isItemIncludedVisibility;
            set
            {
                isItemIncludedVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Closes the open table by calling TableClick with its own name, which saves and releases
        /// it. Then, depending on the computer settings, it signs out or reopens the tables view,
        /// with sign-out taking priority.
        /// </summary>
        private async void btnCloseTable_Click(object sender, RoutedEventArgs e)
        {
            gf.ResetOfferIndo();
            if (String.IsNullOrWhiteSpace(TableNo))
            {
                return;
            }

            await TableClick(TableNo, false);

            if (GlobalInfo.CompanyInfo.Computer.IsSignOutWhenClosingTable)
            {
                Switcher.SigOut();
            }
            else if (GlobalInfo.CompanyInfo.Computer.IsOpenTableViewWhenClosingTable)
            {
                await OpenTablesBtnClickFunction();
            }
        }

        /// <summary>
        /// Adds a zero-priced DiversItem line to the open table. Its description is the next
        /// kitchen queue level for the saved order's header.
        /// </summary>
        private async void SendItemsToKitchenBtn_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(TableNo))
            {
                return;
            }

            if (SaleItemsList.Count == 0)
            {
                return;
            }

            // With no saved line the header id is 0. An empty LevelName from the queue lookup adds
            // nothing.
            var headerId = SaleItemsList.FirstOrDefault(x => x.HeaderId > 0)?.HeaderId ?? 0;
            ItemKitchenQueueModel itemKitchenQueueModel = await _getData.ItemKitchenQueueNextLevelAsync(headerId);
            if (String.IsNullOrEmpty(itemKitchenQueueModel.LevelName))
            {
                return;
            }

            DiversItem.PriceAsIs = "0";
            DiversItem.Description = itemKitchenQueueModel.LevelName;
            await AddItem(DiversItem);
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadPieces();
        }

        /// <summary>
        /// Loads the CashDro piece counts for DKK into the grid and shows their summed value. The
        /// client is disposed when the method leaves the try block. Any failure is shown in an
        /// error message box and the grid keeps its previous contents.
        /// </summary>
        private async Task LoadPieces()
        {
            try
            {
                using var client = new CashDroClientService();
                List<CashDroPieceItemModel> pieces = await client.GetPiecesCurrencyAsync("DKK");
                PiecesGrid.ItemsSource = pieces;
                decimal total = pieces.Sum(x => x.TotalValue);
                TotalCashTB.Text = ": " + gf.ShowAmount(total);
            }
            catch (Exception ex)
            {
                _ = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        private async void CashDroBtn_Click(object sender, RoutedEventArgs e)
        {
            // The details grid is shown first, so it is visible while the counts load.
            gridCashDroDetails.Visibility = Visibility.Visible;
            await LoadPieces();
        }
    }
}
