/*
 * A WPF sale screen for weighed and counted goods. Staff pick one item, it is priced from the
 * scale reading or a typed quantity, and a barcode-and-price label is printed. Touch-header
 * buttons are built from the data layer at construction, and clicking one fills the item grid. An
 * item button, the keypad plus Enter, or a typed "qty*identity" string all end in GetItem, which
 * rebuilds the one-item SaleItemsList, adds a negative line for a met offer and sets the bound
 * display properties. Weight arrives in grams through ItemQuantity, either polled by a background
 * Kern-TSFB loop or read once from an ACS-A scale before a lookup or print. ButtonPrint_Click
 * reuses the item and properties left by the last GetItem call, and SaleItemsList is shared with
 * the customer display, so it is refilled in place rather than replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.Services.Scale;

using SaleLineModel = Pos_dk.Models.SaleLineModel;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for SaleScaleItemView.xaml
    /// </summary>
    public partial class SaleScaleItemView : UserControl, INotifyPropertyChanged
    {

        private GetData _getData;
        private readonly PrintServices _printServices;
        private readonly Helper.GlobalFunctions gf;
        /// <summary>
        /// Built in the constructor from the company's scale port and scale name; the ACS-A readers
        /// below create their own local ScaleService for each read instead of using this one.
        /// </summary>
        private readonly ScaleService _weight;
        /// <summary>
        /// Customer display window, looked up by GetItem while ShowCustomerDisplay is on; it is
        /// handed this control's SaleItemsList so both show the same lines.
        /// </summary>
        CustomerDisplayView cd;
        /// <summary>
        /// Default text brush for header buttons whose TextColor is empty, read from the
        /// application resources when the control is created.
        /// </summary>
        private readonly Brush primaryHueMidBrush = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
        private ObservableCollection<SaleLineModel> saleItemsList;
        /// <summary>
        /// Item loaded by the most recent GetItem call; ButtonPrint_Click reloads it by Id to
        /// reprice a weighed item, and Reset swaps in an empty ItemModel.
        /// </summary>
        private ItemModel item = new ItemModel();
        /// <summary>
        /// Item fetched by identity "101" on the first GetItem call and kept afterwards; only its
        /// Modelnr is used, as the description of offer discount lines.
        /// </summary>
        private ItemModel discountItem;


        #region Public & Private Properties
        /// <summary>
        /// Bound list of sale lines, also handed to the customer display; a null assignment is
        /// ignored, so the shared reference is never set to null.
        /// </summary>
        public ObservableCollection<SaleLineModel> SaleItemsList
        {
            get { return saleItemsList; }
            set
            {
                if (value == null)
                    return;
                saleItemsList = value;
                OnPropertyChanged(nameof(SaleItemsList));
            }
        }

        /// <summary>
        /// Backing fields for the bound properties. Amount, ItemQuantity, Quantity and Weight raise
        /// PropertyChanged only when the value really changes, the others on every set.
        /// </summary>
        private double amount;
        private int itemQuantity;
        private int quantity;
        private string weight;
        private string name;
        private double itemPrice;
        private int itemUnitId;
        private int itemNumber;
        private string offerName;
        private double offerPrice;
        private string barcode;
        private string unitName;
        private SerialPort _serialPort;
        /// <summary>
        /// Token source of the running Kern-TSFB polling loop; Unloaded cancels it, and Loaded
        /// restarts polling only when it is in the cancelled state.
        /// </summary>
        private CancellationTokenSource _kernCts;
        /// <summary>
        /// Task of the latest polling loop, awaited by the next KernTSFBAuto call so that a new
        /// loop waits for the old one to finish before opening the port.
        /// </summary>
        private Task _kernTask;
        /// <summary>
        /// Line total after any offer: the unit price times the quantity (grams for weighed items),
        /// replaced by the offer price when an offer applies.
        /// </summary>
        public double Amount
        {
            get { return amount; }
            set
            {
                if (amount != value)
                {
                    amount = value;
                    OnPropertyChanged(nameof(Amount));
                }
            }
        }
        /// <summary>
        /// For weighed items, the weight in whole grams, written by the scale readers and by
        /// GetItem; GetItem uses it as the quantity when no explicit quantity is given.
        /// </summary>
        public int ItemQuantity
        {
            get { return itemQuantity; }
            set
            {
                if (itemQuantity != value)
                {
                    itemQuantity = value;
                    OnPropertyChanged(nameof(ItemQuantity));
                }
            }
        }
        /// <summary>
        /// Piece count for items not sold by weight; GetItem sets it to 0 for weighed items, and
        /// ButtonPrint_Click prints nothing while both this and ItemQuantity are below 1.
        /// </summary>
        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    OnPropertyChanged(nameof(Quantity));
                }
            }
        }
        /// <summary>
        /// Weight as text in kilograms, for display and for the label. The format depends on the
        /// source: two decimals from GetItem and ACS-A, the scale's own digits with a comma decimal
        /// from the Kern-TSFB loop, and "0" for counted items.
        /// </summary>
        public string Weight
        {
            get { return weight; }
            set
            {
                if (weight != value)
                {
                    weight = value;
                    OnPropertyChanged(nameof(Weight));
                }
            }
        }
        public string ItemName
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(ItemName));
            }
        }
        /// <summary>
        /// Unit price shown to the user: per kilogram for weighed items (the stored per-gram price
        /// times 1000), per unit otherwise.
        /// </summary>
        public double ItemPrice
        {
            get { return itemPrice; }
            set
            {
                itemPrice = value;
                OnPropertyChanged(nameof(ItemPrice));
            }
        }
        public int ItemUnitId
        {
            get { return itemUnitId; }
            set
            {
                itemUnitId = value;
                OnPropertyChanged(nameof(ItemUnitId));
            }
        }
        /// <summary>
        /// Number of the loaded item, printed after the '*' in label barcodes.
        /// </summary>
        public int ItemNumber
        {
            get { return itemNumber; }
            set
            {
                itemNumber = value;
                OnPropertyChanged(nameof(ItemNumber));
            }
        }
        /// <summary>
        /// Set by GetItem only when an active offer is met; Reset blanks it.
        /// </summary>
        public string OfferName
        {
            get { return offerName; }
            set
            {
                offerName = value;
                OnPropertyChanged(nameof(OfferName));
            }
        }
        public double OfferPrice
        {
            get { return offerPrice; }
            set
            {
                offerPrice = value;
                OnPropertyChanged(nameof(OfferPrice));
            }
        }
        public string Barcode
        {
            get { return barcode; }
            set
            {
                barcode = value;
                OnPropertyChanged(nameof(Barcode));
            }
        }
        public string UnitName
        {
            get { return unitName; }
            set
            {
                unitName = value;
                OnPropertyChanged(nameof(UnitName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Public ctor
        /// <summary>
        /// Builds the view, starts loading the touch headers and wires the Kern-TSFB polling
        /// lifecycle to Loaded and Unloaded.
        /// </summary>
        public SaleScaleItemView()
        {
            try
            {
                InitializeComponent();
                gf = new Helper.GlobalFunctions();
                _getData = new GetData();
                _printServices = new PrintServices();
                // Started without awaiting, so the constructor returns while the headers load;
                // DrawTouchHeaders reports its own errors.
                DrawTouchHeaders();
                _weight = new ScaleService(Helper.GlobalInfo.CompanyInfo.SerialPortOfWeifgt, Helper.GlobalInfo.CompanyInfo.WeightName);
                saleItemsList = new ObservableCollection<SaleLineModel>();
                // Cancelling ends the Kern-TSFB loop when the control is unloaded, and the loop's
                // using block then closes the serial port.
                Unloaded += (s, e) => _kernCts?.Cancel();
                // A cancelled token means Unloaded ran earlier, so polling starts again with a new
                // token; before the first unload nothing is restarted here.
                Loaded += (s, e) => { if (_kernCts != null && _kernCts.IsCancellationRequested) KernTSFBAuto(); };
                // Polling starts at construction only for users whose "Sale" menu right has Tab5
                // set. If there is no "Sale" entry, the member access throws after the handlers
                // above are attached and is logged by the catch.
                if (Helper.GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Sale").Tab5)
                {
                    KernTSFBAuto();

                }
            }
            catch (Exception ex)
            {
                // Setup failures are only logged; the control is still created.
                Helper.GlobalInfo.WriteLog("SaleScaleItemView", "SaleScaleItemView", ex.Message);
            }
        }

        #endregion

        #region Events

        private void TouchLineScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
        }

        private void scrollDownButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void scrollUpButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void scrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void scrollRightButton_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Enter submits the input box. Empty input prints a label for the current item; otherwise
        /// the text is looked up as an item identity with an optional quantity prefix.
        /// </summary>
        private async void TbInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string itemNumber = tbInput.Text;
                if (string.IsNullOrEmpty(itemNumber))
                {
                    ButtonPrint_Click(sender, e);
                    return;
                }
                string identity = "";
                int time = 0;
                // "qty*identity" form: for "3*5701234" the quantity is 3 and 5701234 is looked up;
                // for weighed items the prefix is taken as grams. Only the first two parts of the
                // split are used.
                if (itemNumber.Contains('*'))
                {
                    string[] s = itemNumber.Split(new[] { '*' });
                    time = Helper.TryParse.ReturnIntFromText(s[0]);
                    identity = s[1];
                }
                else
                    identity = itemNumber;
                // Without a '*', time stays 0. GetItem then falls back to the last weight reading
                // for weighed items, or to one piece for other items.
                await GetItem(qty: time, itemNumber: identity);
            }

        }

        private void TouchHeaderScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds one fixed 80x100 button per visible scale-view touch header, then fills the item
        /// grid for the first of them.
        /// </summary>
        private async Task DrawTouchHeaders()
        {
            try
            {
                // The empty search text fetches all headers; hidden and non-scale headers are
                // filtered out below.
                List<TouchHeaderModel> headers = await _getData.TouchHeaderSearchAsync("");
                if (headers?.Count > 0)
                {
                    bool first = true;
                    Brush Background;
                    Brush Foreground = primaryHueMidBrush;
                    Button button;
                    BrushConverter converter = new BrushConverter();
                    foreach (TouchHeaderModel head in headers.Where(x => x.Show && x.IsScaleView).ToList())
                    {
                        // Colour strings go through BrushConverter, so named colours or hex
                        // strings such as "#FF2196F3" work; a string it cannot convert throws, and
                        // the rest of the header build ends in the catch.
                        if (!string.IsNullOrEmpty(head.BackgroundColor))
                            Background = converter.ConvertFromString(head.BackgroundColor) as Brush;
                        else
                            Background = Brushes.Transparent;
                        if (!string.IsNullOrEmpty(head.TextColor))
                            Foreground = converter.ConvertFromString(head.TextColor) as Brush;
                        else Foreground = primaryHueMidBrush;
                        button = new Button
                        {
                            Focusable = false,
                            Height = 80,
                            Width = 100,
                            Style = (Style)FindResource("BtnTouch"),
                            Padding = new Thickness(1),
                            Margin = new Thickness(5, 2, 0, 0),
                            Background = Background,
                            Foreground = Foreground,
                        };
                        // The first button gets the highlight border, matching the header whose
                        // lines are drawn at the end.
                        if (first)
                        {
                            button.BorderBrush = Brushes.DarkViolet;
                            first = false;
                        }
                        Image img = new Image();
                        // The header Id is kept in the button name after the two-character "bt"
                        // prefix, and TouchHeader_Click parses it back.
                        button.Name = "bt" + head.Id.ToString();
                        button.Click += TouchHeader_Click;

                        TextBlock txt = new TextBlock
                        {
                            TextAlignment = TextAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Top,
                            TextWrapping = TextWrapping.Wrap
                        };
                        StackPanel st = new StackPanel
                        {
                            Orientation = Orientation.Vertical
                        };
                        txt.Text = head.Name;
                        var btImage = new BitmapImage();
                        st.Margin = new Thickness(0, 3, 0, -3);
                        // Image data longer than 10 bytes is treated as a picture; anything
                        // shorter gives a text-only button.
                        if (head.Image?.Length > 10)
                        {
                            // With a picture and no configured text colour, the caption under the
                            // picture is white; this changes only txt, because the button's
                            // Foreground was already assigned.
                            if (string.IsNullOrEmpty(head.TextColor))
                                Foreground = Brushes.White;
                            // create stream object
                            using (var ms = new MemoryStream(head.Image.ToArray()))
                            {
                                // OnLoad caching decodes the whole stream during EndInit, so the
                                // image stays usable after the using block disposes the
                                // MemoryStream; Freeze then makes it read-only.
                                btImage.BeginInit();
                                btImage.StreamSource = ms;
                                btImage.CacheOption = BitmapCacheOption.OnLoad;
                                btImage.EndInit();
                                btImage.Freeze();
                                // A nameless header lets the picture use the full 80-unit height;
                                // otherwise 57 leaves room for the caption.
                                img.MaxHeight = (string.IsNullOrWhiteSpace(head.Name) ? 80 : 57);
                                img.MaxWidth = 100;
                                img.Source = btImage;
                            }
                            txt.Foreground = Foreground;
                            st.Children.Add(img);
                            if (!string.IsNullOrWhiteSpace(head.Name))
                            {
                                st.Children.Add(txt);

                            }
                            button.Content = st;
                        }
                        else
                        {
                            txt.VerticalAlignment = VerticalAlignment.Center;
                            button.VerticalContentAlignment = VerticalAlignment.Center;
                            button.Content = txt;
                        }
                        ListBoxSections.Children.Add(button);
                    }
                    // The first visible scale header, or 0 when there is none, which
                    // DrawTouchLines ignores.
                    await DrawTouchLines(headers.FirstOrDefault(x => x.Show && x.IsScaleView)?.Id ?? 0);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and then shown in a modal message box.
                Helper.GlobalInfo.WriteLog("DrawTouchHeaders", "SaleScaleItemView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error).ShowDialog();
            }

        }
        /// <summary>
        /// Moves the highlight to the clicked header and redraws the item grid for it. A button
        /// named "bt12" gives Substring(2, 2) = "12", so header 12 is drawn.
        /// </summary>
        private async void TouchHeader_Click(object sender, RoutedEventArgs e)
        {
            foreach (Button bt in ListBoxSections.Children)
                bt.BorderBrush = Brushes.Gray;
            Button button = sender as Button;
            button.BorderBrush = Brushes.DarkViolet;
            int id = Helper.TryParse.ReturnIntFromText(button.Name.Substring(2, button.Name.Length - 2));
            await DrawTouchLines(id);
        }


        /// <summary>
        /// Replaces the item buttons with the visible touch lines of header id. Each button is
        /// named "bt" + VareId for TouchItem_Click and shows the name and price on two lines. An id
        /// of 0 returns before the grid is cleared.
        /// </summary>
        private async Task DrawTouchLines(int id)
        {

            try
            {
                if (id == 0)
                    return;
                ListBoxItems.Children.Clear();
                List<ItemTouchModel> touchLine = await _getData.TouchLineSearchAsync(id, "");
                Brush Background;
                Brush Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                BrushConverter converter = new BrushConverter();
                foreach (ItemTouchModel line in touchLine.Where(x => x.Show))
                {
                    if (!string.IsNullOrEmpty(line.BackgroundColor))
                        Background = converter.ConvertFromString(line.BackgroundColor) as Brush;
                    else
                        Background = Brushes.Transparent;
                    if (!string.IsNullOrEmpty(line.TextColor))
                        Foreground = converter.ConvertFromString(line.TextColor) as Brush;
                    // Item buttons are square, with their side set by the company's
                    // TouchButtonSize.
                    Button button = new Button
                    {
                        Focusable = false,
                        Height = Helper.GlobalInfo.CompanyInfo.TouchButtonSize,
                        Width = Helper.GlobalInfo.CompanyInfo.TouchButtonSize,
                        Style = (Style)FindResource("BtnTouch"),
                        Padding = new Thickness(1),                        
                        Margin = new Thickness(5, 5, 0, 5),
                    };

                    button.Click += TouchItem_Click;
                    button.Name = "bt" + line.VareId.ToString();
                    button.Background = Background;
                    button.Foreground = Foreground;
                    TextBlock txt = new TextBlock
                    {
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center
                    };
                    StackPanel st = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        Margin = new Thickness(0, 3, 0, 0)
                    };
                    // Same picture test as for headers. gf.GetImageFromDBImage decodes the
                    // picture, which takes the full button size when the line has no name and
                    // three quarters of it otherwise, e.g. 90 for a size of 120.
                    if (line.Image?.Length > 10)
                    {
                        if (string.IsNullOrEmpty(line.TextColor))
                            Foreground = Brushes.White;
                        txt.Text = line.Name + " " + Environment.NewLine + line.Price.ToString();
                        Image img = new Image
                        {
                            MaxHeight = string.IsNullOrWhiteSpace(line.Name) ? Helper.GlobalInfo.CompanyInfo.TouchButtonSize : Helper.GlobalInfo.CompanyInfo.TouchButtonSize * 0.75,
                            MaxWidth = 100,
                            Source = gf.GetImageFromDBImage(line.Image)
                        };
                        st.Children.Add(img);
                        if (!string.IsNullOrWhiteSpace(line.Name))
                        {
                            st.Children.Add(txt);
                        }
                        button.Content = st;
                    }
                    else
                    {
                        txt.Text = line.Name + " " + Environment.NewLine + line.Price.ToString();
                        txt.VerticalAlignment = VerticalAlignment.Center;
                        button.VerticalContentAlignment = VerticalAlignment.Center;
                        button.Content = txt;
                    }
                    ListBoxItems.Children.Add(button);
                }
            }
            catch (Exception ex)
            {
                Helper.GlobalInfo.WriteLog("DrawTouchLines", "SaleScaleItemView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error).ShowDialog();
            }

        }
        /// <summary>
        /// Adds the tapped item. The item id comes from the button name, and a number typed in the
        /// input box becomes the quantity (grams for weighed items).
        /// </summary>
        private async void TouchItem_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            int id = Helper.TryParse.ReturnIntFromText(button.Name.Substring(2, button.Name.Length - 2));
            string itemNumber = tbInput.Text;
            int time = 0;
            if (!string.IsNullOrEmpty(itemNumber))
                time = Helper.TryParse.ReturnIntFromText(itemNumber);


            // The ACS-A scale is read first, so GetItem can use the fresh ItemQuantity when
            // nothing was typed; for other scales this call changes nothing.
            ReadAcsAWeight();
            await GetItem(itemId: id, qty: time);

        }
        /// <summary>
        /// Loads one item and rebuilds SaleItemsList for it: an item line, plus a negative discount
        /// line when an active offer is met, and sets the display properties. A non-null itemId
        /// takes priority over itemNumber. qty means grams for weighed items and pieces for others.
        /// </summary>
        private async Task GetItem(int? itemId = null, string itemNumber = null, int qty = 0)
        {
            // Cleared in place rather than replaced, so the customer display holding the same
            // collection sees the change.
            SaleItemsList.Clear();
            if (itemId != null)
                item = await _getData.ItemByIdAsync(itemId ?? default);
            else
                item = await _getData.ItemByIdentityAsync(itemNumber);

            // Weighed items are priced by the gram. Quantity is zeroed, so only ItemQuantity
            // carries the amount.
            if (item.UnitId == (int)Enums.SupportedUnits.Weight)
            {
                Quantity = 0;
                // With no explicit quantity and a positive scale reading, the reading is used as
                // it stands. Otherwise the given quantity overwrites ItemQuantity, e.g. 1250 gives
                // a Weight of 1.25; a 0 here gives 0.00.
                if (qty == 0 && ItemQuantity > 0) 
                {
                    qty = ItemQuantity;

                }
                else
                {
                    ItemQuantity = qty;
                    Weight = (qty / 1000d).ToString("F2");

                }
            }
            else
            {
                // Counted items default to one piece, and Weight is set to "0".
                if (qty == 0)
                    qty = 1;
                Quantity = qty;
                Weight = "0";
            }
            // Fetched on the first call and reused by later calls.
            if (discountItem == null)
                discountItem = await _getData.ItemByIdentityAsync(101.ToString() ?? "");
            // The display window is searched for only until one is found; once cd is set, later
            // calls reuse it.
            if (cd == null)
            {
                if (Helper.GlobalInfo.CompanyInfo.ShowCustomerDisplay)
                {
                    cd = System.Windows.Application.Current.Windows.OfType<CustomerDisplayView>().FirstOrDefault();
                    if (cd != null)
                        cd.SaleItemsList = SaleItemsList;
                }
            }

            Barcode = item.Stregkode;
            // Factor from the stored per-gram price to a per-kilogram price for weighed items, and
            // 1 for counted items.
            decimal timesValue = item.UnitId == (int)Enums.SupportedUnits.Weight ? 1000 : 1;
            SaleLineModel saleLine = new SaleLineModel(item);
            // Example: a weighed item priced 0.05 per gram with qty 1250 gives Amount 62.5 and
            // ItemPrice 50 per kg; a counted item priced 8 with qty 3 gives Amount 24 and
            // ItemPrice 8.
            Amount = (double)(Helper.TryParse.ReturnDecimalFromText(item.Price) * qty);
            ItemName = item.DescriptionOrModelNo;
            ItemPrice = (double)(Helper.TryParse.ReturnDecimalFromText(item.Price) * timesValue);
            ItemUnitId = item.UnitId;
            ItemNumber = item.ItemNumber;
            UnitName = item.UnitId == (int)Enums.SupportedUnits.Weight ? "kg" : item.UnitName;
            // The item line carries the undiscounted Amount; a discount, if one applies, is added
            // as a separate negative line below.
            SaleItemsList.Add(new SaleLineModel
            {
                Quantity = qty,
                Description = item.DescriptionOrModelNo,
                ItemId = item.Id,
                PriceAsIs = ItemPrice.ToString("F2"),
                TotalPriceAsIs = (decimal)Amount,
                TotalPriceWithTax = (decimal)Amount,
                IsItemIncluded = true
            });
            // An offer applies only when it is active now and the quantity reaches its threshold,
            // which is in grams or pieces like qty.
            if (item.OfferId > 0)
            {
                OfferModel offer = await _getData.OfferByIdAsync(item.OfferId);
                if (offer.IsActiveNow() && qty >= offer.Quantity)
                {
                    // The threshold is divided by timesValue, so a 1000-gram threshold shows as
                    // 1.00.
                    OfferName = ((decimal)offer.Quantity / timesValue).ToString("F2") + " (KG) ";
                    OfferPrice = (double)Helper.TryParse.ReturnDecimalFromText(offer.OfferPrice);

                    var quantityOffers = 0;
                    var remainQuantity = 0;
                    double newPrice = 0;
                    // Weighed: the whole quantity is priced pro rata at the offer rate. For an
                    // offer of 1000 g for 40 and qty 1250, newPrice = 1250 * 40 / 1000 = 50.
                    if (item.UnitId == (int)Enums.SupportedUnits.Weight)
                    {
                        quantityOffers = qty;
                        newPrice = quantityOffers * (OfferPrice / offer.Quantity);
                    }
                    else
                    {
                        // Counted: complete bundles at PriceDecimal plus leftover pieces at the
                        // unit price. For 3 for 20, a unit price of 8 and qty 7: 2 bundles cost 40
                        // and 1 leftover costs 8, so newPrice is 48.
                        quantityOffers = qty / offer.Quantity;
                        remainQuantity = qty % offer.Quantity;
                        newPrice = (double)(quantityOffers * offer.PriceDecimal);
                        newPrice = newPrice + ((double)(remainQuantity / timesValue) * ItemPrice);
                    }


                    // The discount line holds the difference as a negative price, e.g. 62.50 - 50
                    // gives -12.50, and Amount then drops to the offer total.
                    if (quantityOffers > 0)
                    {
                        SaleItemsList.Add(new SaleLineModel
                        {
                            Quantity = 1,
                            Description = discountItem.Modelnr,
                            ItemId = item.Id,
                            PriceAsIs = "-" + (Amount - newPrice).ToString("F2"),
                            TotalPriceAsIs = (decimal)(-1 * (Amount - newPrice)),

                        });

                        Amount = newPrice;
                    }
                }
            }


            // The customer display recomputes its total from the shared list.
            if (cd != null)
                cd.CalculateTotalAmount();
            // The input box is emptied so the next entry starts fresh.
            tbInput.Text = "";


        }

        /// <summary>
        /// Clears the current item, the list and all bound fields, and refreshes the customer
        /// display total. A print right afterwards returns early, unless a scale reading has
        /// arrived since.
        /// </summary>
        private void Reset()
        {
            SaleItemsList.Clear();
            item = new ItemModel();
            if (cd != null)
                cd.CalculateTotalAmount();
            Amount = 0;
            ItemQuantity = 0;
            ItemName = "";
            ItemPrice = 0;
            OfferName = "";
            OfferPrice = 0;
            Barcode = "";
            ItemUnitId = 0;
            Weight = "";
            Quantity = 0;
            tbInput.Text = "";
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Protected Methods
        #endregion

        /// <summary>
        /// Clear button, also reached through Ctrl+D.
        /// </summary>
        private void ButtonCleare_Click(object sender, RoutedEventArgs e)
        {

            Reset();

        }

        /// <summary>
        /// Prints a barcode-and-price label for the current item. The barcode text has the same
        /// "quantity*number" shape that TbInput_KeyDown splits.
        /// </summary>
        private async void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {

            // Takes a fresh ACS-A reading before the checks below.
            ReadAcsAWeight();
            // There is nothing to print when neither a weight nor a piece count is set, e.g. right
            // after Reset.
            if (ItemQuantity < 1 && Quantity < 1)
                return;
            var _barcode = "";
            if (ItemUnitId != (int)Enums.SupportedUnits.Weight)
            {
                // Example: 3 pieces of item 4711 give the barcode "3*4711" and the second line "3
                // x 8" for a unit price of 8.
                _barcode = Quantity.ToString() + "*" + ItemNumber.ToString();
                if (Amount > 0 && Quantity > 0 && ItemPrice > 0)
                    _printServices.PrintBarcodeAndPriceLabel(ItemName + "  " + Amount.ToString("F2"), Quantity.ToString() + " x " + ItemPrice.ToString(), _barcode);
            }
            else
            {
                // Weighed items are repriced with the latest ItemQuantity first, so the amount,
                // weight and offer on the label match the current reading; this reloads the item
                // left by the last GetItem call.
                await GetItem(itemId: item.Id, qty: ItemQuantity);
                // Example: 1250 g of item 4711 gives the barcode "1250*4711".
                _barcode = ItemQuantity.ToString() + "*" + ItemNumber.ToString();

                // Weight is parsed back from its text, so a zero weight skips printing.
                if (Amount > 0 && Helper.TryParse.Return2DecimalFromText(Weight) > 0 && ItemPrice > 0)
                    _printServices.PrintBarcodeAndPriceLabel(ItemName + "  " + Amount.ToString("F2"), Weight + " (kg) x " + ItemPrice.ToString(), _barcode);

            }
        }

        /// <summary>
        /// Keys that arrive while the input box is not focused move the focus there; Enter on an
        /// empty box prints directly, as the box's own handler would. Ctrl+D clears and Ctrl+P
        /// prints whether or not the box has focus.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (!tbInput.IsFocused)
            {
                tbInput.Focus();
                if (e.Key == Key.Return && string.IsNullOrEmpty(tbInput.Text))
                    ButtonPrint_Click(sender, e);
            }
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
               System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.D:
                        ButtonCleare_Click(sender, e);
                        break;
                    case System.Windows.Input.Key.P:
                        ButtonPrint_Click(sender, e);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Kern-TSFB polling. It runs only when this computer's scale is named Kern-TSFB and the
        /// company's scale port starts with "COM". Each call makes a new token source, waits for
        /// the previous loop to end, then runs a loop on a thread-pool thread that owns the port
        /// until it is cancelled.
        /// </summary>
        private async void KernTSFBAuto()
        {
            if (Helper.GlobalInfo.CompanyInfo.Computer.WeightName != "Kern-TSFB")
                return;
            if (!Helper.GlobalInfo.CompanyInfo.SerialPortOfWeifgt.StartsWith("COM"))
                return;
            var cts = new CancellationTokenSource();
            // Stored before any await, so an Unloaded during startup cancels this loop and not an
            // older one.
            _kernCts = cts;
            // An exception that escapes the loop, such as a failure to open the port, is swallowed
            // by the empty catch below; the faulted task stays in _kernTask, and the next call
            // gets past it.
            try
            {
                var previous = _kernTask;
                // WhenAny completes when the previous task finishes and does not rethrow its
                // exception, so a failed earlier loop does not block a new one.
                if (previous != null)
                    await Task.WhenAny(previous);
                await (_kernTask = Task.Run(async () =>
                {
                    // The port name comes from the computer settings; the line runs at 9600 baud,
                    // 8 data bits, no parity and one stop bit.
                    string portName = Helper.GlobalInfo.CompanyInfo.Computer.SerialPortOfWeifgt;
                    int baudRate = 9600;

                    using (SerialPort serialPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One))
                    {
                        // Kern-TSFB usually uses "\r" as newline
                        serialPort.NewLine = "\r";
                        // The using block closes the port when the loop ends or an exception
                        // escapes it.
                        serialPort.ReadTimeout = 3000;
                        serialPort.Open();

                        Console.WriteLine($"Listening on {portName}...");
                       // One-second pause after opening, before the first request.
                       await Task.Delay(1000);
                        // Regex to parse Kern-TSFB format
                        var regex = new Regex(@"^ST,(GS|NT)\s+([+-]?\d+(?:[.,]\d+)?)\s*(\w+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                        // Cancellation is checked once per cycle, so stopping can take one more
                        // request round with its two 100 ms delays.
                        while (!cts.IsCancellationRequested)
                        {
                            // Each cycle sends a request, waits 100 ms, then takes whatever text
                            // has arrived; ReadExisting may return part of a reply or nothing.
                            try
                            {
                                // Send Kern-TSFB stable output request: "S\r"
                                serialPort.Write("S\r");
                                await Task.Delay(100); // Short delay for scale response

                                string response = serialPort.ReadExisting();
                                await Task.Delay(100);

                                // Find weight value using regex for flexible format
                                var match = Regex.Match(response, @"([+-]?\d+(?:[.,]\d+)?)");
                                // Only the first signed number in the reply is used, with either
                                // decimal separator; "ST,GS 1.234 kg" gives "1.234".
                                if (match.Success)
                                {
                                    string number = match.Groups[1].Value.Replace(',', '.');
                                    // The display text uses a comma decimal ("1,234"), while
                                    // ItemQuantity holds grams from the invariant-culture parse
                                    // (1234).
                                    this.Weight = number.Replace('.', ',');
                                    this.ItemQuantity = (int)Math.Round(double.Parse(number, CultureInfo.InvariantCulture) * 1000);
                                  
                                }
                                else
                                {
                                    // Without a number, Weight shows "0" but ItemQuantity keeps
                                    // its last value.
                                    this.Weight = "0";
                                }

                            }
                            catch (Exception ex)
                            {
                                // Read errors are written to the console, and polling continues
                                // with the next cycle.
                                Console.WriteLine("Read error: " + ex.Message);
                            }
                        }
                    }
                }));
            }
                   
            catch (Exception)
            {
            }
        }
        public event Action<float> WeightChanged;

        /// <summary>
        /// One-off ACS-A read through a new ScaleService, with the reading treated as grams.
        /// </summary>
        private void AcsA_Auto()
        {
            if (Helper.GlobalInfo.CompanyInfo.Computer.WeightName != "ACS-A")
                return;
            if (!Helper.GlobalInfo.CompanyInfo.SerialPortOfWeifgt.StartsWith("COM"))
                return;
            var _weight = new ScaleService(Helper.GlobalInfo.CompanyInfo.SerialPortOfWeifgt, Helper.GlobalInfo.CompanyInfo.WeightName);
            var weight = (int)_weight.GetWeight();
            Weight = (weight / 1000).ToString("N2");
            ItemQuantity = weight;

        }

        /// <summary>
        /// One-off ACS-A read, done before adding an item or printing; for another scale name or a
        /// non-COM port it changes nothing. A reading of 1250 sets ItemQuantity to 1250 and Weight
        /// to 1.25, formatted with N2 in the current culture.
        /// </summary>
        private void ReadAcsAWeight()
        {
            try
            {


                if (Helper.GlobalInfo.CompanyInfo.Computer.WeightName != "ACS-A")
                    return;
                if (!Helper.GlobalInfo.CompanyInfo.SerialPortOfWeifgt.StartsWith("COM"))
                    return;
                // A new ScaleService is made for each read; this local shadows the _weight field.
                var _weight = new ScaleService(Helper.GlobalInfo.CompanyInfo.SerialPortOfWeifgt, Helper.GlobalInfo.CompanyInfo.WeightName);
                var weight = (int)_weight.GetWeight();
                Weight = (weight / (decimal)1000).ToString("N2");
                ItemQuantity = weight;
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, and the previous weight stays in place.
                Console.WriteLine("Serial read error: " + ex.Message);
            }
        }
        /// <summary>
        /// Keypad buttons pass their key through CommandParameter.
        /// </summary>
        private async void BtNumber_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.CommandParameter != null)
            {
                string commandValue = button.CommandParameter.ToString();
                await BtNumberClickLogic(commandValue);
            }
        }

        /// <summary>
        /// Keypad input: digits are inserted at the caret, "*" is appended at the end and "C" or
        /// "c" clears the box.
        /// </summary>
        private async Task BtNumberClickLogic(string commandValue)
        {
            try
            {
                tbInput.Focus();
                var textBox = tbInput as TextBox;
                var caretIndex = 0;
                if (textBox != null)
                    caretIndex = textBox.SelectionStart;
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
                        if (textBox != null)
                        {
                            var currentDot = 0;
                            var newDot = 0;
                            if (textBox.Text.Contains("."))
                                currentDot = textBox.Text.Split('.').Count() - 1;
                            else currentDot = 0;
                            // Example: text "12" with the caret at 1 and key 5 gives "152" with
                            // the caret after the 5; the dot counts cancel out because a digit
                            // adds no dot.
                            textBox.Text = textBox.Text.Insert(caretIndex, commandValue);
                            newDot = textBox.Text.Split('.').Count() - 1 - currentDot;
                            textBox.Select(caretIndex + newDot + 1, 0);
                        }
                        else
                            tbInput.Text += commandValue;
                        break;
                    case "*":
                        // Appended at the end whatever the caret position, giving the qty*identity
                        // form.
                        tbInput.Text += "*";
                        break;
                    case "C":
                    case "c":
                        textBox.Text = "";
                        break;
                }
                // When the box has focus, the caret moves to the end of the text, replacing any
                // placement made above.
                if (tbInput.IsFocused)
                {
                    if (tbInput?.Text.Length > 0)
                        tbInput.Select(tbInput.Text.Length, 0);
                }
            }
            catch (Exception ex)
            {
                Helper.GlobalInfo.WriteLog("BtNumber_Click", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error).ShowDialog();
            }

        }
    }
}
