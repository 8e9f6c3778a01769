/*
 * Validates a sale before it is completed, applies gift cards as negative sale lines, creates gift
 * cards, and builds the touch-screen header, item and table buttons of the sale view. Each header
 * button and line button carries its record id in its Name as "bt" plus the id, and the click
 * handlers parse that id back. Line buttons drawn for a group id below 10 are tables and go to
 * TableClick. Other line buttons are items that pass price, group, category, display-price,
 * quantity-price and age checks before TouchItem adds them through AddItem. The sale list, totals
 * and payment fields (CashProperty, DankortProperty, PaymentId) are shared state of the partial
 * class that these methods read and reset.
 */
using Pos_dk.Fiskaly;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Repository;
using Pos_dk.SAFT;
using Pos_dk.Services.PosPlus;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl
    {

        #region Validation

        /// <summary>
        /// Runs the pre-completion checks in a fixed order and returns false at the first one that
        /// fails, so later checks, including the Fiskaly transaction end, are reached only when
        /// every earlier one passes. Most failures show a message. The end-of-day, empty-list,
        /// certificate, Fiskaly and terminal-message checks return false without a message from
        /// this method. Any exception is shown and also yields false.
        /// </summary>
        private async Task<bool> SaleValidation()
        {
            {
                try
                {
                    // מבטלים מכירה בעת סיום יום
                    if (invoiceDate.Hour == 23 && invoiceDate.Minute == 59 && invoiceDate.Second >= 40)
                    {
                        // A sale at 23:59:40 or later is refused silently: 23:59:45 returns false
                        // while 23:59:39 passes. The check uses invoiceDate, not the current
                        // clock.
                        return false;
                    }

                    // An empty sale list is refused without a message.
                    if (SaleItemsList.Count == 0)
                    {
                        return false;
                    }

                    // No sale is allowed while the inventory count reported by
                    // LagerStatusStartEndAsync is open.
                    if ((await _getData.LagerStatusStartEndAsync()).IsOpen)
                    {
                        new MessageBoxCustom("Inventory is open, Please close the inventory to be able to make sale", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        return false;
                    }

                    // PosPlus
                    if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden && GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
                    {
                        // This applies only to Swedish companies with PosPlus switched on. The API
                        // must answer with a success status; otherwise the status code is shown
                        // and the sale stops.
                        HttpResponseModel result = await _posPlusApi.IsApiAvailableAsync();

                        if (!result.IsSuccessStatusCode)
                        {
                            new MessageBoxCustom("PosPlus is not available: " + result.StatusCode, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                            return false;
                        }
                    }

                    // A card amount needs a payment id, so a nonzero DankortProperty with
                    // PaymentId 0 is rejected.
                    if (DankortProperty != 0 && PaymentId == 0)
                    {
                        new MessageBoxCustom("Error, PaymentId is 0", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        return false;
                    }

                    // At least one line must have a positive ItemId and be included. Lines that
                    // are excluded or have no id do not count.
                    if (!SaleItemsList.Any(x => x.ItemId > 0 && x.IsItemIncluded))
                    {
                        new MessageBoxCustom("Error, Item id missing", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        return false;
                    }

                    // The register reconciliation status decides whether selling may continue. A
                    // closed status sets the lock icon and sends the user back to SaleStartView.
                    var status = await _getData.KasseAfstemningStatusAsync();
                    if (!status.Status)
                    {
                        GlobalInfo.SaleStartEndIcon = "LockOutline";
                        new MessageBoxCustom(messageName["m109"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        Switcher.Switch("Pos_dk.View.Sale.SaleStartView");
                        return false;
                    }

                    // A reconciliation opened before today is closed first. The progress dialog
                    // stays open while CloseSaleAndCreateDailyReport runs, then the view switches
                    // to SaleStartView and this sale is not completed.
                    if (status.Created.Date < DateTime.Today)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                        await gf.CloseSaleAndCreateDailyReport();
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        GlobalInfo.SaleStartEndIcon = "LockOutline";
                        Switcher.Switch("Pos_dk.View.Sale.SaleStartView");
                        return false;
                    }
                    if (!DigitalSignature.ValidateCertificate())
                    {
                        return false;
                    }
                    // The Fiskaly transaction is ended as FINISHED with receipt type RECEIPT
                    // before the payment amounts below are compared. If ending it fails, the sale
                    // stops.
                    if (!await FiskalyEndTransactionAsync(TxState.FINISHED, ProcessDataStandardV1ReceiptReceipt_type.RECEIPT, FiskalyTransaction.TransactionId))
                    {
                        return false;
                    }
                    // While the terminal message grid is visible the sale cannot be completed.
                    if (gridTerminalDisplayMessage.Visibility == Visibility.Visible)
                    {
                        return false;
                    }
                    //dankort total
                    var totalDankortCash = CashProperty + DankortProperty;

                    // With a card amount, cash plus card must reach GlobalTotal itself: cash 50
                    // plus card 30 against a total of 100 gives 80 < 100 and shows m5. Without a
                    // card amount, cash is compared with the value AfrundingTilbagBetaling returns
                    // for GlobalTotal instead.
                    if (DankortProperty != 0)
                    {
                        if (totalDankortCash < GlobalTotal)
                        {
                            new MessageBoxCustom(messageName["m5"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        decimal afrundingTilbag = gf.AfrundingTilbagBetaling(GlobalTotal);
                        if (totalDankortCash < afrundingTilbag)
                        {
                            new MessageBoxCustom(messageName["m5"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                            return false;
                        }
                    }


                    // TotalAmount is read once into a local so both comparisons below use the same
                    // value. When it differs from GlobalTotal (card payment) or from the rounded
                    // total (no card), and the payment falls short of GlobalTotal,
                    // UpdateTotalPrice runs before m5 is shown.
                    var TotalAmount1 = TotalAmount;
                    // Check the total amount
                    if (DankortProperty != 0 && TotalAmount1 != GlobalTotal)
                    {
                        if (totalDankortCash < GlobalTotal)
                        {
                            await UpdateTotalPrice();
                            new MessageBoxCustom(messageName["m5"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                            return false;
                        }
                    }
                    else
                    if (TotalAmount1 != gf.AfrundingTilbagBetaling(GlobalTotal) && totalDankortCash < GlobalTotal)
                    {
                        await UpdateTotalPrice();
                        new MessageBoxCustom(messageName["m5"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return false;
                    }


                    // Line descriptions over 500 characters and comments over 250 characters are
                    // refused. Null values pass, because the ?. comparison is false for null.
                    if (SaleItemsList.Any(x => x.Description?.Length > 500))
                    {
                        new MessageBoxCustom("One of the items has a name that exceeds 500 characters_", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return false;
                    }

                    if (SaleItemsList.Any(x => x.Comment?.Length > 250))
                    {
                        new MessageBoxCustom("One of the items has a comment that exceeds 250 characters_", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception from the checks or the awaited calls ends validation with the
                    // exception message and false.
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return false;
                }
            }
        }
        /// <summary>
        /// Appends one line to the file at GlobalInfo.EvmeBexLogFilePath, creating the file if
        /// needed. The writer is disposed after each entry, and any exception while writing is
        /// swallowed so logging cannot interrupt the caller.
        /// </summary>
        private void WriteLog(string logEntry)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(GlobalInfo.EvmeBexLogFilePath, true))
                {
                    writer.WriteLine(logEntry);
                }

            }
            catch (Exception)
            {
              
            }
        }
        /// <summary>
        /// Looks up a gift card by number and, after confirmation, adds it to the sale as one
        /// negative-price line. The payment fields are cleared first so earlier cash or card
        /// amounts do not mix with the gift card. Returns false only when the card is not found;
        /// every other outcome returns true, including an empty, zero-value or expired card, and
        /// those outcomes add no line.
        /// </summary>
        private async Task<bool> GaveKortFunktion(string CardNo, bool showMessage = true)
        {
            PaymentId = 0;
            CashProperty = 0;
            DankortProperty = 0;
            RefaundProperty = 0;
            var gavekort = await _getData.GiftCardGetForPayAsync(CardNo);
            // Id 0 means no card was found. showMessage lets callers look up a number silently,
            // and the sale buttons are re-enabled before returning.
            if (gavekort.Id == 0)
            {
                if (showMessage)
                {
                    new MessageBoxCustom("Card no not exists", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                }
                BtnSaleEnable();
                return false;
            }

            // A used-up card only shows its original amount, its remaining value and the current
            // total, which is shown as 0 when the sale is empty.
            if (gavekort.ResidualValue == 0)
            {
                new MessageBoxCustom(
                    messageName["m88"] + TryParse.NumberFormat(gavekort.Amount) +
                    "\n" + messageName["m89"] + TryParse.NumberFormat(gavekort.ResidualValue) +
                    "\n" + messageName["m90"] + gf.ShowAmount(SaleItemsList.Count > 0 ? GlobalTotal : 0, false)
                    , MessageType.Confirmation, MessageButtons.Ok).ShowDialog();
                return true;
            }

            if (gavekort.Id > 0)
            {

                // An Amount text that parses to zero is shown as raw text and nothing is applied.
                if (TryParse.Return2DecimalFromText(gavekort.Amount) == decimal.Zero)
                {
                    new MessageBoxCustom(messageName["m88"] + gavekort.Amount +
                        "\n" + messageName["m89"] + TryParse.NumberFormat(gavekort.ResidualValue), MessageType.Info, MessageButtons.Ok).ShowDialog();
                    return true;
                }

                // An expired card shows its expiry and remaining value, and the input box is
                // cleared so the number is not reused.
                if (gavekort.ExpirationDate < DateTime.Today)
                {
                    new MessageBoxCustom(messageName["m86"] + gavekort.ExpirationDate.ToString() + messageName["m87"] + TryParse.NumberFormat(gavekort.ResidualValue), MessageType.Info, MessageButtons.Ok).ShowDialog();
                    tbInput.Text = "";
                    return true;
                }

                var confirmation = new MessageBoxCustom(
                    messageName["m88"] + TryParse.NumberFormat(gavekort.Amount) +
                    "\n" + messageName["m89"] + TryParse.NumberFormat(gavekort.ResidualValue) +
                    "\n" + messageName["m90"] + gf.ShowAmount(SaleItemsList.Count > 0 ? GlobalTotal : 0, false)
                    , MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                // With no sale lines the confirmation is only informational: the input is cleared
                // and nothing is added, whatever the user answered.
                if (SaleItemsList.Count == 0)
                {
                    tbInput.Text = "";
                    return true;
                }

                // On Yes, the item fetched by identity 105 becomes the gift card line, with the
                // card number stored in Kommontar.
                if (confirmation.Value == true)
                {
                    var item = await _getData.ItemByIdentityAsync(105.ToString() ?? "");
                    item.Kommontar = CardNo;
                    tbInput.Text = "";
                    // The line price is minus the smaller of the remaining value and GlobalTotal.
                    // A remaining 200 against a total of 150 gives -150, and a remaining 50
                    // against 150 gives -50, so the card covers at most the current total.
                    if (gavekort.ResidualValue >= GlobalTotal)
                    {
                        item.Price = (-1 * GlobalTotal).ToString();
                    }
                    else
                    {
                        item.Price = (-1 * gavekort.ResidualValue).ToString();
                    }

                    SaleLineModel SaleLine = new SaleLineModel(item);
                    await AddItem(SaleLine, 1, 0, null);

                }

            }
            // The sale buttons are re-enabled here only on the found-card paths that reach the
            // end. The earlier true returns leave the buttons as they are.
            BtnSaleEnable();
            return true;
        }
        /// <summary>
        /// Creates a gift card record with the given number, an expiry three years from now and the
        /// amount as text. Returns true only when GiftCardValidation returns an empty or whitespace
        /// result, no item already uses the number as identity, and GiftCardHeaderAsync returns a
        /// positive value. The progress dialog is opened only around the insert; it is closed on
        /// success and, through the final lines, on every other path including exceptions.
        /// </summary>
        private async Task<bool> CreateGiftCard(string number, decimal cardAmount)
        {
            try
            {
                var GiftCard = new GiftCardModel
                {
                    Number = number,
                    ExpirationDate = DateTime.Now.AddYears(3),
                    Amount = cardAmount.ToString()
                };

                // A non-empty validation result is not shown here; the method falls through to
                // return false.
                if (string.IsNullOrWhiteSpace(await gf.GiftCardValidation(GiftCard)))
                {
                    // The card number must not clash with an item identity; ItemByIdentityAsync
                    // returning Id 0 means no item uses it.
                    if ((await _getData.ItemByIdentityAsync(GiftCard.Number)).Id == 0)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                        if (await _addData.GiftCardHeaderAsync(GiftCard) > 0)
                        {
                            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                            return true;
                        }
                        else
                        {
                            // An insert that returns 0 or less is reported as the number already
                            // being in use.
                            new MessageBoxCustom("Card id is already in use", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        }

                    }
                    else
                    {
                        new MessageBoxCustom("Card id is already in use", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }

                }


            }
            catch (Exception ex)
            {
                // Failures are logged under the GiftCardView name and shown, and then the method
                // returns false.
                GlobalInfo.WriteLog("CreateGiftCard", "GiftCardView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            return false;
        }

        #endregion


        #region Sale region

        /// <summary>
        /// Loads all touch headers with an empty search and appends one button to ListBoxSections
        /// for each header whose Show is true and IsScaleView is false. Existing children are not
        /// cleared first. Each button's Name is "bt" plus the header Id, and its Click goes to
        /// TouchHeader_Click.
        /// </summary>
        private async Task DrawTouchHeaders()
        {
            try
            {
                ToucheadersList = await _getData.TouchHeaderSearchAsync("");
                if (ToucheadersList?.Count > 0)
                {
                    bool isFirst = true;
                    Brush tBrush;
                    Brush brush = primaryHueMidBrush;
                    Button thisBtn;
                    BrushConverter brushConverter = new BrushConverter();

                    foreach (TouchHeaderModel head in ToucheadersList.Where(x => x.Show == true && x.IsScaleView == false).ToList())
                    {
                        // Colors are strings passed to BrushConverter. An empty background gives
                        // Transparent and an empty text color gives the primary brush. A string
                        // the converter cannot parse throws, which ends the loop in the catch
                        // below, so later headers are not drawn.
                        if (!string.IsNullOrEmpty(head.BackgroundColor))
                            tBrush = brushConverter.ConvertFromString(head.BackgroundColor) as Brush;
                        else
                            tBrush = Brushes.Transparent;

                        if (!string.IsNullOrEmpty(head.TextColor))
                            brush = brushConverter.ConvertFromString(head.TextColor) as Brush;
                        else
                            brush = primaryHueMidBrush;

                        // Sizes of 10 or less fall back to 100: a TouchHeaderWidth of 0 gives a
                        // 100-wide button, while 120 is used as is.
                        thisBtn = new Button
                        {
                            Focusable = false,
                            Width = (TouchHeaderWidth > 10) ? TouchHeaderWidth : 100,
                            Height = (TouchHeaderHeight > 10) ? TouchHeaderHeight : 100,
                            Margin = TouchHeaderMargin,
                            Style = (Style)FindResource("BtnTouch"),
                            Padding = new Thickness(1),
                            Background = tBrush,
                            Foreground =  brush
                        };

                        // The first visible header gets a DarkViolet border and becomes the
                        // current touchHeaderId, so it acts as the initial selection.
                        if (isFirst)
                        {
                            thisBtn.BorderBrush = Brushes.DarkViolet;
                            touchHeaderId = head.Id;
                            isFirst = false;
                        }

                        var image = new Image();

                        thisBtn.Name = "bt" + head.Id.ToString();
                        thisBtn.Click += TouchHeader_Click;
                        var textBlock = new TextBlock()
                        {
                            TextAlignment = TextAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Top,
                            TextWrapping = TextWrapping.Wrap,
                        };

                        var sPanel = new StackPanel()
                        {
                            Orientation = Orientation.Vertical
                        };
                        textBlock.Text = head.Name;
                        var bmp = new BitmapImage();
                        sPanel.Margin = new Thickness(0, 3, 0, -3);
                        // An image of more than 10 bytes is drawn above the name. A shorter or
                        // missing image gives a text-only button centered vertically.
                        if (head.Image?.Length > 10)
                        {
                            if (string.IsNullOrEmpty(head.TextColor))
                                brush = primaryHueMidBrush;

                            // CacheOption OnLoad makes the bitmap read the whole stream during
                            // EndInit, so the MemoryStream can be disposed at the end of the using
                            // block. Freeze makes the bitmap read-only.
                            using (var ms = new MemoryStream(head.Image.ToArray()))
                            {
                                bmp.BeginInit();
                                bmp.StreamSource = ms;
                                bmp.CacheOption = BitmapCacheOption.OnLoad;
                                bmp.EndInit();
                                bmp.Freeze();
                                // Without a name the image may take 80 pixels of height; with a
                                // name it gets 57, leaving room for the text. The text is added
                                // only when the name is not blank.
                                image.MaxHeight = string.IsNullOrWhiteSpace(head.Name) ? 80 : 57;
                                image.MaxWidth = 100;
                                image.Source = bmp;
                            }
                            sPanel.Children.Add(image);
                            textBlock.Foreground = brush;
                            if (!string.IsNullOrWhiteSpace(head.Name))
                            {
                                sPanel.Children.Add(textBlock);
                            }

                            thisBtn.Content = sPanel;
                        }
                        else
                        {
                            textBlock.VerticalAlignment = VerticalAlignment.Center;
                            thisBtn.VerticalContentAlignment = VerticalAlignment.Center;
                            thisBtn.Content = textBlock;
                        }

                        ListBoxSections.Children.Add(thisBtn);
                    }

                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DrawTouchHeaders", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds ListBoxItems from scratch for touch group id. Every existing button is removed,
        /// and one new button is created for each line with Show true. Ids below 10 are treated as
        /// table groups: their buttons go to TouchTable_Click, are recorded in TableDictionart and
        /// are colored by state. Other ids give item buttons that go to TouchItem_Click.
        /// </summary>
        private async Task DrawTouchLinesOld(int id)
        {
            try
            {
                ListBoxItems.Children.Clear();
                var lines = await _getData.TouchLineSearchAsync(id, "");
                if (id < 10)
                {
                    // The set of tables that have items is reloaded only when the current sale is
                    // empty; otherwise the previously loaded tablesHasItems is used.
                    if (SaleItemsList.Count == 0)
                    {
                        tablesHasItems = await _getData.TablesHasItemsAsync();
                    }
                }

                foreach (var line in lines.Where(x => x.Show == true))
                {
                    var newBtn = new Button
                    {
                        Focusable = false,
                        Height = GlobalInfo.CompanyInfo.TouchButtonSize,
                        Width = GlobalInfo.CompanyInfo.TouchButtonSize,
                        Style = (Style)FindResource("BtnTouch"),
                        Padding = new Thickness(1),
                        Margin = new Thickness(0, 0, 0, 0),
                    };

                    // TableDictionart maps a table's VareId to its name, and only the first name
                    // seen for an id is kept.
                    if (id < 10)
                        if (!TableDictionart.ContainsKey(line.VareId))
                            TableDictionart.Add(line.VareId, line.Name);

                    if (id < 10)
                        newBtn.Click += TouchTable_Click;
                    else
                        newBtn.Click += TouchItem_Click;

                    newBtn.Name = "bt" + line.VareId.ToString();

                    // The table whose name equals TableNo is shown YellowGreen, and other tables
                    // with stored items are shown Red. When no entry matches TableNo,
                    // FirstOrDefault yields a default pair whose Key is the key type's default
                    // value.
                    if (id < 10 && TableDictionart.Where(x => x.Value == TableNo).FirstOrDefault().Key == line.VareId)
                    {
                        newBtn.Background = Brushes.YellowGreen;
                    }
                    else if (id < 10)
                    {
                        if (tablesHasItems.Contains(line.VareId))
                        {
                            newBtn.Background = Brushes.Red;
                        }
                    }

                    var textBlock = new TextBlock
                    {
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center
                    };
                    var spanel = new StackPanel()
                    {
                        Orientation = Orientation.Vertical,
                    };
                    spanel.Margin = new Thickness(0, 3, 0, 0);
                    if (line.Image?.Length > 10)
                    {
                        textBlock.Text = line.Name;
                        // With a name, the image height is capped at three quarters of
                        // TouchButtonSize (80 becomes 60), leaving room for the text.
                        Image image = new Image
                        {
                            MaxHeight = string.IsNullOrWhiteSpace(line.Name) ? GlobalInfo.CompanyInfo.TouchButtonSize : GlobalInfo.CompanyInfo.TouchButtonSize * 0.75,
                            MaxWidth = 100,
                            Source = gf.GetImageFromDBImage(line.Image),
                        };
                        spanel.Children.Add(image);
                        if (!string.IsNullOrWhiteSpace(line.Name))
                        {
                            spanel.Children.Add(textBlock);
                        }

                        newBtn.Content = spanel;
                    }
                    else
                    {
                        textBlock.Text = line.Name;
                        textBlock.VerticalAlignment = VerticalAlignment.Center;
                        newBtn.VerticalContentAlignment = VerticalAlignment.Center;
                        newBtn.Content = textBlock;
                    }
                    ListBoxItems.Children.Add(newBtn);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DrawTouchLinesOld", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        #endregion

        #region New touch code
        /// <summary>
        /// Draws the touch lines for group id while reusing the buttons already in ListBoxItems, so
        /// switching groups updates existing controls instead of recreating them. Extra buttons are
        /// removed from the end. Missing ones are created with a Grid holding an Image at index 0
        /// and a TextBlock at index 1, and every button is then reset from its line. Ids below 10
        /// load tables through TouchlineTablesAsync and wire TouchTable_Click; other ids load items
        /// and wire TouchItem_Click.
        /// </summary>
        private async Task DrawTouchLines(int id)
        {
            try
            {
                List<ItemTouchModel> lines = new List<ItemTouchModel>();
                if (id < 10)
                {
                    lines = await _getData.TouchlineTablesAsync(id);
                }
                else
                {
                    lines = await _getData.TouchLineSearchAsync(id, "");
                }

                // bord logic
                if (id < 10 && SaleItemsList.Count == 0)
                {
                    // isTableOpen is true only when a table group is drawn while the sale is
                    // empty. Drawing an item group, or a table group while the sale has lines,
                    // clears it.
                    isTableOpen = true;
                }
                else
                {
                    isTableOpen = false;
                }

                var visibleLines = lines.Where(x => x.Show == true).ToList();
                var brushConverter = new BrushConverter();

                // Hvis der er für mange knapper – fjern de ekstra
                while (ListBoxItems.Children.Count > visibleLines.Count)
                {
                    // Long-press is switched off on each surplus button before it is removed from
                    // the end. For example, 12 buttons and 9 visible lines remove indexes 11, 10
                    // and 9.
                    int lastIndex = ListBoxItems.Children.Count - 1;
                    LongPressBehavior.SetIsEnabled(ListBoxItems.Children[lastIndex], false);
                    ListBoxItems.Children.RemoveAt(lastIndex);
                }

                for (int i = 0; i < visibleLines.Count; i++)
                {
                    var line = visibleLines[i];
                    // A line counts as having an image when it holds more than 10 bytes. A
                    // background color is used only when it starts with "#", such as "#FF8800";
                    // anything else, or a null conversion result, gives Transparent. TextColor is
                    // honored only when a "#" background is also present; otherwise
                    // PrimaryHueMidBrush is used.
                    bool hasImage = line.Image?.Length > 10;

                    // Baggrundsfarve med fallback
                    Brush backgroundBrush = string.IsNullOrEmpty(line.BackgroundColor) || !line.BackgroundColor.StartsWith("#")
                        ? Brushes.Transparent
                        : brushConverter.ConvertFromString(line.BackgroundColor) as Brush ?? Brushes.Transparent;

                    // Tekstfarve med fallback
                    Brush textBrush = string.IsNullOrEmpty(line.TextColor) || string.IsNullOrEmpty(line.BackgroundColor) || !line.BackgroundColor.StartsWith("#")
                        ? (Brush)Application.Current.FindResource("PrimaryHueMidBrush")
                        : brushConverter.ConvertFromString(line.TextColor) as Brush ?? (Brush)Application.Current.FindResource("PrimaryHueMidBrush");

                    // On image buttons without their own text color, the text is white, drawn on
                    // the half-transparent black strip set below.
                    if (hasImage && string.IsNullOrEmpty(line.TextColor))
                    {
                        textBrush = Brushes.White;
                    }

                    Button btn;
                    Image img;
                    TextBlock txt;

                    // Reused buttons are expected to have the Grid layout made by the else branch.
                    // Both click handlers are detached before one is attached again, so redraws do
                    // not stack handlers and a button moved between table and item groups calls
                    // only the matching one.
                    if (i < ListBoxItems.Children.Count)
                    {
                        btn = (Button)ListBoxItems.Children[i];
                        var oldContent = (Grid)btn.Content;
                        img = (Image)oldContent.Children[0];
                        txt = (TextBlock)oldContent.Children[1];

                        // Fjern tidligere klik-handlere
                        btn.Click -= TouchTable_Click;
                        btn.Click -= TouchItem_Click;
                    }
                    else
                    {
                        // Opret nyt layout
                        var grid = new Grid()
                        {
                            Height = TouchLineHeight > 10 ? TouchLineHeight : 100,
                            Width = TouchLineWidth > 10 ? TouchLineWidth : 100
                        };
                        img = new Image()
                        {
                            Stretch = Stretch.Fill
                        };
                        txt = new TextBlock()
                        {
                            TextAlignment = TextAlignment.Center
                        };

                        grid.Children.Add(img);
                        grid.Children.Add(txt);

                        btn = new Button()
                        {
                            Focusable = false,
                            Style = (Style)FindResource("BtnTouch"),
                            Padding = new Thickness(1),
                            Content = grid
                        };
                        // Long-press editing is configured only when a button is created, with a
                        // 2000 ms hold running LongPressCommand. Its parameter is refreshed on
                        // every draw below, so it refers to the current line.
                        if (GlobalInfo.CompanyInfo.Computer.IsEnableEditItemInSaleWindow)
                        {
                            LongPressBehavior.SetIsEnabled(btn, true);
                            LongPressBehavior.SetDuration(btn, 2000);
                            LongPressBehavior.SetCommand(btn, LongPressCommand);
                        }
                        ListBoxItems.Children.Add(btn);
                    }

                    // Opdater grid og knap
                    Grid contentGrid = (Grid)btn.Content;
                    // The content grid falls back to 100 for sizes of 10 or less, while the button
                    // itself takes TouchLineHeight and TouchLineWidth unchanged.
                    contentGrid.Height = TouchLineHeight > 10 ? TouchLineHeight : 100;
                    contentGrid.Width = TouchLineWidth > 10 ? TouchLineWidth : 100;

                    btn.Height = TouchLineHeight;
                    btn.Width = TouchLineWidth;
                    btn.Margin = TouchLineMargin;

                    btn.Name = "bt" + line.VareId.ToString();
                    // The background is set on every draw, which also clears a YellowGreen mark
                    // left on a reused button from an earlier table draw.
                    btn.Background = backgroundBrush;
                    btn.Foreground = textBrush;
                    btn.Click += id < 10 ? TouchTable_Click : TouchItem_Click;
                    if (GlobalInfo.CompanyInfo.Computer.IsEnableEditItemInSaleWindow)
                        LongPressBehavior.SetCommandParameter(btn, line);
                    // Opdater billede og tekst
                    if (hasImage)
                    {
                        // Image lines show the name on one unwrapped line at the bottom, over a
                        // black strip with alpha 128. A blank name hides the text.
                        img.Source = gf.GetImageFromDBImage(line.Image);
                        img.Visibility = Visibility.Visible;

                        txt.Text = line.Name ?? "";
                        txt.VerticalAlignment = VerticalAlignment.Bottom;
                        txt.Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
                        txt.Foreground = textBrush;
                        txt.FontSize = 14;
                        txt.FontWeight = FontWeights.Normal;
                        txt.Padding = new Thickness(2);
                        txt.TextWrapping = TextWrapping.NoWrap;
                        txt.Visibility = string.IsNullOrWhiteSpace(line.Name) ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        img.Source = null;
                        img.Visibility = Visibility.Collapsed;

                        // Text-only lines turn the two characters backslash and n in the name into
                        // a line break, so a stored "Cola\nZero" shows on two lines. Long text
                        // wraps and ends with an ellipsis.
                        txt.Text = line.Name?.Replace("\\n", Environment.NewLine) ?? "";
                        txt.VerticalAlignment = VerticalAlignment.Center;
                        txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        txt.Background = null;
                        txt.Foreground = textBrush;
                        txt.FontSize = 16;
                        txt.FontWeight = FontWeights.Bold;
                        txt.Padding = new Thickness(4);
                        txt.TextWrapping = TextWrapping.Wrap;
                        txt.TextTrimming = TextTrimming.CharacterEllipsis;
                        txt.Visibility = Visibility.Visible;
                    }

                    // Table lines are recorded in TableDictionart, and the current table, whose
                    // name equals TableNo, is marked YellowGreen. Tables that have items get no
                    // separate color in this method.
                    if (id < 10)
                    {
                        if (!TableDictionart.ContainsKey(line.VareId))
                            TableDictionart.Add(line.VareId, line.Name);

                        // Hvis det er det aktive bord, marker det visuelt
                        if (TableDictionart.FirstOrDefault(x => x.Value == TableNo).Key == line.VareId)
                        {
                            btn.Background = Brushes.YellowGreen;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DrawTouchLines", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        #endregion

        #region ApiCall

        /// <summary>
        /// Handles an item button click. The item id is parsed from the button Name after the "bt"
        /// prefix ("bt123" gives 123), and the item is fetched through ItemFoundLollipop30DaysAsync
        /// when UseTransferControl is set, otherwise through ItemByIdAsync. Only items with IsApi
        /// false go on. Their flags then decide whether the item is priced by hand, skipped, only
        /// shown, priced by quantity or age-checked before TouchItem adds it.
        /// </summary>
        private async void TouchItem_ClickOld(object sender, RoutedEventArgs e)
        {
            Button thisBtn = sender as Button;
            int Id = Convert.ToInt32(thisBtn.Name.Substring(2, thisBtn.Name.Length - 2));

            ItemModel item = null;

            if (GlobalInfo.CompanyInfo.Computer.UseTransferControl)
            {
                try
                {
                    item = await _getData.ItemFoundLollipop30DaysAsync(Id);
                    // Id 0 from the transfer-control lookup means the item is not available, and
                    // m29 is shown.
                    if (item.Id == 0)
                    {
                        new MessageBoxCustom(messageName["m29"], MessageType.Info, MessageButtons.Ok).ShowDialog();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("TouchItemClick", "DynamicSaleView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }
            }
            else
            {
                try
                {
                    item = await _getData.ItemByIdAsync(Id);
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("TouchItemClick", "DynamicSaleView", "Error als Api: " + ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Info, MessageButtons.Ok).ShowDialog();
                    return;
                }
            }



            if (item.IsApi == false)
            {
                // An item with no display, age or quantity-price flag is priced in PriceForm. A
                // quantity above 1 is written as "qty*Modelnr" into tbInput so TouchItem picks it
                // up; a quantity of 3 gives "3*" followed by the model number.
                if (item.DisplayPrice == 0 && item.GroupMiniAge == 0 && item.Priceifqty == 0)
                {
                    PriceForm priceForm = new PriceForm(item);
                    priceForm.ShowDialog();
                    item.Price = priceForm.priceValue;
                    tbInput.Text = item.Modelnr;
                    if (priceForm.quantityValue > 1)
                    {
                        tbInput.Text = priceForm.quantityValue + "*" + item.Modelnr;
                    }
                    await TouchItem(item);
                    return;
                }

                #region Group

                // A grouped item has its flags reset and nothing is added.
                if (item.Group != null && item.Group != 0)
                {
                    item.DisplayPrice = 0;
                    item.Priceifqty = 0;
                    item.GroupMiniAge = 0;

                    return;
                }
                #endregion

                #region DisplayPrice
                // DisplayPrice 1 only shows the price and puts the model number in the input box;
                // no line is added.
                if (item.DisplayPrice == 1)
                {
                    MessageBoxCustom messageBoxCustom = new MessageBoxCustom(message: item.Price, caption: "Price", messageType: MessageType.Info, messageButtons: MessageButtons.OkCancel);
                    messageBoxCustom.ShowDialog();
                    tbInput.Text = item.Modelnr;
                    return;
                }
                #endregion

                # region PriceIfQty
                // For a quantity-price item, the parsed Price is compared with IfQuantity. When
                // they differ, the item is added at its price. When they are equal, the price
                // becomes Ifqtyprice and only the input box is filled, without adding a line.
                if (item.Priceifqty == 1)
                {
                    if (decimal.Parse(item.Price) != item.IfQuantity)
                    {
                        await TouchItem(item);
                    }
                    else
                    {
                        item.Price = item.Ifqtyprice.ToString();
                        tbInput.Text = item.Modelnr;
                    }
                    return;
                }
                #endregion

                # region Age
                // An age-limited item needs the warning confirmed and ForceActionForm to force the
                // sale. When the employee check was not confirmed, the age message is printed
                // before the item is added.
                if (item.GroupMiniAge == 18)
                {
                    var result = new MessageBoxCustom("Under alder til salg", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    if (result == true)
                    {
                        ForceActionForm Fa = new ForceActionForm("aldersgrænse");
                        Fa.ShowDialog();

                        if (Fa.IsForce == false)
                        {
                            return;
                        }
                        else
                        {
                            if (Fa.employeeCheckProperty == false)
                            {
                                await gf.PrintDanishMessage(OfflineMessage.Alder);
                            }
                        }
                    }
                    else
                    {
                        // handle Cancel button
                        tbInput.Text = item.Modelnr;
                        return;
                    }
                }
                #endregion
                await TouchItem(item);
            }
        }
        /// <summary>
        /// Same flow as TouchItem_ClickOld, with three differences. Items with UsePriceOneTime skip
        /// the hand-pricing form. Items with a CategoryId open OptionsForm and add the chosen item
        /// and its option lines. A one-time price can replace the stored price before the
        /// quantity-price and age checks.
        /// </summary>
        private async void TouchItem_Click(object sender, RoutedEventArgs e)
        {
            Button thisBtn = sender as Button;
            int Id = Convert.ToInt32(thisBtn.Name.Substring(2, thisBtn.Name.Length - 2));

            ItemModel item = null;

            if (GlobalInfo.CompanyInfo.Computer.UseTransferControl)
            {
                try
                {
                    item = await _getData.ItemFoundLollipop30DaysAsync(Id);
                    if (item.Id == 0)
                    {
                        new MessageBoxCustom(messageName["m29"], MessageType.Info, MessageButtons.Ok).ShowDialog();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("TouchItemClick", "DynamicSaleView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }
            }
            else
            {
                try
                {
                    item = await _getData.ItemByIdAsync(Id);
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("TouchItemClick", "DynamicSaleView", "Error als Api: " + ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Info, MessageButtons.Ok).ShowDialog();
                    return;
                }
            }
            // Items with IsApi not false are ignored.
            if (item.IsApi != false)
                return;
            if (item.DisplayPrice == 0 && item.GroupMiniAge == 0 && item.Priceifqty == 0 && item.UsePriceOneTime == false)
            {
                PriceForm priceForm = new PriceForm(item);
                priceForm.ShowDialog();
                item.Price = priceForm.priceValue;
                tbInput.Text = item.Modelnr;
                if (priceForm.quantityValue > 1)
                {
                    tbInput.Text = (priceForm.quantityValue + "*" + item.Modelnr);
                }
                await TouchItem(item);
                return;
            }

            #region Group

            // Any nonzero Group stops here after the flags are reset, before category handling.
            if (item.Group != 0)
            {
                item.DisplayPrice = 0;
                item.Priceifqty = 0;
                item.GroupMiniAge = 0;
                return;
            }
            #endregion

            #region ItemCategoryId
            // Items with a category always return after OptionsForm, whether or not anything was
            // chosen. When details changed, the chosen item is added with quantity 1 and
            // SaleHeaderId 1. Each extra option line is then added the same way with price and
            // cost "0", reusing the same ItemModel instance with its fields overwritten.
            if (item.CategoryId > 0)
            {
                item.DisplayPrice = 0;
                item.Priceifqty = 0;
                item.GroupMiniAge = 0;

                OptionsForm optionsForm = new OptionsForm(item);
                optionsForm.ShowDialog();
                if (optionsForm.isItemDetailsChanged)
                {
                    item.Id = optionsForm.ItemLineProperty.Id;
                    item.ItemNumber = optionsForm.ItemLineProperty.ItemNumber;
                    item.Modelnr = optionsForm.ItemLineProperty.Modelnr;
                    item.Pcs = optionsForm.ItemLineProperty.Pcs;
                    item.Quantity = optionsForm.ItemLineProperty.Quantity;
                    item.Price = optionsForm.ItemLineProperty.Price;
                    item.Stregkode = optionsForm.ItemLineProperty.Stregkode;
                    item.GroupId = optionsForm.ItemLineProperty.GroupId;
                    // Quantity is overwritten with 0 after being copied, so the copied quantity is
                    // not kept.
                    item.Quantity = 0;
                    item.CostPrice = optionsForm.ItemLineProperty.CostPrice;
                    item.OpenItemIdOrName = optionsForm.ItemLineProperty.OpenItemIdOrName;
                    tbInput.Text = item.Modelnr;

                    SaleLineModel SaleLine = new SaleLineModel(item);
                    SaleLine.SaleHeaderId = 1;
                    await AddItem(SaleLine, 1, 0, null);

                    if (optionsForm.itemTouchLineListProperty.Count > 0)
                    {
                        foreach (var itemLine in optionsForm.itemTouchLineListProperty)
                        {
                            item.Id = itemLine.Id;
                            item.ItemNumber = itemLine.ItemNumber;
                            item.Modelnr = itemLine.Modelnr;
                            item.Pcs = itemLine.Pcs;
                            item.Quantity = itemLine.Quantity;
                            item.Price = "0";
                            item.Stregkode = itemLine.Stregkode;
                            item.GroupId = itemLine.GroupId;
                            item.Quantity = 0;
                            item.CostPrice = "0";
                            item.OpenItemIdOrName = "";
                            tbInput.Text = item.Modelnr;
                            SaleLine = new SaleLineModel(item);
                            SaleLine.SaleHeaderId = 1;
                            await AddItem(SaleLine, 1, 0, null);
                        }
                    }
                }
                return;
            }
            #endregion


            #region DisplayPrice
            if (item.DisplayPrice == 1)
            {
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(message: item.Price, caption: "Price", messageType: MessageType.Info, messageButtons: MessageButtons.OkCancel);
                messageBoxCustom.ShowDialog();
                tbInput.Text = item.Modelnr;
                return;
            }
            #endregion

            # region UsePriceOneTime
            // A stored price for the current sale replaces Price when it parses and is not zero,
            // after passing through Return2DecimalFromText. An empty, unparsable or zero result
            // keeps the item's own price, and processing continues to the checks below.
            if (item.UsePriceOneTime == true)
            {
                item.Price = decimal.TryParse(await gf.PriceForCurrentSaleAsync(item.Id), out decimal price) && price != 0
                    ? TryParse.Return2DecimalFromText(price.ToString()).ToString()
                    : item.Price;

            }
            #endregion

            # region PriceIfQty
            if (item.Priceifqty == 1)
            {
                if (decimal.Parse(item.Price) != item.IfQuantity)
                {
                    await TouchItem(item);
                }
                else
                {
                    item.Price = item.Ifqtyprice.ToString();
                    tbInput.Text = item.Modelnr;
                }
                return;
            }
            #endregion

            # region Age
            // Here the warning uses OK/Cancel and reads Value. Cancel leaves the model number in
            // the input box and adds nothing.
            if (item.GroupMiniAge == 18)
            {
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(message: "Under alder til salg", messageType: MessageType.Warning, messageButtons: MessageButtons.OkCancel);
                messageBoxCustom.ShowDialog();
                if (messageBoxCustom.Value == true)
                {
                    ForceActionForm Fa = new ForceActionForm("aldersgrænse");
                    Fa.ShowDialog();

                    if (Fa.IsForce == false)
                    {
                        return;
                    }
                    else
                    {
                        if (Fa.employeeCheckProperty == false)
                        {
                            await gf.PrintDanishMessage(OfflineMessage.Alder);
                        }
                    }
                }
                else
                {
                    // handle Cancel button
                    tbInput.Text = item.Modelnr;
                    return;
                }
            }
            #endregion
            await TouchItem(item);
        }
        /// <summary>
        /// Adds the touched item as a sale line; a quantity typed as "qty*..." in the input box is used.
        /// </summary>
        private async Task TouchItem(ItemModel item)
        {
            // Only the text before the first "*" is read as the quantity, so "3*4711" gives 3.
            // Text without "*" gives 1, and a result of 0 or less also falls back to 1. The input
            // box is cleared afterwards so the next touch starts without a quantity.
            int antal = tbInput.Text.Contains('*') ? TryParse.ReturnIntFromText(tbInput.Text.Split('*')[0]) : 1;
            await AddItem(new SaleLineModel(item), antal > 0 ? antal : 1);
            tbInput.Text = "";
        }
        /// <summary>
        /// Table buttons hand the clicked button to TableClick with false as the second argument.
        /// </summary>
        private async void TouchTable_Click(object sender, RoutedEventArgs e)
        {
            Button thisBtn = sender as Button;
            await TableClick(thisBtn, false);
        }

        #endregion
    }
}
