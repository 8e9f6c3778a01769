/*
 * Drives a WPF price-sign screen. The operator types or scans into the search box and picks an
 * item, and the control fills an ItemLabelModel, the two price label controls, barcode images, an
 * ingredients HTML page and nutrition values. Text that does not start with a digit starts a
 * versioned suggestion search. Return or a list pick calls GetItemDataToSign, which may auto-print
 * the layout whose checkbox is ticked on the visible card. Printing uses WPF PrintDialog visuals,
 * a Brother LabelPrinter or ZPL strings sent with RawPrinter. LoadDataAsync must run first,
 * because later item loads update the nutrition rows it fills.
 */
using BarcodeLib;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.Barcode;
using Pos_dk.Services.Print;
using Pos_dk.Services.Print.BrotherLabelPrinter;
using Pos_dk.Services.Print.Zebra;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Pos_dk.View.Item.Label
{
    /// <summary>
    /// Interaction logic for PriceSign.xaml
    /// </summary>
    public partial class PriceSign : UserControl, INotifyPropertyChanged
    {
        #region Fields

        private GetData _getData;
        private UpdateData _updateData;
        private LabelPrinter _labelPrinter = new();
        /// <summary>
        /// Updated by a handler registered in the constructor. It holds the newly focused element
        /// as a TextBox, or null when focus moves to anything else; the on-screen keypad falls back
        /// to it.
        /// </summary>
        TextBox _lastFocusedTextBox;
        /// <summary>
        /// Together with _isLoading, this makes the Loaded handler run LoadDataAsync once, even
        /// though Loaded can fire again when the control is re-added to the visual tree.
        /// </summary>
        private bool _dataLoaded;
        private bool _isLoading;
        /// <summary>
        /// Language texts for the VareOpretning screen, filled by LoadDataAsync.
        /// </summary>
        private Dictionary<string, string> messageName = new();
        private string searchText = String.Empty;
        /// <summary>
        /// Incremented by every ItemSearch call and by each successful item load. A search whose
        /// captured number no longer matches drops its results, so a slow reply cannot overwrite
        /// newer suggestions or reopen the list after a load.
        /// </summary>
        private int _searchVersion;
        private Barcode barcodeAPI;
        private ItemLabelModel item;
        private ObservableCollection<NutritionalFactModel> nutritionalFacts;
        private Visibility listVisibility = Visibility.Collapsed;
        private string selectedItem = String.Empty;
        /// <summary>
        /// Suggestion strings of the form identity|text, split apart by GetSelectedRow.
        /// </summary>
        private ObservableCollection<string> items = new ObservableCollection<string>();
        private string companyName;
        private string currency;
        private ImageSource barcodeSource;
        /// <summary>
        /// Allergen names whose occurrence inside an ingredient word makes that word bold; the
        /// whitelist below holds exact words exempt from that. Both are reloaded on every item
        /// load.
        /// </summary>
        private ObservableCollection<AllergyProductModel> Allergi_words = new ObservableCollection<AllergyProductModel>();
        private ObservableCollection<AllergyProductModel> Whitelist_words = new ObservableCollection<AllergyProductModel>();
        private int quantity1 = 1;
        private string myHtml = String.Empty;
        private int labelHeight;
        private int labelWidth;
        private int labelMarginX;
        private int labelMarginY;
        private float labelMinFontSize;
        private float labelMaxFontSize;
        /// <summary>
        /// Last checkbox ticked among Printer1 to Printer11. It stays set after being unticked, so
        /// every use also tests IsChecked and whether it sits on the visible card.
        /// </summary>
        private CheckBox _selectedCheckBox;
        private ObservableCollection<AllergyProductModel> allergyProducts;
        /// <summary>
        /// The eight selectable label cards in selector order. Index i of cbLabelSelector shows
        /// _labelCards[i], and the card's Name is what gets stored as the company's default label.
        /// </summary>
        private MaterialDesignThemes.Wpf.Card[] _labelCards;

        /// <summary>
        /// Win32 call that changes the Windows default printer; PrintByGridName uses it so the
        /// PrintDialog it creates afterwards targets the small printer.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Offer of the current item, reset on each load and passed to both price label controls.
        /// It stays an empty new OfferModel when the item has no offer.
        /// </summary>
        private OfferModel off = new OfferModel();
        public PriceSign()
        {
            InitializeComponent();

            // Cache Card-elements einmalig (einheitliche Quelle)
            _labelCards = new[] { Card1, Card2, Card3, Card4, Card5, Card6, Card7, Card8 };

            // SelectedIndex nach CompanyInfo.DefaultLabel (z.B. "Card3" -> Index 2)
            int idx = Array.FindIndex(_labelCards, c => c.Name == (GlobalInfo.CompanyInfo?.DefaultLabel ?? ""));
            // A missing DefaultLabel, or one matching no card name, gives -1 and falls back to the
            // first card. Setting SelectedIndex raises SelectionChanged, which also runs
            // ShowSelectedLabelCard.
            cbLabelSelector.SelectedIndex = idx >= 0 ? idx : 0;

            // Initial sichtbar machen
            ShowSelectedLabelCard();


            // Registered with handledEventsToo set to true, so focus changes are seen even when a
            // child marks the event handled.
            AddHandler(GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((s, e) => {
                _lastFocusedTextBox = e.NewFocus as TextBox;   // nur TextBoxes merken
            }), true);

            _getData = new GetData();
            _updateData = new UpdateData();
            item = new ItemLabelModel();
            nutritionalFacts = new ObservableCollection<NutritionalFactModel>();
            // There are two separate Loaded handlers. This one only puts the caret in the search
            // box, and the next one does the one-time data load.
            Loaded += (_, _) => tbSearch.Focus();
            this.Loaded += async (_, _) =>
            {
                // If LoadDataAsync throws, _dataLoaded stays false and finally clears _isLoading,
                // so the next Loaded event tries again.
                if (_dataLoaded || _isLoading) return;
                _isLoading = true;

                try
                {
                    await LoadDataAsync();
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };


            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
            if (GlobalInfo.CountryLanguage.ContainsKey("Currency"))
            {
                // Currency keeps its previous value when the language table lacks the key.
                Currency = GlobalInfo.CountryLanguage["Currency"];
            }
            CompanyName = GlobalInfo.CompanyInfo.Navn;

            // Seeds MyHtml with an empty font-fitting page, so the ingredients view has a document
            // before any item is loaded.
            Drow_ingredienser_TextHtml("");


        }
        #endregion Constructors

        #region Properties

        public ItemLabelModel Item
        {
            get => item;
            set
            {
                if (item != value)
                {
                    item = value;
                    RaisePropertyChanged("Item");
                }
            }
        }
        public ObservableCollection<NutritionalFactModel> NutritionalFacts
        {
            get => nutritionalFacts;
            set
            {
                nutritionalFacts = value;
                RaisePropertyChanged("NutritionalFacts");
            }
        }

       
        public string SearchText
        {
            get => searchText;
            set
            {
                // Every assignment, including the empty string set after a failed lookup, resets
                // the ingredients HTML. It also clears the loaded item, both price label controls
                // and the nutrition values.
                searchText = value ?? String.Empty;
                Drow_ingredienser_TextHtml("");
                RaisePropertyChanged("SearchText");
                // Text starting with a digit is treated as an item number or barcode and queries
                // no suggestions; it is looked up only when Return reaches tbSearch_KeyDown.
                // ItemSearch is started without awaiting and runs up to its first await before
                // Item is replaced below, so it still tests the previous item's Id.
                if ((searchText.Length == 0) || ((searchText?.Length > 0) && !char.IsDigit(searchText[0])))
                {
                    ItemSearch(searchText);
                }
                this.Item = new();
                PriceLabel.ClearItem();
                PriceLabelWithOffer.ClearItem();
                // Called with 0, it only zeroes all values and awaits nothing.
                GetItemNutritionalFacts(0);
            }
        }

        public Visibility ListVisibility
        {
            get => listVisibility;
            set
            {
                listVisibility = value;
                RaisePropertyChanged("ListVisibility");
            }
        }

        public string SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        public ObservableCollection<string> Items
        {
            get => items;
            set
            {
                items = value;
                RaisePropertyChanged("Items");
            }
        }

        public string CompanyName
        {
            get => companyName;
            set
            {
                companyName = value;
                RaisePropertyChanged("CompanyName");
            }
        } 
        
        public string Currency
        {
            get => currency;
            set
            {
                currency = value;
                RaisePropertyChanged("Currency");
            }
        }


        public ImageSource BarcodeSource
        {
            get => barcodeSource;
            set
            {
                barcodeSource = value;
                RaisePropertyChanged("BarcodeSource");
            }
        }

        public int Quantity1
        {
            get => quantity1;
            set
            {
                quantity1 = value;
                RaisePropertyChanged("Quantity1");
            }
        }

        public string MyHtml
        {
            // Never returns null, so the HTML host always gets a string.
            get => myHtml ?? "";
            set
            {
                myHtml = value;
                RaisePropertyChanged("MyHtml");
            }
        }

        /// <summary>
        /// Looks up an item by identity text (item number or barcode), fills Item and both price
        /// label controls, and prints right away when a print checkbox on the visible card is
        /// ticked. An unknown identity clears the search box through the SearchText setter instead.
        /// </summary>
        private async Task GetItemDataToSign(string itemNo)
        {
            try
            {
                Item = new();
                off = new();

                ItemModel item = await _getData.ItemByIdentityAsync(itemNo);
                // An Id of 0 is the not-found case.
                if (item.Id > 0)
                {
                    if (item.OfferId > 0)
                        off = await _getData.OfferByIdAsync(item.OfferId);

                    // The allergen and whitelist lists are reloaded here, so label printing sees
                    // edits made since the screen loaded.
                    Whitelist_words.Clear();
                    Whitelist_words.AddRange(await _getData.AllergyProductWhitelistAsync());
                    Allergi_words.Clear();
                    Allergi_words.AddRange(await _getData.AllergyProductsAsync());

                    // The GridToPrint1 and GridToPrint12 checkboxes are not printed by the switch
                    // below. They only tell the two price label controls to prepare their larger
                    // variant.
                    bool forLargeLabel = _selectedCheckBox != null && _selectedCheckBox.IsChecked == true && IsCheckBoxOnVisibleLabel(_selectedCheckBox) && _selectedCheckBox.CommandParameter.ToString() == "GridToPrint1";
                    bool forBigPriceLabel = _selectedCheckBox != null && _selectedCheckBox.IsChecked == true && IsCheckBoxOnVisibleLabel(_selectedCheckBox) && _selectedCheckBox.CommandParameter.ToString() == "GridToPrint12";
                    PriceLabel.AddItem(item, off, forLargeLabel);
                    PriceLabelWithOffer.AddItem(item, off, forBigPriceLabel);

                    Item.Id = item.Id;
                    Item.Stregkode = item.Stregkode;
                    Item.ItemNumber = (item.ItemNumber).ToString() ?? "";
                    Item.Modelnr = item.Modelnr;
                    Item.Beskrivelse = item.DescriptionOrModelNo;
                    // Builds the Code 39 image from the Stregkode just copied. The weight branch
                    // below later replaces Stregkode with the scanned text, which only
                    // UpdateBarcode at the end reflects.
                    DrowBarecode();
                    decimal Price = 0;
                    if (item.UnitId == (int)Enums.SupportedUnits.Weight)//KG
                    {
                        // Here the price is multiplied by the item's Weight, Unit is left blank,
                        // and the scanned text becomes the barcode shown.
                        if (item.BarcodeTypeId > 1 && (item.Weight is int w && w > 0))//price is per 100 gram
                        {
                            Item.Unit = "";
                            Price = (item.Price.ReturnDecimalFromText()) * (decimal)(item.Weight!);
                            Item.Stregkode = itemNo;
                        }
                        else
                        {
                            // Otherwise the stored price is scaled by 1000 to a per-kilogram
                            // price, so a parsed price of 0.025 shows as 25.00 Kg.
                            Item.Unit = "Kg.";
                            Price = (item.Price ?? "").ReturnDecimalFromText() * 1000;
                        }
                    }
                    else
                    {
                        Item.Unit = item.UnitName;
                        Price = (item.Price ?? "").ReturnDecimalFromText();
                    }

                    // When both Weight and VolumeLiter are set, the volume assignment runs last
                    // and wins.
                    if (item.Weight > 0)
                    {
                        Item.UnitValue = item.Weight + "g";
                    }
                    if (item.VolumeLiter.Return2DecimalFromText() > 0)
                    {
                        Item.UnitValue = item.VolumeLiter + "L";
                    }

                    // Invariant formatting guarantees a '.' separator and exactly two decimals
                    // after rounding. Example: 12.5 gives "12.50" with the dot at index 2, so
                    // Price is "12" and PriceDecimal is "50".
                    int decimalDotIndex = Price.ToString("0.00", CultureInfo.InvariantCulture).IndexOf(".");
                    Item.Price = Price.ToString("0.00", CultureInfo.InvariantCulture).Substring(0, decimalDotIndex);
                    Item.PriceDecimal = Price.ToString("0.00", CultureInfo.InvariantCulture).Substring(decimalDotIndex + 1, 2);

                    Item.Ingredienser = item.Ingredients;
                    Item.QuantityLarge = 1;
                    Item.QuantitySmall = 1;
                    Item.QuantityTable = 1;
                    Item.QuantityPriceLabel = 1;
                    // The offer is fetched again here and shown only when it exists and
                    // IsActiveNow is true. The label controls received off, which was fetched
                    // above without that check.
                    if (item.OfferId > 0)
                    {

                        OfferModel offte = await _getData.OfferByIdAsync(item.OfferId);
                        if (offte.Id > 0 && offte.IsActiveNow())
                        {
                            // OfferPrice is formatted with the current culture, so the separator
                            // may be ',' or '.'; with neither, the index is the text length.
                            // Examples: "7,5" pads to "7,50" giving 7 and 50; "15" pads to "15000"
                            // giving 15 and 00, the pad character at index 2 being skipped like a
                            // separator; "12,345" gives 12 and 34.
                            string offerPriceText = offte.OfferPrice.ToString();
                            decimalDotIndex = offerPriceText.IndexOf(",");
                            if (decimalDotIndex < 0)
                            {
                                decimalDotIndex = offerPriceText.IndexOf(".");
                            }
                            if (decimalDotIndex < 0)
                            {
                                decimalDotIndex = offerPriceText.Length;
                            }
                            offerPriceText = offerPriceText.PadRight(decimalDotIndex + 3, '0');
                            Item.OfferQuantity = offte.Quantity;
                            Item.OfferPrice = offerPriceText.Substring(0, decimalDotIndex);
                            Item.OfferPriceDecimal = offerPriceText.Substring(decimalDotIndex + 1, 2);
                            offerCiewBox.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            offerCiewBox.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        offerCiewBox.Visibility = Visibility.Collapsed;
                    }

                    Drow_ingredienser_TextHtml(item.Ingredients);

                    // Awaited so nutrition values are in place before any auto-print of the table
                    // layouts below.
                    await GetItemNutritionalFacts(item.Id);
                    tbSearch.Focus();
                    tbSearch.SelectAll();

                    // Bumping the version discards any suggestion search still in flight, such as
                    // the one started when a list pick set SearchText.
                    _searchVersion++;
                    ListVisibility = Visibility.Collapsed;
                    Items.Clear();
                }
                else
                {
                    // Goes through the property setter, which clears Item, the label controls and
                    // the nutrition values.
                    SearchText = "";
                    tbSearch.Focus();
                }
                // Runs for found and unknown items alike; an empty Stregkode clears BarcodeSource.
                UpdateBarcode(Item.Stregkode);
                // The layout is chosen by the ticked checkbox's CommandParameter, which is the
                // same element name the manual print buttons pass.
                if (_selectedCheckBox != null && _selectedCheckBox.IsChecked == true && IsCheckBoxOnVisibleLabel(_selectedCheckBox))
                {
                    switch (_selectedCheckBox.CommandParameter.ToString())
                    {
                        case "GridToPrint2":
                        case "GridToPrint3":
                        case "GridToPrint4":
                        case "GridToPrint5":
                        case "GridToPrint6":
                        case "GridToPrint7":
                            {
                                // Grids 2 to 7 are WPF visuals of this control, printed on the
                                // small printer.
                                PrintByGridName(_selectedCheckBox.CommandParameter.ToString());
                            }
                            break;
                        case "GridToPrint8":
                            {
                                // These handlers are called with null sender and arguments; none
                                // of the four reads them.
                                PrintIngredientsSmall_Click(null, null);
                            }
                            break;
                        case "GridToPrint9":
                            {
                                PrintLabelTable_Click(null, null);
                            }
                            break;
                        case "GridToPrint10":
                            {
                                PrintIngredientsAndTable_Click(null, null);
                            }
                            break;
                        case "GridToPrint11":
                            {
                                PrintPriceAndBarocde_Click(null, null);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        // mm → px (WPF 96 DPI)
        private void SizeToPhysical(Image img, BitmapSource src)
        {
            // Converts the bitmap's pixel size at its own DPI into WPF units of 1/96 inch.
            // Example: 300 pixels at 192 DPI becomes 150 units, and at 96 DPI it stays 300.
            img.Width = src.PixelWidth * 96.0 / src.DpiX;
            img.Height = src.PixelHeight * 96.0 / src.DpiY;
        }

        private void PrintSign_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button != null)
            {
                // CommandParameter holds the x:Name of the element to print.
                PrintByGridName(button.CommandParameter.ToString());
            }
        }

        /// <summary>
        /// Prints a named element of this control on the small printer through a PrintDialog that
        /// is never shown. Blank names are ignored.
        /// </summary>
        private void PrintByGridName(string gridName)
        {
            if (String.IsNullOrWhiteSpace(gridName))
            {
                return;
            }

            // Force render before printing
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);

            // The barcode image is sized from its bitmap through SizeToPhysical before layout is
            // forced below.
            if (BarcodeImage != null && BarcodeSource is BitmapSource bmp)
            {
                SizeToPhysical(BarcodeImage, bmp);
            }

            // A new PrinterSettings reports the current default printer. The default is switched
            // only when it differs, and before the PrintDialog below is created, so that dialog
            // uses the small printer.
            PrinterSettings settings = new PrinterSettings();
            if (settings.PrinterName != GlobalInfo.CompanyInfo.PrinterNameSmall)
            {
                SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameSmall);

            }

            PrintDialog p = new PrintDialog();

            Visual contents = this.FindName(gridName) as Visual;
            var content = contents as FrameworkElement;
            // The configured thermal margin shifts the content right inside the printed area.
            content.Margin = new Thickness(GlobalInfo.CompanyInfo.Computer.ThermalPrinterMarginX, 0, 0, 0);
            var size = p.PrintableAreaWidth;
            var height = p.PrintableAreaHeight;
            height = 30;
            content.Measure(new Size(size, height));
            content.Arrange(new Rect(new Point(0, 0), new Size(100, 20)));
            content.UpdateLayout();
            // PrintVisual renders the element as just measured and arranged with these fixed
            // sizes.
            p.PrintVisual(content, "Custom Size Print");
            // Focus returns to the search box with its text selected, so the next scan replaces
            // it.
            tbSearch.Focus();
            tbSearch.SelectAll();
        }

        /// <summary>
        /// Prints an element on a page exactly the label's size after the user confirms the dialog.
        /// Sizes are WPF units of 1/96 inch, the unit PageMediaSize takes. The element becomes a
        /// child of a new Grid, so it must not already have a parent, as WPF allows only one.
        /// </summary>
        public void PrintLabel2(FrameworkElement labelElement, double labelWidthPx, double labelHeightPx)
        {


            PrintDialog pd = new PrintDialog();

            if (pd.ShowDialog() == true)
            {
                pd.PrintTicket.PageBorderless = PageBorderless.Borderless;
                pd.PrintTicket.PageOrientation = PageOrientation.Portrait;
                pd.PrintTicket.PageMediaSize = new PageMediaSize(labelWidthPx, labelHeightPx);

                // Just den Label auf die Seite ausdehnen
                Grid printGrid = new Grid()
                {
                    Width = labelWidthPx,
                    Height = labelHeightPx,
                    Margin = new Thickness(0) // KEIN extra Rand!
                };

                labelElement.Margin = new Thickness(0); // KEIN versatz im UserControl!
                labelElement.VerticalAlignment = VerticalAlignment.Top;
                labelElement.HorizontalAlignment = HorizontalAlignment.Left;
                printGrid.Children.Add(labelElement);

                printGrid.Measure(new Size(labelWidthPx, labelHeightPx));
                printGrid.Arrange(new Rect(0, 0, labelWidthPx, labelHeightPx));
                printGrid.UpdateLayout();

                pd.PrintVisual(printGrid, "Price label");
            }
        }


        /// <summary>
        /// Prints on a page taller by shiftUpMm and draws the element through a VisualBrush moved
        /// up by that amount, so its top falls off the page. Example: 29 mm and 3 mm give about
        /// 109.6 + 11.3 = 120.9 units of page height.
        /// </summary>
        public void PrintLabelShiftedUp(FrameworkElement element, double heightMm, double shiftUpMm)
        {
            PrintDialog printDialog = new PrintDialog();
            double pageWidth = printDialog.PrintableAreaWidth;
            double pdfHeight = MmToPx(heightMm);
            double shiftUpPx = MmToPx(shiftUpMm);
            double expandedPageHeight = pdfHeight + shiftUpPx;

            printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
            printDialog.PrintTicket.PageBorderless = PageBorderless.Borderless;
            printDialog.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(pageWidth, expandedPageHeight);

            // Render the element with a vertical shift
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // Uniform stretch scales the element to fit the target rectangle while keeping its
                // aspect ratio, so the result depends on page width as well as on the shift.
                VisualBrush brush = new VisualBrush(element)
                {
                    Stretch = Stretch.Uniform
                };

                // Move element up by shiftUpPx
                Rect rect = new Rect(new System.Windows.Point(0, -shiftUpPx), new System.Windows.Size(pageWidth, expandedPageHeight + shiftUpPx));
                dc.DrawRectangle(brush, null, rect);
            }

            printDialog.PrintVisual(drawingVisual, $"Label {heightMm}mm");
        }


        /// <summary>
        /// There are 25.4 mm per inch and 96 WPF units per inch, so 62 mm becomes about 234.3
        /// units.
        /// </summary>
        private double MmToPx(double mm)
        {
            return (mm / 25.4) * 96.0;
        }

        /// <summary>
        /// Prints an element, placed top-left and unscaled, on a page as wide as the printable area
        /// and heightMm tall. As in PrintLabel2, the element gets a new Grid as parent, so it must
        /// be detached first.
        /// </summary>
        public void PrintLabelFixedHeight(FrameworkElement element, double heightMm)
        {

            PrintDialog printDialog = new PrintDialog();

            // printer width in WPF pixels (DIPs) - typically printableAreaWidth is provided in WPF units
            double pageWidth = printDialog.PrintableAreaWidth;

            // convert desired height from mm to WPF px (CSS px assumed 96 DPI)
            double pageHeight = MmToPx(heightMm);

            // configure the ticket to that exact media size
            printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
            printDialog.PrintTicket.PageBorderless = PageBorderless.Borderless;
            printDialog.PrintTicket.PageMediaSize = new PageMediaSize(pageWidth, pageHeight);

            // Wrap the element in a page-sized grid (no scaling, top-left aligned)
            Grid page = new Grid
            {
                Width = pageWidth,
                Height = pageHeight,
                Margin = new Thickness(0)
            };

            element.Margin = new Thickness(0);
            element.HorizontalAlignment = HorizontalAlignment.Left;
            element.VerticalAlignment = VerticalAlignment.Top;

            page.Children.Add(element);

            // Measure/arrange the page so UIElement can render correctly
            page.Measure(new Size(pageWidth, pageHeight));
            page.Arrange(new Rect(0, 0, pageWidth, pageHeight));
            page.UpdateLayout();

            // Finally, print visual
            printDialog.PrintVisual(page, $"Label {heightMm}mm");
        }

        /// <summary>
        /// Scales an element to heightMm and prints it. Its size, alignment and transform are
        /// restored in finally even if printing throws. Returns without printing when the printer
        /// reports no imageable area.
        /// </summary>
        public void PrintLabelElement(FrameworkElement element, double heightMm)
        {
            PrintDialog pd = new PrintDialog();

            if (pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket).PageImageableArea == null)
                return;

            // Desired label height in WPF pixels
            double labelHeightPx = MmToPx(heightMm);
            double labelWidthPx = pd.PrintableAreaWidth;

            // Store original layout settings
            Transform originalTransform = element.LayoutTransform;
            double originalWidth = element.Width;
            double originalHeight = element.Height;
            HorizontalAlignment originalHAlign = element.HorizontalAlignment;
            VerticalAlignment originalVAlign = element.VerticalAlignment;

            try
            {
                // Fully unbind layout restrictions
                element.Width = double.NaN;
                element.Height = double.NaN;
                element.HorizontalAlignment = HorizontalAlignment.Left;
                element.VerticalAlignment = VerticalAlignment.Top;

                // Measuring with unlimited space gives the element its natural size, which the
                // scale below is computed from.
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));
                element.UpdateLayout();

                // Compute required scale
                double scale = labelHeightPx / element.ActualHeight;

                // The height-based scale is reduced when it would make the element wider than the
                // printable width. Example: a 29 mm label (109.6 units) and an element 219 tall
                // give 0.5. If the element is 600 wide, 300 exceeds 234, so the scale becomes 234
                // / 600 = 0.39.
                if (element.ActualWidth * scale > labelWidthPx)
                    scale = labelWidthPx / element.ActualWidth;

                // LayoutTransform, unlike RenderTransform, takes part in layout, so after
                // UpdateLayout the printed size is the scaled one.
                element.LayoutTransform = new ScaleTransform(scale, scale);
                element.UpdateLayout();


                pd.PrintVisual(element, $"Label {heightMm}mm");
            }
            finally
            {
                // Restore original layout
                element.LayoutTransform = originalTransform;
                element.Width = originalWidth;
                element.Height = originalHeight;
                element.HorizontalAlignment = originalHAlign;
                element.VerticalAlignment = originalVAlign;
            }
        }


        /// <summary>
        /// Prints an element scaled to fit the printer's imageable area, keeping its aspect ratio,
        /// or at 1:1 when no area is reported. It uses the element's existing ActualWidth and
        /// ActualHeight, so the element must already have been laid out.
        /// </summary>
        public void PrintLabel(FrameworkElement labelRoot)
        {
            PrintDialog pd = new PrintDialog();

            PrintCapabilities capabilities = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket);
            var printableArea = capabilities.PageImageableArea;

            if (printableArea == null)
            {
                // fallback: print at 1:1
                pd.PrintVisual(labelRoot, "Label");
                return;
            }

            // Auto-shrink the label if larger than printer area
            double scaleX = printableArea.ExtentWidth / labelRoot.ActualWidth;
            double scaleY = printableArea.ExtentHeight / labelRoot.ActualHeight;
            // The smaller ratio wins, and it can exceed 1, so a small label is enlarged. Example:
            // an area of 200 x 100 and a label of 400 x 100 give 0.5 and 1, so the scale is 0.5.
            double scale = Math.Min(scaleX, scaleY);

            Transform originalTransform = labelRoot.LayoutTransform;

            try
            {
                labelRoot.LayoutTransform = new ScaleTransform(scale, scale);

                Size printable = new Size(printableArea.ExtentWidth, printableArea.ExtentHeight);
                labelRoot.Measure(printable);
                labelRoot.Arrange(new Rect(new Point(0, 0), printable));
                labelRoot.UpdateLayout();

                pd.PrintVisual(labelRoot, "Price label");
            }
            finally
            {
                // Only the transform is restored; the arranged size from the Arrange call above
                // remains.
                labelRoot.LayoutTransform = originalTransform;
            }
        }



        /// <summary>
        /// Prints an element on the small printer, found by exact name or else by the first queue
        /// whose name contains the configured text, both case-insensitive. The queue stays null
        /// when no name is configured or nothing matches. The drawing is moved left by the thermal
        /// margin and up 10 units, the opposite horizontal direction to Button_Click.
        /// </summary>
        public void PrintTest(FrameworkElement element)
        {
            PrintQueue queue = null;
            using LocalPrintServer server = new LocalPrintServer();
            using PrintQueueCollection queues = server.GetPrintQueues();
            if (!String.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.PrinterNameSmall))
            {
                queue = queues.FirstOrDefault(
                    q => string.Equals(q.FullName, GlobalInfo.CompanyInfo.PrinterNameSmall, StringComparison.OrdinalIgnoreCase)) ??
                        queues.FirstOrDefault(
                        q => q.FullName.IndexOf(GlobalInfo.CompanyInfo.PrinterNameSmall, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            var pd = new PrintDialog { PrintQueue = queue };

            // Measuring with unlimited space and arranging at the desired size gives the element
            // real ActualWidth and ActualHeight, which size the brush rectangle below.
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), element.DesiredSize));
            element.UpdateLayout();

            pd.PrintQueue?.GetPrintCapabilities(pd.PrintTicket);

            double shiftRight = GlobalInfo.CompanyInfo.Computer.ThermalPrinterMarginX;
            double shiftUp = 10;  // px upward (top margin)

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // Negative offsets move the drawing left and up, so content beyond the left and
                // top edges is cut off.
                dc.PushTransform(new TranslateTransform(-shiftRight, -shiftUp));

                // Stretch None with top-left alignment keeps the element at 1:1, so the
                // translation alone controls placement.
                var vb = new VisualBrush(element)
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top
                };

                dc.DrawRectangle(vb, null, new System.Windows.Rect(new System.Windows.Point(0, 0), new System.Windows.Size(element.ActualWidth, element.ActualHeight)));
                dc.Pop();
            }


            pd.PrintVisual(dv, "Label (shifted)");
            // Every queue from the collection is disposed after printing, including the one handed
            // to the dialog.
            foreach (PrintQueue q in queues) q.Dispose();
        }

        /// <summary>
        /// LabelHeight and the following settings are editable copies of the computer's label
        /// settings. LoadDataAsync fills them, and only btnSave_Click writes them back. The print
        /// routines read GlobalInfo directly, so unsaved edits do not affect printing.
        /// </summary>
        public int LabelHeight
        {
            get => labelHeight;
            set
            {
                labelHeight = value;
                RaisePropertyChanged("LabelHeight");
            }
        }

        public int LabelWidth
        {
            get => labelWidth;
            set
            {
                labelWidth = value;
                RaisePropertyChanged("LabelWidth");
            }
        }

        public int LabelMarginX
        {
            get => labelMarginX;
            set
            {
                labelMarginX = value;
                RaisePropertyChanged("LabelMarginX");
            }
        }

        public int LabelMarginY
        {
            get => labelMarginY;
            set
            {
                labelMarginY = value;
                RaisePropertyChanged("LabelMarginY");
            }
        }


        /// <summary>
        /// btnSave_Click accepts these only when Min is at least 1, Max is at most 24, and Min is
        /// not above Max.
        /// </summary>
        public float LabelMinFontSize
        {
            get => labelMinFontSize;
            set
            {
                labelMinFontSize = value;
                RaisePropertyChanged("LabelMinFontSize");
            }
        }
        public float LabelMaxFontSize
        {
            get => labelMaxFontSize;
            set
            {
                labelMaxFontSize = value;
                RaisePropertyChanged("LabelMaxFontSize");
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Renders Item.Stregkode as a 450 x 40 pixel Code 39 image on a transparent background and
        /// stores it in Item.BarcodeImage. A blank code does nothing, and encoding errors are shown
        /// in a message box.
        /// </summary>
        private void DrowBarecode()
        {
            if (!string.IsNullOrWhiteSpace(this.Item.Stregkode))
            {
                try
                {
                    barcodeAPI = new Barcode();
                    int width = 450;
                    int height = 40;
                    System.Drawing.Color barcodeColor = System.Drawing.Color.Black;
                    System.Drawing.Color background = System.Drawing.Color.Transparent;

                    System.Drawing.Image barcodeImage = barcodeAPI.Encode(TYPE.CODE39, this.Item.Stregkode, barcodeColor, background, width, height);

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        barcodeImage.Save(memStream, ImageFormat.Png);
                        memStream.Position = 0;
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = memStream;
                        // OnLoad reads the whole stream during EndInit, so the using block can
                        // dispose the stream without losing the image.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        Item.BarcodeImage = bitmapImage;
                    }
                }
                catch (Exception ex)
                {
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }
        }


        /// <summary>
        /// Disables the control while it loads language texts, allergen lists, the full nutrition
        /// fact list, installed printers and the saved label settings. IsEnabled is restored in
        /// finally even on failure.
        /// </summary>
        private async Task LoadDataAsync()
        {
            IsEnabled = false;
            try
            {

                messageName = await Helper.Language.GetUserLanguage(this, "VareOpretning", "");
                Allergi_words.Clear();
                Allergi_words.AddRange(await _getData.AllergyProductsAsync());
                Whitelist_words.Clear();
                Whitelist_words.AddRange(await _getData.AllergyProductWhitelistAsync());


                NutritionalFacts.Clear();
                var list = await _getData.NutritionalFactsAsync();
                // Distinct relies on NutritionalFactModel's equality. GetItemNutritionalFacts
                // later fills these rows by Id, so this list must be loaded before any item.
                NutritionalFacts.AddRange(list.Distinct());


                comboBoxLabelPrinter.Items.Clear();

                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    comboBoxLabelPrinter.Items.Add(printer);
                }

                // Selects the saved label printer by name among the installed ones.
                comboBoxLabelPrinter.SelectedItem = GlobalInfo.CompanyInfo.Computer.LabelPrinter;

                LabelHeight = GlobalInfo.CompanyInfo.Computer.LabelHeight;
                LabelWidth = GlobalInfo.CompanyInfo.Computer.LabelWidth;
                LabelMarginX = GlobalInfo.CompanyInfo.Computer.LabelMarginX;
                LabelMarginY = GlobalInfo.CompanyInfo.Computer.LabelMarginY;
                LabelMaxFontSize = GlobalInfo.CompanyInfo.Computer.LabelMaxFontSize;
                LabelMinFontSize = GlobalInfo.CompanyInfo.Computer.LabelMinFontSize;
            }
            finally
            {
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets each NutritionalFacts row to the value stored for the item, matched on
        /// NutritionalFactId, or to 0. All values are zeroed first, so rows the item has no value
        /// for do not keep the previous item's numbers. An itemId of 0 or less only zeroes them.
        /// </summary>
        private async Task GetItemNutritionalFacts(int itemId)
        {
            try
            {
                if (itemId > 0)
                {

                    NutritionalFacts.Update(x => x.Value = 0);
                    var list = await _getData.ItemNutritionalFactsAsync(itemId);
                    foreach (ItemNutritionalFactMode col in list)
                    {
                        NutritionalFacts
                         .Where(x => x.Id == col.NutritionalFactId)
                         .Update(x => x.Value = col.Value);
                    }
                }
                else
                    NutritionalFacts.Update(x => x.Value = 0);
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Fills Items with suggestions for the typed text and shows the list when it has entries.
        /// The version captured before the await is compared afterwards; if another search or an
        /// item load has changed _searchVersion in between, the results are dropped. Nothing is
        /// queried for blank input or while an item is loaded, and the list is cleared either way.
        /// </summary>
        private async Task ItemSearch(string input)
        {
            int version = ++_searchVersion;
            Items.Clear();
            if (!string.IsNullOrWhiteSpace(input) && Item.Id == 0)
            {
                var list = await _getData.ItemsSearchAsync(input);
                if (version != _searchVersion) return;
                foreach (string ke in list)
                {
                    Items.Add((ke));
                }
            }
            if (Item?.Id > 0)
            {
                ListVisibility = Visibility.Collapsed;
            }
            else
            {
                ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down arrow moves focus into the suggestion list and selects its first entry. Presses
            // coming from a ListBoxItem are left alone, so the list's own arrow navigation works.
            if (e.Key == Key.Down && Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
            {
                ResultListbox.Focus();
                ResultListbox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Return on a list entry loads it; Escape hides the list without clearing the text.
        /// </summary>
        private async void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (e.OriginalSource is ListBoxItem && !String.IsNullOrWhiteSpace(SelectedItem))
                {
                    await GetSelectedRow();
                }
            }
            else if (e.Key == Key.Escape)
            {
                ListVisibility = Visibility.Collapsed;
            }
        }

        private async void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks whose original source is a TextBlock, such as an entry's text,
            // load the item.
            if (e.OriginalSource is TextBlock && !string.IsNullOrWhiteSpace(SelectedItem))
            {
                await GetSelectedRow();
            }
        }

        /// <summary>
        /// The text part goes into SearchText first, whose setter resets the screen, and then the
        /// identity is loaded, so the reset cannot wipe the loaded item. Example: "1234 | Apple
        /// juice" shows "Apple juice" and loads "1234". A string without '|' throws on owners[1],
        /// and the empty catch swallows it, so nothing happens.
        /// </summary>
        private async Task GetSelectedRow()
        {
            try
            {
                var del = '|';
                string[] owners = SelectedItem.Split(del);
                SearchText = owners[1]?.Trim();
                await GetItemDataToSign(owners[0]?.Trim());
            }
            catch (Exception) { }
        }

        private async void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return loads whatever is in the box, such as a scanned barcode or an item
                // number.
                await GetItemDataToSign(SearchText);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Builds the ingredients page with bolded allergen words but without the style and
        /// font-fitting script that Drow_ingredienser_TextHtml adds.
        /// </summary>
        private void Drow_ingredienser_TextHtmlOld(string txt)
        {
            if (string.IsNullOrEmpty(txt))
            {
                MyHtml = "<HTML><HEAD><META content=\"text/html; charset=utf-8\" http-equiv=Content-type></HEAD><BODY><P id='p_text'></P></BODY></HTML>";
            }
            else
            {
                MyHtml = "<HTML><HEAD><META content=\"text/html; charset=utf-8\" http-equiv=Content-type></HEAD><BODY><P id='p_text'>" + GetTextWithBoldAlergyWords(txt) + "</P></BODY></HTML>";
            }
        }
        /// <summary>
        /// Wraps the ingredients, with allergen words bolded, in a page whose script picks the
        /// largest font that fits the body. The search halves the range between 4 and 200 px: the
        /// first try is 102, and on overflow max becomes 102, otherwise min does. It stops when max
        /// - min is 1 or less and applies min, the largest size that fitted, or 4. The search
        /// reruns on resize.
        /// </summary>
        private void Drow_ingredienser_TextHtml(string txt)
        {
            string safe = string.IsNullOrEmpty(txt) ? "" : GetTextWithBoldAlergyWords(txt);
            MyHtml = "<HTML><HEAD><META content=\"text/html; charset=utf-8\" http-equiv=Content-type>" +
                     "<style>" +
                     "html, body { margin:0; padding:0; height:100%; width:100%; overflow:hidden; }" +
                     "#p_text { margin:0; font-family:Arial; }" +
                     "</style>" +
                     "<script type=\"text/javascript\">" +
                     "function fitText(){" +
                        "var el=document.getElementById('p_text');" +
                        "if(!el)return;" +
                        "var maxWidth=document.body.clientWidth;" +
                        "var maxHeight=document.body.clientHeight;" +
                        "var min=4,max=200,fontSize=max;" +
                        "while(max-min>1){" +
                            "fontSize=Math.floor((min+max)/2);" +
                            "el.style.fontSize=fontSize+'px';" +
                            "if(el.scrollWidth>maxWidth||el.scrollHeight>maxHeight){max=fontSize;}else{min=fontSize;}" +
                        "}" +
                        "el.style.fontSize=min+'px';" +
                     "}" +
                     "window.onload=fitText;window.onresize=fitText;" +
                     "</script></HEAD><BODY>" +
                     "<P id='p_text'>" + safe + "</P></BODY></HTML>";
        }

        /// <summary>
        /// Prints the ingredients label. A printer name containing "brother" in any case goes to
        /// the Brother path, and any other name goes to ZPL through PrintZebra.
        /// </summary>
        private void PrintIngredientsSmall_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.LabelPrinter))
            {
                var dd = new MessageBoxCustom("To be able to print label, Please select label printer in setting page", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }

            if (GlobalInfo.CompanyInfo.LabelPrinter.ToLower().Contains("brother"))
            {
                PrintBrother();
            }
            else
            {
                PrintZebra();
            }
        }

        /// <summary>
        /// Prints the 62 x 29 ingredients label through LabelPrinter, titled with Beskrivelse, or
        /// with Modelnr when Beskrivelse is blank. It passes the raw ingredients, without the
        /// importer text that GetIngredientsText can add.
        /// </summary>
        private void PrintBrother()
        {

            try
            {
                if (String.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.LabelPrinter))
                {
                    var dd = new MessageBoxCustom("To be able to print label, Please select label printer in setting page", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                // Dispatcher.Invoke runs the block synchronously, and the return on a zero
                // quantity leaves only this block. The progress dialog is open during printing and
                // closed in finally.
                Dispatcher.Invoke(() =>
                {
                    if (Item.QuantitySmall == 0)
                    {
                        var dd = new MessageBoxCustom("Quantity may not be: 0", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return;
                    }
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    try
                    {
                        _labelPrinter.Print62x29(String.IsNullOrWhiteSpace(Item.Beskrivelse) ? Item.Modelnr : Item.Beskrivelse, Item.Ingredienser, Allergi_words.Select(i => i.Name).ToList(), Whitelist_words.Select(i => i.Name).ToList(), Item.QuantitySmall);
                    }
                    finally
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                });
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.ToString(), MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Renders the title and the ingredients with allergen words into a bitmap, converts it to
        /// ZPL once, and sends the same ZPL QuantitySmall times. A quantity of 0 sends nothing.
        /// </summary>
        private void PrintZebra()
        {
            try
            {
                // Labelmål i mm
                double widthMm = GlobalInfo.CompanyInfo.Computer.LabelWidth;

                // Ret tekstbredde (mm) så vi var flush med højre label-kant
                const double RIGHT_TEXT_WIDTH_FIX_MM = 2.0;
                // The text width is the margin setting plus 2 mm, so a LabelMarginX of 50 gives 52
                // mm.
                double DrawableWidth = RIGHT_TEXT_WIDTH_FIX_MM + GlobalInfo.CompanyInfo.Computer.LabelMarginX;

                string zpl = ZebraPrintService.BitmapToZpl(ZebraPrintService.RenderIngredientsWithAllergy(String.IsNullOrWhiteSpace(Item.Beskrivelse) ? Item.Modelnr : Item.Beskrivelse, GetIngredientsText(), Allergi_words.Select(i => i.Name).ToList(), Whitelist_words.Select(i => i.Name).ToList(), DrawableWidth, widthMm));
                for (int i = 0; i < Item.QuantitySmall; i++)
                {
                    RawPrinter.SendZpl(zpl);
                }

            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.ToString(), MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Prints the 62 x 100 ingredients label through LabelPrinter, always titled with Modelnr.
        /// </summary>
        private void PrintIngredientsLarge_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.LabelPrinter))
            {
                var dd = new MessageBoxCustom("To be able to print label, Please select label printer in setting page", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }
            if (Item.QuantityLarge == 0)
            {
                var dd = new MessageBoxCustom("Quantity may not be: 0", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }
            _labelPrinter.Print62x100(Item.Modelnr, Item.Ingredienser, Allergi_words.Select(i => i.Name).ToList(), Whitelist_words.Select(i => i.Name).ToList(), Item.QuantityLarge);
        }

        /// <summary>
        /// Prints the nutrition table label. It refuses when no printer is set, the quantity is 0,
        /// or every fact value is 0, then picks the Brother or Zebra path by printer name as
        /// PrintIngredientsSmall_Click does.
        /// </summary>
        private void PrintLabelTable_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.LabelPrinter))
            {
                var dd = new MessageBoxCustom("To be able to print label, Please select label printer in setting page", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }

            if (Item.QuantityTable == 0)
            {
                var dd = new MessageBoxCustom("Quantity may not be: 0", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }

            if (!NutritionalFacts.Any(x => x.Value > 0))
            {
                var dd = new MessageBoxCustom("No nutritional facts have values to be printed!", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }

            if (GlobalInfo.CompanyInfo.LabelPrinter.ToLower().Contains("brother"))
            {
                PrintTableBrother();
            }
            else
            {
                PrintTableZebra();
            }


        }

        private void PrintTableBrother()
        {
            var FilesLocationPath = "Common/LabelPrinterTemplates/62_TableTemplate.lbx";
            // Rows sent are the mandatory facts plus any fact with a value above 0.
            _labelPrinter.PrintBrotherTemplateTablePage(String.IsNullOrWhiteSpace(Item.Beskrivelse) ? Item.Modelnr : Item.Beskrivelse, NutritionalFacts.Where(x => x.IsMandatory || x.Value > 0).ToList(), FilesLocationPath, Item.QuantityTable);
        }

        private void PrintTableZebra()
        {

            // Etiketmål i mm
            double widthMm = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            double heightMm = GlobalInfo.CompanyInfo.Computer.LabelHeight;

            // Venstre margin
            double leftMarginMm = -2 + GlobalInfo.CompanyInfo.Computer.LabelWidth - GlobalInfo.CompanyInfo.Computer.LabelMarginX;
            // Usable width works out to LabelMarginX + 2 mm. Example: width 62 and margin 50 give
            // a left of 10 mm and a usable width of 52 mm.
            double usableWidthMm = GlobalInfo.CompanyInfo.Computer.LabelWidth - leftMarginMm;

            int dpi = 203; // 8 dots/mm i Zebra 203 dpi

            // + binds tighter than ?:, so " Per 100 G" is appended only on the Beskrivelse branch;
            // a blank Beskrivelse gives Modelnr alone.
            string zplTable = ZebraPrintService.BuildNutritionalFactsEmbedded(
                           String.IsNullOrWhiteSpace(Item.Beskrivelse) ? Item.Modelnr : Item.Beskrivelse + " Per 100 G",
                           NutritionalFacts.Where(x => x.IsMandatory || x.Value > 0).Distinct().ToList(),
                           dpi,
                           leftMarginMm, // left (mm)
                           usableWidthMm,     // total usable width (mm)
                           0.4,                 // min font (mm)
                           2,                   // padding X (mm)
                           true,
                            1.4);

            // Zebra ZPL: ^PW og ^LL skal være i dots (ikke mm)
            int labelWidthDots = (int)Math.Round((widthMm) * dpi / 25.4);
            // Converts millimetres to printer dots at 203 DPI. For example, 62 mm is 495.5,
            // rounded to 496 dots, and 29 mm gives 232.
            int labelHeightDots = (int)Math.Round((heightMm) * dpi / 25.4);

            // ^XA and ^XZ open and close the label, ^CI28 selects UTF-8, ^PW and ^LL set width and
            // length in dots, and ^LH0,0 puts the home at the corner. These wrap the embedded
            // table fields.
            string fullZpl = $"^XA^CI28^PW{labelWidthDots}^LL{labelHeightDots}^LH0,0{zplTable}^XZ";

            for (int i = 0; i < Item.QuantityTable; i++)
            {
                RawPrinter.SendZpl(fullZpl);
            }
        }

        /// <summary>
        /// Bolds and upper-cases every word that contains an allergen name anywhere inside it,
        /// case-insensitively, unless the whole word equals a whitelist name. Splitting with a
        /// captured group keeps the separators, so joining restores the text. With allergen wheat,
        /// "Milk, wheatflour" splits into Milk, ", " and wheatflour, and becomes "Milk,
        /// &lt;b&gt;WHEATFLOUR&lt;/b&gt;".
        /// </summary>
        private string GetTextWithBoldAlergyWords(string input)
        {
            if (string.IsNullOrEmpty(input) || Allergi_words == null || Allergi_words.Count == 0)
                return input;

            // Splits by non-word characters, keeping them (commas, spaces, etc.)
            string[] parts = Regex.Split(input, @"(\W+)");

            for (int i = 0; i < parts.Length; i++)
            {
                // skip punctuation and whitespace parts
                if (Regex.IsMatch(parts[i], @"^\W+$"))
                    continue;

                foreach (var item in Allergi_words.Select(x => x.Name))
                {
                    if (Whitelist_words.Select(x => x.Name).Any(w => string.Equals(w, parts[i], StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (parts[i].IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Word parts hold only word characters, so the format string has no
                        // placeholders and the result is just the upper-cased word.
                        parts[i] = "<b>" + string.Format(parts[i].ToUpper(), parts[i].ToUpper()) + "</b>";
                        // The first matching allergen is enough; break stops the word being
                        // wrapped twice.
                        break;
                    }
                }
            }

            return string.Join("", parts);
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Hides the suggestion panel and clears the box, so the next entry starts fresh.
            gridListbox.Visibility = Visibility.Collapsed;
            tbSearch.Text = String.Empty;
            tbSearch.Focus();
        }

        /// <summary>
        /// Builds one side-by-side ZPL label at 203 DPI with the ingredients, allergen words and
        /// the nutrition table, and sends it QuantityLarge times. A quantity of 0 sends nothing.
        /// </summary>
        private void PrintIngredientsAndTable_Click(object sender, RoutedEventArgs e)
        {
            var rtt = ZebraPrintService.BuildCombinedLabelSideBySide(String.IsNullOrWhiteSpace(Item.Beskrivelse) ? Item.Modelnr : Item.Beskrivelse, GetIngredientsText(), Allergi_words.Select(i => i.Name).ToList(), Whitelist_words.Select(i => i.Name).ToList(), "Nutrition Per. 100 G", NutritionalFacts.Where(x => x.IsMandatory || x.Value > 0).Distinct().ToList(), 203, 0.55);
            for (int i = 0; i < Item.QuantityLarge; i++)
            {
                RawPrinter.SendZpl(rtt);
            }
        }

        /// <summary>
        /// Adds an importer line with the company name and CVR when the AddCompanyNameToIngredients
        /// function is shown. For example, Water becomes Water. Importør: followed by the name and
        /// CVR. A null ingredient text yields just that line, since concatenating null adds
        /// nothing.
        /// </summary>
        private string GetIngredientsText()
        {
            string txt = Item.Ingredienser;
            if (GlobalInfo.FunctionsList?.FirstOrDefault(x => x.Name == "AddCompanyNameToIngredients")?.Show == true)
            {
                txt = txt + ". Importør: " + GlobalInfo.CompanyInfo.Navn + ", CVR nr: " + GlobalInfo.CompanyInfo.CVR;
            }
            return txt;
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // Printing is delegated to the label control itself.
            PriceLabel.Print(0, 0, false);
            tbSearch.Focus();
            tbSearch.SelectAll();
        }

        private void PriceLabelWithOffer_Click(object sender, RoutedEventArgs e)
        {
            PriceLabelWithOffer.Print(0, 0, false);
            tbSearch.Focus();
            tbSearch.SelectAll();
        }

        /// <summary>
        /// Sets BarcodeSource to a 150 x 20 Code 128 image of the code, or to null for an empty
        /// code.
        /// </summary>
        private void UpdateBarcode(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                BarcodeSource = null;
                return;
            }

            using var bmp = BarcodeService.GenerateCode128WithText(
                barcode,
                width: 150,
                height: 20,
                fontSize: 0,
                fontFamily: "Arial",
                leftMargin: 0,
                topMargin: 0);

            using var ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            ms.Position = 0;

            var src = new BitmapImage();
            src.BeginInit();
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.StreamSource = ms;
            src.EndInit();
            // OnLoad decodes at EndInit, so the stream can be disposed at method end. Freeze makes
            // the image read-only and usable from other threads.
            src.Freeze();

            BarcodeSource = src;
        }

        /// <summary>
        /// Encodes text for a ^FH field: each UTF-8 byte becomes an underscore and two hex digits,
        /// so é becomes _C3_A9. The encoder is created without a byte order mark, so no extra bytes
        /// lead the output.
        /// </summary>
        private static string ToZplUtf8Hex(string s)
        {
            var bytes = new UTF8Encoding(false).GetBytes(s ?? string.Empty);
            var sb = new StringBuilder(bytes.Length * 3);
            foreach (var b in bytes)
                sb.Append('_').Append(b.ToString("X2"));
            return sb.ToString();
        }
        /// <summary>
        /// Builds a one-label ZPL price tag with the company title, a Code 128 barcode, the item
        /// name and the price, stacked from the top. All mm sizes go through D. At 203 DPI a 62 x
        /// 29 mm label gives ^PW496 and ^LL232, Xin of 12 dots, usableWidth of 472, and y starting
        /// at 32.
        /// </summary>
        private string MakeEasyZpl(string title, string barcode, string name, string price, int dpi = 203)
        {
            int D(double mm) => (int)Math.Round(mm * dpi / 25.4);

            // Labelmål og placering i mm
            double wMm = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            double hMm = GlobalInfo.CompanyInfo.Computer.LabelHeight;
            double leftMm = GlobalInfo.CompanyInfo.Computer.LabelMarginX;
            double topMm = 0;

            int width = D(wMm);
            int height = D(hMm);
            int offX = D(leftMm);
            int offY = D(topMm);
            int Xin = D(1.5);     // hold teksten fri af kanten
            // Never narrower than 16 dots, even for tiny label widths.
            int usableWidth = Math.Max(16, width - 2 * Xin);
            int y = D(4);

            int fsTitle = D(3.2);
            int fsProduct = D(2.8);
            int fsPrice = D(4);
            int lineGap = D(1);
            int bcModuleDots = 2;
            // The barcode is 35% of label height, so 29 mm gives 10.15 mm, about 81 dots.
            int bcHeight = D(hMm * 0.35);

            var sb = new StringBuilder();
            sb.AppendLine("^XA");
            // ^MNY selects gap or notch media tracking, ^MMT tear-off mode, ^PR3 the print rate
            // and ^PQ1 one copy. More copies come from sending the string again.
            sb.AppendLine("^MNY");
            sb.AppendLine("^MMT");
            sb.AppendLine("^PR3");
            sb.AppendLine("^PQ1");
            sb.AppendLine("^LS0");
            sb.AppendLine("^LT0");
            sb.AppendLine("^CI28");     // UTF-8
            sb.AppendLine($"^PW{width}");
            sb.AppendLine($"^LL{height}");
            // The label home moves right by LabelMarginX mm, so every field below is offset by it.
            sb.AppendLine($"^LH{offX},{offY}");

            string safeBarcode = (barcode ?? "").Trim();

            // Titel (max 2 linjer)
            sb.AppendLine($"^FO{Xin},{y}^A0N,{fsTitle},{fsTitle},0,Z^FB{usableWidth},2,0,L,0^FH^FD{ToZplUtf8Hex(title)}^FS");
            // With the example sizes, 26 - 1 + 8 = 33, so y goes from 32 to 65.
            y += fsTitle - 1 + lineGap;

            int kindLen = safeBarcode.Length;
            // Lengths 12, 14 and 16 are encoded entirely in subset C, which packs digit pairs,
            // with 2-dot modules. An odd length whose characters after the first are all digits
            // starts in subset B for one character, then switches to C. Anything else uses subset
            // B with 1-dot modules. Example: 5701234567890 becomes >:5>;701234567890.
            if (kindLen == 12 || kindLen == 14 || kindLen == 16)
            {
                // '>;' starter Code128 i Subset C (kun cifre)
                sb.AppendLine($"^FO{Xin + 5},{y}^BY{bcModuleDots},2,{bcHeight}^BCN,{bcHeight},Y,N,N^FD>;{safeBarcode}^FS");
            }
            else if (kindLen > 0 && (kindLen - 1) % 2 == 0 && safeBarcode.Substring(1).All(char.IsDigit))
            {
                // '>:' starter Code128 i Subset B for første tegn, '>;' skifter til Subset C
                sb.AppendLine($"^FO{Xin + 5},{y}^BY1,2,{bcHeight}^BCN,{bcHeight},Y,N,N^FD>:{safeBarcode[0]}>;{safeBarcode.Substring(1)}^FS");
            }
            else if (kindLen > 0)
            {
                // '>:' starter Code128 i Subset B
                sb.AppendLine($"^FO{Xin + 5},{y}^BY1,2,{bcHeight}^BCN,{bcHeight},Y,N,N^FD>:{safeBarcode}^FS");
            }

            // mellemrum under barkoden
            y += bcHeight + D(4);

            // Varenavn
            sb.AppendLine($"^FO{Xin},{y}^A@N,{fsProduct},0,Z^FB{usableWidth},2,0,L,0^FH^FD{ToZplUtf8Hex(name)}^FS");
            // The name is printed a second time, one dot to the right, which thickens its strokes.
            sb.AppendLine($"^FO{Xin + 1},{y}^A@N,{fsProduct},0,Z^FB{usableWidth},2,0,L,0^FH^FD{ToZplUtf8Hex(name)}^FS");
            y += fsProduct - 1 + lineGap;

            // Pris
            sb.AppendLine($"^FO{Xin},{y}^A0N,{fsPrice},{fsPrice}^FB{usableWidth},1,0,L,0^FD{price}^FS");

            sb.AppendLine("^XZ");
            return sb.ToString();
        }
        /// <summary>
        /// Prints the simple price tag QuantityPriceLabel times. The price text is Currency, a
        /// space, Price, a comma and PriceDecimal, so DKK with 12.50 prints DKK 12,50.
        /// </summary>
        private void PrintPriceAndBarocde_Click(object sender, RoutedEventArgs e)
        {
            if (Item.QuantityPriceLabel == 0)
            {
                var dd = new MessageBoxCustom("Quantity may not be: 0", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }

            string zpl = MakeEasyZpl(
                title: GlobalInfo.CompanyInfo.Navn,
                barcode: Item?.Stregkode,
                name: Item?.Beskrivelse,
                price: Currency + " " + Item?.Price + "," + Item?.PriceDecimal,
                dpi: 203
            );
            for (int i = 0; i < Item.QuantityPriceLabel; i++)
            {
                RawPrinter.SendZpl(zpl);
            }
        }

        /// <summary>
        /// Prints the Border named by the button's CommandParameter on the small printer, found as
        /// in PrintTest, shifted right by the thermal margin. It draws the Border at its current
        /// on-screen size at 1:1, without re-measuring it as PrintTest does.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PrintQueue queue = null;
            using LocalPrintServer server = new LocalPrintServer();
            using PrintQueueCollection queues = server.GetPrintQueues();
            if (!String.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.PrinterNameSmall))
            {
                queue = queues.FirstOrDefault(
                    q => string.Equals(q.FullName, GlobalInfo.CompanyInfo.PrinterNameSmall, StringComparison.OrdinalIgnoreCase)) ??
                        queues.FirstOrDefault(
                        q => q.FullName.IndexOf(GlobalInfo.CompanyInfo.PrinterNameSmall, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            var pd = new PrintDialog { PrintQueue = queue };
            Button btn = (Button)sender;

            if (btn != null)
            {
                var bord = this.FindName(btn.CommandParameter.ToString()) as Border;

                // Layout
                bord.UpdateLayout();
                pd.PrintQueue?.GetPrintCapabilities(pd.PrintTicket);

                double shiftRight = GlobalInfo.CompanyInfo.Computer.ThermalPrinterMarginX; // px to the right
                double shiftUp = 0; // px upward (top margin)

                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    dc.PushTransform(new TranslateTransform(shiftRight, shiftUp));

                    var vb = new VisualBrush(bord)
                    {
                        Stretch = Stretch.None,
                        AlignmentX = AlignmentX.Left,
                        AlignmentY = AlignmentY.Top
                    };

                    dc.DrawRectangle(vb, null, new System.Windows.Rect(new System.Windows.Point(0, 0), new System.Windows.Size(bord.ActualWidth, bord.ActualHeight)));
                    dc.Pop();
                }

                pd.PrintVisual(dv, "Label (shifted)");
                tbSearch.Focus();
                tbSearch.SelectAll();
            }
            foreach (PrintQueue q in queues) q.Dispose();
        }

        /// <summary>
        /// Keeps at most one of Printer1 to Printer11 ticked. Unticking the others raises only
        /// their Unchecked events, so _selectedCheckBox keeps pointing at the one just ticked.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _selectedCheckBox = (CheckBox)sender;

            // Uncheck the other checkboxes
            foreach (var cb in new[] { Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10,Printer11 })
            {
                if (!ReferenceEquals(cb, sender))
                    cb.IsChecked = false;
            }
        }

        /// <summary>
        /// Returns the visibility of the nearest Card ancestor, so only a checkbox on the card
        /// chosen in cbLabelSelector counts. A checkbox with no Card ancestor returns false.
        /// </summary>
        private bool IsCheckBoxOnVisibleLabel(CheckBox checkBox)
        {
            // Walk up the visual tree to find a Card; visible only if it's on the visible label
            DependencyObject current = checkBox;
            while (current != null)
            {
                if (current is MaterialDesignThemes.Wpf.Card card)
                    return card.Visibility == Visibility.Visible;
                current = VisualTreeHelper.GetParent(current);
            }
            return false;
        }

        private void OpenAllergiProdukt_Click(object sender, RoutedEventArgs e)
        {
            allergiProduktView.DialogHost.IsOpen = true;
            // After this, Whitelist_words is the view's own collection, so the Clear and AddRange
            // in GetItemDataToSign act on the list the view shows.
            Whitelist_words = allergiProduktView.WhitelistProducts;
        }

        /// <summary>
        /// On-screen keypad that types into the focused TextBox, or else into the last remembered
        /// one. The action is chosen by the button's name, and unknown names do nothing.
        /// </summary>
        private void BtNumber_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Aktuelt fokuseret TextBox (kan være null), ellers sidste fokuserede
                var tb = Keyboard.FocusedElement as TextBox ?? _lastFocusedTextBox;
                if (tb == null) return;   // fokus er ikke i en TextBox

                var btn = sender as Button;
                if (btn == null) return;

                // Navnet på knappen giver hint om handlingen
                switch (btn.Name)
                {
                    case "btnNumber0": tb.Text += 0.ToString(); break;
                    case "btnNumber1": tb.Text += 1.ToString(); break;
                    case "btnNumber2": tb.Text += 2.ToString(); break;
                    case "btnNumber3": tb.Text += 3.ToString(); break;
                    case "btnNumber4": tb.Text += 4.ToString(); break;
                    case "btnNumber5": tb.Text += 5.ToString(); break;
                    case "btnNumber6": tb.Text += 6.ToString(); break;
                    case "btnNumber7": tb.Text += 7.ToString(); break;
                    case "btnNumber8": tb.Text += 8.ToString(); break;
                    case "btnNumber9": tb.Text += 9.ToString(); break;

                    case "btnc":
                        tb.Text = "";
                        break;

                    // Enter raises a synthetic KeyDown for Return through the input manager, so
                    // the box's KeyDown handlers, such as tbSearch_KeyDown, run as for a real key
                    // press.
                    case "btnNumberEnter":
                        tb.Focus();
                        var args = new KeyEventArgs(
                            Keyboard.PrimaryDevice,
                            PresentationSource.FromVisual(tb),
                            0,
                            Key.Return)
                        {
                            RoutedEvent = Keyboard.KeyDownEvent
                        };
                        InputManager.Current.ProcessInput(args);
                        break;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtNumber_Click", "PriceSign", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void btnCloseNumersPopUp_Click(object sender, RoutedEventArgs e)
        {
            gridNumberse.Visibility = Visibility.Collapsed;
        }

        private void btnOpenNumersPopUp_Click(object sender, RoutedEventArgs e)
        {
            gridNumberse.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows only the card at the selector's index; an index of -1 collapses all cards. The
        /// null check covers SelectionChanged firing before the constructor assigns _labelCards.
        /// </summary>
        private void ShowSelectedLabelCard()
        {
            if (_labelCards == null) return;
            int selectedIndex = cbLabelSelector.SelectedIndex;
            for (int i = 0; i < _labelCards.Length; i++)
            {
                _labelCards[i].Visibility = i == selectedIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void cbLabelSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedLabelCard();
        }

        /// <summary>
        /// Validates and saves the label settings. The default card is saved when it differs from
        /// the company's. The printer and size settings are copied into GlobalInfo and saved
        /// together when any of them changed.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes the font size text boxes into their bound properties first, because their
                // bindings may not have updated while focus is still in a box.
                tbLabelMinFontSize.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                tbLabelMaxFontSize.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

                if (LabelMinFontSize < 1)
                {
                    new MessageBoxCustom("Min font size may not be less than 1", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                if (LabelMaxFontSize > 24)
                {
                    new MessageBoxCustom("Max font size may not be more than 24", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                if (LabelMinFontSize > LabelMaxFontSize)
                {
                    new MessageBoxCustom("Min font size may not be greater than max font size", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                // The saved value is the card's Name, the same string the constructor matches
                // DefaultLabel against.
                var selectedItem = _labelCards[cbLabelSelector.SelectedIndex].Name;
                
                if (GlobalInfo.CompanyInfo.DefaultLabel != selectedItem)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    await _updateData.CompanyDefaultLabelAsync(selectedItem);
                }

                bool saveLabelPrinter = false;
                if (comboBoxLabelPrinter.SelectedItem != null && comboBoxLabelPrinter.SelectedItem.ToString() != GlobalInfo.CompanyInfo.Computer.LabelPrinter)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelPrinter = comboBoxLabelPrinter.SelectedItem.ToString();
                    saveLabelPrinter = true;
                }

                if (LabelHeight != GlobalInfo.CompanyInfo.Computer.LabelHeight)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelHeight = LabelHeight;
                    saveLabelPrinter = true;
                }

                if (LabelWidth != GlobalInfo.CompanyInfo.Computer.LabelWidth)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelWidth = LabelWidth;
                    saveLabelPrinter = true;
                }
                
                if (LabelMarginX != GlobalInfo.CompanyInfo.Computer.LabelMarginX)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelMarginX = LabelMarginX;
                    saveLabelPrinter = true;
                }
                
                if (LabelMarginY != GlobalInfo.CompanyInfo.Computer.LabelMarginY)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelMarginY = LabelMarginY;
                    saveLabelPrinter = true;
                }
                
                if (LabelMinFontSize != GlobalInfo.CompanyInfo.Computer.LabelMinFontSize)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelMinFontSize = LabelMinFontSize;
                    saveLabelPrinter = true;
                }
                
                if (LabelMaxFontSize != GlobalInfo.CompanyInfo.Computer.LabelMaxFontSize)
                {
                    GlobalInfo.CompanyInfo.Computer.LabelMaxFontSize = LabelMaxFontSize;
                    saveLabelPrinter = true;
                }

                if (saveLabelPrinter)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                   await _updateData.ComputerLabelInfoAsync();
                }

            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                // Closes the progress dialog opened by either save step, also after errors and
                // after the early validation returns.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }
        #endregion Methods
    }
}
