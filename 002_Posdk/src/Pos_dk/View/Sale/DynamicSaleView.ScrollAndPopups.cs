/*
 * Handles the sale view's scroll arrows, popup panels, email and report buttons, and reactions to
 * edits on sale lines. The scroll handlers show an arrow only while there is room to move that
 * way, and the arrow clicks page by one visible height or width. The email handlers load the last
 * saved header for this computer, render it as a PDF and send it with the matching invoice or
 * order text, asking for an address first when the header has none. Sale line changes go through
 * ChildObjectValueChanged, which reprices lines and rebuilds totals under the shared
 * _isInternalUpdate flag so its own writes do not re-enter it. Other handlers open and close the
 * start amount, payment, price check and customer panels, watch a configured receipt folder and
 * play sounds.
 */
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CVR_DK;
using Pos_dk.Models.SAFT;
using Pos_dk.Services;
using Pos_dk.View;
using Pos_dk.View.Sale;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using Image = System.Windows.Controls.Image;
using System.IO.Ports;
using System.IO;
using Microsoft.Win32;
using System.Text;
using Pos_dk.Enums;
using System.Web.Script.Serialization;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView: UserControl, INotifyPropertyChanged
    {

        #region=========Events Handlers=========



        /// <summary>
        /// Has no body, so scrolling the header strip toggles nothing; the left and right buttons
        /// further down page it instead.
        /// </summary>
        private void TouchHeaderScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the up arrow at offset 0 and the down arrow only when the offset equals
        /// ScrollableHeight exactly.
        /// </summary>
        private void TouchLineScroll_ScrollChanged2(object sender, ScrollChangedEventArgs e)
        {
            TouchLineScrollUpButton.Visibility = TouchLineScroll.VerticalOffset == 0 ? Visibility.Collapsed : Visibility.Visible;
            TouchLineScrollDownButton.Visibility = TouchLineScroll.VerticalOffset == TouchLineScroll.ScrollableHeight ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Shows the up arrow whenever the list is below the top and the down arrow while
        /// scrollable height remains. With ScrollableHeight 300, offset 0 shows only the down arrow
        /// and offset 300 shows only the up arrow. When the content fits, ScrollableHeight is 0 and
        /// both arrows are hidden.
        /// </summary>
        private void TouchLineScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            TouchLineScrollUpButton.Visibility = TouchLineScroll.VerticalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
            TouchLineScrollDownButton.Visibility = TouchLineScroll.VerticalOffset < TouchLineScroll.ScrollableHeight ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TouchLineScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Pages up by one rendered height of the viewer. ScrollToVerticalOffset clamps a
            // negative target to 0, so near the top this lands at the start.
            TouchLineScroll.ScrollToVerticalOffset(TouchLineScroll.VerticalOffset - TouchLineScroll.ActualHeight);
        }

        private void TouchLineScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Pages down by one rendered height. A target past ScrollableHeight is clamped to the
            // bottom, which raises ScrollChanged and hides the down arrow.
            TouchLineScroll.ScrollToVerticalOffset(TouchLineScroll.VerticalOffset + TouchLineScroll.ActualHeight);
        }

        /// <summary>
        /// Uses the same equality checks as TouchLineScroll_ScrollChanged2, applied to the sale
        /// lines list.
        /// </summary>
        private void SaleLinesScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SaleLinesScrollUpButton.Visibility = SaleLinesScroll.VerticalOffset == 0 ? Visibility.Collapsed : Visibility.Visible;
            SaleLinesScrollDownButton.Visibility = SaleLinesScroll.VerticalOffset == SaleLinesScroll.ScrollableHeight ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SaleLinesScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Pages by ViewportHeight, the visible region in the viewer's own scroll units. The
            // touch line list pages by ActualHeight instead.
            SaleLinesScroll.ScrollToVerticalOffset(SaleLinesScroll.VerticalOffset - SaleLinesScroll.ViewportHeight);
        }

        private void SaleLinesScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            SaleLinesScroll.ScrollToVerticalOffset(SaleLinesScroll.VerticalOffset + SaleLinesScroll.ViewportHeight);
        }

        /// <summary>
        /// Emails the latest saved sale for this computer to the address stored on its header. If
        /// there is no saved header, it returns silently. If the header has no address, it opens
        /// the receiver dialog, whose send button continues in btnSendEmail_Click.
        /// </summary>
        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaleHeaderModel lastSavedHeader = await _getData.HeaderLastSavedAsync(GlobalInfo.ComputerId);
                if (lastSavedHeader == null) return;
                if (string.IsNullOrEmpty(lastSavedHeader?.CustomerEmail))
                    reseiverEmailDialog.IsOpen = true;
                else
                {
                    // The handler runs on the UI thread, so Invoke runs this synchronously and the
                    // progress dialog is open before the PDF and email awaits.
                    Dispatcher.Invoke(() =>
                    {
                        sendingEmailDialogBox.DialogHost.IsOpen = true;
                    });
                    // InvoiceOrOrder must parse as a SupportedPrint value. If Enum.Parse throws,
                    // the catch closes the dialog and shows the error.
                    SupportedPrint headerType = (SupportedPrint)Enum.Parse(typeof(SupportedPrint), lastSavedHeader.InvoiceOrOrder);
                    string pdfPath = await _printServices.CreateSaleInvoicePDF(lastSavedHeader.Id, headerType);
                    // An empty PDF path skips sending, but the progress dialog is still closed
                    // below.
                    if (!string.IsNullOrWhiteSpace(pdfPath))
                    {
                        List<string> attachFiles = new List<string>();
                        attachFiles.Add(pdfPath);
                        EmailTextModel text = new EmailTextModel();
                        // Invoice headers take the customer invoice email text, and every other
                        // header type takes the order text.
                        if (headerType == SupportedPrint.Invoice)
                            text = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)SupportedEmailText.CustomerInvoiceEmail);
                        else
                            text = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)SupportedEmailText.CustomerOrderEmail);

                        // The subject is the stored subject, a space, then the header Id. For
                        // example, subject "Invoice" and Id 42 give "Invoice 42".
                        await _emailService.Email_send(lastSavedHeader.CustomerEmail, attachFiles, text.EmailBody,
                            text.EmailSubject + " " + lastSavedHeader.Id.ToString());

                    }
                    sendingEmailDialogBox.DialogHost.IsOpen = false;
                }

            }
            catch (Exception ex)
            {
                // Closes the progress dialog on any failure before logging and showing the
                // message, so the view is not left blocked.
                sendingEmailDialogBox.DialogHost.IsOpen = false;
                GlobalInfo.WriteLog("btnEmail_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Send button of the receiver dialog. It follows the same flow as btnEmail_Click but
        /// addresses the typed text instead of the header's stored email. An empty box does nothing
        /// and leaves the dialog open.
        /// </summary>
        private async void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaleHeaderModel lastSavedHeader = await _getData.HeaderLastSavedAsync(GlobalInfo.ComputerId);
                if (lastSavedHeader == null) return;
                if (!string.IsNullOrEmpty(reseiverEmail.Text))
                {

                    // Swaps the receiver dialog for the progress dialog in one synchronous step on
                    // the UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        reseiverEmailDialog.IsOpen = false;
                        sendingEmailDialogBox.DialogHost.IsOpen = true;
                    });
                    SupportedPrint headerType = (SupportedPrint)Enum.Parse(typeof(SupportedPrint), lastSavedHeader.InvoiceOrOrder);
                    string pdfPath = await _printServices.CreateSaleInvoicePDF(lastSavedHeader.Id, headerType);
                    if (!string.IsNullOrWhiteSpace(pdfPath))
                    {
                        List<string> attachFiles = new List<string>();
                        attachFiles.Add(pdfPath);
                        EmailTextModel text = new EmailTextModel();
                        if (headerType == SupportedPrint.Invoice)
                            text = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)SupportedEmailText.CustomerInvoiceEmail);
                        else
                            text = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)SupportedEmailText.CustomerOrderEmail);

                        await _emailService.Email_send(reseiverEmail.Text, attachFiles, text.EmailBody,
                            text.EmailSubject + " " + lastSavedHeader.Id.ToString());
                    }
                    // The typed address is cleared only after a send that did not throw; after a
                    // failure the text stays in the box.
                    reseiverEmail.Text = "";
                    sendingEmailDialogBox.DialogHost.IsOpen = false;
                }
            }

            catch (Exception ex)
            {
                sendingEmailDialogBox.DialogHost.IsOpen = false;
                GlobalInfo.WriteLog("btnSendEmail_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) => reseiverEmailDialog.IsOpen = false;

        /// <summary>
        /// Records and prints an X report. First a transaction log row is added, and its returned
        /// id becomes the event's TransID. Then the event is saved, and the report prints with
        /// argument 0 while the save progress dialog is open.
        /// </summary>
        private async void btnPrintX_Click(object sender, RoutedEventArgs e)
        {
            
            // Replaces the shared eventModel field with a fresh model for this report.
            eventModel = new EventModel();
            eventModel.EventTypeID = (int)SupportedSAFTEventTypes.X_report;
            eventModel.EventText = SupportedSAFTEventTypes.X_report.GetDisplayName();
            int newTransLogId = await _addData.EventXReportAsync();
            eventModel.TransID = newTransLogId;
            await _addData.EventAsync(eventModel);
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            try
            {
                await _printServices.Print_Z(0);
            }
            finally
            {
                // The finally closes the progress dialog even when printing throws.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        /// <summary>
        /// On Enter, searches the public cvrapi.dk service for the typed text and replaces Customer
        /// with a model filled from the result. DownloadString is synchronous, so the UI thread
        /// waits for the reply.
        /// </summary>
        private void TextBoxCustomerName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    TextBox textBox = sender as TextBox;
                    using (WebClient client = new WebClient())
                    {
                        client.Headers["User-Agent"] = "BrightTillPos";
                        // The typed text is URL-escaped, so spaces and symbols in a company name
                        // are sent as one search value.
                        string result = client.DownloadString(string.Format("http://cvrapi.dk/api?search={0}&country=dk", Uri.EscapeDataString(textBox.Text)));
                        JavaScriptSerializer j = new JavaScriptSerializer();
                        CVR_ApiResult cVR_ApiResult = j.Deserialize<CVR_ApiResult>(result);

                        // The customer is replaced with a blank model holding the first price
                        // level even when the result is null, so a lookup with no match clears the
                        // previous customer. A request that throws keeps the old customer, because
                        // the catch runs before this line.
                        Customer = new CustomerModel();
                        Customer.SelectedPriceLevel = PriceLevels.FirstOrDefault();
                        if (cVR_ApiResult != null)
                        {
                            Customer.Name = cVR_ApiResult.Name;
                            // Address, city, postal code, email and phone fall back to empty
                            // strings. Name and VAT are copied as returned.
                            Customer.Address = cVR_ApiResult.Address ?? "";
                            Customer.City = cVR_ApiResult.City ?? "";
                            Customer.PostalCode = cVR_ApiResult.Zipcode ?? "";
                            Customer.Email = cVR_ApiResult.Email ?? "";
                            Customer.PhoneNo = cVR_ApiResult.Phone ?? "";
                            Customer.PersonalId = cVR_ApiResult.VAT;
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("TextBoxCustomerName_KeyDown", "DynamicSaleView", ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Marking the preview double click as handled stops it from routing further, so a double
        /// tap is not also handled as a double click below.
        /// </summary>
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) => e.Handled = true;

        private void btnCloseCustommerPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Hides the customer panel and clears focusedControl, as the start amount and price
            // check close handlers also do.
            gridCustomerInfo.Visibility = Visibility.Collapsed;
            focusedControl = null;
        }

        /// <summary>
        /// Closes the customer search list and hands focus back to an emptied tbInput.
        /// </summary>
        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {            
            CustomerSearchlistVisibility = Visibility.Collapsed;
            gridListbox.IsOpen = false;            
            tbInput.Text = string.Empty;
            tbInput.Focus();
        }

        /// <summary>
        /// Resets both the search text and the customer. The new customer keeps the first price
        /// level, matching the customers created in the lookup handler.
        /// </summary>
        private void ButtonCleareCustomer_Click(object sender, RoutedEventArgs e)
        {
            CustomerSearchText = string.Empty;
            Customer = new CustomerModel();
            Customer.SelectedPriceLevel = PriceLevels.FirstOrDefault();
        }

        /// <summary>
        /// Opens the start amount panel only when KasseAfstemningStatusAsync reports Status true;
        /// otherwise the click is ignored. The payment details panel is hidden so only one of the
        /// two shows.
        /// </summary>
        private async void StartBelob_Click(object sender, MouseButtonEventArgs e)
        {
            KasseAfstemningTableModel kasseAfstemningStatus = await _getData.KasseAfstemningStatusAsync();
            if (!kasseAfstemningStatus.Status) return;
            gridPaymentDetails.Visibility = Visibility.Collapsed;
            gridStartAmount.Visibility = Visibility.Visible;
            tbAddStartAmount.Focus();
            // The async lambda given to Invoke returns at its first await. Today's start amounts
            // for this computer therefore fill in after the panel is shown, ordered by Id.
            Dispatcher.Invoke(async () =>
            {
                List<DailyReportStartAmountModel> vs = await _getData.DailyReportStartAmountAsync(GlobalInfo.ComputerId, 0);
                todayStartAmounts.ItemsSource = vs.OrderBy(x => x.Id);
            });
        }

        /// <summary>
        /// Uses the same status gate as StartBelob_Click, then shows the payment list for this
        /// computer and the current date, ordered by Id. The two panels swap visibility the other
        /// way round.
        /// </summary>
        private async void Revenue_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                 KasseAfstemningTableModel kasseAfstemningStatus = await _getData.KasseAfstemningStatusAsync();
                if (!kasseAfstemningStatus.Status) return;
                gridStartAmount.Visibility = Visibility.Collapsed;
                gridPaymentDetails.Visibility = Visibility.Visible;
                Dispatcher.Invoke(async () =>
                {
                    List<PaymentModel> payments = await _getData.KasseAfstemningPaymentAsync(0, GlobalInfo.ComputerId, DateTime.Now);
                    todayPayments.ItemsSource = payments.OrderBy(x => x.Id);
                });
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Revenue_Click", "DynamicSaleView", ex.Message);
            }
        }

        private void btnClosePayemntDetailsPopUp_Click(object sender, RoutedEventArgs e)
        {
            gridPaymentDetails.Visibility = Visibility.Collapsed;
        }

        private void btnCloseStartAmountPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Besides hiding the panel, clears focusedControl and returns focus to tbInput for
            // further input.
            gridStartAmount.Visibility = Visibility.Collapsed;
            focusedControl = null;
            tbInput.Focus();
        }

        /// <summary>
        /// Adds a start amount entry, but only while the status gate is open. A parsed amount of 0
        /// is ignored, which leaves the panel open with its text in place.
        /// </summary>
        private async void BtnAddStartAmount_Click(object sender, RoutedEventArgs e)
        {
            KasseAfstemningTableModel kasseAfstemningStatus = await _getData.KasseAfstemningStatusAsync();
            if (!kasseAfstemningStatus.Status) return;
            decimal money = TryParse.ReturnDecimalFromText(tbAddStartAmount.Text);
            if (money == 0)
                return;
            await _addData.DailyReportStartAmountAsync(money, tbAddStartAmountComment.Text);
            gridStartAmount.Visibility = Visibility.Collapsed;
            // After the insert, the label is refreshed from the stored StartBelob value rather
            // than the typed amount, formatted by TryParse.NumberFormat.
            LabelStartBelob.Text = TryParse.NumberFormat((await _getData.KasseAfstemningTableAsync()).StartBelob);
            // Clears both inputs and hands focus back to tbInput.
            tbAddStartAmount.Text = "";
            tbAddStartAmountComment.Text = "";
            focusedControl = null;
            tbInput.Focus();
        }

        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
            focusedControl = null;
            tbInput.Focus();
        }

        /// <summary>
        /// Price check: on Enter, looks up the item by the entered code and shows it as the only
        /// row in priceDetails. An Id of 0 means no match; the row then reads "No data: " plus the
        /// code, so code 123 shows "No data: 123". The box is cleared for the next code.
        /// </summary>
        private async void tbBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ItemModel checkPriceItem = await _getData.ItemByIdentityAsync(tbBarcode.Text);
                if (checkPriceItem.Id == 0) checkPriceItem.DescriptionOrModelNo = "No data: " + tbBarcode.Text;
                priceDetails.ItemsSource = new List<ItemModel>{ checkPriceItem };
                tbBarcode.Text = "";
            }
        }

        /// <summary>
        /// Reacts to property changes on sale lines. Every write made here is wrapped in
        /// _isInternalUpdate with a finally, so the PropertyChanged events those writes raise
        /// return at the first line, and an exception cannot leave the flag set. Any change that
        /// gets past that guard marks IsSaleItemsListChanged.
        /// </summary>
        private async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_isInternalUpdate || args?.PropertyName == null) return;
            IsSaleItemsListChanged = true;
            try
            {
                if (args.PropertyName == "IsItemIncluded")
                {
                    _isInternalUpdate = true;
                    try
                    {
                        SaleLineModel clickedItem = sender as SaleLineModel;
                        // Gets the Id of the first later line that is not a -1 line. If none
                        // exists, -1 is used, and every later -1 line is updated.
                        int nextLineId = SaleItemsList
                            .Where(x => x.Id > clickedItem.Id && x.GroupId != -1)
                            .OrderBy(x => x.Id)
                            .FirstOrDefault()?.Id ?? -1;
                        LinqUpdates.Update(SaleItemsList.Where(x => x.GroupId == -1 && x.Id > clickedItem.Id && (x.Id < nextLineId || nextLineId == -1)),
                            x => x.IsItemIncluded = clickedItem.IsItemIncluded);
                        // The total is recomputed while the flag is still set, so change events
                        // raised during the recalculation are ignored too.
                        await UpdateTotalPrice();
                    }
                    finally
                    {
                        _isInternalUpdate = false;
                    }
                    return;
                }
                if (args.PropertyName == "Quantity")
                {
                    // From here on the handler works on SelectedItem rather than sender. Gift card
                    // quantity changes only mark the line changed and rebuild the JSON; no reprice
                    // or total update runs for them.
                    if (SelectedItem.ItemNumber == (int)SupportedSaleItems.GiftCard)
                    {
                        _isInternalUpdate = true;
                        try
                        {
                            SelectedItem.IsChanged = true;
                            CreateJsonData();
                        }
                        finally
                        {
                            _isInternalUpdate = false;
                        }
                        return;
                    }
                    // Any quantity change clears the payment details first, even when
                    // changeFromUpdateBTN later skips the reprice.
                    ResetPaymentDetails();
                    // Quantities above 99999 are reset to 1 after the message. The reset is
                    // guarded so it does not re-enter this handler, and execution then continues
                    // with quantity 1.
                    if (SelectedItem.Quantity > 99999)
                    {
                        new MessageBoxCustom("Max max quantity is: 99999", MessageType.Info, MessageButtons.Ok).ShowDialog();
                        _isInternalUpdate = true;
                        try
                        {
                            SelectedItem.Quantity = 1;
                        }
                        finally
                        {
                            _isInternalUpdate = false;
                        }
                    }
                    if (!changeFromUpdateBTN)
                    {
                        // When the computer's Tax setting is true, the entered PriceAsIs is used
                        // as it is; otherwise AddTaxToAmount applies TaxPercent to it. Weight
                        // items are then divided by 1000, so 250 becomes 0.25.
                        string price = GlobalInfo.CompanyInfo.Computer.Tax
                            ? SelectedItem.PriceAsIs
                            : AddTaxToAmount(SelectedItem.TaxPercent, TryParse.ReturnDecimalFromText(SelectedItem.PriceAsIs)).ToString();
                        if (SelectedItem.UnitId == (int)SupportedUnits.Weight)
                            price = (TryParse.Return2DecimalFromText(price) / 1000m).ToString();
                        _isInternalUpdate = true;
                        try
                        {
                            // An ordinal string comparison means PriceAsIs is written only when
                            // its text actually differs.
                            if (!string.Equals(SelectedItem.PriceAsIs, price, StringComparison.Ordinal))
                                SelectedItem.PriceAsIs = price;
                            SelectedItem = SetItemPrice(SelectedItem, price);
                        }
                        finally
                        {
                            _isInternalUpdate = false;
                        }
                        // The total and then the JSON are rebuilt after the flag is cleared.
                        await UpdateTotalPrice();
                        CreateJsonData();
                    }
                }
                else if (args.PropertyName == "PriceAsIs")
                {
                    ResetPaymentDetails();
                    string price = GlobalInfo.CompanyInfo.Computer.Tax
                        ? SelectedItem.PriceAsIs
                        : AddTaxToAmount(SelectedItem.TaxPercent, TryParse.ReturnDecimalFromText(SelectedItem.PriceAsIs)).ToString();
                    if (SelectedItem.UnitId == (int)SupportedUnits.Weight)
                        price = (TryParse.Return2DecimalFromText(price) / 1000m).ToString();
                    _isInternalUpdate = true;
                    try
                    {
                        if (!string.Equals(SelectedItem.PriceAsIs, price, StringComparison.Ordinal))
                            SelectedItem.PriceAsIs = price;
                        SelectedItem = SetItemPrice(SelectedItem, price);
                    }
                    finally
                    {
                        _isInternalUpdate = false;
                    }
                    await UpdateTotalPrice();
                    CreateJsonData();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ChildObjectValueChanged", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Handler for restaurant lines. It reacts only to IsItemIncluded, recomputing the total
        /// under the flag without copying the value to the following lines. Every other property
        /// change only marks IsSaleItemsListChanged.
        /// </summary>
        private async void RestaurantChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_isInternalUpdate || args?.PropertyName == null) return;
            IsSaleItemsListChanged = true;
            try
            {
                if (args.PropertyName == "IsItemIncluded")
                {
                    _isInternalUpdate = true;
                    try
                    {
                        await UpdateTotalPrice();
                    }
                    finally
                    {
                        _isInternalUpdate = false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ChildObjectValueChanged", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Variant that avoids recursion by unsubscribing ChildObjectValueChanged from the selected
        /// line around SetItemPrice and subscribing it again afterwards, instead of using
        /// _isInternalUpdate. It reads args.PropertyName without a null check.
        /// </summary>
        private async void ChildObjectValueChangedOld(object sender, PropertyChangedEventArgs args)
        {
            try
            {
                if (args.PropertyName == "IsItemIncluded")
                {
                    await UpdateTotalPrice();
                    return;
                }
                if (args.PropertyName == "Quantity")
                {
                    if (SelectedItem.ItemNumber == (int)SupportedSaleItems.GiftCard)
                    {
                        SelectedItem.IsChanged = true;
                        CreateJsonData();
                        return;
                    }
                    ResetPaymentDetails();
                    if (SelectedItem.Quantity > 99999)
                    {
                        new MessageBoxCustom("Max max quantity is: 99999", MessageType.Info, MessageButtons.Ok).ShowDialog();
                        SelectedItem.Quantity = 1;
                    }
                    if (!changeFromUpdateBTN)
                    {
                        // Detaches the handler before the price is recomputed and reattaches it
                        // before the total update, so only the SetItemPrice assignment runs
                        // without it.
                        _selectedItem.PropertyChanged -= ChildObjectValueChanged;
                        string price = GlobalInfo.CompanyInfo.Computer.Tax
                            ? SelectedItem.PriceAsIs
                            : AddTaxToAmount(SelectedItem.TaxPercent, TryParse.ReturnDecimalFromText(SelectedItem.PriceAsIs)).ToString();
                        if (SelectedItem.UnitId == (int)SupportedUnits.Weight)
                            price = (TryParse.Return2DecimalFromText(price) / 1000m).ToString();
                        SelectedItem = SetItemPrice(SelectedItem, price);
                        _selectedItem.PropertyChanged += ChildObjectValueChanged;
                        await UpdateTotalPrice();
                        CreateJsonData();
                    }
                }
                else if (args.PropertyName == "PriceAsIs")
                {
                    // Removes the handler from both _selectedItem and SelectedItem before
                    // repricing and adds it back to both afterwards.
                    _selectedItem.PropertyChanged -= ChildObjectValueChanged;
                    SelectedItem.PropertyChanged -= ChildObjectValueChanged;
                    ResetPaymentDetails();
                    string price = GlobalInfo.CompanyInfo.Computer.Tax
                        ? SelectedItem.PriceAsIs
                        : AddTaxToAmount(SelectedItem.TaxPercent, TryParse.ReturnDecimalFromText(SelectedItem.PriceAsIs)).ToString();
                    if (SelectedItem.UnitId == (int)SupportedUnits.Weight)
                        price = (TryParse.Return2DecimalFromText(price) / 1000m).ToString();
                    SelectedItem = SetItemPrice(SelectedItem, price);
                    SelectedItem.PropertyChanged += ChildObjectValueChanged;
                    _selectedItem.PropertyChanged += ChildObjectValueChanged;
                    await UpdateTotalPrice();
                    CreateJsonData();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ChildObjectValueChangedOld", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so a property setter
        /// can call OnPropertyChanged() with no argument.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts watching the configured receipt folder for new files, passing each one to the
        /// created-file handler below. A blank path or a folder that does not exist shows an error
        /// dialog on the UI thread and returns without a watcher.
        /// </summary>
        private void InitializeYomaniInvoiceWatcher()
        {
            if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.YomaniReceiptPath))
            {
                Dispatcher.Invoke(() =>
                {
                    MessageBoxCustom messageBox = new MessageBoxCustom("Setting missing for Computers.YomaniReceiptPath, contact BrightTill", MessageType.Error, MessageButtons.Ok);
                    messageBox.ShowDialog();

                });
                return;
            }
            if (!Directory.Exists(GlobalInfo.CompanyInfo.YomaniReceiptPath))
            {
                Dispatcher.Invoke(() =>
                {
                    MessageBoxCustom messageBox = new MessageBoxCustom($"Computers.YomaniReceiptPath, not exists", MessageType.Error, MessageButtons.Ok);
                    messageBox.ShowDialog();
                });

                return;
            }
            // Created fires only for files added directly in this folder, because
            // IncludeSubdirectories keeps its default of false.
            FileSystemWatcher watcher = new FileSystemWatcher(GlobalInfo.CompanyInfo.YomaniReceiptPath);
            watcher.Created += OnYomaniInvoiceCreated;
            watcher.EnableRaisingEvents = true;

        }

        /// <summary>
        /// When the changed path matches the configured answer file, compared case-insensitively
        /// through ToLower, reads the file into DankortAnswer. At most 100000 bytes are taken in
        /// one Read call and decoded as ASCII, so any byte above 127 becomes '?'.
        /// </summary>
        private void OnYomaniAnswerChanged(object source, FileSystemEventArgs e)
        {
            byte[] buffer = new byte[100000];
            // An IOException, such as a file still held by its writer, is ignored here, and the
            // next change event tries the read again.
            try
            {
                if (e.FullPath.ToLower() == GlobalInfo.VeriFoneSvarFile.ToLower())
                {

                    // FileShare.ReadWrite lets the read open the file while another process still
                    // has it open for writing.
                    var fileStream = new FileStream(GlobalInfo.VeriFoneSvarFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    int bytesRead = fileStream.Read(buffer, 0, 100000);
                    fileStream.Close();
                    Encoding ascii = Encoding.ASCII;
                    DankortAnswer = ascii.GetString(buffer, 0, bytesRead);
                }
            }
            catch (System.IO.IOException) { /* Do Nothing */ }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("OnYomaniAnswerChanged", "DynamicSaleView", ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole new file's text on the watcher's thread, then invokes an empty action on
        /// the UI thread.
        /// </summary>
        private void OnYomaniInvoiceCreated(object sender, FileSystemEventArgs e)
        {
            File.ReadAllText(e.FullPath);

            Dispatcher.Invoke(() =>
            {
            });
        }

        /// <summary>
        /// Plays the success chime, or the error sound when iSsucceeded is false. The paths are
        /// relative to the working directory, and only the chime file's existence is checked, so if
        /// it is missing no sound plays at all.
        /// </summary>
        private void PlayMp3File(bool iSsucceeded = true)
        {
            //if file not exists in debug folder
            if (!File.Exists(@"Common/Audio/cashier-chingquot.mp3"))
                return;

            string p;

            if (iSsucceeded)
            {
                p = @"Common/Audio/cashier-chingquot.mp3";

            }
            else
            {
                p = @"Common/Audio/error.mp3";
            }
            // Stops and closes the current media before opening the new file, so a sound still
            // playing is cut off and replaced.
            mediaPlayer.Stop();
            mediaPlayer.Close();
            mediaPlayer.Open(new Uri(p, UriKind.RelativeOrAbsolute));

            // Removing and then adding MediaEnded keeps exactly one subscription, however often
            // this runs.
            mediaPlayer.MediaEnded -= MediaPlayer_MediaEnded;
            mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
            mediaPlayer.Play();
        }

        /// <summary>
        /// Stop at the end rewinds the player to the start.
        /// </summary>
        private void MediaPlayer_MediaEnded(object s, EventArgs args)
        {
            mediaPlayer.Stop();
        }

        private void scrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Pages the header strip left by one rendered width; the ScrollViewer clamps a
            // negative offset to 0.
            TouchHeaderScroll.ScrollToHorizontalOffset(TouchHeaderScroll.HorizontalOffset - TouchHeaderScroll.ActualWidth);
        }

        private void scrollRightButton_Click(object sender, RoutedEventArgs e)
        {
            // Pages right by one rendered width; an offset past the end is clamped to the
            // scrollable width.
            TouchHeaderScroll.ScrollToHorizontalOffset(TouchHeaderScroll.HorizontalOffset + TouchHeaderScroll.ActualWidth);
        }

        #endregion

        #region=======Calculator Styling and actiona=======

        /// <summary>
        /// Math.Round rounds midpoints to even here. So 12.4 / 5 = 2.48 gives 10, 12.5 / 5 = 2.5
        /// also gives 10, and 17.5 / 5 = 3.5 gives 20.
        /// </summary>
        private double Snap(double value)
        {
            // Snap to a 5 px grid
            return Math.Round(value / 5.0) * 5.0;
        }

        /// <summary>
        /// Starts a card drag only when EnableResizeWindow is exactly true; a null CompanyInfo or
        /// Computer counts as off. It records the press point relative to MainCanvas and captures
        /// the mouse, so later moves and the release still reach the card when the pointer leaves
        /// it.
        /// </summary>
        private void Card_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true) return;
            if (sender is System.Windows.Controls.Border card)
            {
                isDragging = true;
                clickPosition = e.GetPosition(MainCanvas);
                card.CaptureMouse();
            }
        }
        #endregion
    }
}
