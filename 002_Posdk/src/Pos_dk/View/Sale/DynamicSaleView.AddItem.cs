/*
 * Handles the sale screen's item and payment flow: it loads the customer, reacts to Verifone P400
 * terminal callbacks, reprices basket lines for special price levels and export invoices, restores
 * a saved basket from JSON, and adds items to the basket. AddItem is the central path: it copies
 * the incoming line, asks for a quantity, takes the customer price, prices the line with
 * SetItemPrice, and appends it to SaleItemsList (and TableItems when a table is active). It then
 * runs CheckOffer, AddRelatedItems and UpdateTotalPrice. Terminal callbacks arrive through
 * Dispatcher.Invoke and end in SaveInvoice or StopSale. SaleItemsList, TableNo with
 * TableDictionart, and verifoneDialogBox are shared by all of these steps.
 */
using Caliburn.Micro;
using Dapper;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Resources.Localization;
using Pos_dk.Services;
using Pos_dk.Services.Print;
using Pos_dk.View.HelperView.Restaurant;
using Pos_dk.View.Terminals;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Xps;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Content;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.Results;
using Card = Verifone.Vim.Api.Common.Card;



namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl

    {

        /// <summary>
        /// Loads the customer with this id from the local data store into Customer. A null id is
        /// looked up as an empty string.
        /// </summary>
        private async void GetCustomer(string id)
        {

            // Customer is replaced with a blank model on the first price level before the lookup,
            // so a failed or empty lookup leaves a plain customer at the default level and not the
            // previous one.
            Customer = new Pos_dk.Models.CustomerModel();
            Customer.SelectedPriceLevel = PriceLevels.First();
            try
            {
                // get local db client

                var localCustomer = await _getData.CustomerAsync(id ?? "");

                // Fields are copied only when a stored customer with a positive Id comes back;
                // otherwise the blank model from above stays.
                if (localCustomer?.Id > 0)
                {
                    Customer.Id = localCustomer.Id;
                    Customer.CustomerId = localCustomer.CustomerId;
                    Customer.Name = localCustomer.Name;
                    Customer.PhoneNo = localCustomer.PhoneNo;
                    Customer.PersonalId = localCustomer.PersonalId;
                    Customer.Address = localCustomer.Address;
                    Customer.City = localCustomer.City;
                    Customer.PostalCode = localCustomer.PostalCode;
                    Customer.Email = localCustomer.Email;
                    Customer.MaxCredit = localCustomer.MaxCredit;
                    Customer.TotalCredit = localCustomer.TotalCredit;
                    // When no price level has the stored Id, FirstOrDefault leaves
                    // SelectedPriceLevel null.
                    Customer.SelectedPriceLevel = PriceLevels.FirstOrDefault(x => x.Id == localCustomer.PriceLevel);
                }
            }
            catch (Exception ex)
            {
                // A lookup error is logged and shown in a dialog, and Customer keeps the blank
                // model set before the try.
                GlobalInfo.WriteLog("GetCustomer", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Setting Customer raises a change notification so bound controls show the new customer.
        /// </summary>
        public Pos_dk.Models.CustomerModel Customer
        {
            get { return customer; }
            set
            {
                customer = value;
                OnPropertyChanged("Customer");
            }
        }



        #region Dankort prop

        /// <summary>
        /// Setting a non-null answer ends the payment at once: a value that does not start with "0"
        /// stops the sale, and one starting with "0" saves the invoice with empty card details.
        /// Null only stores the value and notifies.
        /// </summary>
        public string DankortAnswer
        {
            get { return _DankortAnswer; }
            set
            {
                _DankortAnswer = value;
                PropertyChanged?.Invoke(null, new System.ComponentModel.PropertyChangedEventArgs("DankortAnswer"));
                if (value != null)
                {

                    if (!value.ToString().StartsWith("0"))
                    {
                        Dispatcher.Invoke(() =>
                        {
                            StopSale("");
                        });
                    }
                    else
                    {
                        // SaveInvoice is started inside Dispatcher.Invoke with an async lambda, so
                        // the setter returns without waiting for the save to finish.
                        Dispatcher.Invoke(async () =>
                        {
                            await SaveInvoice(false, "", "", "", "");
                        });

                    }
                }
            }
        }
        #endregion


        #region Events implementation



        /// <summary>
        /// Fallback payment id for terminal results: it is used when the card's AID matches no
        /// active payment, and it is overwritten with the payment that is finally chosen.
        /// </summary>
        public int PaymentId { get; set; }

        /// <summary>
        /// Handles a failed terminal transaction. Only payment transactions are handled; the
        /// failure is printed, the terminal dialog is closed and the sale is stopped.
        /// </summary>
        private void GetVerifoneP400TransactionFailureResult(TransactionFailureResult transactionFailureResult)
        {
            if (transactionFailureResult.TransactionType != TransactionType.Payment) return;
            Dispatcher.Invoke(() =>
            {
                _printServices.TerminalPrint(null, transactionFailureResult, null);
                verifoneDialogBox.DialogHost.IsOpen = false;
                StopSale("");
            });
        }

        



        /// <summary>
        /// Mirrors the terminal's display messages into the sale view and the terminal dialog while
        /// that dialog is open; messages that arrive after it is closed are dropped.
        /// </summary>
        private void GetDisplaydisplayRequest(DisplayRequestData displayRequestData)
        {
            Dispatcher.Invoke(() =>
            {
                if (!verifoneDialogBox.DialogHost.IsOpen) return;
                foreach (DisplayOutput item in displayRequestData.DisplayOutput)
                {
                    var deviceType = item.DeviceType;
                    DisplayContent content = item.Content;
                    DisplayFormatType? format = content.Format;
                    DisplayFormatType displayFormatType = DisplayFormatType.Text;
                    // Only outputs whose format is explicitly Text are shown; a missing format or
                    // any other format is skipped.
                    if (format.GetValueOrDefault() == displayFormatType && format.HasValue)
                    {
                        ContentText contentText = content.Text;
                        string plainText = contentText.PlainText;
                        tbTerminalDisplayMessage.Text = plainText;
                        verifoneDialogBox.tbTerminalDisplayMessage.Text = plainText;
                        // A message containing "cancelled" (case ignored) closes the terminal
                        // dialog, so the sale view is usable again without waiting for a result.
                        if (contentText.PlainText.ToLower().Contains("cancelled"))
                        {
                            Dispatcher.Invoke(() =>
                            {
                                verifoneDialogBox.DialogHost.IsOpen = false;
                            });
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Handles a finished terminal payment and saves the invoice with the card data.
        /// Non-payment transactions are ignored.
        /// </summary>
        private void GetVerifoneP400TransactionResult(TransactionResult transactionResult)
        {
            if (transactionResult.TransactionType != TransactionType.Payment) return;
            Dispatcher.Invoke(async () =>
            {
                Card card = transactionResult.TransactionData.Card;
                // A result is only handled while the dialog is open. The dialog is closed at once,
                // so a later result for the same payment returns here.
                if (!verifoneDialogBox.DialogHost.IsOpen) return;
                verifoneDialogBox.DialogHost.IsOpen = false;

                #region Not Connected Press Cancel

                // Without AmountDetails the terminal is treated as not connected: an error is
                // shown and nothing is printed or saved.
                if (transactionResult.TransactionData.AmountDetails == null)
                {
                    new MessageBoxCustom(Translate.Terminal_not_Connected, MessageType.Error,
                        MessageButtons.Ok).ShowDialog();
                    return;
                }

                #endregion


                _printServices.TerminalPrint(transactionResult, null);

                #region find payment id

                var result = card.AID;
                // The payment is first chosen as the active payment whose Id equals the AID read
                // as an integer minus 11; for example, an AID of "15" selects Id 4. When none
                // matches, a model carrying the current PaymentId keeps that id.
                PaymentModel paymentType =
                    GlobalInfo.ActivePayments.FirstOrDefault(x => x.Id == int.Parse(result) - 11) ?? new PaymentModel { Id = PaymentId };

                PaymentId = paymentType.Id;
               
                // Prefixes "010" and "011" override the choice above with the active payment named
                // Visa or MasterCard (case ignored); when no such payment exists, the id chosen
                // above stays.
                if (result.StartsWith("010")) //VISA
                {
                    PaymentId = GlobalInfo.ActivePayments.FirstOrDefault(x => string.Equals(x.Name, "Visa", StringComparison.OrdinalIgnoreCase))?.Id ?? PaymentId;
                }
                else if (result.StartsWith("011")) //Master Card
                {
                    PaymentId = GlobalInfo.ActivePayments.FirstOrDefault(x => string.Equals(x.Name, "MasterCard", StringComparison.OrdinalIgnoreCase))?.Id ?? PaymentId;

                }
                


                #endregion find paymetn id

                // The first receipt's plain text, the card's payment brand and the terminal
                // transaction id are passed to SaveInvoice as the card details of the invoice.
                string dankortInfo = transactionResult.Receipts[0]?.Content.Text.PlainText;
                string cardScheme = transactionResult.PaymentInstrumentData.CardData.PaymentBrand;
                await SaveInvoice(false, dankortInfo, cardScheme, transactionResult.TerminalTransactionId.Id, "");
            });
        }
        #endregion


        #region Business logic 

        /// <summary>
        /// Maps the export flag and the computer's Tax setting to one of four ChangeSpecialPrice
        /// options: 1 = not export with Tax, 2 = export with Tax, 3 = not export without Tax, 4 =
        /// export without Tax. Errors are only logged.
        /// </summary>
        private void GetSpecialPriceLevel(int _specialPrice)
        {
            try
            {
                if (IsExportInvoice == false && GlobalInfo.CompanyInfo.Computer.Tax)
                {
                    ChangeSpecialPrice(1, _specialPrice);
                }
                else if (IsExportInvoice == true && GlobalInfo.CompanyInfo.Computer.Tax)
                {
                    ChangeSpecialPrice(2, _specialPrice);
                }
                else if (IsExportInvoice == false && GlobalInfo.CompanyInfo.Computer.Tax == false)
                {
                    ChangeSpecialPrice(3, _specialPrice);
                }
                else if (IsExportInvoice == true && GlobalInfo.CompanyInfo.Computer.Tax == false)
                {
                    ChangeSpecialPrice(4, _specialPrice);
                }
            }
            catch (Exception ex)
            {

                GlobalInfo.WriteLog("GetSpecialPriceLevel", "DynamicSaleView", ex.Message);
            }
        }


        #region Json data Task

        private void CreateJsonData()
        {
        }

        /// <summary>
        /// Restores basket lines saved in the JSON file at jsonSale. Only lines with BordeId 0 are
        /// added, so lines that belong to a table are not put back in the basket.
        /// </summary>
        private async void GetJsonData()
        {
            try
            {
                
                if (File.Exists(jsonSale))
                {
                    string json = File.ReadAllText(jsonSale);
                    var items = JsonConvert.DeserializeObject<ObservableCollection<SaleLineModel>>(json);

                    foreach (var item in items ?? new ObservableCollection<SaleLineModel>())
                    {
                        // A file that is missing, unreadable or holds invalid JSON adds nothing,
                        // and the method goes on with the list as it was.
                        if (item.BordeId == 0)
                            SaleItemsList.Add(item);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Totals are recalculated only when the basket holds at least one line after loading.
            if (SaleItemsList.Count() > 0) {
                await UpdateTotalPrice();
                }
        }
        #endregion Json data Task

        #region CRUD Cart
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Selects the row's data item when a list row gets focus, so keyboard focus and list
        /// selection point to the same sale line.
        /// </summary>
        private void Item_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (ListViewItem)sender;
                listViewItems.SelectedItem = item.DataContext;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Item_GotFocus", "DynamicSaleView", ex.Message);
            }
        }

        
        /// <summary>
        /// Reprices every non-gift-card line after the export setting changes, then recalculates
        /// totals.
        /// </summary>
        private async void OnExportChange()
        {
            foreach (var itembl1 in SaleItemsList)
            {
                if (itembl1.ItemNumber != (int)Enums.SupportedSaleItems.GiftCard)
                {
                    decimal _price = new decimal();
                    // For export invoices, and for item number 102, PriceWithTax is used as the
                    // price as it stands; other lines pass through AddTaxToAmount with their own
                    // tax percent.
                    if (IsExportInvoice == true || itembl1.ItemNumber == 102)
                    {
                        _price = itembl1.PriceWithTax;
                    }
                    else
                    {
                        _price = AddTaxToAmount(itembl1.TaxPercent, itembl1.PriceWithTax);
                    }
                    // SetItemPrice builds a repriced model, and only its four price fields are
                    // copied back. The line object in the list stays the same, so bindings and
                    // list position do not change.
                    SaleLineModel model = SetItemPrice(itembl1, _price.ToString());
                    itembl1.PriceAsIs = model.PriceAsIs;
                    itembl1.TotalPriceAsIs = model.TotalPriceAsIs;
                    itembl1.TotalPriceWithTax = model.TotalPriceWithTax;
                    itembl1.TotalTaxValue = model.TotalTaxValue;
                }

            }
            CreateJsonData();
            await UpdateTotalPrice();
        }
        /// <summary>
        /// Sets PriceAsIs of each ordinary line from the chosen special price level, and then
        /// recomputes line totals and the basket total.
        /// </summary>
        private async void ChangeSpecialPrice(int option, int specialPriceLevl)
        {
            decimal _price = new decimal();
            foreach (var itembl in SaleItemsList)
            {
                // Gift cards and item numbers 102 and 103 keep their price.
                if (itembl.ItemNumber != (int)Enums.SupportedSaleItems.GiftCard && itembl.ItemNumber != 102 && itembl.ItemNumber != 103)
                {
                    // Apply special price level if any
                    switch (specialPriceLevl)
                    {
                        // Level 0 keeps the line's current PriceAsIs; levels 1 to 10 take
                        // SpecialPrice1 to SpecialPrice10. Any other level leaves _price at the
                        // value from the previous line, or zero for the first line.
                        case 0:
                            _price = TryParse.Return2DecimalFromText(itembl.PriceAsIs);
                            break;
                        case 1:
                            _price = itembl.SpecialPrice1;
                            break;
                        case 2:
                            _price = itembl.SpecialPrice2;
                            break;
                        case 3:
                            _price = itembl.SpecialPrice3;
                            break;
                        case 4:
                            _price = itembl.SpecialPrice4;
                            break;
                        case 5:
                            _price = itembl.SpecialPrice5;
                            break;
                        case 6:
                            _price = itembl.SpecialPrice6;
                            break;
                        case 7:
                            _price = itembl.SpecialPrice7;
                            break;
                        case 8:
                            _price = itembl.SpecialPrice8;
                            break;
                        case 9:
                            _price = itembl.SpecialPrice9;
                            break;
                        case 10:
                            _price = itembl.SpecialPrice10;
                            break;
                    }

                    // Option 1 stores the level price unchanged. Options 2, 3 and 4 remove tax
                    // from it: 125 at 25 % becomes 125 / 1.25 = 100.
                    if (option == 1)
                    {
                        itembl.PriceAsIs = _price.ToString();
                    }
                    else if (option == 2 || option == 4)
                    {

                        itembl.PriceAsIs = (_price / (decimal.One + (itembl.TaxPercent / 100))).ToString();
                    }
                    else if (option == 3)
                    {
                        itembl.PriceAsIs = (_price / (decimal.One + (itembl.TaxPercent / 100))).ToString();
                    }

                    // Weight lines are priced per 1000 units of Quantity: PriceAsIs 50 with
                    // Quantity 500 gives a total of 50 / 1000 × 500 = 25.
                    if (itembl.UnitId == (int)Pos_dk.Enums.SupportedUnits.Weight)
                    {
                        itembl.TotalPriceAsIs = ((TryParse.Return2DecimalFromText(itembl.PriceAsIs) / 1000) * itembl.Quantity);
                        itembl.TotalPriceWithTax = ((itembl.PriceWithTax / 1000) * itembl.Quantity);
                    }
                    else
                    {
                        itembl.TotalPriceAsIs = (itembl.DecimalPriceAsIs * itembl.Quantity);
                        itembl.TotalPriceWithTax = (itembl.PriceWithTax * itembl.Quantity);
                    }
                }
            }
            CreateJsonData();
            await UpdateTotalPrice();
        }


        /// <summary>
        /// Shows TotalDagensSalg from the MoneyInBox query in LabelPengIKassen, formatted by
        /// TryParse.NumberFormat, or 0 when no result is returned.
        /// </summary>
        public async System.Threading.Tasks.Task PengIkassen()
        {
            try
            {
                // The query and the label update run through the Dispatcher so the label is
                // written on the UI thread; the returned task is awaited, so errors reach the
                // catch and are logged.
                await Dispatcher.Invoke(async () =>
                {
                    MoneyInBoxModel m = await _getData.MoneyInBoxAsync(null, null, null);
                    LabelPengIKassen.Text = TryParse.NumberFormat(m?.TotalDagensSalg ?? 0m);
                });
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PengIkassen", "DynamicSaleView", ex.Message);
            }

        }
        #endregion

        #region Helper Methods


        /// <summary>
        /// Adds a copy of item to the basket with antal as the quantity hint, or merges it into a
        /// matching line. inputlineId forces the line id, and copyModifiers are cloned onto the new
        /// line.
        /// </summary>
        private async Task AddItem(SaleLineModel item, int antal = 1, int inputlineId = 0,
            List<OrderItemModifierCopy> copyModifiers = null)
        {
            // The copy keeps the caller's item unchanged; the age popup is shown even when the
            // item is later rejected.
            var _copySaleLineModel = new SaleLineModel(item);
            this.PopupNotification(item.GroupMiniAge, item.GroupMiniAgeColor);
            try
            {
                if (_copySaleLineModel is null)
                    return;

                // When any line has item number 103, no more items are added; a 103 item is only
                // accepted into an empty basket.
                if (SaleItemsList.Where(x => x.ItemNumber == 103).Count() > 0)
                    return;

                if (_copySaleLineModel.ItemNumber == 103)
                {
                    if (SaleItemsList.Count > 0)
                        return;
                }

                // A gift card is refused when a basket line already has the same Kommentar.
                if (_copySaleLineModel.ItemNumber == (int)Enums.SupportedSaleItems.GiftCard)
                    if (SaleItemsList.Any(x => x.Kommentar == item.Kommentar))
                    {
                        new MessageBoxCustom("Gift card already added to basket.", MessageType.Warning,
                            MessageButtons.Ok).ShowDialog();
                        return;
                    }

                // The basket is marked as changed before the quantity prompt, so it stays marked
                // even when the quantity comes back as zero.
                IsSaleItemsListChanged = true;
                // A quantity of zero from GetItemQuantity cancels the add.
                int qty = await GetItemQuantity(_copySaleLineModel.UnitId, antal);

                var _price = GetCustomerPrice(_copySaleLineModel);

                if (qty == 0)
                    return;

                int line_id = 1;
                if (SaleItemsList?.Count() > 0)
                    line_id = inputlineId > 0 ? inputlineId : SaleItemsList.Max(x => x.Id) + 10;

                // Merging is only tried when the computer setting allows it, the item has a group,
                // and no modifiers are being copied.
                if (GlobalInfo.CompanyInfo.Computer.IsUpdateQuantityIfItemExists && item.GroupId > 0)
                {
                    if (copyModifiers is null || copyModifiers.Count == 0)
                    {
                        // A line matches only when it has the same item, no modifiers, an equal
                        // price, the same comment and description, is not an offer line and has
                        // not been printed.
                        var existing = SaleItemsList.FirstOrDefault(x => x.ItemId == item.ItemId && x.Modifiers?.Count == 0
                            && TryParse.ReturnDecimalFromText(x.PriceAsIs) == TryParse.ReturnDecimalFromText(item.PriceAsIs)
                            && !x.IsOffer
                            && x.Kommentar == item.Kommentar
                            && x.Description == item.Description
                            && (!x.IsPrinted));
                        if (existing != null)
                        {
                            // The matched line is removed and added again with the new line_id, so
                            // it moves to the end of the list with its quantity raised by qty.
                            SaleItemsList.Remove(existing);
                            existing.Id = line_id;
                            existing.Quantity += qty;
                            existing = SetItemPrice(existing, _price.ToString());
                            SaleItemsList.Add(existing);
                            listViewItems.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                listViewItems.ScrollIntoView(existing);
                            }), DispatcherPriority.Background);
                            await CheckOffer(existing, qty, _price);

                            await AddRelatedItems(existing.ItemId, qty);

                            var relatedOffer = SaleItemsList.Where(x => x.ItemId == existing.ItemId && x.IsOffer)
                                .ToList();

                            // Offer lines of the merged item are renumbered after the new id. The
                            // counter grows for each offer line, but lines whose Id is already
                            // above line_id keep it: with line_id 40 and offer Ids 21 and 45, the
                            // first becomes 41 and the second stays 45.
                            if (existing.OfferId > 0)
                            {
                                var offerItemCount = line_id;
                                foreach (var offitem in relatedOffer)
                                {
                                    offerItemCount += 1;

                                    if (offitem.Id > line_id)
                                        continue;

                                    offitem.Id = offerItemCount;
                                }
                            }

                            await UpdateTotalPrice();
                            return;
                        }
                    }
                }


                textBoxItemKommentar.Text = "";
                if (_copySaleLineModel.Kommentar != null && _copySaleLineModel.Kommentar != "")
                {
                    textBoxItemKommentar.Text = _copySaleLineModel.Kommentar;
                }

                // Quantity, model number and price are set on the copy before the transaction
                // check, so the line is complete when it is added.
                _copySaleLineModel.Quantity = qty;
                _copySaleLineModel.Modelnr = ShowModelNo(_copySaleLineModel);
                _copySaleLineModel.IsItemIncluded = true;
                _copySaleLineModel.Weight = _copySaleLineModel.Weight;
                _copySaleLineModel.Volume = _copySaleLineModel.Volume;

                _copySaleLineModel = SetItemPrice(_copySaleLineModel, _price.ToString());





                // When StartTransactionOnAddItem returns false, the method returns and nothing is
                // added.
                if (!await StartTransactionOnAddItem()) return;

                


                // A line without a tax id takes the id of the tax marked DefaultTax.
                if (_copySaleLineModel.TaxId == 0)
                {
                    int tax = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Id;
                    _copySaleLineModel.TaxId = tax;
                }
                _copySaleLineModel.Id = line_id;

                if (copyModifiers != null && copyModifiers.Count > 0)
                {
                    foreach (var m in copyModifiers)
                    {
                        _copySaleLineModel.Modifiers.Add(m.Clone());
                    }
                }

                

                SaleItemsList.Add(_copySaleLineModel);





                // When the current TableNo is a value in TableDictionart, its key is stored as the
                // line's BordeId and the line is also added to TableItems.
                if (TableDictionart.ContainsValue(TableNo))
                {
                    int bordenr = TableDictionart.Where(x => x.Value == TableNo).FirstOrDefault().Key;
                    _copySaleLineModel.BordeId = bordenr;
                    TableItems.Add(_copySaleLineModel);
                }


                // A non-empty Kommentar adds a separate comment line for the same item right after
                // the new line, with id line_id + 1, and it goes to the table as well.
                if (!string.IsNullOrWhiteSpace(_copySaleLineModel.Kommentar))
                {
                    SaleLineModel line = new SaleLineModel();
                    line.ItemId = item.ItemId;
                    line.IsItemIncluded = true;
                    line.IsComment = true;
                    line.Description = _copySaleLineModel.Kommentar;
                    line.Id = line_id + 1;
                    SaleItemsList.Add(line);

                    if (TableDictionart.ContainsValue(TableNo))
                    {
                        int bordenr = TableDictionart.Where(x => x.Value == TableNo).FirstOrDefault().Key;
                        line.BordeId = bordenr;
                        TableItems.Add(line);
                    }
                }

                // The new line is scrolled into view before the offer and related-item lines are
                // added.
                listViewItems.ScrollIntoView(_copySaleLineModel);

                // Offer and auto-added related lines use the final quantity of the new line;
                // related items go through AddItem again, each with its own checks.
                await CheckOffer(_copySaleLineModel, _copySaleLineModel.Quantity, _price);

                await AddRelatedItems(_copySaleLineModel.ItemId, _copySaleLineModel.Quantity);


                CreateJsonData();
                await UpdateTotalPrice();



                tbInput.Focus();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddItem", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Adds a discount line when the item has an offer and CalculateOffer returns a negative
        /// amount; zero or a positive amount adds nothing.
        /// </summary>
        private async Task CheckOffer(SaleLineModel saleLineModel, int quantity, decimal _price)
        {
            //apply offer
            if (saleLineModel.OfferId > 0)
            {
                var offerdPrice = await gf.CalculateOffer(saleLineModel.ItemId, saleLineModel.OfferId, quantity,
                                            _price, true);

                // The discount line has quantity 1, the item's tax and unit, and the negative
                // amount as its price, so it lowers the total.
                if (offerdPrice < 0)
                {
                    SaleLineModel offeritem = new SaleLineModel();
                    offeritem.Quantity = 1;
                    offeritem.TaxPercent = saleLineModel.TaxPercent;
                    // Without a tax id, the default tax's id is written to both the item line and
                    // the offer line, and the offer line takes that tax's percent.
                    if (saleLineModel.TaxId == 0)
                    {
                        saleLineModel.TaxId = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Id;
                        offeritem.TaxPercent = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Percent;
                    }
                    offeritem.TaxId = saleLineModel.TaxId;
                    offeritem.UnitId = saleLineModel.UnitId;

                    offeritem = SetItemPrice(offeritem, offerdPrice.ToString());
                    offeritem.OfferId = saleLineModel.OfferId;
                    offeritem.Description = Offer.FirstOrDefault().Modelnr;
                    offeritem.ItemId = saleLineModel.ItemId;
                    offeritem.ItemNumber = Offer.FirstOrDefault().ItemNumber;
                    offeritem.Modelnr = Offer.FirstOrDefault().ItemNumber.ToString();
                    offeritem.IsOffer = true;
                    offeritem.IsComment = false;
                    offeritem.IsItemIncluded = true;
                    // Highest Id + 1 places the offer line right after the item line, inside the
                    // gap of 10 that AddItem leaves.
                    offeritem.Id = SaleItemsList.Max(x => x.Id) + 1;
                    SaleItemsList.Add(offeritem);


                    if (TableDictionart.ContainsValue(TableNo))
                    {
                        int bordenr = TableDictionart.Where(x => x.Value == TableNo).FirstOrDefault().Key;
                        offeritem.BordeId = bordenr;
                        TableItems.Add(offeritem);
                    }

                    listViewItems.ScrollIntoView(offeritem);
                }
            }
        }

        /// <summary>
        /// Builds a priced copy of item with the same checks as AddItem but does not add it to the
        /// basket; there is no merge, comment line, offer or related-item step. It returns null
        /// whenever the item is refused, the quantity is zero, the transaction check fails or an
        /// error occurs.
        /// </summary>
        private async Task<SaleLineModel> AddItemCopy(SaleLineModel item, int antal, int inputlineId = 0)
        {
            var _copySaleLineModel = new SaleLineModel(item);
            try
            {
                if (_copySaleLineModel is null)
                    return null;

                if (SaleItemsList.Where(x => x.ItemNumber == 103).Count() > 0)
                    return null;

                if (_copySaleLineModel.ItemNumber == 103)
                {
                    if (SaleItemsList.Count > 0)
                        return null;
                }

                if (_copySaleLineModel.ItemNumber == (int)Enums.SupportedSaleItems.GiftCard)
                    if (SaleItemsList.Any(x => x.Kommentar == item.Kommentar))
                    {
                        new MessageBoxCustom("Gift card already added to basket.", MessageType.Warning,
                            MessageButtons.Ok).ShowDialog();
                        return null;
                    }

                // Here a zero quantity is checked before the customer price is read.
                int qty = await GetItemQuantity(_copySaleLineModel.UnitId, antal);
                if (qty == 0)
                    return null;

                var _price = GetCustomerPrice(_copySaleLineModel);


                textBoxItemKommentar.Text = "";
                if (_copySaleLineModel.Kommentar != null && _copySaleLineModel.Kommentar != "")
                {
                    textBoxItemKommentar.Text = _copySaleLineModel.Kommentar;
                }

                _copySaleLineModel.Quantity = qty;
                _copySaleLineModel.Modelnr = ShowModelNo(_copySaleLineModel);
                _copySaleLineModel.IsItemIncluded = true;
                _copySaleLineModel.Weight = _copySaleLineModel.Weight;
                _copySaleLineModel.Volume = _copySaleLineModel.Volume;

                _copySaleLineModel = SetItemPrice(_copySaleLineModel, _price.ToString());





                // Here the transaction check comes before the tax id and line id are set.
                if (!await StartTransactionOnAddItem()) return null;


                if (_copySaleLineModel.TaxId == 0)
                {
                    int tax = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Id;
                    _copySaleLineModel.TaxId = tax;
                }
                // The id follows the same rule as in AddItem: 1 for an empty basket, else
                // inputlineId when positive, else the highest Id + 10.
                int line_id = 1;
                if (SaleItemsList?.Count() > 0)
                    line_id = inputlineId > 0 ? inputlineId : SaleItemsList.Max(x => x.Id) + 10;

                _copySaleLineModel.Id = line_id;

                return _copySaleLineModel;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddItemCopy", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return null;
            }
        }


        /// <summary>
        /// Adds each child item set to be added automatically for the parent item id, with a
        /// quantity of the relation's quantity times qty; for example, 2 per parent times 3 gives
        /// 6.
        /// </summary>
        private async Task AddRelatedItems(int id, int qty)
        {
            if (id == 0)
                return;

            // When related items are shown in a popup window, nothing is added here.
            if (GlobalInfo.CompanyInfo.IsShowRelatedItemsInPopupWindow)
                return;

            var relatedItems = await _getData.ItemParentChildAsync(id);

            foreach (var item in relatedItems.Where(x => x.IsAutoAddItem))
            {
                var relatedItem = await _getData.ItemByIdAsync(item.ChildId);

                // A child item without its own price takes the relation's price, and a blank price
                // becomes "0" so the line can be priced.
                if (TryParse.Return2DecimalFromText(relatedItem.Price) == decimal.Zero)
                    relatedItem.Price = item.Price.ToString();

                if (string.IsNullOrWhiteSpace(relatedItem.Price))
                    relatedItem.Price = "0";

                SaleLineModel aditem = new SaleLineModel(relatedItem);
                // Each child goes through AddItem, so its own auto-added children are added too,
                // and it may merge into an existing line.
                await AddItem(aditem, item.Quantity * qty);
            }
        }

        #endregion



        #endregion

        

    }
}
