/*
 * Handles the discount buttons, the cash-drawer button, order saving and the total refresh for the
 * sale screen. Each discount button reads the value typed into tbInput and fetches the item with
 * identity 101 as a template. It turns the template into a negative-priced line labelled with a
 * percentage and adds it through AddItem: one line for a whole-sale discount, one per targeted
 * line otherwise. UpdateTotalPrice recomputes the shown totals, tax, net amount and item count
 * from SaleItemsList and GlobalTotal. SaveOrder ends the open fiscal transaction, stores the lines
 * as an order, logs an event, clears the screen and prints.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dapper;
using Pos_dk.Enums;
using Pos_dk.Fiskaly;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.View.HelperView.Restaurant;

namespace Pos_dk.View.Sale
{
  public partial class DynamicSaleView : UserControl
  {
    private async void BtnRabatAmount_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DiscountPopupToggle.IsChecked = false;
        ResetPaymentDetails();

        // Does nothing for an empty sale, a zero total, an amount above the total, or a value
        // below 1. The upper check reads the text as an integer, the lower one as a double.
        if (SaleItemsList.Count == 0 || GlobalTotal == 0 || tbInput.Text.ReturnIntFromText() > GlobalTotal || tbInput.Text.Return2DoubleFromtxt() < 1)
        {
          return;
        }

        decimal sumSelectedItem;

        // Restaurants add the price times quantity of every added modifier to the base. For
        // example, line totals of 150 plus one modifier of 2 × 5 give a base of 160.
        if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
          var subItemTotal = SaleItemsList?.Sum(x => x.TotalPriceAsIs) ?? 0;
          var modifierTotal = SaleItemsList?.Sum(x => x.Modifiers?
                              .Where(m => m.IsAdded)
                              .Sum(m => (m.Price * m.Quantity)) ?? 0) ?? 0;

          sumSelectedItem = subItemTotal + modifierTotal;
        }
        else
        {
          sumSelectedItem = SaleItemsList.Sum(x => x.TotalPriceAsIs);
        }


        // A base of zero or less, for example when only negative lines remain, only refreshes the
        // totals, which also avoids dividing by zero below.
        if (sumSelectedItem <= 0)
        {
          await UpdateTotalPrice();
          return;
        }

        var item = await _getData.ItemByIdentityAsync(101.ToString());
        decimal price = tbInput.Text.Return2DecimalFromText();
        // Typing 50 on a base of 200 gives a percent of 25. The new line gets price -50, and
        // "(%25)" is appended to the template description.
        decimal percent = ((decimal)100) * price / sumSelectedItem;

        // When the computer's Tax flag is off, the typed amount goes through AddTaxToAmount with
        // the template's TaxPercent. The percent label was already computed from the untaxed
        // amount.
        if (!GlobalInfo.CompanyInfo.Computer.Tax)
        {
          price = AddTaxToAmount(item.TaxPercent, price).ToString().Return2DecimalFromText();
        }

        item.Price = ((decimal)-1 * price).ToString();
        item.DescriptionOrModelNo = item.DescriptionOrModelNo + " (%" + TryParse.NumberFormat(percent) + ")";

        var saleLine = new SaleLineModel(item);
        await AddItem(saleLine, 1, 0);
        tbInput.Text = "";
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("BtnRabatAmount_Click", "DynamicSaleView", ex.Message);
      }
    }

    private async void BtnRabatPerCent_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DiscountPopupToggle.IsChecked = false;
        ResetPaymentDetails();

        // Requires at least one included line and a value from 1 to 100, yet the base below sums
        // every line whatever its IsItemIncluded flag.
        if (SaleItemsList.Any(x => x.IsItemIncluded) == false || GlobalTotal == 0 || tbInput.Text.Return2DecimalFromText() > 100
            || tbInput.Text.Return2DoubleFromtxt() < 1)
        {
          return;
        }

        var item = await _getData.ItemByIdentityAsync(101.ToString());

        decimal selectedItemPrice;

        if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
          var subItemTotal = SaleItemsList?.Sum(x => x.TotalPriceAsIs) ?? 0;
          var modifierTotal = SaleItemsList?.Sum(x => x.Modifiers?
                              .Where(m => m.IsAdded)
                              .Sum(m => (m.Price * m.Quantity)) ?? 0) ?? 0;

          selectedItemPrice = subItemTotal + modifierTotal;
        }
        else
        {
          selectedItemPrice = SaleItemsList.Sum(x => x.TotalPriceAsIs);
        }



        if (selectedItemPrice <= 0)
        {
          await UpdateTotalPrice();
          return;
        }

        // Typing 10 on a base of 200 gives an amount of 20. Recomputing the percent from that
        // amount gives 10 again, so the label repeats the typed value.
        var amount = tbInput.Text.Return2DecimalFromText() * selectedItemPrice / 100;

        decimal percent = 100 * amount / selectedItemPrice;

        if (!GlobalInfo.CompanyInfo.Computer.Tax)
        {
          amount = AddTaxToAmount(item.TaxPercent, amount).ToString().Return2DecimalFromText();
        }

        item.Price = ((decimal)-1 * amount).ToString();
        item.DescriptionOrModelNo = item.DescriptionOrModelNo + " (%" + TryParse.NumberFormat(percent) + ")";

        var saleLine = new SaleLineModel(item);
        await AddItem(saleLine, 1, 0);
        tbInput.Text = "";
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("BtnRabatPerCent_Click", "DynamicSaleView", ex.Message);
      }
    }

    private async void BtnDiscountSelectedLinesPerCent_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DiscountPopupToggle.IsChecked = false;
        // Restaurants discount the lines marked IsTargeted; other computers discount the lines
        // marked IsItemIncluded.
        List<SaleLineModel> targetedItems = new();
        if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
          targetedItems = SaleItemsList.Where(x => x.IsTargeted).ToList();
        }
        else
        {
          targetedItems = SaleItemsList.Where(x => x.IsItemIncluded).ToList();
        }



        // Unlike the whole-sale buttons, these reset the payment details only after the guard
        // passes.
        if (targetedItems.Count == 0 || GlobalTotal == 0 || tbInput.Text.Return2DoubleFromtxt() < 1 || tbInput.Text.Return2DecimalFromText() > 100)
        {
          return;
        }

        this.ResetPaymentDetails();
        int lineId = 0;
        int quantity = 0;
        foreach (var item in targetedItems)
        {
          // Each discount line is handed item.Id + 1 as AddItem's third argument.
          lineId = item.Id + 1;

          decimal selectedItemPrice;


          // The restaurant unit base spreads the added modifiers over the line quantity. For
          // example, PriceAsIs 50 with modifiers totalling 10 on a quantity-2 line gives 55 per
          // unit.
          if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
          {
            selectedItemPrice = item.PriceAsIs.Return2DecimalFromText();
            var modifierPrice = item.Modifiers?
                .Where(m => m.IsAdded)
                .Sum(m => m.Price * m.Quantity) ?? 0;

            selectedItemPrice +=  modifierPrice / (decimal)item.Quantity;


          }
          else
          {
            selectedItemPrice = item.PriceAsIs.Return2DecimalFromText();
          }

          // Lines with no positive unit price, such as earlier discount lines, get no discount.
          if (selectedItemPrice <= 0)
          {
            continue;
          }

          var discountItem = await _getData.ItemByIdentityAsync(101.ToString());

          var amount = tbInput.Text.Return2DecimalFromText() * selectedItemPrice / 100;

          decimal percent = 100 * amount / selectedItemPrice;

          if (!GlobalInfo.CompanyInfo.Computer.Tax)
          {
            amount = AddTaxToAmount(discountItem.TaxPercent, amount).ToString().Return2DecimalFromText();
          }

          discountItem.Price = ((decimal)-1 * amount).ToString();
          discountItem.DescriptionOrModelNo = discountItem.DescriptionOrModelNo + " (%" + TryParse.NumberFormat(percent) + ")";

          var discountLine = new SaleLineModel(discountItem);

          // For counted items the per-unit discount is added with the line's quantity, so 10% on
          // 55 × 2 becomes -5.5 twice. Weight lines get it once.
          if (item.UnitId != (int)SupportedUnits.Weight)
          {
            quantity = item.Quantity;
          }
          else
          {
            quantity = 1;
          }

          await AddItem(discountLine, quantity, lineId);
        }

        tbInput.Text = "";
        // Every line is marked included again. The collection is then rebuilt in ascending Id
        // order, and Clear plus AddRange notify the bound list of the new order.
        SaleItemsList.Update(x => x.IsItemIncluded = true);
        ObservableCollection<SaleLineModel> sortedSaleLines = new ObservableCollection<SaleLineModel>(SaleItemsList.OrderBy(x => x.Id));

        SaleItemsList.Clear();

        SaleItemsList.AddRange(sortedSaleLines);
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("BtnDiscountSelectedLinesPerCent_Click", "DynamicSaleView", ex.Message);
      }
    }

    private async void BtnDiscountSelectedLinesAmount_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DiscountPopupToggle.IsChecked = false;
        List<SaleLineModel> targetedItems = new();
        if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
          targetedItems = SaleItemsList.Where(x => x.IsTargeted).ToList();
        }
        else
        {
          targetedItems = SaleItemsList.Where(x => x.IsItemIncluded).ToList();
        }
        


        if (targetedItems.Count == 0 || GlobalTotal == 0 || tbInput.Text.Return2DoubleFromtxt() < 1)
        {
          return;
        }

        this.ResetPaymentDetails();
        int lineId = 0;
        int quantity = 0;
        foreach (var item in targetedItems)
        {
          decimal oldPrice;

          if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
          {
            oldPrice = item.PriceAsIs.Return2DecimalFromText();
            var modifierPrice = item.Modifiers?
                .Where(m => m.IsAdded)
                .Sum(m => m.Price * m.Quantity) ?? 0;

            oldPrice += modifierPrice / (decimal)item.Quantity;
          }
          else
          {
            oldPrice = item.PriceAsIs.Return2DecimalFromText();
          }

          // The typed value is the wanted new unit price. With oldPrice 80 and 60 typed, the
          // amount is 20, the label reads "(%25)", and the line price is -20.
          decimal newPrice = tbInput.Text.Return2DecimalFromText();

          // A line is skipped when the new price is not below the old one or is under 1.
          if (oldPrice <= 0 || newPrice >= oldPrice || newPrice < 1)
          {
            continue;
          }

          // For weight lines the typed price is divided by 1000 after the comparisons above, so 60
          // becomes 0.06 before the difference is taken.
          if (item.UnitId == (int)SupportedUnits.Weight)
          {
            newPrice = newPrice / 1000;
          }

          lineId = item.Id + 1;

          var discountItem = await _getData.ItemByIdentityAsync(101.ToString());

          decimal amount = oldPrice - newPrice;

          decimal percent = 100 * amount / oldPrice;

          if (!GlobalInfo.CompanyInfo.Computer.Tax)
          {
            amount = AddTaxToAmount(discountItem.TaxPercent, amount).ToString().Return2DecimalFromText();
          }

          if (oldPrice < 0 || tbInput.Text.Return2DecimalFromText() > oldPrice)
          {
            continue;
          }

          discountItem.Price = ((decimal)-1 * amount).ToString();
          discountItem.DescriptionOrModelNo = discountItem.DescriptionOrModelNo + " (%" + TryParse.NumberFormat(percent) + ")";
          var discountLine = new SaleLineModel(discountItem);

          if (item.UnitId != (int)SupportedUnits.Weight)
          {
            quantity = item.Quantity;
          }
          else
          {
            quantity = 1;
          }

          await AddItem(discountLine, quantity, lineId);
        }

        tbInput.Text = "";
        SaleItemsList.Update(x => x.IsItemIncluded = true);
        ObservableCollection<SaleLineModel> sortedSaleLines = new ObservableCollection<SaleLineModel>(SaleItemsList.OrderBy(x => x.Id));

        SaleItemsList.Clear();

        SaleItemsList.AddRange(sortedSaleLines);
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("BtnDiscountSelectedLinesAmount_Click", "DynamicSaleView", ex.Message);
      }
    }
    

    private void TxtboxKreditAntal_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Setting Handled stops the typed characters from reaching the box unless
      // AreAllValidNumericChars accepts all of them.
      e.Handled = !AreAllValidNumericChars(e.Text);
      base.OnPreviewTextInput(e);
    }

    private async void ButtonOpenCashDrawer_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Sends a fixed control sequence, as an ASCII string, to the printer named in
        // PrinterNameSmall. Failures are only logged.
        await RawPrinterHelper.OpenCashDrawer(GlobalInfo.CompanyInfo.PrinterNameSmall, Encoding.ASCII.GetString(new byte[] { 0x1B, 0x70, 0x30, 0x37, 0x79 }));
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("ButtonOpenCashDrawer_Click", "DynamicSaleView", ex.Message);
      }
    }

    private void CloseThisWindow()
    {
      try
      {
        // The customer display is closed only when it is enabled and the computer is not a
        // restaurant.
        if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant)
        {
          cd.Close();
        }
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("CloseThisWindow", "DynamicSaleView", ex.Message);
      }
    }

    private void GetTotalItems()
    {
      try
      {
        // Counted items add their quantities, and each weight line adds 1. Only included lines
        // with a positive price count, so 3 units plus one weight line plus a discount line shows
        // 4. Non-numeric PriceAsIs text makes decimal.Parse throw, and the count is then left
        // unchanged.
        int quantity = SaleItemsList.Where(x => x.UnitId != (int)SupportedUnits.Weight && decimal.Parse(x.PriceAsIs) > 0 && x.IsItemIncluded).Sum(x => x.Quantity);
        quantity += SaleItemsList.Where(x => x.UnitId == (int)SupportedUnits.Weight && decimal.Parse(x.PriceAsIs) > 0 && x.IsItemIncluded).Count();
        TextBlockItemsCount.Text = quantity.ToString();
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("GetTotalItems", "DynamicSaleView", ex.Message);
      }
    }

    private async Task UpdateTotalPrice()
    {
      try
      {
        // TotalAmount is taken from the rounding form of ShowAmount, and AmountNotRounding from
        // the non-rounding form of the same GlobalTotal.
        TotalAmount = gf.ShowAmount(GlobalTotal, true).Return2DecimalFromText();
        AmountNotRounding = gf.ShowAmount(GlobalTotal, false).Return2DecimalFromText();
        decimal tax = 0;
        // Export invoices show zero tax, so the net amount equals the total.
        if (!this.IsExportInvoice)
        {
          tax = SaleItemsList.Where(x => x.IsItemIncluded).Sum(x => x.TotalTaxValue).Return2DecimalFromDecimal();
        }

        TextBoxMoms.Text = gf.ShowAmount(tax, false);
        tbSubTotalNetto.Text = gf.ShowAmount(GlobalTotal - tax, false);
        GetTotalItems();
        // The order transaction is updated before the payment fields and button states are
        // refreshed.
        await UpdateOrderTransactionOnAddItem();
        this.ResetPaymentWithOutTotal();
        UpdateButtonsState();
        // The LED display is written only when its port name starts with "COM". It shows the last
        // line's description, that line's total and the overall total.
        if (GlobalInfo.CompanyInfo.SerialPortOfLED.StartsWith("COM"))
        {
          var lastItem = SaleItemsList.Last();
          serialPortComunication.writeTextToLedDisplay(lastItem.Description, gf.ShowAmount(lastItem.TotalPriceAsIs, false), TotalAmount.ToString());
        }
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("UpdateTotalPrice", "DynamicSaleView", ex.Message);
      }
    }

    private async void SaveOrder_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        OrderPopupToggle.IsChecked = false;
        if (SaleItemsList.Count > 0)
        {
          // An order needs a customer name; without one, the customer info dialog opens instead
          // and nothing is saved. CreateJsonData runs only after the save.
          if (!string.IsNullOrWhiteSpace(Customer.Name))
          {
            await SaveOrder(GlobalInfo.CountryLanguage["Order"] ?? "Order", SaleItemsList, false);
            this.CreateJsonData();
          }
          else
          {
            this.BtCustomerInfo_Click(this, new RoutedEventArgs());
          }
        }
      }
      catch (Exception ex)
      {
        GlobalInfo.WriteLog("SaveOrder_Click", "DynamicSaleView", ex.Message);
        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
      }
    }

    private async Task<int> SaveOrder(string orderType, ObservableCollection<SaleLineModel> saleItemsList, bool sendToKitchecnClickked = false)
    {
      GlobalInfo.WriteLog("SaveOrder", "DynamicSaleView", "start save order");
      decimal totalBelob = this.TotalAmount;
      // The rounded total is used only as the logged event amount, and rounding applies only when
      // a card amount is present.
      if (this.DankortProperty > 0)
      {
        totalBelob = gf.Afrunding(totalBelob);
      }

      decimal totalTax = TextBoxMoms.Text.Return2DecimalFromText();
      decimal totalNetto = tbSubTotalNetto.Text.Return2DecimalFromText();
      // The fiscal transaction is ended only when there are lines. If ending it reports failure,
      // the method returns 0 before anything is saved.
      if (saleItemsList.Count > 0)
      {
        var result = await FiskalyEndTransactionAsync(TxState.FINISHED, ProcessDataStandardV1ReceiptReceipt_type.ORDER, FiskalyTransaction.TransactionId);
        if (result == false)
        {
          return 0;
        }
      }

      // The returned number identifies the stored order for the event, the fiscal header update
      // and every print below.
      var invoiceNo = await dbconnection.SaveOrder(CashProperty, DankortProperty, Customer, saleItemsList, Customer.Comment, orderType, 0, IsExportInvoice, false);

      eventModel = new EventModel();
      eventModel.EventText = orderType;
      eventModel.TransID = invoiceNo;
      eventModel.EventTypeID = 8;
      eventModel.EventAmount = totalBelob;
      await _addData.EventAsync(eventModel);

      await FiskalyUpdateHeaderId(invoiceNo);

      gf.ResetOfferIndo();
      // The screen is cleared before printing; the prints read the order back by invoiceNo.
      this.ClearAll(true);

      if (GlobalInfo.CompanyInfo.Computer.PrintAfterOrder)
      {
        await _printServices.Print80(invoiceNo, SupportedPrint.Order);
      }

      // Kitchen printing is skipped when the caller has already sent the order to the kitchen.
      if (GlobalInfo.CompanyInfo.Computer.IsKitchenPrinterActive && !sendToKitchecnClickked)
      {
        if (!GlobalInfo.CompanyInfo.Computer.IsPrintKitchenItemsSeparately)
        {
          await _printServices.Print80Kitchen(invoiceNo, SupportedPrint.Order);
        }
        else
        {
          await _printServices.Print80KitchenSeperatedItems(invoiceNo, SupportedPrint.Order);
        }
      }

      GlobalInfo.WriteLog("SaveOrder", "DynamicSaleView", "end save order");

      // Signing out takes precedence, so the table view opens only when sign-out after each order
      // is off.
      if (GlobalInfo.CompanyInfo.Computer.IsSignOutAfterEachOrder)
      {
        Helper.Switcher.SigOut();
      }
      else if (GlobalInfo.CompanyInfo.Computer.IsOpenTableViewWhenClosingTable)
      {
        await this.OpenTablesBtnClickFunction();
      }
      return invoiceNo;
    }
  }
}
