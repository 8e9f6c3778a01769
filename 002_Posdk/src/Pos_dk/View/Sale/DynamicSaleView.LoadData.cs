/*
 * Prepares the sale screen in one asynchronous pass. LoadDataAsync reads company, computer and
 * user-rights settings from GlobalInfo and shows or hides panels and tabs to match. Through
 * _getData it loads the special items, the price levels and the stored border layouts, and then
 * builds either the restaurant layout or the standard item-list layout. The whole control stays
 * disabled during loading and is re-enabled in a finally block, so a failing step still leaves the
 * screen usable with focus in tbInput. DataContext is set to the view only after the layout is
 * built; from that point the DataContext-guarded handlers in the other partial files begin to act.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Pos_dk.Helper;
using Pos_dk.Models;
#pragma warning disable CS8602, CS8600, CS8625, CS8629, CS8604
namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the one active watcher for the answer file. Each load replaces it, so repeated
        /// loads never leave several watchers raising OnYomaniAnswerChanged.
        /// </summary>
        private FileSystemWatcher _yomaniAnswerWatcher;

        private async Task LoadDataAsync()
        {
            // Disabling the control blocks user input across all the awaits below. The finally
            // block re-enables it even when a step throws.
            this.IsEnabled = false; 
            try
            {
            if (GlobalInfo.CompanyInfo.TerminalId == 2)
            {

                // The watcher covers only files named svar.txt in
                // GlobalInfo.VeriFonePointWareFolder. Only the Changed event is subscribed, so the
                // file-name and directory-name filters do not lead to any handled event here.
                FileSystemWatcher watcherYomaniAnswer = new FileSystemWatcher
                {
                    Path = GlobalInfo.VeriFonePointWareFolder,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                    Filter = "svar.txt"
                };

                // The previous watcher is unsubscribed and disposed before the field is
                // overwritten. Without this, the old instance would keep raising events into the
                // handler.
                if (_yomaniAnswerWatcher != null)
                {
                    _yomaniAnswerWatcher.Changed -= OnYomaniAnswerChanged;
                    _yomaniAnswerWatcher.Dispose();
                }
                _yomaniAnswerWatcher = watcherYomaniAnswer;
                watcherYomaniAnswer.Changed += OnYomaniAnswerChanged;
                // Raising is switched on only after the handler is attached, so no change is
                // missed between creation and subscription.
                watcherYomaniAnswer.EnableRaisingEvents = true;


            }
            tbInput.Focus();

            if (!GlobalInfo.CompanyInfo.IsRounding)
            {
                stackPanelAmountNotRounding.Visibility = Visibility.Collapsed;

            }

            // Omsatning is a nullable flag. true shows the label, false hides it, and null leaves
            // the label as the XAML defines it.
            if (GlobalInfo.CompanyInfo?.Omsatning == true)
                LabelPengIKassen.Visibility = Visibility.Visible;
            else if (GlobalInfo.CompanyInfo?.Omsatning == false)
                LabelPengIKassen.Visibility = Visibility.Hidden;

            // When Tax is off, the net subtotal and VAT boxes are hidden. tbSubTotalNetto is
            // collapsed again later in this method regardless of the setting.
            if (!GlobalInfo.CompanyInfo.Computer.Tax)
            {
                tbSubTotalNetto.Visibility = Visibility.Hidden;
                TextBoxMoms.Visibility = Visibility.Hidden;
            }
            if (GlobalInfo.CompanyInfo.Type == true)
            {
                ServiceButtonsVisibility = Visibility.Visible;
            }
            // Each tab check looks up the "Sale" entry in GlobalInfo.UserRights again. Such an
            // entry must exist, because the flag is read from it directly with no null guard.
            if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Sale").Tab1)
            {
                TabItemSale.Visibility = Visibility.Collapsed;
            }
            if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Sale").Tab2)
            {
                TabItemSearch.Visibility = Visibility.Collapsed;
            }
            if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Sale").Tab3)
            {
                TabItemOrder.Visibility = Visibility.Collapsed;
            }
            if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Sale").Tab4)
            {
                TabItemOrderOnline.Visibility = Visibility.Collapsed;
            }

            if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Sale").Tab5 )
            {
                TabItemSaleScaleItem.Visibility = Visibility.Collapsed ;
            }
            if (GlobalInfo.CompanyInfo.Computer.IsEnableMaximizeTouchItemView)
            {
                btnTouchLineMaximize.Visibility = Visibility.Visible;
            }
           
            // The payment summary starts in a cleared state: every tender and refund field is
            // collapsed, and the all-items check box is ticked.
            checkBoxAllItem.IsChecked = true;
            TextBlockSubTotalNetto.Visibility = Visibility.Collapsed;
            TextBlockKontant.Visibility = Visibility.Collapsed;
            TextBlockDankort.Visibility = Visibility.Collapsed;
            TextBlockGaveKort.Visibility = Visibility.Collapsed;
            TextBlockKredit.Visibility = Visibility.Collapsed;

            tbSubTotalNetto.Visibility = Visibility.Collapsed;
            stackPanelRefaund.Visibility = Visibility.Collapsed;

            textBoxKontant.Visibility = Visibility.Collapsed;
            textBoxDankort.Visibility = Visibility.Collapsed;

            tbKreditTotal.Visibility = Visibility.Collapsed;
            SearchItemsList = new ObservableCollection<SaleLineModel>();
            // When no customer display is used, the LED display is cleared only if the configured
            // serial port name starts with "COM".
            if (!GlobalInfo.CompanyInfo.ShowCustomerDisplay)
            {
                if(GlobalInfo.CompanyInfo?.SerialPortOfLED?.StartsWith("COM") == true)
                serialPortComunication.ClearDisplay();
            }

            messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "kasse");
            // ConfigureAwait(true) keeps the continuation on the UI thread, which the control
            // access after it requires.
            await DrawTouchHeaders().ConfigureAwait(true);

            // The id of the first shown header that is not a scale view selects which touch lines
            // are drawn. It is 0 when there is none.
            TouchHeaderModel touchHeader = ToucheadersList.FirstOrDefault(x => x.Show && !x.IsScaleView);
            int touchHeaderId = touchHeader == null ? 0 : touchHeader.Id;

            // The header menu is hidden when fewer than two headers are shown, since one header or
            // none leaves nothing to switch between.
            if (ToucheadersList.Where(x => x.Show).Count() < 2)
            {
                GMenu.Visibility = Visibility.Collapsed;
            }
          
            var statusResult = await _getData.KasseAfstemningStatusAsync();

            // With an open register status, the cash-in-drawer value and the start amount are
            // loaded. Otherwise the sale and X-report buttons are disabled, but the screen still
            // finishes loading.
            if (statusResult.Status)
            {
                await PengIkassen();
                LabelStartBelob.Text = TryParse.NumberFormat((await _getData.KasseAfstemningTableAsync()).StartBelob);

            }
            else
            {
                btnSale.IsEnabled = false;
                btnPrintX.IsEnabled = false;
            }


            // Items with identities "102" and "101" become DiversItem and the single entry in
            // Offer.
            var market = await _getData.ItemByIdentityAsync(102.ToString() ?? "").ConfigureAwait(true);
            DiversItem = new SaleLineModel(market);
            var offer = await _getData.ItemByIdentityAsync(101.ToString() ?? "").ConfigureAwait(true);
            Offer = new ObservableCollection<ItemModel>();
            Offer.Add(offer);
            // Price level ids 0 to 10 map to Price and SpecialPrice1 to SpecialPrice10.
            // NumberButton_Click and TryAddItemWithContainerAsync select prices by this same id.
            priceLevels = new List<PriceLevelModel>();
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 0,
                Name = "amount",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 1,
                Name = "Special amount 1",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 2,
                Name = "Special amount 2",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 3,
                Name = "Special amount 3",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 4,
                Name = "Special amount 4",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 5,
                Name = "Special amount 5",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 6,
                Name = "Special amount 6",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 7,
                Name = "Special amount 7",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 8,
                Name = "Special amount 8",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 9,
                Name = "Special amount 9",
            });
            PriceLevels.Add(new PriceLevelModel
            {
                Id = 10,
                Name = "Special amount 10",
            });
            Customer.SelectedPriceLevel = PriceLevels.First();

            // The notification is raised once, after all eleven levels are added, so bindings read
            // the complete list.
            OnPropertyChanged("PriceLevels");

            try
            {
                // The jsonSale file is created empty if it is missing. Any exception while doing
                // so is swallowed so that loading continues.
                if (!File.Exists(jsonSale))
                {
                    File.Create(jsonSale).Dispose();
                }
            }
            catch (Exception)
            {
            }

            await FiskalyCancelOldTransaction();
            // The special-price message handler is registered only when the
            // "SpecialPriceAutoChange" function exists and is shown.
            if (GlobalInfo.FunctionsList?.FirstOrDefault(x => x.Name == "SpecialPriceAutoChange")?.Show == true)
            {
                Messenger.Register<int>(this, GetSpecialPriceLevel);
            }
            if (GlobalInfo.FunctionsList?.FirstOrDefault(x => x.Name == "Export")?.Show == true)
            {
                CheckBoxIsExportInvoice.Visibility = Visibility.Visible;
            }


            // Each layout is looked up by its exact stored name, including the
            // "PaymentDetialsBorder" spelling. A name with no stored row passes null to
            // ApplyBorderSettings.
            var borders = await _getData.DynamicBorderAsync("Sale");

            TouchItemBorderValue = borders.FirstOrDefault(x => x.BorderName == "TouchItemBorder");
            ApplyBorderSettings(TouchItemBorderValue, "TouchItemBorder", TouchItemBorder);

            var itemListBorderValue = borders.FirstOrDefault(x => x.BorderName == "ItemListBorder");
            ApplyBorderSettings(itemListBorderValue, "ItemListBorder", ItemListBorder);

            var paymentDetailsBorderValue = borders.FirstOrDefault(x => x.BorderName == "PaymentDetialsBorder");
            ApplyBorderSettings(paymentDetailsBorderValue, "PaymentDetialsBorder", PaymentDetialsBorder);

            var numberBorderValue = borders.FirstOrDefault(x => x.BorderName == "NumberBorder");
            ApplyBorderSettings(numberBorderValue, "NumberBorder", NumberBorder);

            var actionBorderValue = borders.FirstOrDefault(x => x.BorderName == "ActionBorder");
            ApplyBorderSettings(actionBorderValue, "ActionBorder", ActionBorder);

            var restaurantSaleLineBorderValue = borders.FirstOrDefault(x => x.BorderName == "RestaurantSaleLineBorder");
            ApplyBorderSettings(restaurantSaleLineBorderValue, "RestaurantSaleLineBorder", RestaurantSaleLineBorder);

            var restaurantTouchItemBorderValue = borders.FirstOrDefault(x => x.BorderName == "RestaurantTouchItemBorder");
            ApplyBorderSettings(restaurantTouchItemBorderValue, "RestaurantTouchItemBorder", RestaurantTouchItemBorder);

            var touchHeaderBorderValue = borders.FirstOrDefault(x => x.BorderName == "TouchHeaderBorder");
            ApplyBorderSettings(touchHeaderBorderValue, "TouchHeaderBorder", TouchHeaderBorder);

            var textInputBorderValue = borders.FirstOrDefault(x => x.BorderName == "TextInputBorder");
            ApplyBorderSettings(textInputBorderValue, "TextInputBorder", TextInputBorder);



            // Restaurant mode hides the standard item borders and starts an empty SaleItemsList
            // with a change handler attached. It updates the summary and then draws the restaurant
            // touch lines for the chosen header, starting from 0.
            if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
            {
                listViewItems.DataContext = null;
                TouchItemBorder.Visibility = Visibility.Collapsed;
                ItemListBorder.Visibility = Visibility.Collapsed;

                SaleItemsList = new ObservableCollection<SaleLineModel>();
                SaleItemsList.CollectionChanged += OrderItems_CollectionChanged;
                UpdateSummary();
                await DrawTouchLineRestaurantAsync(touchHeaderId, 0);

                if (GlobalInfo.CompanyInfo.Computer.IsExtraItemsAlwaysVisible)
                {
                    // DrawExtraItemsAsync is called without await, so the extra-items grid becomes
                    // visible while drawing may still be running.
                    DrawExtraItemsAsync(-1);
                    gridExtra.Visibility = Visibility.Visible;
                }

            }
            else
            {
                // In standard mode, touch lines are drawn only when a header was found, that is,
                // when the id is greater than 0.
                if (ToucheadersList?.Count > 0 && touchHeaderId > 0)
                {
                    await DrawTouchLines(touchHeaderId);
                }

                RestaurantSaleLineBorder.Visibility = Visibility.Collapsed;
                RestaurantTouchItemBorder.Visibility = Visibility.Collapsed;
                OrderItemsListBox.DataContext = null;

                await DrawDataGridColumns();
                

                // The scroll viewer inside listViewItems is found by walking the visual tree. If
                // none is found yet, no scroll handler is attached.
                this.SaleLinesScroll = FindVisualChild<System.Windows.Controls.ScrollViewer>(this.listViewItems);
                if (this.SaleLinesScroll != null)
                {
                    this.SaleLinesScroll.ScrollChanged += SaleLinesScroll_ScrollChanged;
                }

            }
            // From here on, DataContext is the view itself. The handlers that check for a non-null
            // DataContext, or for a DynamicSaleView DataContext, start doing their work at this
            // point.
            DataContext = this;
            ShowPrice = true;
            if (GlobalInfo.CompanyInfo.ShowCustomerDisplay)
            {
                if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                {
                    // Any window already open under the display's name is closed before a new one
                    // opens, so reloading does not leave two customer displays. The restaurant
                    // display shares this view as DataContext.
                    Window restaurantDisplayWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.Name.Equals("customerDisplayRestaurant"));
                    restaurantDisplayWindow?.Close();

                    var customerDisplayRestaurantView = new CustomerDisplayRestaurantView();
                    customerDisplayRestaurantView.DataContext = this.DataContext;

                    customerDisplayRestaurantView.Show();
                }
                else
                {
                    Window customerDisplayWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.Name.Equals("CustomerDisp"));
                    customerDisplayWindow?.Close();

                    cd = new CustomerDisplayView();
                    // The standard display receives the same SaleItemsList instance, not a copy.
                    cd.SaleItemsList = this.SaleItemsList;
                    cd.Show();
                }
            }
            await DrawActionButtons();

            ChangeButtonIconWithText();
            IsDescriptionReadOnly = GlobalInfo.CompanyInfo.Computer.IsDescriptionReadOnly;
            if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)Enums.SupportedUserFunctions.ChangePriceOnSale))
            {
                IsPriceReadOnly = false;
            }
            // The CashDro button is shown only for a machine id above 0. A missing Computer,
            // CashDro or id counts as 0.
            if ((GlobalInfo.CompanyInfo?.Computer?.CashDro?.CashMachineId ?? 0) > 0)
            {
                btnCashDro.Visibility = Visibility.Visible;
            }
            else
            {
                btnCashDro.Visibility = Visibility.Collapsed;
            }
            ApplyTouchHeaderSwipeMode();
            if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)Enums.SupportedUserFunctions.XReport))
            {
                btnPrintX.Visibility = Visibility.Collapsed;
            }
            }
            finally
            {
                // This runs on success and on failure alike, returning input to the enabled
                // control and to tbInput.
                this.IsEnabled = true;
                tbInput.Focus();
            }

        }
    }
}
