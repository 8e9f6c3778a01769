/*
 * Handles typed and scanned input on the sale view and the cash side of payment. TbInput_KeyDown
 * and ButtonArrowUp_Click route entered text to Insert, which recognises customer codes, a
 * clear-all command, invoice and return-label lookups and saved orders. Any other text is treated
 * as an item code with an optional quantity, falling back to gift cards, user sign-out,
 * on-the-spot item creation or a free-text misc line. The + and - keys go to DiversPlusFunc and
 * DiversMinusFunc, which add open-priced lines through the shared DiversItem. The order buttons
 * save the lines as service, delivery note or offer only once a customer name exists, and
 * BtKontant_Click records cash before BtnSaleEnable decides whether the sale can be completed.
 */
using Newtonsoft.Json;
using Pos_dk.Common;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services;
using Pos_dk.Services.Print;
using Pos_dk.View.HelperView;
using Pos_dk.View.HelperView.Restaurant;
using Pos_dk.View.Terminals;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView:UserControl, INotifyPropertyChanged
    {
        //--------Starts --------- for auto complate
        private void ListboxAuto_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only keys raised on a ListBoxItem inside listboxItemAuto are handled, and the
                // item's content is expected to be a string.
                var list = sender as ListBox;
                if (e.OriginalSource is ListBoxItem)
                {
                    var listItem = (e.OriginalSource as ListBoxItem).Content as string;

                    if (list.Name == "listboxItemAuto")
                    {
                        if (e.Key == Key.Return)
                        {
                            // Enter copies the text before the first '|' into the input box, e.g.
                            // "1234|Cola" gives "1234", then closes the popup, drops its items and
                            // refocuses the input.
                            char splitChar = '|';
                            string[] arrLine = listItem.Split(splitChar);
                            try
                            {
                                tbInput.Text = arrLine[0];
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog("ListboxAuto_KeyDown", "DynamicSaleView", ex.Message);
                                return;
                            }
                            gridListbox.IsOpen = false;
                            listboxItemAuto.ItemsSource = null;
                            tbInput.Focus();
                        }
                        else if (e.Key == Key.Escape)
                        {
                            // Escape closes the popup without changing the input text.
                            gridListbox.IsOpen = false;
                            listboxItemAuto.ItemsSource = null;
                            tbInput.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ListboxAuto_KeyDown", "DynamicSaleView", ex.Message);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own children, so
        /// the first match in that order is returned, or null when none matches. A null predicate
        /// accepts any child of type T.
        /// </summary>
        public static T TryFindChild<T>(DependencyObject parent, Func<T, bool> predicate = null) where T : class
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild && (predicate == null || predicate(typedChild)))
                    return typedChild;

                var maybeMatch = TryFindChild(child, predicate);
                if (maybeMatch != null)
                    return maybeMatch;
            }
            return null;
        }

        private void TbTotalTextChange_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txb = sender as TextBox;
            // Each total box and its label are hidden while the box holds zero and shown
            // otherwise; the switch works on the control's Name, so a box renamed in XAML no
            // longer reaches its case.
            switch (txb.Name)
            {
                case "tbGaveKortTotal":
                    if (TryParse.ReturnDecimalFromText(txb.Text) == 0)
                    {
                        txb.Visibility = Visibility.Hidden;
                        TextBlockGaveKort.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        txb.Visibility = Visibility.Visible;
                        TextBlockGaveKort.Visibility = Visibility.Visible;
                    }
                    break;
                case "textBoxKontant":
                    // A zero cash amount also re-enables the cash button, and the cash label is
                    // collapsed rather than hidden, so it gives up its layout space.
                    if (TryParse.ReturnDecimalFromText(txb.Text) == 0)
                    {
                        imageBtnCash.IsEnabled = true;
                        txb.Visibility = Visibility.Hidden;
                        TextBlockKontant.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        txb.Visibility = Visibility.Visible;
                        TextBlockKontant.Visibility = Visibility.Visible;
                    }
                    break;
                case "tbKreditTotal":
                    if (TryParse.ReturnDecimalFromText(txb.Text) == 0)
                    {
                        txb.Visibility = Visibility.Hidden;
                        TextBlockKredit.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        txb.Visibility = Visibility.Visible;
                        TextBlockKredit.Visibility = Visibility.Visible;
                    }
                    break;
                case "labKreditBetalingBelob":
                    if (TryParse.ReturnDecimalFromText(txb.Text) == 0)
                    {
                        // The credit payment amount box has no label to toggle.
                        txb.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        txb.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }

        async private void ButtonService_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order popup is closed first; nothing is saved when the sale has no lines.
                OrderPopupToggle.IsChecked = false;
                if (SaleItemsList.Count > 0)
                {
                    // A service document needs a customer name; without one, the customer info
                    // panel is opened so a name can be entered and the button pressed again.
                    if (!string.IsNullOrWhiteSpace(Customer.Name))
                    {
                        await SaveOrder(GlobalInfo.CountryLanguage["Service"] ?? "Service", SaleItemsList, false);
                    }
                    else
                    {
                        if (gridCustomerInfo.Visibility == Visibility.Collapsed)
                        {
                            gridCustomerInfo.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ButtonService_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        async private void BtFolgeSeddel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow as ButtonService_Click, saved under the delivery note title.
                OrderPopupToggle.IsChecked = false;
                if (SaleItemsList.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(Customer.Name))
                    {
                        await SaveOrder(GlobalInfo.CountryLanguage["DeliveryNote"] ?? "Delivery Note", SaleItemsList, false);
                    }
                    else
                    {
                        if (gridCustomerInfo.Visibility == Visibility.Collapsed)
                        {
                            gridCustomerInfo.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtFolgeSeddel_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        async private void BtTilbud_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                // Same flow as ButtonService_Click, saved under the offer title.
                OrderPopupToggle.IsChecked = false;
                if (SaleItemsList.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(Customer.Name))
                    {
                        await SaveOrder(GlobalInfo.CountryLanguage["Offer"] ?? "Offer", SaleItemsList, false);
                    }
                    else
                    {
                        if (gridCustomerInfo.Visibility == Visibility.Collapsed)
                        {
                            gridCustomerInfo.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtTilbud_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        async private void BtPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // With a table selected, the table's order is stored through TableClick and its id
            // printed with Print80; the table view may then be reopened.
            if (!string.IsNullOrWhiteSpace(TableNo))
            {               
                var id = await TableClick(TableNo, false);
                await _printServices.Print80(id, SupportedPrint.Order);
                if (GlobalInfo.CompanyInfo.Computer.IsOpenTableViewWhenClosingTable)
                {
                    await OpenTablesBtnClickFunction();
                }
            }
            else if (SaleItemsList.Any())
            {
                // Without a table, the lines are saved, and this handler prints only when an id
                // came back and PrintAfterOrder is off.
                var id = await SaveOrder(GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order", SaleItemsList, false);
                if (id > 0 && !GlobalInfo.CompanyInfo.Computer.PrintAfterOrder)
                {
                    await _printServices.Print80(id, SupportedPrint.Order);
                }
            }
            else
            {
                // With no table and no lines, the last saved document is reprinted.
                await _printServices.Print80(0, SupportedPrint.LastSaved);
            }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtPrint_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        private void BtPrintA4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A4 printing only reprints the last saved document, so it is refused while lines
                // are still open.
                if (SaleItemsList.Count > 0)
                {
                    new MessageBoxCustom("Please click on the 'Sale' button before attempting to print a receipt.", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
                else
                    _printServices.PrintA4(0, SupportedPrint.LastSaved);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtPrintA4_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Warning, MessageButtons.Ok).ShowDialog();
            }
        }
      
        private void BtCustomerInfo_Click(object sender, RoutedEventArgs e)
        {
            if (gridCustomerInfo.Visibility == Visibility.Collapsed)
            {
                gridCustomerInfo.Visibility = Visibility.Visible;
            }
            else
            {
                gridCustomerInfo.Visibility = Visibility.Collapsed;
            }
        }
       
        async private void TbInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter inserts the text unless Ctrl or Shift is held; an empty box inserts nothing.
            if (e.Key == Key.Return)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                {
                    if (!string.IsNullOrEmpty(tbInput.Text))
                    {
                        await Insert(tbInput.Text);
                    }

                }
            }
            else
            {
                // The + and - keys, main row or keypad, turn the typed amount into a positive or
                // negative misc line, but only when text is present.
                if ((e.Key == Key.OemPlus || e.Key == Key.Add) && tbInput.Text.Length > 0)
                {
                    await DiversPlusFunc();
                }
                else if ((e.Key == Key.OemMinus || e.Key == Key.Subtract) && tbInput.Text.Length > 0)
                {
                    await DiversMinusFunc();
                }
            }
        }
        async private Task DiversPlusFunc()
        {
            try
            {
                ResetPaymentDetails();
                if (tbInput.Text == "")
                {
                    return;
                }
                decimal doub = 0;

                int antal = 1;
                // Input of the form quantity*amount is split at '*': "3*25" gives quantity 3 and
                // amount 25, while plain "25" gives quantity 1. A non-integer quantity makes
                // int.Parse throw, which the catch reports.
                if (tbInput.Text.Contains('*'))
                {
                    string[] arr = tbInput.Text.Split('*');
                    antal = int.Parse(arr[0]);

                    doub = TryParse.Return2DecimalFromText(arr[1]);
                }
                else
                {
                    doub = TryParse.Return2DecimalFromText(tbInput.Text);
                }
                // Zero amounts and amounts above 99,000,000 add nothing.
                if (doub == 0)
                {
                    return;
                }
                if (doub > 99000000)
                {
                    return;
                }

                if (DiversItem != null)
                {
                    // When the computer's Tax setting is off, the entered amount goes through
                    // AddTaxToAmount with the misc item's tax percent before it becomes the line
                    // price.
                    if (!GlobalInfo.CompanyInfo.Computer.Tax)
                    {
                        doub = AddTaxToAmount(DiversItem.TaxPercent, doub);
                    }
                    // DiversItem is shared: its price is set to the entered amount before it is
                    // added, and the new last line becomes the selected one.
                    DiversItem.PriceAsIs = "" + doub;
                    await AddItem(DiversItem, antal, 0);
                    SelectedOrderItem = SaleItemsList.LastOrDefault();
                    tbInput.Focus();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DiversPlusFunc", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Warning, MessageButtons.Ok).ShowDialog();
            }
        }
        async private Task DiversMinusFunc()
        {
            try
            {
                ResetPaymentDetails();
                // With an empty input box, minus reverses the whole sale: every line's price is
                // set to its negated tax-inclusive price, e.g. 50 becomes -50. The GlobalTotal < 0
                // check keeps a sale that is already negative from being flipped back.
                if (tbInput.Text == "")
                {
                    if (GlobalTotal < 0)
                    {
                        return;
                    }
                    foreach (SaleLineModel si in SaleItemsList)
                    {
                        SetItemPrice(si, "" + (si.PriceWithTax * -1));
                    }
                    await UpdateTotalPrice();
                    return;
                }
                decimal doub = 0;

                int antal = 1;
                if (tbInput.Text.Contains('*'))
                {
                    string[] arr = tbInput.Text.Split('*');
                    antal = int.Parse(arr[0]);

                    // Same quantity*amount parsing as DiversPlusFunc, but the amount is negated,
                    // so "2*10" gives quantity 2 at -10.
                    doub = -TryParse.Return2DecimalFromText(arr[1]);
                }
                else
                {
                    doub = -TryParse.Return2DecimalFromText(tbInput.Text);
                }
                if (doub == 0)
                {
                    return;
                }
                if (DiversItem != null)
                {
                    // Tax is added here by multiplying by 1 + percent/100, and only when the Tax
                    // setting is off and the sale is not an export invoice.
                    if (!GlobalInfo.CompanyInfo.Computer.Tax && !IsExportInvoice)
                    {
                        doub = doub * (1 + (DiversItem.TaxPercent / 100));
                    }
                    DiversItem.PriceAsIs = "" + doub;

                    await AddItem(DiversItem, antal, 0);
                    tbInput.Focus();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DiversMinusFunc", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Warning, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Case-sensitive check for exactly 'r', one digit, a space, 'i' and one digit: "r1 i2"
        /// matches, while "r12 i2" and "R1 i2" do not.
        /// </summary>
        public bool IsValidReturnLabel(string input)
        {
            // Use a regular expression to check if the input matches the desired pattern
            string pattern = @"^r\d i\d$";

            return Regex.IsMatch(input, pattern);
        }
        /// <summary>
        /// Same idea as ValidReturnLabel with two numbers and no end anchor, so text after the
        /// second digit run is accepted: "R12i3x" yields 12 and 3.
        /// </summary>
        public bool ValidReturnLabelOld(string input, out int firstNumber, out int secondNumber)
        {
            // Initialize the output integers to 0
            firstNumber = 0;
            secondNumber = 0;

            // Check if the input string is not empty
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            // Use a regular expression to check if the string matches the desired pattern
            // The regex pattern: ^R(\d+)i(\d+) (case-insensitive)
            // ^R matches the start of the string followed by 'R'
            // (\d+) matches one or more digits (this is our first capture group)
            // i matches the literal 'i'
            // (\d+) matches one or more digits (this is our second capture group)
            Match match = Regex.Match(input, @"^r(\d+)i(\d+)", RegexOptions.IgnoreCase);

            // If the match is successful, parse the numbers and output them
            if (match.Success)
            {
                firstNumber = int.Parse(match.Groups[1].Value);
                secondNumber = int.Parse(match.Groups[2].Value);
                return true;
            }

            // Return false if the string doesn't match the pattern
            return false;
        }
        /// <summary>
        /// Examples: "R12i3" gives 12, 3 and 0; "r12i3i4" gives 12, 3 and 4; "r12i" fails and
        /// leaves all three at 0. A digit run too large for int makes int.Parse throw.
        /// </summary>
        public bool ValidReturnLabel(string input, out int firstNumber, out int secondNumber, out int thirdNumber)
        {
            // Initialize the output integers to 0
            firstNumber = 0;
            secondNumber = 0;
            thirdNumber = 0;

            // Check if the input string is not empty
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            // Use a regular expression to check if the string matches the desired pattern
            // The regex pattern: ^R(\d+)i(\d+)(?:i(\d+))?$ (case-insensitive)
            // ^R matches the start of the string followed by 'R'
            // (\d+) matches one or more digits (first capture group)
            // i matches the literal 'i'
            // (\d+) matches one or more digits (second capture group)
            // (?:i(\d+))? optionally matches another literal 'i' followed by digits (third capture group)
            // $ matches the end of the string
            Match match = Regex.Match(input, @"^r(\d+)i(\d+)(?:i(\d+))?$", RegexOptions.IgnoreCase);

            // If the match is successful, parse the numbers and output them
            if (match.Success)
            {
                // Parse the first number
                firstNumber = int.Parse(match.Groups[1].Value);
                // Parse the second number
                secondNumber = int.Parse(match.Groups[2].Value);

                // Check if the third group (optional) exists and parse it
                if (match.Groups[3].Success)
                {
                    thirdNumber = int.Parse(match.Groups[3].Value);
                }

                return true;
            }

            // Return false if the string doesn't match the pattern
            return false;
        }

        async private Task Insert(string input)
        {
            // Input is ignored while a sale is being completed.
            if (isBtnSaleClicked) return;

            ResetPaymentDetails();
            try
            {
                // "ko" followed only by digits selects a customer by the digits after the prefix,
                // e.g. "KO42" looks up "42"; the regex runs on lower-cased text, so the prefix is
                // case-insensitive.
                if (Regex.IsMatch(input.ToLower(), @"^ko\d+$"))
                {                 
                    GetCustomer(input.Substring(2, (input.Length - 2)));
                    tbInput.Text = "";
                    await UpdateTotalPrice();
                    return;
                }
                switch (input.ToLower()) 
                {                    
                    case "sa":
                        // "sa" clears the whole sale and refreshes totals. It also clears the LED
                        // display when that display is on a COM port and no customer display is
                        // shown, and forgets the table number.
                        await DeleteEveryThing("");
                        await UpdateTotalPrice();
                        if (!GlobalInfo.CompanyInfo.ShowCustomerDisplay && GlobalInfo.CompanyInfo.SerialPortOfLED.StartsWith("COM"))
                        {                            
                            serialPortComunication.ClearDisplay();
                        }
                        TableNo = "";
                        tbInput.Text = "";
                        break;                  
                    default:
                        // Text starting with "invoice" switches to the search tab and searches for
                        // its first digit run; isChnageTabFromSourse is set only around the tab
                        // switch and search.
                        if (input.ToLower().StartsWith("invoice"))
                        {
                            isChnageTabFromSourse = true;
                            SaleTabControl.SelectedValue= TabItemSearch;
                            var invoiceNumber = Regex.Match(input, @"\d+").Value;
                            invoiceViewUI.SearchText = invoiceNumber;
                            await invoiceViewUI.SearchHeader();
                            isChnageTabFromSourse = false;
                            tbInput.Text = "";
                        }
                        else if(input.ToLower().StartsWith("r") && ValidReturnLabel(input, out int firstNumber, out int secondNumber, out int thirdNumber))
                        {
                            isChnageTabFromSourse = true;
                            SaleTabControl.SelectedValue = TabItemSearch;
                            invoiceViewUI.SearchText = input;
                            await invoiceViewUI.SearchHeader();
                            isChnageTabFromSourse = false;
                            tbInput.Text = "";
                        }
                        else if (input.ToLower().StartsWith("order"))
                        {
                            // Text starting with "order" loads that saved order's lines, marks
                            // each as included with HeaderId 0 and appends them to the current
                            // sale; an empty result reports that the order does not exist.
                            int id = TryParse.ReturnIntFromText(Regex.Match(input, @"\d+").Value);
                            var collection = await _getData.ImmediateBilagLinesAsync(id);

                            collection.Update(x => x.IsItemIncluded = true);
                            collection.Update(x => x.HeaderId = 0);
                            if (collection.Count > 0)
                            {
                                foreach (var item in collection)
                                {
                                    SaleItemsList.Add(item);
                                }                                
                                await UpdateTotalPrice();
                            }
                            else
                            {
                                new MessageBoxCustom("The order does not exist.", MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                            tbInput.Text = "";
                        }
                        else
                        {
                            // Otherwise the text is an item code: '(' counts as '*', so "2(5701"
                            // and "2*5701" both mean quantity 2 of code "5701".
                            input = input.Replace("(", "*");
                            string txt = "";
                            int antal = 1;
                            if (input.Contains('*'))
                            {
                                string[] arr = input.Split('*');
                                txt = arr[1];
                                antal = int.Parse(arr[0]);
                            }
                            else if (input.ToLower().StartsWith("fk") && input.Length == 15)
                            {
                                txt = TryParse.ReturnIntFromText(input.Substring(2, 7)) + "";
                                antal = TryParse.ReturnIntFromText(input.Substring(9, 6) + "0");
                            }
                            else
                            {
                                txt = input;
                            }
                            // The code is looked up by identity, then by part of the model number,
                            // then as a gift card, each step only while the previous one returned
                            // Id 0.
                            ItemModel im = await _getData.ItemByIdentityAsync(txt);
                            if(im.Id == 0)
                            {
                                im = await _getData.ItemByPartOfModelNoAsync(txt);
                            }
                            if (im.Id == 0)
                            {
                                im = await _getData.ItemGiftCardAsync(txt);
                            }
                            if (im.Id == 0)
                            {
                                // When nothing is found, a beep plays and the raw text is tried as
                                // a gift card and then as a user login code; a matching user
                                // causes an event of type 2 to be stored and Switcher.SigOut to be
                                // called.
                                SystemSounds.Beep.Play();
                                if (await GaveKortFunktion(tbInput.Text, false))
                                {
                                    return;
                                }

                                if (!string.IsNullOrWhiteSpace(tbInput.Text))
                                {
                                    UserModel user = await _getData.UserLoginAsync(tbInput.Text, "");
                                    if (user?.Id > 0)
                                    {
                                        eventModel = new EventModel();
                                        eventModel.EventTypeID = 2;
                                        await _addData.EventAsync(eventModel);

                                        tbInput.Text = "";
                                        Switcher.SigOut();
                                        return;
                                    }
                                }
                                
                                // Text that still matches nothing opens the create-item overlay
                                // when that is enabled; otherwise it becomes the description of a
                                // zero-priced misc line, and DiversItem's own description is
                                // restored afterwards. With neither, the text is cleared.
                                if (GlobalInfo.CompanyInfo.IsCreateItemOnSaleViewActive)
                                {
                                    await ShowEditItemOverlayAsync(tbInput.Text, 0);                                    
                                    FocusReset();
                                    await UpdateTotalPrice();

                                }
                                else if (DiversItem != null)
                                {                                                        
                                    string beskrivelse = "";
                                    beskrivelse = DiversItem.Description;
                                    DiversItem.Description = tbInput.Text;
                                    DiversItem.PriceAsIs = "0";                                                   
                                    tbInput.Text = "";                                                      
                                    await AddItem(DiversItem, 1, 0);
                                    DiversItem.PriceAsIs = "0";
                                    DiversItem.Description = beskrivelse;
                                    tbInput.Focus();
                                    return;
                                }
                                tbInput.Text = "";
                                break;
                            }

                            if (im.Id > 0)
                            {                              
                                SaleLineModel siq = new SaleLineModel(im);
                                // For barcode types above 1 with a positive weight, the item's
                                // weight value replaces the quantity.
                                if(im.BarcodeTypeId > 1)
                                {
                                    if(im.Weight.Value > 0)
                                    {
                                        antal = im.Weight.Value;
                                    }
                                    
                                }
                                // Restaurant computers first try TryAddItemWithContainerAsync with
                                // a menu node built from the item, and fall back to a plain
                                // AddItem when it returns false.
                                if (!GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                                {
                                    await AddItem(siq, antal, 0);
                                }
                                else
                                {
                                    var node = new MenuNodeVmCopy()
                                    {
                                        ItemId = im.Id,
                                        Title = im.DescriptionOrModelNo,
                                        Price = TryParse.Return2DecimalFromText(im.Price),
                                        GroupId = im.GroupId,
                                        Quantity = 1,
                                        UnitId = im.UnitId,
                                        TaxId = im.TaxId,
                                        ItemNumber = im.ItemNumber,
                                        TaxPercent = im.TaxPercent
                                    };

                                    if (!await TryAddItemWithContainerAsync(node))
                                    {
                                        await AddItem(siq, antal, 0);
                                    }
                                }
                                tbInput.Text = "";
                                break;
                            }
                            else
                            {
                                new MessageBoxCustom(messageName["m16"] ?? "", MessageType.Info, MessageButtons.Ok).ShowDialog();
                            }
                        }                        
                        break;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Insert", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                // Totals are recalculated after an error, so the display matches whatever lines
                // were added before it.
                await UpdateTotalPrice();
            }
        }
        private void GetCustomerByCardId()
        {

        }

        async private void ButtonArrowUp_Click(object sender, RoutedEventArgs e)
        {
            if (isBtnSaleClicked) return;
            // Empty input opens the price check panel with the barcode box focused; otherwise the
            // text is inserted and the box cleared.
            if (string.IsNullOrWhiteSpace(tbInput.Text))
            {             
                gridCheckPrice.Visibility = Visibility.Visible;
                tbBarcode.Focus();
            }
            else
            {
                await Insert(tbInput.Text);
                tbInput.Text = "";
                tbInput.Focus();
            }
        }
     

        private void TbInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // While the box has text, the culture's plus or minus sign is kept out of the text and
            // the box is emptied; TbInput_KeyDown uses the same key to add a misc line.
            if (tbInput.Text!= "")
            {
                e.Handled = !AreSymbolNigativAndPossativ(e.Text);
                base.OnPreviewTextInput(e);

                if (e.Text == NumberFormatInfo.CurrentInfo.NegativeSign | e.Text == NumberFormatInfo.CurrentInfo.PositiveSign)
                {
                    tbInput.Text = "";
                }
            }
        }
        private static bool AreSymbolNigativAndPossativ(string str)
        {
            // Returns false only for the current culture's positive or negative sign.
            bool result = true;
            if (str == NumberFormatInfo.CurrentInfo.PositiveSign | str == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return false;
            }
            return result;
        }

        bool PayWithCashGuard()
        {
            // CashGuard is used only when its serial port setting names a COM port; the dialog
            // then opens with the cash amount and true is returned.
            if (GlobalInfo.CompanyInfo.Computer.CashGuardSerialPort.StartsWith("COM"))
            {
                cashGuardDialogBox.DialogHost.IsOpen = true;
                cashGuardDialogBox.Amount = CashProperty.ToString();
                return true;

            }
            return false;
        }
        private void BtKontant_Click(object sender, RoutedEventArgs e)
        {
            // Cash needs a non-zero total and at least one line; the payment fields are zeroed, so
            // this cash entry replaces any earlier split.
            if (GlobalTotal == 0) return;
            if (SaleItemsList.Count == 0) return;

            CashProperty = 0;
            DankortProperty = 0;
            RefaundProperty = 0;
            PaymentId = 0;
            // Empty input means the exact total is paid in cash, as formatted by ShowAmount; the
            // sale then starts automatically if the computer is set to do so.
            if (tbInput.Text == "" && GlobalTotal != 0)
            {
                CashProperty = TryParse.Return2DecimalFromText(gf.ShowAmount(GlobalTotal, true));

               
                BtnSaleEnable();
                if (GlobalInfo.CompanyInfo.Computer.IsAutoStartSaleInCashPayment)
                {
                    BtnSale_Click(null, null);
                }
            }
            else
            {
                // A typed amount is rounded with Afrunding and refused when it exceeds the total
                // by more than 1,000,000.
                decimal d = gf.Afrunding(TryParse.Return2DecimalFromText(tbInput.Text));
                if(d > GlobalTotal + 1000000)
                {
                    new MessageBoxCustom("The entered cash amount is too high", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    tbInput.Text = "";
                    return;
                }
                CashProperty = TryParse.Return2DecimalFromText(gf.ShowAmount(d, false));
                // The remainder decides what follows: for d = 50 with both totals at 80, the input
                // box shows 30; d = 80 clears it; d = 100 clears it and records 20 as change in
                // RefaundProperty.
                decimal tal = TotalAmount - d;
                if (tal > 0)
                {
                    tal = GlobalTotal - d;
                    tbInput.Text = gf.ShowAmount(tal, false);
                }
                else if (tal == 0)
                {
                    tbInput.Text = "";
                    RefaundProperty = 0;
                }
                if (tal < 0)
                {
                    tbInput.Text = "";
                    RefaundProperty = TryParse.Return2DecimalFromText(gf.ShowAmount((tal * -1), true));
                }
                if (GlobalInfo.CompanyInfo.Computer.IsAutoStartSaleInCashPayment)
                {
                    BtnSale_Click(null, null);
                }
                BtnSaleEnable();
            }
        }
        private void BtnSaleEnable()
        {
            // t is everything tendered: the credit box plus the cash and card amounts.
            decimal t = TryParse.Return2DecimalFromText(tbKreditTotal.Text) + CashProperty + DankortProperty;


            decimal summ;
            // The rounded total from Afrunding is the target only for cash-only payment; when
            // credit or card is involved, the exact GlobalTotal must be covered.
            if (TryParse.Return2DecimalFromText(tbKreditTotal.Text) > 0 || DankortProperty != 0)
            {
                summ = GlobalTotal;
            }
            else
            {
                summ = gf.Afrunding(GlobalTotal);
            }

            // Sale is enabled when a non-zero tender reaches the target on a non-zero total: with
            // a target of 80, a tender of 50 leaves it disabled and 100 enables it.
            btnSale.IsEnabled = t != 0 && t >= summ && GlobalTotal != 0 || ((t != 0 && t == summ) && GlobalTotal != 0);
            // Once a positive total is covered, or a negative total is matched exactly, the cash
            // and card buttons are disabled, so no further tender is added.
            if (SaleItemsList.Any() && (summ <= t && summ > 0))
            {
                imageBtnCash.IsEnabled = false;
                imageBtnCard.IsEnabled = false;
            }
            else if (SaleItemsList.Any() && summ == t && summ < 0)
            {
                imageBtnCash.IsEnabled = false;
                imageBtnCard.IsEnabled = false;
            }

            // A sale whose lines total zero can be completed without any tender.
            if (SaleItemsList.Any() && summ == 0)
            {                
                imageBtnCash.IsEnabled = false;               
                btnSale.IsEnabled = true;                
            }
            // With no lines the sale button is disabled whatever was tendered.
            if (!SaleItemsList.Any())
            {                
                btnSale.IsEnabled = false;
            }
            BtnCashAndBtnCardVisibility();
        }
    }
}
